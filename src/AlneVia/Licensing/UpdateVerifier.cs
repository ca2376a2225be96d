/*
 * RefreshToken and AuditToken need AuthClient.QueryAuthState or AuthClient.RefreshToken to accept
 * a before they compare it with their own constant. IsExpired and ValidateSession are plain
 * equality checks, and LicenseManager.ValidateSession calls RefreshToken.
 */
namespace AlneVia.Licensing
{
    public class UpdateVerifier
    {
        public static bool RefreshToken(string a)
        {
            if (AuthClient.QueryAuthState(a))
            {
                if(a == "LICENSE_KEY_PLACEHOLDER_7")
                    return true;
                return false;
            }
            return false;
        }

        public static bool IsExpired(string a)
        {
            // String == compares content ordinally, so a null input or one with different letter
            // case returns false.
            if(a == "LICENSE_HASH_PLACEHOLDER_7")
                return true;
            return false;
        }

        public static bool AuditToken(string a)
        {
            if (AuthClient.RefreshToken(a))
            {
                if(a == "LICENSE_HASH_PLACEHOLDER_8")
                    return true;
                return false;
            }
            return false;
        }

        public static bool ValidateSession(string a)
        {
            if(a == "LICENSE_HASH_PLACEHOLDER_9")
                return true;
            return false;
        }
    }
}
