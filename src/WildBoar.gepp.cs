/*
 * Declares the interop surface for a native library: the AuthFlags and EvalCode enums that session
 * evaluation reports, P/Invoke entries bound by export ordinal in WildBoarCore.dll, and static
 * wrappers over reflection, embedded resources, SHA-256, file paths and marshalling. Loading state
 * is held in IsLoaded, LibraryPath, LibraryHandle and LibraryInfo beside a LoadLock object. The
 * path wrappers cover the assembly's location or code base, the temp folder, special folders and
 * file checks, plus a factory for DllNotFoundException. AuthPostStateMachine carries small helpers
 * for reading an HTTP response status and comparing strings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using WildBoar;

public static partial class AuthClient2
{
    private partial struct AuthPostStateMachine
    {
        /// <summary>
        /// Returns the raw status code; what each code means is decided by the caller.
        /// </summary>
        internal static HttpStatusCode GetStatusCode(HttpResponseMessage a)
        {
            return a.StatusCode;
        }

        internal static bool IsNullOrEmptyText(string a)
        {
            return string.IsNullOrEmpty(a);
        }

        internal static bool AreEqual(string a, string b)
        {
            return a == b;
        }

        internal static void DisposeResource(IDisposable a)
        {
            a.Dispose();
        }
    }
}

internal static partial class NativeAuthBridge
{
    /// <summary>
    /// Each member is a distinct power of two so they combine; TokenValid | AccountActive is 3, and
    /// (flags &amp; KickFresh) != 0 tests one bit.
    /// </summary>
    [Flags]
    internal enum AuthFlags : int
    {

        None = 0,

        TokenValid = 1,

        AccountActive = 2,

        KickFresh = 4,

        OfflineGrace = 8
    }

    /// <summary>
    /// Failure codes start at 10, leaving Ok as the only zero value.
    /// </summary>
    internal enum EvalCode : int
    {

        Ok = 0,

        Tampered = 10,

        ClockRollback = 11,

        FutureStamp = 12,

        Error = 13,

        BadArg = 14
    }

    /// <summary>
    /// The DllImport attributes repeat the literal rather than using this constant, so renaming the
    /// library means changing both.
    /// </summary>
    private const string DllName = "WildBoarCore.dll";

    private static bool IsLoaded;

    private static string LibraryPath;

    /// <summary>
    /// Declared readonly, so it can be assigned only in a static initializer or the static
    /// constructor.
    /// </summary>
    private static readonly object LoadLock;

    /// <summary>
    /// Stays IntPtr.Zero until a handle from LoadLibrary is stored.
    /// </summary>
    private static IntPtr LibraryHandle;

    private static string LibraryInfo;

    /// <summary>
    /// Bound by export ordinal ("#13") rather than by name, so the native export table must keep
    /// that ordinal; p8 receives a raw pointer that the marshaller does not free.
    /// </summary>
    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#13")]
    private static extern int NativeVerify([MarshalAs(UnmanagedType.LPWStr)] string p0, [MarshalAs(UnmanagedType.LPWStr)] string p1, [MarshalAs(UnmanagedType.LPWStr)] string p2, long p3, long p4, long p5, long p6, out int p7, out IntPtr p8);

    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#14")]
    private static extern int NativeGetResult(IntPtr p0, out int p1);

    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#15")]
    private static extern void NativeFree(IntPtr p0);

    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#16")]
    private static extern int NativeCheck([MarshalAs(UnmanagedType.LPWStr)] string p0);

    /// <summary>
    /// The StringBuilder is marshalled as a writable wide-character buffer, so its capacity, set
    /// through CreateStringBuilder, must hold everything the native side writes.
    /// </summary>
    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#17")]
    private static extern int NativeQuery([MarshalAs(UnmanagedType.LPWStr)] string p0, [MarshalAs(UnmanagedType.LPWStr)] string p1, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder p2);

    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#18")]
    private static extern int NativeLoadBlob([MarshalAs(UnmanagedType.LPWStr)] string p0, out IntPtr p1, out int p2);

    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#19")]
    private static extern int NativeProtect([MarshalAs(UnmanagedType.LPArray)] byte[] p0, int p1, out IntPtr p2);

    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#20")]
    private static extern int NativeVersion();

    /// <summary>
    /// [Out] copies the array back after the call, so the native side fills a buffer the caller has
    /// already sized.
    /// </summary>
    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#21")]
    private static extern int NativeDerive([MarshalAs(UnmanagedType.LPWStr)] string p0, [Out] byte[] p1);

    /// <summary>
    /// The [In] arrays are only copied into the call; only p3 comes back.
    /// </summary>
    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#22")]
    private static extern int NativeTransform([In] byte[] p0, int p1, [In] byte[] p2, [Out] byte[] p3);

    [DllImport("WildBoarCore.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "#10")]
    private static extern void NativeRelease(IntPtr p0);

    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error report why loading failed when IntPtr.Zero is
    /// returned.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", SetLastError = true)]
    private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPWStr)] string p0);

    /// <summary>
    /// Offsets and count are in bytes, not elements.
    /// </summary>
    internal static void CopyBytes(Array a, int b, Array c, int d, int e)
    {
        Buffer.BlockCopy(a, b, c, d, e);
    }

    internal static Assembly GetCurrentAssembly()
    {
        return Assembly.GetExecutingAssembly();
    }

    /// <summary>
    /// Yields null when no embedded resource has that name.
    /// </summary>
    internal static Stream OpenResourceStream(Assembly a, string b)
    {
        return a.GetManifestResourceStream(b);
    }

    internal static long GetStreamLength(Stream a)
    {
        return a.Length;
    }

    /// <summary>
    /// A single Read may return fewer bytes than asked, so a full read must loop until the total
    /// reaches the length or 0 is returned.
    /// </summary>
    internal static int ReadStream(Stream a, byte[] b, int c, int d)
    {
        return a.Read(b, c, d);
    }

    internal static SHA256Managed CreateSha256()
    {
        return new SHA256Managed();
    }

    internal static byte[] ComputeHash(HashAlgorithm a, byte[] b)
    {
        return a.ComputeHash(b);
    }

    /// <summary>
    /// BitConverter gives uppercase pairs joined by dashes; ReplaceText and ToLowerText can turn
    /// {0xAB,0xCD} from "AB-CD" into "ABCD" and then "abcd".
    /// </summary>
    internal static string ToHexString(byte[] a, int b, int c)
    {
        return BitConverter.ToString(a, b, c);
    }

    internal static string ReplaceText(string a, string b, string c)
    {
        return a.Replace(b, c);
    }

    internal static string ToLowerText(string a)
    {
        return a.ToLowerInvariant();
    }

    internal static void DisposeResource(IDisposable a)
    {
        a.Dispose();
    }

    internal static string GetTempFolder()
    {
        return Path.GetTempPath();
    }

    internal static FileInfo CreateFileInfo(string a)
    {
        return new FileInfo(a);
    }

    /// <summary>
    /// Exists reflects the file system when the FileInfo was created or last refreshed, not the
    /// moment of the call.
    /// </summary>
    internal static bool CheckExists(FileSystemInfo a)
    {
        return a.Exists;
    }

    internal static long GetFileLength(FileInfo a)
    {
        return a.Length;
    }

    internal static byte[] ReadAllFileBytes(string a)
    {
        return File.ReadAllBytes(a);
    }

    internal static object CreateLockObject()
    {
        return new object();
    }

    /// <summary>
    /// Location is empty for assemblies loaded from bytes; GetCodeBase gives a file URI instead,
    /// which CreateUri and GetLocalPath turn into a plain path.
    /// </summary>
    internal static string GetAssemblyLocation(Assembly a)
    {
        return a.Location;
    }

    internal static bool IsEmptyString(string a)
    {
        return string.IsNullOrEmpty(a);
    }

    internal static string GetDirectory(string a)
    {
        return Path.GetDirectoryName(a);
    }

    internal static string GetCodeBase(Assembly a)
    {
        return a.CodeBase;
    }

    /// <summary>
    /// StartsWith(string) uses the current culture's comparison.
    /// </summary>
    internal static bool StartsWithText(string a, string b)
    {
        return a.StartsWith(b);
    }

    internal static Uri CreateUri(string a)
    {
        return new Uri(a);
    }

    internal static string GetLocalPath(Uri a)
    {
        return a.LocalPath;
    }

    internal static string GetSpecialFolder(Environment.SpecialFolder a)
    {
        return Environment.GetFolderPath(a);
    }

    internal static string CombineThreePaths(string a, string b, string c)
    {
        return Path.Combine(a, b, c);
    }

    internal static string CombinePaths(string a, string b)
    {
        return Path.Combine(a, b);
    }

    internal static bool FileExists(string a)
    {
        return File.Exists(a);
    }

    internal static string CombineFourPaths(string a, string b, string c, string d)
    {
        return Path.Combine(a, b, c, d);
    }

    internal static DllNotFoundException CreateDllNotFound(string a)
    {
        return new DllNotFoundException(a);
    }

    internal static string GetSessionKey(AuthSessionData a)
    {
        return Logger.ComputeSessionKey(a);
    }

    internal static void EnterLock(object a, ref bool b)
    {
        Monitor.Enter(a, ref b);
    }

    internal static bool AreEqualText(string a, string b)
    {
        return a == b;
    }

    internal static string GetStoredValueOne()
    {
        return Logger.StoredValueOne;
    }

    /// <summary>
    /// The ref is forwarded as out, so b is always overwritten by Evaluate.
    /// </summary>
    internal static EvalCode EvaluateSession(AuthSessionData a, ref AuthFlags b)
    {
        return Evaluate(a, out b);
    }

    internal static string GetStoredValueTwo()
    {
        return Logger.StoredValueTwo;
    }

    /// <summary>
    /// Succeeds without error if the directory already exists and returns its info.
    /// </summary>
    internal static DirectoryInfo CreateDirectoryInfo(string a)
    {
        return Directory.CreateDirectory(a);
    }

    internal static StringBuilder CreateStringBuilder(int a)
    {
        return new StringBuilder(a);
    }

    /// <summary>
    /// Copies d bytes from native memory into b starting at offset c; b must have room for c + d
    /// bytes.
    /// </summary>
    internal static void CopyFromPointer(IntPtr a, byte[] b, int c, int d)
    {
        Marshal.Copy(a, b, c, d);
    }

    /// <summary>
    /// Reads UTF-16 characters up to the first null terminator.
    /// </summary>
    internal static string ReadUnicodeString(IntPtr a)
    {
        return Marshal.PtrToStringUni(a);
    }
}
