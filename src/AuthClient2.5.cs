/*
 * Posts a token to a server and turns the HTTP outcome into an AuthResult. mus sends a one-entry
 * body through tis, requires status 200, reads the payload with tit and lets tiq accept or reject
 * it together with the response. Exceptions from these steps become NetworkError failures.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Runtime;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AlneVia;
using static Module1;
using WildBoar;

public static partial class AuthClient2
{
    public static async Task<AuthResult> mus(
        string token,
        string serverUrl,
        string machineId)
    {
        try
        {
            // A null token is sent as an empty string, so the body always carries its single
            // entry.
            Dictionary<string, object> body = new Dictionary<string, object> { { Module1.nkf<string>(unchecked((2773589390U + 2912556014U ^ 647480893U) + 3857271941U)), token ?? string.Empty }};
            using (var resp = await tis(serverUrl, Module1.nii<string>(unchecked((398533726U ^ 4215034962U) + 3193426758U)), body).ConfigureAwait(false))
            {
                // Any code other than 200, including other 2xx codes, fails, and the numeric code
                // is appended to the message.
                if (GetStatusCode(resp) != HttpStatusCode.OK)
                    return AuthResult.Fail(AuthStatus.NetworkError, Module1.njz<string>(unchecked(2913779489U + 847906051U + 3391405609U) ^ 1215125817U) + (int)GetStatusCode(resp) + Module1.GetMissingParenMessage<string>(unchecked(3653684192U + 2596414379U - 1013213336U) ^ 698885746U ^ 698885746U));

                var payload = await tit(resp).ConfigureAwait(false);

                // A rejected payload also reports NetworkError, even though the request itself
                // returned 200.
                if (!tiq(resp, payload))
                {
                    return AuthResult.Fail(AuthStatus.NetworkError, Module1.nkd<string>(329964138U ^ 2544210373U));
                }

                return AuthResult.Ok();
            }
        }
        catch (Exception ex)
        {
            // The exception message is appended so the failure keeps its cause.
            return AuthResult.Fail(AuthStatus.NetworkError, Module1.nki<string>(114070203U ^ 3875066234U ^ 1438323839U ^ 1424762614U ^ 1424762614U) + ex.Message);
        }
    }

    internal static HttpStatusCode GetStatusCode(HttpResponseMessage response)
    {
        return response.StatusCode;
    }
}
