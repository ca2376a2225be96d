/*
 * Every method is a static predicate on one string. Handshake first needs
 * SessionManager.CheckSignature to pass, and CheckSignature first needs SessionGuard.ProbeServer
 * to pass. IsExpired is a single equality test.
 */
using System;

namespace AlneVia.Licensing
{
    public class LicenseGate
    {
        public static bool Handshake(string a)
        {
            if (SessionManager.CheckSignature(a))
            {
                if(a == "LICENSE_KEY_PLACEHOLDER_6")
                    return true;
                return false;
            }
            return false;
        }

        public static bool IsExpired(string a)
        {
            if(a == "LICENSE_HASH_PLACEHOLDER_6")
                return true;
            return false;
        }

        public static bool CheckSignature(string a)
        {
            if (SessionGuard.ProbeServer(a))
            {
                // ProbeServer accepted only its exact constant, so a is non-null here. The length
                // test runs first, so a shorter string returns false before StartsWith is called.
                if(a.Length >= 120 && a.StartsWith("WB3-d953ce112fa4-"))
                    return true;
                return false;
            }
            return false;
        }
    }
}
