/*
 * Carries the outcome of an authentication request: a status with either a token, expiry times,
 * account details and a machine list, or an error text. Instances come from the factory methods or
 * from JSON deserialization, and every field is public and mutable, so callers can change a result
 * after it is built.
 */
namespace WildBoar
{
    public sealed class AuthResult
    {
        public AuthStatus Status;
        public string Token;
        public System.DateTime ExpiresAtUtc;
        public System.Nullable<System.DateTime> AccountExpiresAtUtc;
        public string Username;
        public string ErrorMessage;
        public System.DateTime CreatedAtUtc;
        public int MaxMachines;
        public System.Collections.Generic.List<MachineInfo> Machines;
        public System.Nullable<System.DateTime> CadExpiresAtUtc;
        public string Role;
        /// <summary>
        /// Among the factories only the parameterless Ok sets IsValid; the token Ok and Fail leave
        /// it false, and FromJson takes it from the JSON.
        /// </summary>
        public bool IsValid;

        /// <summary>The same text as ErrorMessage, under the name the server replies use.</summary>
        public string Message { get => ErrorMessage; set => ErrorMessage = value; }

        /// <summary>A plain success, with nothing more to carry.</summary>
        public static WildBoar.AuthResult Ok()
        {
            return new AuthResult() { Status = AuthStatus.Ok, IsValid = true };
        }

        /// <summary>A reply whose JSON fields are named as this class's.</summary>
        public static WildBoar.AuthResult FromJson(string json)
        {
            // Malformed JSON makes Json.NET throw, and the literal null gives a null result rather
            // than an instance.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<AuthResult>(json);
        }
        /// <summary>
        /// Sets AuthStatus.Success, not the AuthStatus.Ok of the parameterless Ok;
        /// accountExpiresAtUtc defaults to null, meaning no account expiry given.
        /// </summary>
        public static WildBoar.AuthResult Ok(string token, System.DateTime expiresAtUtc, string username, System.Nullable<System.DateTime> accountExpiresAtUtc = default (System.Nullable<System.DateTime>))
        {
            WildBoar.AuthResult RETURN = default (WildBoar.AuthResult);
            RETURN = new AuthResult() {Status = AuthStatus.Success, Token = token, ExpiresAtUtc = expiresAtUtc, AccountExpiresAtUtc = accountExpiresAtUtc, Username = username};
            return RETURN;
        }
        /// <summary>
        /// Token stays null and ExpiresAtUtc and CreatedAtUtc stay at DateTime.MinValue.
        /// </summary>
        public static WildBoar.AuthResult Fail(AuthStatus status, string message)
        {
            WildBoar.AuthResult RETURN = default (WildBoar.AuthResult);
            RETURN = new AuthResult() {Status = status, ErrorMessage = message};
            return RETURN;
        }
    }
}
