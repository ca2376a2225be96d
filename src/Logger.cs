using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using WildBoarEx.Runtime;

/// <summary>
/// The sign-in's bookkeeping: where the server is, the session the last sign-in left (kept in a
/// file under the user's application-data folder), and the log.
/// </summary>
internal static partial class Logger
{
    /// <summary>The setting that points the client at a sign-in server other than the built-in one.</summary>
    internal const string ServerSettingKey = "WildBoar:AuthServer";

    /// <summary>Hidden values that go to the native check beside the session.</summary>
    internal static string StoredValueOne => Module1.GetStoredValue<string>(0x5EED0001u);

    internal static string StoredValueTwo => Module1.GetStoredText<string>(0x5EED0002u);

    /// <summary>The built-in sign-in server.</summary>
    internal static string DefaultServerUrl => Module1.GetStoredValue<string>(0x5EED0003u);

    internal static string ServerUrl => Grasshopper.Instances.Settings.GetValue(ServerSettingKey, DefaultServerUrl);

    private static string SessionFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "WildBoar", Module1.GetStoredText<string>(0x5EED0004u));

    /// <summary>This computer and user, as the server tells sign-ins apart.</summary>
    internal static string GetAppToken() => Sha256Hex(Environment.MachineName + "|" + Environment.UserName);

    /// <summary>The plug-in's build, sent with each sign-in.</summary>
    internal static string tuh() => typeof(Logger).Assembly.GetName().Version.ToString();

    internal static void Write(string message) => WildBoar.DiagnosticLog.Write(message);

    internal static void Log(string message) => WildBoar.DiagnosticLog.Write(message);

    internal static void StoreSession(AuthSessionData session)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SessionFile));
        File.WriteAllText(SessionFile, JsonConvert.SerializeObject(session));
    }

    /// <summary>The stored session; null when there is none or it can't be read.</summary>
    internal static AuthSessionData LoadSession()
    {
        try
        {
            return File.Exists(SessionFile) ? JsonConvert.DeserializeObject<AuthSessionData>(File.ReadAllText(SessionFile)) : null;
        }
        catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
        {
            return null;
        }
    }

    internal static string ReadToken() => LoadSession()?.Token;

    /// <summary>Forgets the stored session, so the next gate asks for a sign-in.</summary>
    internal static void ResetSession()
    {
        if (File.Exists(SessionFile))
            File.Delete(SessionFile);
        KeepAliveAnchor.RaiseSessionCleared();
    }

    /// <summary>
    /// Ties a session to its token, user and server: the lower-case hex SHA-256 of the three.
    /// </summary>
    internal static string ComputeSessionKey(AuthSessionData a) => Sha256Hex(a.Token + "|" + a.Username + "|" + a.ServerUrl);

    /// <summary>The lower-case hex SHA-256 of the text.</summary>
    private static string Sha256Hex(string text)
    {
        using (SHA256Managed sha = NativeAuthBridge.CreateSha256())
        {
            byte[] hash = NativeAuthBridge.ComputeHash(sha, Encoding.UTF8.GetBytes(text));
            return NativeAuthBridge.ToLowerText(NativeAuthBridge.ReplaceText(NativeAuthBridge.ToHexString(hash, 0, hash.Length), "-", ""));
        }
    }
}
