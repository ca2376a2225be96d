/*
 * Sends a login request built from the given credentials and machine id to serverUrl, then turns
 * the HTTP response into an AuthResult. The response passes through a chain of checks: status
 * code, a response check, parsing into a dictionary, a non-empty token and a second token check.
 * Each check returns a failed result early, and only a response that passes all of them yields
 * AuthResult.Ok. Optional fields in a nested dictionary can replace the display name and fill two
 * expiry dates. Any exception inside the method becomes a NetworkError result, so callers receive
 * a result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using WildBoar;

public static partial class AuthClient2
{
    // ─── Login ────────────────────────────────────────────────────────────

    /// <summary>
    /// Authenticates against the server and returns an AuthResult.
    /// </summary>
    public static async Task<AuthResult> LoginAsync(
        string username, string password, string machineId, string serverUrl)
    {
        try
        {
            // Null arguments are sent as empty strings, so the body always carries four entries.
            // The fourth value comes from Logger.tuh() at call time.
            var body = new Dictionary<string, object>
            {
                { Module1.njv<string>(unchecked(479029492u + 1536411409u)), username ?? string.Empty },
                { Module1.njo<string>(unchecked(4122577581u - 181618401u) ^ 548326336u ^ 548326336u), password ?? string.Empty },
                { Module1.GetErrorText<string>(unchecked(235120522u - 1393616771u) ^ 3830612551u ^ 3830612551u), machineId ?? string.Empty },
                { Module1.nil<string>(unchecked(4154103079u + 1231770795u - 4180194377u)), Logger.tuh() }
            };

            // The response is disposed when this block ends, including on every early return
            // below. ConfigureAwait(false) lets the continuations run off the caller's
            // synchronization context.
            using (var response = await tis(serverUrl,
                       Module1.ResolveLaunchText<string>(unchecked(3155609191u + 2237170785u) ^ 3708579315u ^ 3708579315u),
                       body).ConfigureAwait(false))
            {
                var respStr = await tit(response).ConfigureAwait(false);

                // Any status other than 200 goes to tiv together with the numeric code and the
                // body text. So a 201 or 204 also ends up as a failure here.
                if (response.StatusCode != HttpStatusCode.OK)
                    return tiv((int)response.StatusCode, respStr);

                if (!tiq(response, respStr))
                    return AuthResult.Fail(AuthStatus.ServerError,
                        Module1.nio<string>(unchecked(1761765034u - 1532034625u)));

                // A null from tiy is treated as a body that could not be used, giving ServerError.
                var dict = tiy(respStr);
                if (dict == null)
                    return AuthResult.Fail(AuthStatus.ServerError,
                        Module1.nif<string>(unchecked(944463668u - 3589974573u + 968089321u) ^ 2141343776u ^ 1129297186u ^ 1129297186u));

                var token = tiz(dict, Module1.nin<string>(unchecked(4259430214u + 2641042746u) ^ 1035566727u ^ 1035566727u));
                // A missing or empty token is reported as NetworkError rather than ServerError,
                // and so is a token that tir rejects.
                if (string.IsNullOrEmpty(token))
                    return AuthResult.Fail(AuthStatus.NetworkError,
                        Module1.nkf<string>(unchecked(2075996333u + 4015663549u) ^ 2998365431u ^ 2317588543u));

                if (tir(token))
                    return AuthResult.Fail(AuthStatus.NetworkError,
                        Module1.ResolveSeparatorText<string>(unchecked(503405005u + 3949990128u - 1069146500u) ^ 530505923u));

                // This top-level expiry is read without the presence and null checks used for the
                // nested dates below.
                var expAt = tjc(dict, Module1.ResolveText<string>(unchecked(2467396919u + 2205005904u) ^ 3289860906u));

                // The display name falls back to username, which can still be null here because
                // only the request body applied the ?? fallback.
                var disp = username;
                DateTime? userExpAt = null;
                DateTime? cadAt = null;

                // The nested value is only used if it is a Dictionary<string, object>. Any other
                // type leaves the defaults in place.
                if (dict.TryGetValue(Module1.nka<string>(869733982u ^ 1882784161u), out var detailsObj))
                {
                    var details = detailsObj as Dictionary<string, object>;
                    if (details != null)
                    {
                        var name = tiz(details, Module1.nkg<string>(unchecked(402119597u - 1893429623u - 696350006u)));
                        if (!string.IsNullOrEmpty(name))
                            disp = name;

                        // The value must be present and non-null before tjc reads it. A result of
                        // DateTime.MinValue counts as absent, so userExpAt stays null.
                        if (details.ContainsKey(Module1.nij<string>(unchecked(2529263510u + 2947663973u - 2207205114u) ^ 1665937047u ^ 1665937047u))
                            && details[Module1.njf<string>(unchecked(3451694505u - 2525889045u - 2716011737u + 4167779325u))] != null)
                        {
                            var e = tjc(details, Module1.njs<string>(1807819841u ^ 1661288769u));
                            if (e > DateTime.MinValue)
                                userExpAt = e;
                        }

                        // This uses the same presence, null and MinValue rules, and the result
                        // feeds CadExpiresAtUtc.
                        if (details.ContainsKey(Module1.niv<string>(unchecked((1571652315u ^ 703396478u) - 2175864624u)))
                            && details[Module1.nkf<string>(unchecked(1458841147u - 2086003923u))] != null)
                        {
                            var c = tjc(details, Module1.ResolveLaunchText<string>(unchecked(1371903243u + 2956578801u - 3331273997u) ^ 884540704u ^ 884540704u));
                            if (c > DateTime.MinValue)
                                cadAt = c;
                        }
                    }
                }

                var result = AuthResult.Ok(token, expAt, disp, userExpAt);
                // CadExpiresAtUtc is assigned on the result after it is constructed, so it stays
                // null unless a valid date was found.
                result.CadExpiresAtUtc = cadAt;
                return result;
            }
        }
        catch (Exception ex)
        {
            // The exception message is appended to a fixed prefix text to form the failure
            // message.
            return AuthResult.Fail(AuthStatus.NetworkError,
                Module1.nki<string>(unchecked((4153756590u - 1567749573u ^ 1336256758u) - 536323425u) ^ 603810872u ^ 603810872u)
                + ex.Message);
        }
    }
}
