using System;
using Grasshopper;

namespace WildBoar
{
    /// <summary>The login gate for commands that return nothing: the command stops unless the gate passes.</summary>
    public static class LoginGatePriority
    {
        public static void AuthAnchor()
        {
            if (!MgmtAuthGuard.RequireAuth())
                throw new UnauthorizedAccessException("Login required");
        }
    }

    /// <summary>The canvas toolbar's entry: it asks for a sign-in.</summary>
    public static class CanvasCapsule
    {
        public static void ShowLogin()
        {
            global::AuthUi.tog(Instances.DocumentEditor);
        }
    }
}
