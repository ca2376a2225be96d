/*
 * Six string predicates. Handshake and CheckSignature first call AuthClient, and DecodeLicense
 * first calls LicenseManager.GetServerKey. Each of these three returns true only when that call
 * and its own test both accept the same string. SessionManager.CheckSignature builds on
 * CheckSignature, and LicenseManager.IsExpired builds on RenewLease.
 */
using System;

namespace AlneVia.Licensing
{
    public class LicenseStore
    {
        public static bool Handshake(string a)
        {
            if (AuthClient.CheckSignature(a))
            {
                if (a.Length >= 126 && a.StartsWith("WB3-6ae79712b418-"))
                    return true;
                return false;
            }
            return false;
        }

        public static bool DecodeLicense(string a)
        {
            if (LicenseManager.GetServerKey(a))
            {
                // GetServerKey matches only one exact constant, so a is non-null when Length is
                // read.
                if (a.Length >= 74 && a.StartsWith("WB3-31652e97108c-"))
                    return true;
                return false;
            }
            return false;
        }

        public static bool AuditToken(string a)
        {
            if(a == "LICENSE_HASH_PLACEHOLDER_4")
                return true;
            return false;
        }

        public static bool RenewLease(string a)
        {
            if(a.Length >= 70 && a.StartsWith("WB3-a6968600408e-"))
                return true;
            return false;
        }

        public static bool CheckSignature(string a)
        {
            if (AuthClient.RefreshToken(a))
            {
                if(a == "LICENSE_HASH_PLACEHOLDER_5")
                    return true;
                return false;
            }
            return false;
        }

        public static bool VerifyHash(string a)
        {
            if(a == "LICENSE_KEY_PLACEHOLDER_2")
                return true;
            return false;
        }
    }
}
