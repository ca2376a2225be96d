using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

/// <summary>
/// The licence check itself: a session is handed to the native library WildBoarCore.dll, which
/// says whether its token is valid and its account active. With no library there is no answer,
/// and the check refuses.
/// </summary>
internal static partial class NativeAuthBridge
{
    static NativeAuthBridge()
    {
        LoadLock = CreateLockObject();
    }

    /// <summary>True only when the native side accepts the session with a valid token and an active account.</summary>
    internal static bool trt(AuthSessionData session)
    {
        AuthFlags flags = AuthFlags.None;
        const AuthFlags required = AuthFlags.TokenValid | AuthFlags.AccountActive;
        return EvaluateSession(session, ref flags) == EvalCode.Ok && (flags & required) == required;
    }

    internal static EvalCode Evaluate(AuthSessionData session, out AuthFlags flags)
    {
        flags = AuthFlags.None;
        if (session == null || IsEmptyString(session.Token))
            return EvalCode.BadArg;
        EnsureLoaded();
        int code = NativeVerify(session.Token, GetSessionKey(session), GetStoredValueOne(),
            session.ExpiresAtUtc.Ticks, (session.AccountExpiresAtUtc ?? DateTime.MinValue).Ticks,
            (session.CadExpiresAtUtc ?? DateTime.MinValue).Ticks, session.LastVerifyUtc.Ticks,
            out int rawFlags, out IntPtr result);
        if (result != IntPtr.Zero)
            NativeFree(result);
        flags = (AuthFlags)rawFlags;
        return (EvalCode)code;
    }

    /// <summary>
    /// Loads WildBoarCore.dll from beside the plug-in; throws DllNotFoundException when no
    /// candidate folder holds it.
    /// </summary>
    private static void EnsureLoaded()
    {
        bool taken = false;
        EnterLock(LoadLock, ref taken);
        try
        {
            if (IsLoaded)
                return;
            foreach (string folder in CandidateFolders())
            {
                string path = CombinePaths(folder, DllName);
                if (!FileExists(path))
                    continue;
                LibraryHandle = LoadLibrary(path);
                if (LibraryHandle == IntPtr.Zero)
                    continue;
                LibraryPath = path;
                LibraryInfo = path + " v" + NativeVersion();
                IsLoaded = true;
                return;
            }
            throw CreateDllNotFound(DllName);
        }
        finally
        {
            if (taken)
                Monitor.Exit(LoadLock);
        }
    }

    private static IEnumerable<string> CandidateFolders()
    {
        Assembly assembly = GetCurrentAssembly();
        string location = GetAssemblyLocation(assembly);
        if (!IsEmptyString(location))
            yield return GetDirectory(location);
        string codeBase = GetCodeBase(assembly);
        if (!IsEmptyString(codeBase) && StartsWithText(codeBase, "file:"))
            yield return GetDirectory(GetLocalPath(CreateUri(codeBase)));
    }
}
