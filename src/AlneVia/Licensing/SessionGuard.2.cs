/*
 * Hands a session check to the native licence library's key check.
 */
namespace AlneVia.Licensing
{
    public partial class SessionGuard
    {
        public static bool ValidateSession(string a) => NativeAuthBridge.CheckKey(a);
    }
}
