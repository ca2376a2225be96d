internal static partial class PackUnlocker
{
    /// <summary>
    /// Maps a numeric unlock code to a result: only 1 becomes WrongPassword, and every other value,
    /// 0 included, becomes Corrupt, so this mapping never yields Ok. For example, 2 and -1 both
    /// give Corrupt.
    /// </summary>
    private static UnlockResult MapUnlockCode(int code)
    {
        if (code == 1)
            return UnlockResult.WrongPassword;
        return UnlockResult.Corrupt;
    }

    /// <summary>
    /// GetExecutingAssembly returns the assembly that contains this method, which is the assembly
    /// holding PackUnlocker.
    /// </summary>
    internal static System.Reflection.Assembly GetCurrentAssembly()
    {
        return System.Reflection.Assembly.GetExecutingAssembly();
    }

    /// <summary>
    /// Returns null when the assembly has no manifest resource with exactly this name, so callers
    /// must check before using the stream.
    /// </summary>
    internal static System.IO.Stream OpenResourceStream(System.Reflection.Assembly assembly, string resourceName)
    {
        return assembly.GetManifestResourceStream(resourceName);
    }

    internal static long GetStreamLength(System.IO.Stream stream)
    {
        return stream.Length;
    }

    /// <summary>
    /// A single Read may return fewer bytes than count, and returns 0 at end of stream, so filling
    /// a buffer needs a loop over this call.
    /// </summary>
    internal static int ReadStream(System.IO.Stream stream, byte[] buffer, int offset, int count)
    {
        return stream.Read(buffer, offset, count);
    }

    internal static System.Security.Cryptography.SHA256Managed CreateSha256Managed()
    {
        return new System.Security.Cryptography.SHA256Managed();
    }

    internal static byte[] ComputeHashBytes(System.Security.Cryptography.HashAlgorithm algorithm, byte[] data)
    {
        return algorithm.ComputeHash(data);
    }

    /// <summary>
    /// BitConverter.ToString writes uppercase hex pairs joined by hyphens. For example, bytes 0x0A,
    /// 0xFF give "0A-FF", and ReplaceText plus ToLowerText can turn that into "0aff".
    /// </summary>
    internal static string BytesToHexString(byte[] data, int start, int length)
    {
        return System.BitConverter.ToString(data, start, length);
    }

    internal static string ReplaceText(string text, string oldValue, string newValue)
    {
        return text.Replace(oldValue, newValue);
    }

    /// <summary>
    /// The invariant culture keeps the result the same whatever the current culture is.
    /// </summary>
    internal static string ToLowerText(string text)
    {
        return text.ToLowerInvariant();
    }

    internal static void DisposeResource(System.IDisposable resource)
    {
        resource.Dispose();
    }

    internal static string GetTempDirectory()
    {
        return System.IO.Path.GetTempPath();
    }

    internal static System.IO.FileInfo CreateFileInfo(string path)
    {
        return new System.IO.FileInfo(path);
    }

    /// <summary>
    /// FileSystemInfo caches its state, so Exists reflects the file as it was when the object was
    /// created or last refreshed.
    /// </summary>
    internal static bool IsFileSystemEntryPresent(System.IO.FileSystemInfo entry)
    {
        return entry.Exists;
    }

    /// <summary>
    /// FileInfo.Length throws FileNotFoundException when the file does not exist, so check
    /// IsFileSystemEntryPresent first.
    /// </summary>
    internal static long GetFileSize(System.IO.FileInfo file)
    {
        return file.Length;
    }

    internal static byte[] ReadFileBytes(string path)
    {
        return System.IO.File.ReadAllBytes(path);
    }

    internal static string GetAssemblyLocation(System.Reflection.Assembly assembly)
    {
        return assembly.Location;
    }

    internal static bool IsNullOrEmptyText(string text)
    {
        return string.IsNullOrEmpty(text);
    }

    /// <summary>
    /// Returns null for a root path such as "C:\", so results need a null check before they are
    /// combined further.
    /// </summary>
    internal static string GetParentDirectory(string path)
    {
        return System.IO.Path.GetDirectoryName(path);
    }

    internal static string GetAssemblyCodeBase(System.Reflection.Assembly assembly)
    {
        return assembly.CodeBase;
    }

    /// <summary>
    /// This StartsWith overload compares using the current culture, not ordinally.
    /// </summary>
    internal static bool StartsWithText(string text, string prefix)
    {
        return text.StartsWith(prefix);
    }

    internal static System.Uri CreateUri(string uriString)
    {
        return new System.Uri(uriString);
    }

    internal static string GetUriLocalPath(System.Uri uri)
    {
        return uri.LocalPath;
    }

    internal static string GetSpecialFolderPath(System.Environment.SpecialFolder folder)
    {
        return System.Environment.GetFolderPath(folder);
    }

    /// <summary>
    /// Path.Combine drops every earlier part when a later part is rooted. For example, combining
    /// "a", "C:\b" and "c" gives "C:\b\c".
    /// </summary>
    internal static string CombineThreePaths(string first, string second, string third)
    {
        return System.IO.Path.Combine(first, second, third);
    }

    internal static string CombineTwoPaths(string first, string second)
    {
        return System.IO.Path.Combine(first, second);
    }

    internal static bool FileExists(string path)
    {
        return System.IO.File.Exists(path);
    }

    internal static string CombineFourPaths(string first, string second, string third, string fourth)
    {
        return System.IO.Path.Combine(first, second, third, fourth);
    }

    internal static System.DllNotFoundException CreateDllNotFoundException(string message)
    {
        return new System.DllNotFoundException(message);
    }

    internal static System.Security.Cryptography.SHA256 CreateSha256()
    {
        return System.Security.Cryptography.SHA256.Create();
    }

    internal static System.Diagnostics.Process GetCurrentProcessInfo()
    {
        // The returned Process holds system resources and can be released through DisposeResource.
        return System.Diagnostics.Process.GetCurrentProcess();
    }

    internal static System.Diagnostics.ProcessModuleCollection GetProcessModules(System.Diagnostics.Process process)
    {
        return process.Modules;
    }

    /// <summary>
    /// The enumerator yields plain objects, so values from GetEnumeratorCurrent must be cast to
    /// ProcessModule before GetModuleName or GetModuleFileName.
    /// </summary>
    internal static System.Collections.IEnumerator GetCollectionEnumerator(System.Collections.ReadOnlyCollectionBase collection)
    {
        return collection.GetEnumerator();
    }

    internal static object GetEnumeratorCurrent(System.Collections.IEnumerator enumerator)
    {
        return enumerator.Current;
    }

    internal static string GetModuleName(System.Diagnostics.ProcessModule module)
    {
        return module.ModuleName;
    }

    internal static int IndexOfText(string text, string value, System.StringComparison comparison)
    {
        return text.IndexOf(value, comparison);
    }

    internal static string GetModuleFileName(System.Diagnostics.ProcessModule module)
    {
        return module.FileName;
    }

    /// <summary>
    /// MoveNext must return true before Current is read, including before the first element.
    /// </summary>
    internal static bool MoveEnumeratorNext(System.Collections.IEnumerator enumerator)
    {
        return enumerator.MoveNext();
    }

    internal static bool DirectoryExists(string path)
    {
        return System.IO.Directory.Exists(path);
    }

    /// <summary>
    /// Returns full paths of the immediate subdirectories only, not of nested ones.
    /// </summary>
    internal static string[] GetSubDirectories(string path)
    {
        return System.IO.Directory.GetDirectories(path);
    }

    /// <summary>
    /// Forwards to Unlock, whose out values overwrite the caller's variables. Using ref here means
    /// callers must pass variables that are already initialized.
    /// </summary>
    internal static UnlockResult TryUnlockPack(byte[] encryptedData, string password, ref byte[] result, ref UnlockTier unlockedTier)
    {
        return Unlock(encryptedData, password, out result, out unlockedTier);
    }

    /// <summary>
    /// Same as TryUnlockPack, but also passes back the handle that Unlock writes to warmHandle.
    /// </summary>
    internal static UnlockResult TryUnlockPackWithHandle(byte[] encryptedData, string password, ref byte[] result, ref UnlockTier unlockedTier, ref nint warmHandle)
    {
        return Unlock(encryptedData, password, out result, out unlockedTier, out warmHandle);
    }

    /// <summary>
    /// Copies length bytes from the unmanaged address into destination, starting at startIndex. The
    /// source must have at least that many readable bytes.
    /// </summary>
    internal static void CopyFromUnmanaged(nint source, byte[] destination, int startIndex, int length)
    {
        System.Runtime.InteropServices.Marshal.Copy(source, destination, startIndex, length);
    }

    /// <summary>
    /// A plain value type: a default instance has every flag false and Iterations set to 0.
    /// </summary>
    internal struct PackInfo
    {
        internal bool IsEncrypted;
        internal bool HasComputePassword;
        internal bool HasEditPassword;
        internal int Iterations;
    }

    /// <summary>
    /// Value 1 matches the code that MapUnlockCode turns into WrongPassword.
    /// </summary>
    internal enum UnlockResult
    {
        Ok = 0,
        WrongPassword = 1,
        Corrupt = 2,
    }

    /// <summary>
    /// The numeric values rise from None (0) through Compute (1) to Edit (2).
    /// </summary>
    internal enum UnlockTier
    {
        None = 0,
        Compute = 1,
        Edit = 2,
    }
}
