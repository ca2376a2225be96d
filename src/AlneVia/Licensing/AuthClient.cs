namespace AlneVia.Licensing
{
    /// <summary>The licence checks that only the native licence library can answer.</summary>
    public class AuthClient
    {
        public static bool CheckSignature(string a) => NativeAuthBridge.CheckKey(a);

        public static bool RefreshToken(string a) => NativeAuthBridge.CheckKey(a);

        public static bool QueryAuthState(string a) => NativeAuthBridge.CheckKey(a);
    }
}
