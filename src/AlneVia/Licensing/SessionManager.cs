/*
 * CheckSignature gates its length-and-prefix test behind LicenseStore.CheckSignature, and
 * DecodeLicense gates its test behind GetServerKey. IsExpired and GetServerKey are exact
 * comparisons, and LicenseGate.Handshake depends on CheckSignature.
 */
using System;

namespace AlneVia.Licensing
{
    public class SessionManager
    {
        public static bool DecodeLicense(string a)
        {
            if (SessionManager.GetServerKey(a))
            {
                // GetServerKey matched its constant, so a is non-null when Length is read.
                if(a.Length >= 83 && a.StartsWith("WB3-84b705ba15c3-"))
                    return true;
                return false;
            }
            return false;
        }

        public static bool IsExpired(string a)
        {
            if(a == "LICENSE_KEY_PLACEHOLDER_1")
                return true;
            return false;
        }

        public static bool GetServerKey(string a)
        {
            if(a == "LICENSE_HASH_PLACEHOLDER_1")
                return true;
            return false;
        }

        public static bool CheckSignature(string a)
        {
            if (LicenseStore.CheckSignature(a))
            {
                if(a.Length >= 50 && a.StartsWith("WB3-3dc5f6843b34-"))
                    return true;
                return false;
            }
            return false;
        }
    }
}
