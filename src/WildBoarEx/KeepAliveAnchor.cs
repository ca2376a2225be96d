namespace WildBoarEx.Runtime
{
    /// <summary>
    /// Keeps the signed-in session for the plug-in's lifetime; every WB_Component reads it before
    /// it solves.
    /// </summary>
    public static partial class KeepAliveAnchor
    {
        private static AuthSessionData _session;

        /// <summary>The session the sign-in left, or null while nobody is signed in.</summary>
        public static AuthSessionData tui()
        {
            return _session;
        }
    }
}
