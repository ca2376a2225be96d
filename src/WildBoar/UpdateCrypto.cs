using System;
using System.Security.Cryptography;
using System.Text;

namespace WildBoar
{
    /// <summary>The update package's checks: its hash and the publisher's signature over the manifest.</summary>
    internal static class UpdateCrypto
    {
        /// <summary>The lower-case hex SHA-256 of the bytes.</summary>
        internal static string Sha256Hex(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Whether the signature (base64) is the publisher's RSA SHA-256 signature of
        /// "version|size|sha256". The public key is the one the sign-in replies are checked with.
        /// </summary>
        internal static bool VerifyManifestSignature(string version, long size, string sha256Hex, string signatureB64)
        {
            if (string.IsNullOrEmpty(signatureB64)) return false;
            try
            {
                byte[] signature = Convert.FromBase64String(signatureB64);
                byte[] data = Encoding.UTF8.GetBytes(version + "|" + size.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + (sha256Hex ?? "").ToLowerInvariant());
                using (RSACryptoServiceProvider rsa = AuthClient2.CreatePublisherKey())
                    return rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), signature);
            }
            catch (FormatException) { return false; }
            catch (CryptographicException) { return false; }
        }
    }
}
