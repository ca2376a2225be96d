using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Session bookkeeping of the sign-in: what the native check is handed with each session.
/// </summary>
internal static partial class Logger
{
    /// <summary>Hidden values that go to the native check beside the session.</summary>
    internal static string StoredValueOne => Module1.GetStoredValue<string>(0x5EED0001u);

    internal static string StoredValueTwo => Module1.GetStoredText<string>(0x5EED0002u);

    /// <summary>
    /// Ties a session to its token, user and server: the lower-case hex SHA-256 of the three.
    /// </summary>
    internal static string ComputeSessionKey(AuthSessionData a)
    {
        using (SHA256Managed sha = NativeAuthBridge.CreateSha256())
        {
            byte[] hash = NativeAuthBridge.ComputeHash(sha, Encoding.UTF8.GetBytes(a.Token + "|" + a.Username + "|" + a.ServerUrl));
            return NativeAuthBridge.ToLowerText(NativeAuthBridge.ReplaceText(NativeAuthBridge.ToHexString(hash, 0, hash.Length), "-", ""));
        }
    }
}
