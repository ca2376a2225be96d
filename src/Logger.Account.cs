/// <summary>What the account tab asks of the sign-in's bookkeeping.</summary>
internal static partial class Logger
{
    /// <summary>The server a session without its own address goes to.</summary>
    internal static string tts => ServerUrl;

    internal static void tus(string message) => Log(message);

    /// <summary>The stored session.</summary>
    internal static AuthSessionData tui() => LoadSession();

    internal static AuthSessionData GetSession() => LoadSession();

    internal static AuthSessionData TryLoadCachedSession() => LoadSession();

    /// <summary>Forgets the stored session.</summary>
    internal static void tum() => ResetSession();

    /// <summary>This computer's id, as sign-ins send it.</summary>
    internal static string tug() => GetCachedMachineId();

    internal static string GetCachedMachineId() => GetAppToken();

    internal static void Event(string message) => Log(message);

    internal static void LogDiagnostic(string message) => Log(message);

    /// <summary>Every line is written when it is logged, so nothing waits here.</summary>
    internal static void Flush()
    {
    }
}
