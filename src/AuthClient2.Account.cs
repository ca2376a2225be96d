using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WildBoar;

public static partial class AuthClient2
{
    /// <summary>Asks the server about a stored token: the same check a sign-in's renewal makes.</summary>
    public static Task<AuthResult> tik(string serverUrl, string token, string machineId) => mus(token, serverUrl, machineId);

    /// <summary>Signs this computer out on the server; the answer is not read.</summary>
    public static async Task LogoutDeviceAsync(string serverUrl, string token)
    {
        using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
        using (await http.PostAsync(serverUrl.TrimEnd('/') + "/api/auth/logout",
                   new StringContent(JsonConvert.SerializeObject(new { token }), Encoding.UTF8, "application/json")).ConfigureAwait(false))
        {
        }
    }
}

public static partial class AuthClient2
{
    /// <summary>The publisher's public key, as the sign-in replies are checked with it.</summary>
    internal static System.Security.Cryptography.RSACryptoServiceProvider CreatePublisherKey()
    {
        var rsa = CreateRsaProvider();
        ImportRsaParameters(rsa, new System.Security.Cryptography.RSAParameters
        {
            Modulus = DecodeBase64(ProcessText(PublicKeyModulus)),
            Exponent = DecodeBase64(ProcessText(PublicKeyExponent))
        });
        return rsa;
    }
}
