/*
 * Validates a token by posting it as JSON to the server's auth endpoint and turning the reply into
 * an AuthResult. The public method hands off to the private sender, which reports failures as an
 * invalid result instead of throwing.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WildBoar;

/// <summary>
/// AuthClient2 — sunucu ile token doğrulama.
/// </summary>
public static partial class AuthClient2
{
    /// <summary>
    /// Token'ı sunucu üzerinden doğrular.
    /// </summary>
    public static async Task<AuthResult> AuthenticateWithServerAsync(string serverUrl, string token)
    {
        return await SendAuthRequestAsync(serverUrl, token).ConfigureAwait(false);
    }

    private static async Task<AuthResult> SendAuthRequestAsync(string serverUrl, string token)
    {
        // Timeouts, network errors and any exception from FromJson end in the catch, giving
        // IsValid false with the exception's message.
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            // Trailing slashes are trimmed so a base URL ending in '/' still gets a single slash
            // before api/auth; the body is {"token": ...} because the anonymous member takes the
            // parameter's name.
            var r = await http.PostAsync(serverUrl.TrimEnd('/') + "/api/auth",
                new StringContent(JsonConvert.SerializeObject(new { token }),
                    Encoding.UTF8, "application/json")).ConfigureAwait(false);
            // A 401 reply, for example, gives Message "HTTP 401" and the body is never read.
            if (!r.IsSuccessStatusCode)
                return new AuthResult { IsValid = false, Message = $"HTTP {(int)r.StatusCode}" };
            var b = await r.Content.ReadAsStringAsync().ConfigureAwait(false);
            return AuthResult.FromJson(b);
        }
        catch (Exception ex) { return new AuthResult { IsValid = false, Message = ex.Message }; }
    }
}
