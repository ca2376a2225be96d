using System;
using System.Windows.Forms;
using AlneVia;
using WildBoar;
using WildBoarEx.Runtime;

public static partial class AuthUi
{
    /// <summary>
    /// The login gate: a fresh stored session that the licence library accepts passes, and is
    /// checked again with the server in the background; otherwise the sign-in form is shown.
    /// </summary>
    public static bool tog(IWin32Window owner)
    {
        AuthSessionData session = KeepAliveAnchor.tui();
        if (IsSessionCurrent(session) && IsSessionValid(session))
        {
            AuthRequest request = CreateRequest();
            request.server = string.IsNullOrEmpty(session.ServerUrl) ? Logger.ServerUrl : session.ServerUrl;
            request.token = session.Token;
            request.machineId = Logger.GetAppToken();
            RunInBackground(request.SendAuthRequest);
            return true;
        }
        return EnsureLogin(owner);
    }

    /// <summary>Shows the sign-in form; a session it returns is stored, and passes if the licence library accepts it.</summary>
    internal static bool EnsureLogin(IWin32Window owner)
    {
        LoginForm form = CreateLoginForm(KeepAliveAnchor.tui()?.Username, Logger.ServerUrl);
        try
        {
            DialogResult answer = owner == null ? ShowFormDialog(form) : ShowFormDialogOwned(form, owner);
            AuthSessionData result = GetLoginResult(form);
            if (answer != DialogResult.OK || result == null)
                return false;
            SaveSession(result);
            return IsSessionValid(result);
        }
        finally
        {
            DisposeResource(form);
        }
    }

    /// <summary>Tells that the session has ended and offers a new sign-in; true when one succeeded.</summary>
    internal static bool ShowSessionLostDialog(IWin32Window owner)
    {
        if (ShowMessage("The session has ended. Sign in again?", "WildBoar", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            return false;
        return EnsureLogin(owner);
    }

    internal static bool IsSessionFresh(AuthSessionData a)
    {
        return a != null && !IsBlank(a.Token) && a.ExpiresAtUtc > DateTime.UtcNow;
    }

    /// <summary>A verified token's answer renews the stored session it belongs to.</summary>
    internal static void StoreResult(string token, AuthResult result)
    {
        AuthSessionData session = KeepAliveAnchor.tui();
        if (session == null || AreDifferent(session.Token, token))
            return;
        if (result.ExpiresAtUtc > session.ExpiresAtUtc)
            session.ExpiresAtUtc = result.ExpiresAtUtc;
        session.AccountExpiresAtUtc = result.AccountExpiresAtUtc ?? session.AccountExpiresAtUtc;
        session.LastVerifyUtc = DateTime.UtcNow;
        SaveSession(session);
    }

    private sealed partial class AuthRequest
    {
        internal static string ConcatTwo(string a, string b)
        {
            return a + b;
        }

        internal static string DescribeError(Exception ex)
        {
            return ex.GetType().Name + ": " + ex.Message;
        }
    }
}
