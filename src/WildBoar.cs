/*
 * Thin static wrappers for a Grasshopper canvas validator, a login dialog and a heartbeat route
 * each call out of the main logic: native session checks, WinForms dialogs, locking,
 * component-server queries and string helpers. CanvasAuthValidator keeps a static map from
 * component GUIDs to booleans, a lock object and a last-refresh time, so every instance shares
 * them. AuthRequest sends its server, token and machine ID to AuthClient2.VerifyAsync and branches
 * on the returned status. An Ok result is stored, a network error is only logged, and any other
 * status resets the stored session. AuthHeartbeat holds a ten-minute timer and an integer busy
 * flag swapped atomically.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using AlneVia;
using WildBoar;

public partial class CanvasAuthValidator : IGH_CanvasValidator
{
    /// <summary>
    /// Fixed at five minutes and static, so the same span applies to every validator instance.
    /// </summary>
    private static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Dictionary is not thread-safe on its own, so concurrent readers and writers need CacheLock
    /// held around every access.
    /// </summary>
    private static readonly Dictionary<Guid, bool> GuidCache = new Dictionary<Guid, bool>();

    /// <summary>
    /// Built through CreateLock, which returns a plain object whose only role is to be a Monitor
    /// target for EnterLock and ExitLock.
    /// </summary>
    private static readonly object CacheLock = CreateLock();

    /// <summary>
    /// Defaults to DateTime.MinValue until first assigned, so any age computed from it starts out
    /// very large.
    /// </summary>
    private static DateTime LastRefresh;

    /// <summary>
    /// An instance field, unlike the cache, so each validator keeps its own canvas reference.
    /// </summary>
    private GH_Canvas canvas;

    /// <summary>
    /// Native validation of the session, as distinct from IsSessionCurrent below, which asks AuthUi
    /// whether the session is fresh.
    /// </summary>
    internal static bool IsSessionValid(AuthSessionData a)
    {
        return NativeAuthBridge.ValidateSession(a);
    }

    internal static bool IsSessionCurrent(AuthSessionData a)
    {
        return AuthUi.IsSessionFresh(a);
    }

    internal static bool PromptLogin(IWin32Window a)
    {
        return AuthUi.EnsureLogin(a);
    }

    /// <summary>
    /// Monitor.Enter sets b to true only once the lock is really taken, so a caller should call
    /// ExitLock only when b is true; exiting a lock not held throws SynchronizationLockException.
    /// </summary>
    internal static void EnterLock(object a, ref bool b)
    {
        Monitor.Enter(a, ref b);
    }

    internal static void ExitLock(object a)
    {
        Monitor.Exit(a);
    }

    internal static GH_ComponentServer GetComponentServer()
    {
        return Instances.ComponentServer;
    }

    internal static IList<IGH_ObjectProxy> GetObjectProxies(GH_ComponentServer a)
    {
        return a.ObjectProxies;
    }

    internal static Guid GetProxyGuid(IGH_ObjectProxy a)
    {
        return a.Guid;
    }

    internal static IGH_InstanceDescription GetProxyDescription(IGH_ObjectProxy a)
    {
        return a.Desc;
    }

    internal static string GetCategory(IGH_InstanceDescription a)
    {
        return a.Category;
    }

    /// <summary>
    /// The caller picks the comparison; with OrdinalIgnoreCase, "Params" equals "params", while
    /// Ordinal treats them as different.
    /// </summary>
    internal static bool EqualsWithComparison(string a, string b, StringComparison c)
    {
        return string.Equals(a, b, c);
    }

    /// <summary>
    /// Lets a caller step a non-generic enumerator by hand; if the enumerator is IDisposable, pair
    /// it with DisposeItem afterwards.
    /// </summary>
    internal static bool MoveNextItem(IEnumerator a)
    {
        return a.MoveNext();
    }

    internal static void DisposeItem(IDisposable a)
    {
        a.Dispose();
    }

    internal static object CreateLock()
    {
        return new object();
    }
}

public static partial class AuthUi
{
    /// <summary>
    /// Blocks the calling thread until the user dismisses the box and returns the button clicked.
    /// </summary>
    internal static DialogResult ShowMessage(string a, string b, MessageBoxButtons c, MessageBoxIcon d)
    {
        return MessageBox.Show(a, b, c, d);
    }

    internal static bool IsSessionValid(AuthSessionData a)
    {
        return NativeAuthBridge.ValidateSession(a);
    }

    internal static bool IsSessionCurrent(AuthSessionData a)
    {
        return IsSessionFresh(a);
    }

    internal static LoginForm CreateLoginForm(string a, string b)
    {
        return new LoginForm(a, b);
    }

    internal static DialogResult ShowFormDialog(Form a)
    {
        return a.ShowDialog();
    }

    /// <summary>
    /// The owned overload keeps the dialog above the given window and centred on it.
    /// </summary>
    internal static DialogResult ShowFormDialogOwned(Form a, IWin32Window b)
    {
        return a.ShowDialog(b);
    }

    internal static AuthSessionData GetLoginResult(LoginForm a)
    {
        return a.Result;
    }

    internal static void SaveSession(AuthSessionData a)
    {
        Logger.StoreSession(a);
    }

    internal static void DisposeResource(IDisposable a)
    {
        a.Dispose();
    }

    /// <summary>
    /// The ref is passed on as out, so b is overwritten even when evaluation reports failure.
    /// </summary>
    internal static bool TryGetAuthFlags(AuthSessionData a, ref NativeAuthBridge.AuthFlags b)
    {
        return NativeAuthBridge.TryEvaluate(a, out b);
    }

    internal static bool IsBlank(string a)
    {
        return string.IsNullOrWhiteSpace(a);
    }

    internal static void SaveResult(string a, AuthResult b)
    {
        StoreResult(a, b);
    }

    internal static string LoadToken()
    {
        return Logger.ReadToken();
    }

    internal static AuthResult CreateFailure(AuthStatus a, string b)
    {
        return AuthResult.Fail(a, b);
    }

    /// <summary>
    /// Value inequality of strings; null compared with "" counts as different.
    /// </summary>
    internal static bool AreDifferent(string a, string b)
    {
        return a != b;
    }

    internal static bool IsEmptyText(string a)
    {
        return string.IsNullOrEmpty(a);
    }

    private static AuthRequest CreateRequest()
    {
        return new AuthRequest();
    }

    /// <summary>
    /// Task.Run with a Func&lt;Task&gt; unwraps the inner task, so the result completes only when
    /// the async delegate finishes, not when it first yields.
    /// </summary>
    internal static Task RunInBackground(Func<Task> a)
    {
        return Task.Run(a);
    }

    private sealed partial class AuthRequest
    {
        /// <summary>
        /// Server address handed to VerifyAsync together with token and machineId.
        /// </summary>
        public string server;

        public string token;

        public string machineId;

        /// <summary>
        /// Any exception raised inside the try is caught and logged, so the returned task does not
        /// fault from verification errors.
        /// </summary>
        internal async Task SendAuthRequest()
        {
            try
            {
                // ConfigureAwait(false) lets the rest run on a thread-pool thread, so code after
                // this await must not touch WinForms controls directly.
                AuthResult result = await AuthClient2.VerifyAsync(server, token, machineId).ConfigureAwait(false);
                if (result.Status == AuthStatus.Ok)
                {
                    AuthUi.StoreResult(token, result);
                    Logger.Log("");
                }
                else if (result.Status != AuthStatus.NetworkError)
                {
                    // A definite rejection clears the stored session, while the network-error
                    // branch below keeps it, so an outage alone does not sign the user out.
                    Logger.ResetSession();
                    Logger.Log(ConcatLines(new string[] { "", result.Status.ToString(), "", result.ErrorMessage, "" }));
                }
                else
                {
                    Logger.Log(ConcatFour("", result.Status.ToString(), "", result.ErrorMessage));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ConcatTwo("", DescribeError(ex)));
            }
        }

        /// <summary>
        /// string.Concat treats null elements as empty, so a null ErrorMessage adds nothing instead
        /// of throwing.
        /// </summary>
        internal static string ConcatLines(string[] a)
        {
            return string.Concat(a);
        }

        internal static string ConcatFour(string a, string b, string c, string d)
        {
            return a + b + c + d;
        }
    }
}

public static class AuthHeartbeat
{
    /// <summary>
    /// Ten minutes is the timer period.
    /// </summary>
    private static readonly TimeSpan Interval = TimeSpan.FromMinutes(10);

    private static System.Threading.Timer HeartbeatTimer;

    /// <summary>
    /// An int rather than a bool so Interlocked.Exchange can swap it atomically; exchanging in 1
    /// returns 0 to the first caller and 1 to any overlapping one.
    /// </summary>
    private static int BusyFlag;

    private static bool StateFlag;

    /// <summary>
    /// The callback first fires after c, then every d; the timer must stay referenced, for example
    /// in HeartbeatTimer, or it can be collected and stop firing.
    /// </summary>
    internal static System.Threading.Timer CreateTimer(TimerCallback a, object b, TimeSpan c, TimeSpan d)
    {
        return new System.Threading.Timer(a, b, c, d);
    }

    internal static int ExchangeInt(ref int a, int b)
    {
        return Interlocked.Exchange(ref a, b);
    }

    internal static bool IsSessionValid(AuthSessionData a)
    {
        return NativeAuthBridge.ValidateSession(a);
    }

    internal static bool IsBlank(string a)
    {
        return string.IsNullOrWhiteSpace(a);
    }

    internal static void SaveResult(string a, AuthResult b)
    {
        AuthUi.StoreResult(a, b);
    }

    internal static void ResetState()
    {
        Logger.ResetSession();
    }

    internal static string JoinParts(string[] a)
    {
        return string.Concat(a);
    }
}
