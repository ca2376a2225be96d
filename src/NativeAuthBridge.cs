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

    /// <summary>The check as the gates ask it; with no library to answer, it refuses.</summary>
    internal static bool ValidateSession(AuthSessionData session)
    {
        try
        {
            return trt(session);
        }
        catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
        {
            return false;
        }
    }

    internal static bool IsSessionValid(AuthSessionData session) => ValidateSession(session);

    internal static bool TryEvaluate(AuthSessionData session, out AuthFlags flags)
    {
        flags = AuthFlags.None;
        try
        {
            return Evaluate(session, out flags) == EvalCode.Ok;
        }
        catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
        {
            return false;
        }
    }

    /// <summary>The native check of a file; 0 when the library finds it intact.</summary>
    internal static int trv(string path)
    {
        EnsureLoaded();
        return NativeCheck(path);
    }

    /// <summary>Whether the licence library accepts the key; with no library, no key passes.</summary>
    internal static bool CheckKey(string key)
    {
        try
        {
            return trv(key) == 0;
        }
        catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
        {
            return false;
        }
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

    /// <summary>The key the native library derives from a pack's secret.</summary>
    internal static byte[] DeriveKey(string secret)
    {
        EnsureLoaded();
        byte[] key = new byte[32];
        return NativeDerive(secret, key) == 0 ? key : null;
    }

    /// <summary>The data transformed under the key by the native library; null, with its code, when it refuses.</summary>
    internal static byte[] Transform(byte[] data, byte[] key, out int code)
    {
        EnsureLoaded();
        byte[] output = new byte[data.Length];
        code = key == null ? 1 : NativeTransform(data, data.Length, key, output);
        return code == 0 ? output : null;
    }

    /// <summary>Hands the bytes to the native library to keep; the handle points at them until released.</summary>
    internal static IntPtr Protect(byte[] data)
    {
        EnsureLoaded();
        IntPtr handle;
        return NativeProtect(data, data.Length, out handle) == 0 ? handle : IntPtr.Zero;
    }

    internal static void Release(IntPtr handle)
    {
        EnsureLoaded();
        NativeRelease(handle);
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
