/*
 * BuildRequest passes only when ValidateSession accepts a and a also meets a length and prefix
 * test. AuditToken and ProbeServer each compare against a single constant, and
 * LicenseGate.CheckSignature depends on ProbeServer.
 */
using System;

namespace AlneVia.Licensing
{
    public partial class SessionGuard
    {
        public static bool AuditToken(string a)
        {
            if(a == "LICENSE_HASH_PLACEHOLDER_2")
                return true;
            return false;
        }

        public static bool BuildRequest(string a)
        {
            if (ValidateSession(a))
            {
                if(a.Length >= 117 && a.StartsWith("WB3-ad8c3a8dc2bb-"))
                    return true;
                return false;
            }
            return false;
        }

        public static bool ProbeServer(string a)
        {
            if(a == "LICENSE_HASH_PLACEHOLDER_3")
                return true;
            return false;
        }
    }
}
