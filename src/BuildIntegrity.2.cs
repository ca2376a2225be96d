/// <summary>The integrity check at load: it records the state it finds and never stops the plug-in.</summary>
public static partial class BuildIntegrity
{
    /// <summary>
    /// The plug-in's file as the native library judges it: Valid when intact, Tampered when not,
    /// DevBuild when there is no file to judge, Unknown when no library can answer.
    /// </summary>
    private static State thl()
    {
        string location = GetAssemblyLocation(GetAssembly(GetTypeFromHandle(typeof(BuildIntegrity).TypeHandle)));
        if (IsNullOrEmptyText(location) || !FileExists(location))
            return State.DevBuild;
        try
        {
            return ComputeChecksum(location) == 0 ? State.Valid : State.Tampered;
        }
        catch (System.Exception ex) when (ex is System.DllNotFoundException || ex is System.EntryPointNotFoundException)
        {
            return State.Unknown;
        }
    }

    public static void Verify()
    {
        cachedState = GetState();
        LogMessage("BuildIntegrity: " + cachedState);
    }
}
