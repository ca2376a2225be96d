public static partial class BuildIntegrity
{
    /// <summary>
    /// cachedState starts at Unknown, the enum's default, so IsVerified reads false until something
    /// assigns it.
    /// </summary>
    public enum State { Unknown, DevBuild, Valid, Tampered }
    static State cachedState;
    public static BuildIntegrity.State CurrentState => cachedState;
    public static bool IsVerified => cachedState == State.Valid;
    /// <summary>
    /// Gets its result from thl rather than reading cachedState.
    /// </summary>
    internal static BuildIntegrity.State GetState()
    {
        return thl();
    }
    internal static System.Type GetTypeFromHandle(System.RuntimeTypeHandle handle)
    {
        return System.Type.GetTypeFromHandle(handle);
    }
    internal static System.Reflection.Assembly GetAssembly(System.Type type)
    {
        return type.Assembly;
    }
    /// <summary>
    /// Location is an empty string for an assembly loaded from bytes, which IsNullOrEmptyText can
    /// catch before FileExists is tried.
    /// </summary>
    internal static string GetAssemblyLocation(System.Reflection.Assembly assembly)
    {
        return assembly.Location;
    }
    internal static bool IsNullOrEmptyText(string text)
    {
        return string.IsNullOrEmpty(text);
    }
    internal static bool FileExists(string path)
    {
        return System.IO.File.Exists(path);
    }
    /// <summary>
    /// Returns the int from NativeAuthBridge.trv for the path unchanged.
    /// </summary>
    internal static int ComputeChecksum(string path)
    {
        return NativeAuthBridge.trv(path);
    }
    internal static void LogMessage(string message)
    {
        WildBoar.DiagnosticLog.Write(message);
    }
}
