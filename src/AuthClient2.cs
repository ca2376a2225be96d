/*
 * Sends a password-change request to an authentication server and accepts the reply only after
 * checking an RSA signature against a public key held in the class. Both public
 * ChangePasswordAsync overloads lead into ChangePasswordCoreAsync. That method serializes the
 * fields to JSON and posts them as one form field over a lazily built HttpClient that all calls
 * share. It then turns HTTP errors, signature failures or the signed JSON payload into an
 * AuthResult. The other internal members are one-line wrappers over framework calls, used by the
 * core method and GetHttpClient.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WildBoar;

public static partial class AuthClient2
{
    /// <summary>
    /// 15-second limit on every request made through the shared client; a timed-out post comes out
    /// of PostAsync as an exception, not as an AuthResult.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Built once by GetHttpClient and reused for every call; null until the first request.
    /// </summary>
    private static HttpClient sharedHttpClient = null;
    /// <summary>
    /// Guards the one-time construction of sharedHttpClient.
    /// </summary>
    private static readonly object syncLock = new object();

    /// <summary>
    /// Passed through ProcessText and then decoded, together with PublicKeyExponent, to form the
    /// key that verifies responses.
    /// </summary>
    private const string PublicKeyModulus = "z87KPAeKPUu0_YalqNXHoTMoedeWEF0GRBNEhAjXZGPUJGGFPfzB9C438Vmmhq_DKqSB6RlrXcfVrdsTXfrUgGnh1imYxv-1xX-ZopSFyVbbCUpSebdXd5lfTCapmPUwxDEUd8aWvLbHw28yhOM4ApfkGubYDVLcDfUbUvONCQaZmzNx0RABbn9MwsLOMobeSHgsXLwF853G3I14wSxG59nFl9KsPR7rCgMLkIB6YmcOumZzbLsCj7i749SAYl44qQkqrG_RoMltrZOfuWoVyffnKj0NIkcLObyP_U-YSR3QtqnirEa25_k0v886n1EizJeKZClbVMvCb_mBUi3tJQ";
    private const string PublicKeyExponent = "AQAB";

    public static Task<AuthResult> ChangePasswordAsync(string serverUrl, string token, string newPassword)
    {
        // Short form for callers with no machine id or old password; the nulls make the core
        // method leave both fields out of the request.
        return AuthClient2.ChangePasswordAsync(serverUrl, token, null, null, newPassword);
    }

    public static async Task<AuthResult> ChangePasswordAsync(string serverUrl, string token, string machineId, string oldPassword, string newPassword)
    {
        return await AuthClient2.ChangePasswordCoreAsync(serverUrl, token, machineId, oldPassword, newPassword).ConfigureAwait(false);
    }

    /// <summary>
    /// Steps run in order: build JSON, post, read body, reject a non-success status, verify the
    /// signature, then parse. The body is read before the status check so error results can carry
    /// it in their message.
    /// </summary>
    public static async Task<AuthResult> ChangePasswordCoreAsync(string serverUrl, string token, string machineId, string oldPassword, string newPassword)
    {
        string text = serverUrl.TrimEnd('/') + "/api/change_password";
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary["token"] = token;
        // Optional fields are added only when non-empty, so null and "" both leave the key out of
        // the JSON.
        if (!AuthClient2.IsNullOrEmpty(machineId))
        {
            dictionary["machine_id"] = machineId;
        }
        if (!AuthClient2.IsNullOrEmpty(oldPassword))
        {
            dictionary["old_password"] = oldPassword;
        }
        dictionary["new_password"] = newPassword;
        Dictionary<string, object> dictionary2 = dictionary;
        string text2 = AuthClient2.SerializeJson(dictionary2);
        // The server gets the JSON as the value of a single form field named req, sent as
        // application/x-www-form-urlencoded.
        FormUrlEncodedContent formUrlEncodedContent = new FormUrlEncodedContent(new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("req", text2)
        });
        HttpClient httpClient = AuthClient2.GetHttpClient();
        HttpResponseMessage httpResponseMessage = await AuthClient2.PostAsync(httpClient, text, formUrlEncodedContent).ConfigureAwait(false);
        string text3 = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (!httpResponseMessage.IsSuccessStatusCode)
        {
            string text4 = "HTTP " + ((int)httpResponseMessage.StatusCode).ToString();
            string text5 = text3;
            // Subtracting 403 and comparing as unsigned picks out 403, 404 and 405 in one test.
            // For example, 404 gives 1, which is not above 2, so it becomes AccountDisabled. 500
            // gives 97 and 400 gives -3, which wraps to a huge unsigned value, so both become
            // ServerUnreachable.
            if ((uint)((int)httpResponseMessage.StatusCode - 403) > 2u)
            {
                return AuthClient2.CreateFailResult(AuthStatus.ServerUnreachable, text4 + ": " + text5);
            }
            return AuthClient2.CreateFailResult(AuthStatus.AccountDisabled, text4 + ": " + text5);
        }
        // The finally block disposes the provider on every exit path, including the early
        // ProtocolError returns.
        RSACryptoServiceProvider rSACryptoServiceProvider = AuthClient2.CreateRsaProvider();
        try
        {
            AuthClient2.ImportRsaParameters(rSACryptoServiceProvider, new RSAParameters
            {
                Modulus = AuthClient2.DecodeBase64(AuthClient2.ProcessText(AuthClient2.PublicKeyModulus)),
                Exponent = AuthClient2.DecodeBase64(AuthClient2.ProcessText(AuthClient2.PublicKeyExponent))
            });
            // The digest covers the request token followed by the whole raw body, dots included; a
            // null token adds nothing, so the hash is then over the body alone.
            byte[] bytes = AuthClient2.GetBytes(AuthClient2.GetUtf8Encoding(), (token ?? "") + text3);
            byte[] array;
            using (SHA256 sha = AuthClient2.CreateSha256())
            {
                array = sha.ComputeHash(bytes);
            }
            // The body must have exactly three dot-separated parts. The first two are joined and
            // Base64-decoded as the signature, and the third is the JSON payload.
            string[] array2 = AuthClient2.SplitString(text3, new char[]
            {
                '.'
            });
            if (array2.Length != 3)
            {
                return AuthClient2.CreateFailResult(AuthStatus.ProtocolError, "Malformed response");
            }
            // Convert.FromBase64String throws FormatException if the joined text is not valid
            // Base64; that exception leaves this method instead of becoming a ProtocolError
            // result.
            byte[] signature = AuthClient2.DecodeBase64(array2[0] + array2[1]);
            // VerifyData hashes its data argument itself with the named algorithm, so the
            // signature checked here is over the SHA-256 of the digest computed above.
            if (!AuthClient2.VerifyRsaData(rSACryptoServiceProvider, array, "SHA256", signature))
            {
                return AuthClient2.CreateFailResult(AuthStatus.ProtocolError, "Invalid server signature");
            }
            // status is read with the indexer, so a payload without it throws
            // KeyNotFoundException; message, token and role are optional and stay null when
            // absent.
            Dictionary<string, object> dictionary3 = AuthClient2.ParseJsonObject(array2[2]);
            string item = AuthClient2.ToStringValue(dictionary3["status"]);
            string text7 = null;
            object obj;
            if (dictionary3.TryGetValue("message", out obj))
            {
                text7 = AuthClient2.ToStringValue(obj);
            }
            string item2 = null;
            object obj2;
            if (dictionary3.TryGetValue("token", out obj2))
            {
                item2 = AuthClient2.ToStringValue(obj2);
            }
            string item3 = null;
            object obj3;
            if (dictionary3.TryGetValue("role", out obj3))
            {
                item3 = AuthClient2.ToStringValue(obj3);
            }
            return new AuthResult
            {
                Status = AuthClient2.ParseStatus(item),
                Message = text7,
                Token = item2,
                Role = item3
            };
        }
        finally
        {
            if (rSACryptoServiceProvider != null)
            {
                AuthClient2.DisposeResource(rSACryptoServiceProvider);
            }
        }
    }

    /// <summary>
    /// Double-checked lazy initialization: the unlocked read returns an existing client cheaply,
    /// and the second check inside the lock stops two threads that both saw null from each building
    /// a client.
    /// </summary>
    private static HttpClient GetHttpClient()
    {
        if (AuthClient2.sharedHttpClient != null)
        {
            return AuthClient2.sharedHttpClient;
        }
        object obj = AuthClient2.syncLock;
        lock (obj)
        {
            if (AuthClient2.sharedHttpClient != null)
            {
                return AuthClient2.sharedHttpClient;
            }
            SecurityProtocolType securityProtocolType = AuthClient2.GetSecurityProtocol();
            // Adds TLS 1.2 to the process-wide ServicePointManager setting and keeps any protocols
            // already enabled, so the change reaches other ServicePointManager-based connections
            // in the process too.
            if ((securityProtocolType & SecurityProtocolType.Tls12) == (SecurityProtocolType)0)
            {
                securityProtocolType |= SecurityProtocolType.Tls12;
                AuthClient2.SetSecurityProtocol(securityProtocolType);
            }
            HttpClientHandler httpClientHandler = AuthClient2.CreateHttpClientHandler();
            // Proxy use is turned off, so requests go straight to serverUrl whatever the system
            // proxy settings are.
            AuthClient2.SetUseProxy(httpClientHandler, false);
            HttpClient httpClient = AuthClient2.CreateHttpClient(httpClientHandler);
            AuthClient2.SetTimeout(httpClient, AuthClient2.RequestTimeout);
            // Stored only after the handler, proxy and timeout have been configured.
            AuthClient2.sharedHttpClient = httpClient;
        }
        return AuthClient2.sharedHttpClient;
    }

    internal static void EnterMonitor(object obj, ref bool lockTaken)
    {
        Monitor.Enter(obj, ref lockTaken);
    }

    internal static SecurityProtocolType GetSecurityProtocol()
    {
        return ServicePointManager.SecurityProtocol;
    }

    internal static void SetSecurityProtocol(SecurityProtocolType protocol)
    {
        ServicePointManager.SecurityProtocol = protocol;
    }

    internal static HttpClientHandler CreateHttpClientHandler()
    {
        return new HttpClientHandler();
    }

    internal static void SetUseProxy(HttpClientHandler handler, bool useProxy)
    {
        handler.UseProxy = useProxy;
    }

    internal static HttpClient CreateHttpClient(HttpMessageHandler handler)
    {
        return new HttpClient(handler);
    }

    internal static void SetTimeout(HttpClient client, TimeSpan timeout)
    {
        client.Timeout = timeout;
    }

    internal static void ExitMonitor(object obj)
    {
        Monitor.Exit(obj);
    }

    internal static string ReplaceChar(string text, char oldChar, char newChar)
    {
        return text.Replace(oldChar, newChar);
    }

    internal static int GetLength(string text)
    {
        return text.Length;
    }

    internal static byte[] DecodeBase64(string text)
    {
        return Convert.FromBase64String(text);
    }

    internal static RSACryptoServiceProvider CreateRsaProvider()
    {
        return new RSACryptoServiceProvider();
    }

    internal static void ImportRsaParameters(RSA rsa, RSAParameters parameters)
    {
        rsa.ImportParameters(parameters);
    }

    internal static SHA256 CreateSha256()
    {
        return SHA256.Create();
    }

    /// <summary>
    /// hashAlgorithm is passed as an object; here it is the name "SHA256", which
    /// RSACryptoServiceProvider resolves to the hash it applies to data before checking the
    /// signature.
    /// </summary>
    internal static bool VerifyRsaData(RSACryptoServiceProvider rsa, byte[] data, object hashAlgorithm, byte[] signature)
    {
        return rsa.VerifyData(data, hashAlgorithm, signature);
    }

    internal static void DisposeResource(IDisposable resource)
    {
        resource.Dispose();
    }

    internal static HttpResponseHeaders GetResponseHeaders(HttpResponseMessage response)
    {
        return response.Headers;
    }

    /// <summary>
    /// Passes the ref argument through as TryGetValues' out parameter, so values is overwritten
    /// whether or not the header exists.
    /// </summary>
    internal static bool TryGetHeaderValues(HttpHeaders headers, string name, ref IEnumerable<string> values)
    {
        return headers.TryGetValues(name, out values);
    }

    internal static bool EnumeratorMoveNext(IEnumerator enumerator)
    {
        return enumerator.MoveNext();
    }

    internal static bool IsNullOrEmpty(string text)
    {
        return string.IsNullOrEmpty(text);
    }

    internal static Encoding GetUtf8Encoding()
    {
        return Encoding.UTF8;
    }

    internal static byte[] GetBytes(Encoding encoding, string text)
    {
        return encoding.GetBytes(text);
    }

    internal static string[] SplitString(string text, char[] separators)
    {
        return text.Split(separators);
    }

    /// <summary>
    /// Each key component goes through NormalizeBase64Url before DecodeBase64, which calls
    /// Convert.FromBase64String and so needs standard Base64 text.
    /// </summary>
    internal static string ProcessText(string text)
    {
        return AuthClient2.NormalizeBase64Url(text);
    }

    internal static string SerializeJson(Dictionary<string, object> data)
    {
        return MiniJson.Serialize(data);
    }

    internal static StringContent CreateStringContent(string content, Encoding encoding, string mediaType)
    {
        return new StringContent(content, encoding, mediaType);
    }

    internal static Task<HttpResponseMessage> PostAsync(HttpClient client, string url, HttpContent content)
    {
        return client.PostAsync(url, content);
    }

    internal static string TrimText(string text)
    {
        return text.Trim();
    }

    internal static string Substring(string text, int startIndex, int length)
    {
        return text.Substring(startIndex, length);
    }

    internal static bool EndsWithComparison(string text, string value, StringComparison comparison)
    {
        return text.EndsWith(value, comparison);
    }

    internal static AuthResult CreateFailResult(AuthStatus status, string message)
    {
        return AuthResult.Fail(status, message);
    }

    internal static int IndexOfComparison(string text, string value, StringComparison comparison)
    {
        return text.IndexOf(value, comparison);
    }

    /// <summary>
    /// Parses the third response segment into a key/value map via MiniJson; ChangePasswordCoreAsync
    /// reads status, message, token and role from that map.
    /// </summary>
    internal static Dictionary<string, object> ParseJsonObject(string json)
    {
        return MiniJson.ParseObject(json);
    }

    /// <summary>
    /// Convert.ToString returns an empty string for a null object, so a null map value becomes ""
    /// rather than null.
    /// </summary>
    internal static string ToStringValue(object value)
    {
        return Convert.ToString(value);
    }

    internal static object CreateObject()
    {
        return new object();
    }
}
