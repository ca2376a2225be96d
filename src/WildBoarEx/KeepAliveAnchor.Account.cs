using System;

namespace WildBoarEx.Runtime
{
    public static partial class KeepAliveAnchor
    {
        /// <summary>The sign-in server in use: the setting's, else the built-in one.</summary>
        public static string ServerUrl => Logger.ServerUrl;

        public static string DefaultServerUrl => Logger.DefaultServerUrl;

        public static AuthSessionData GetSession() => Logger.LoadSession();

        public static string GetClientId() => Logger.GetCachedMachineId();

        public static void Debug(string message) => Logger.Log(message);

        /// <summary>Records that the stored session was just confirmed.</summary>
        public static void Touch()
        {
            AuthSessionData session = Logger.LoadSession();
            if (session == null) return;
            session.LastVerifyUtc = DateTime.UtcNow;
            Logger.StoreSession(session);
        }
    }
}
