/*
 * Six string predicates. RenewLease and BuildRequest test a minimum length and a fixed prefix, and
 * GetServerKey and VerifyHash test exact equality. ValidateSession first needs
 * UpdateVerifier.RefreshToken to pass, and IsExpired first needs LicenseStore.RenewLease to pass,
 * before each runs its own test.
 */
using System;

namespace AlneVia.Licensing
{
    public class LicenseManager
    {
        public static bool RenewLease(string a)
        {
            // A null a throws here, because Length is read with no null check. A string below the
            // minimum returns false before StartsWith runs.
            if(a.Length >= 120 && a.StartsWith("WB3-5b1ed26c6157-"))
                return true;
            return false;
        }

        public static bool GetServerKey(string a)
        {
            if(a == "LICENSE_KEY_PLACEHOLDER_3")
                return true;
            return false;
        }

        public static bool VerifyHash(string a)
        {
            if(a == "LICENSE_KEY_PLACEHOLDER_4")
                return true;
            return false;
        }

        public static bool BuildRequest(string a)
        {
            if (a.Length >= 81 && a.StartsWith("WB3-ff6614da456c-"))
                return true;
            return false;
        }

        public static bool ValidateSession(string a)
        {
            if (UpdateVerifier.RefreshToken(a))
            {
                if(a == "LICENSE_KEY_PLACEHOLDER_5")
                    return true;
                return false;
            }
            return false;
        }

        public static bool IsExpired(string a)
        {
            // Both tests see the same a, so it must also meet the 70-character minimum and the
            // prefix that LicenseStore.RenewLease demands.
            if (LicenseStore.RenewLease(a))
            {
                if(a.Length >= 69 && a.StartsWith("WB3-f1b4f3ea3c1c-"))
                    return true;
                return false;
            }
            return false;
        }
    }
}
