using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using WildBoar;

public static partial class AuthClient2
{
    /// <summary>Base64url to standard Base64, with its padding.</summary>
    internal static string NormalizeBase64Url(string text)
    {
        string s = (text ?? "").Replace('-', '+').Replace('_', '/');
        return s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
    }

    internal static AuthStatus ParseStatus(string status) =>
        Enum.TryParse(status, true, out AuthStatus parsed) ? parsed : AuthStatus.ProtocolError;

    /// <summary>Posts the body as JSON to the path under the server.</summary>
    private static Task<HttpResponseMessage> tis(string server, string path, Dictionary<string, object> body)
    {
        string url = (server ?? "").TrimEnd('/') + "/" + (path ?? "").TrimStart('/');
        return PostAsync(GetHttpClient(), url, CreateStringContent(SerializeJson(body), GetUtf8Encoding(), "application/json"));
    }

    private static Task<string> tit(HttpResponseMessage response) => response.Content.ReadAsStringAsync();

    /// <summary>The failure an error reply stands for: refused credentials, a disabled account, or a server fault.</summary>
    private static AuthResult tiv(int statusCode, string body)
    {
        string message = ExtractErrorMessage(body) ?? "HTTP " + statusCode;
        switch (statusCode)
        {
            case 400:
            case 401: return AuthResult.Fail(AuthStatus.InvalidCredentials, message);
            case 403: return AuthResult.Fail(AuthStatus.AccountDisabled, message);
            default: return AuthResult.Fail(statusCode >= 500 ? AuthStatus.ServerError : AuthStatus.ProtocolError, message);
        }
    }

    private static bool IsNonJsonResponse(string body) => !(body ?? "").TrimStart().StartsWith("{");

    /// <summary>The message of a JSON error reply, or the text itself when it is not JSON.</summary>
    private static string ExtractErrorMessage(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
            return null;
        if (IsNonJsonResponse(body))
            return body.Trim();
        Dictionary<string, object> reply = tiy(body);
        return reply == null ? null : tiz(reply, Module1.GetMessageText<string>(0x2A51C3E7u));
    }

    /// <summary>
    /// Whether the reply is signed by the sign-in server: the signature header holds the RSA
    /// signature of the body's SHA-256 under the key this client carries.
    /// </summary>
    private static bool tiq(HttpResponseMessage response, string body)
    {
        IEnumerable<string> values = null;
        if (!TryGetHeaderValues(GetResponseHeaders(response), Module1.GetKeyText<string>(0x2A51C3E8u), ref values))
            return false;
        string signature = null;
        foreach (string value in values) { signature = value; break; }
        if (IsNullOrEmpty(signature))
            return false;
        using (RSACryptoServiceProvider rsa = CreateRsaProvider())
        {
            ImportRsaParameters(rsa, new RSAParameters
            {
                Modulus = DecodeBase64(ProcessText(PublicKeyModulus)),
                Exponent = DecodeBase64(ProcessText(PublicKeyExponent))
            });
            try
            {
                return VerifyRsaData(rsa, GetBytes(GetUtf8Encoding(), body ?? ""), "SHA256", DecodeBase64(ProcessText(signature)));
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }

    private static Dictionary<string, object> tiy(string json) => MiniJson.ParseObject(json);

    private static string tiz(Dictionary<string, object> dict, string key) =>
        dict.TryGetValue(key, out object value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;

    /// <summary>A token is usable when it has the three dot-separated parts of a signed token.</summary>
    private static bool tir(string token) => SplitString(token, new[] { '.' }).Length != 3;

    private static DateTime tjc(Dictionary<string, object> dict, string key)
    {
        if (!dict.TryGetValue(key, out object value) || value == null)
            return DateTime.MinValue;
        if (value is DateTime time)
            return time.ToUniversalTime();
        return DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsed) ? parsed : DateTime.MinValue;
    }

    /// <summary>The background token check; the same request as mus.</summary>
    internal static Task<AuthResult> VerifyAsync(string server, string token, string machineId) => mus(token, server, machineId);
}
