using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

/// <summary>The steps the integrity check is written in; most are NativeAuthBridge's own.</summary>
internal static partial class HashHelper
{
    /// <summary>There is something to verify only once the native library is loaded.</summary>
    internal static bool ReadGuardFlag() => FindProcessModulePath() != null;

    internal static Assembly GetCurrentAssembly() => NativeAuthBridge.GetCurrentAssembly();

    internal static Stream OpenManifestResource(Assembly a, string b) => NativeAuthBridge.OpenResourceStream(a, b);

    internal static long GetStreamLength(Stream a) => NativeAuthBridge.GetStreamLength(a);

    internal static int ReadStream(Stream a, byte[] b, int c, int d) => NativeAuthBridge.ReadStream(a, b, c, d);

    internal static SHA256 CreateSha256() => NativeAuthBridge.CreateSha256();

    internal static byte[] ComputeHashBytes(HashAlgorithm a, byte[] b) => NativeAuthBridge.ComputeHash(a, b);

    internal static void DisposeResource(IDisposable a) => NativeAuthBridge.DisposeResource(a);

    internal static byte[] ReadFileBytes(string a) => NativeAuthBridge.ReadAllFileBytes(a);

    /// <summary>Where the loaded native library's file is; null while it is not loaded.</summary>
    internal static string FindProcessModulePath()
    {
        foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
            if (string.Equals(module.ModuleName, "WildBoarCore.dll", StringComparison.OrdinalIgnoreCase))
                return module.FileName;
        return null;
    }

    internal static Random CreateRandom() => new Random();

    internal static int NextInRange(Random a, int b, int c) => a.Next(b, c);
}
