using System;

namespace WildBoarEx.Runtime
{
    /// <summary>
    /// Keeps the signed-in session for the plug-in's lifetime; every WB_Component reads it before
    /// it solves.
    /// </summary>
    public static partial class KeepAliveAnchor
    {
        /// <summary>Raised when the stored session is forgotten.</summary>
        public static event Action OnSessionCleared;

        /// <summary>The session the last sign-in left, or null while nobody is signed in.</summary>
        public static AuthSessionData tui()
        {
            return Logger.LoadSession();
        }

        internal static void RaiseSessionCleared() => OnSessionCleared?.Invoke();
    }
}
