using System;
using System.Collections.Generic;
using System.Net.Http;

namespace WildBoar
{
    /// <summary>The account the manager window works with: the stored session and its server.</summary>
    internal static class ManagerConfig
    {
        internal static string ApiUrl => (Logger.LoadSession()?.ServerUrl is string s && s.Length > 0 ? s : Logger.ServerUrl).TrimEnd('/');

        internal static string Token => Logger.LoadSession()?.Token;

        internal static bool IsLoggedIn => AuthUi.IsSessionFresh(Logger.LoadSession());

        /// <summary>The name shown for the account; stored with the session.</summary>
        internal static string Nickname
        {
            get => Logger.LoadSession()?.Username;
            set
            {
                AuthSessionData session = Logger.LoadSession();
                if (session == null) return;
                session.Username = value;
                Logger.StoreSession(session);
            }
        }
    }

    internal static class NetUtil
    {
        internal static HttpClient CreateClient() => new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    }

    internal static class JsonHelper
    {
        /// <summary>A top-level field of a JSON object as text; "null" for a JSON null, null when absent or unreadable.</summary>
        internal static string Get(string json, string key)
        {
            Dictionary<string, object> map = MiniJson.ParseObject(json);
            if (map == null || !map.TryGetValue(key, out object value)) return null;
            return value == null ? "null" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The account's side of the licence: signing out and telling of client faults.</summary>
    internal static class LicenseChecker
    {
        internal static void Logout() => Logger.ResetSession();

        internal static void ReportClientException(string message) => Logger.Log(message);
    }

    internal static class WB_Messages
    {
        internal const string CurrentPasswordRequired = "Enter your current password.";
        internal const string PasswordsDoNotMatch = "The new passwords do not match.";
        internal const string NewPasswordSameAsCurrent = "The new password is the same as the current one.";
        internal const string PasswordTooWeak = "Use 6 to 12 characters with letters and digits.";
        internal const string UnableToChangePassword = "The password could not be changed.";
        internal const string PasswordChanged = "Your password was changed.";
    }

    internal static class ManagerStrings
    {
        internal const string UpdateTitle = "WildBoar update";

        internal static string GetDownloadedMessage(string version) => "Version " + version + " is downloaded. Close Rhino now to install it?";

        internal static string GetDownloadErr(string message) => "The update could not be downloaded: " + message;
    }
}
