/*
 * Reports whether a file's contents equal an expected byte array, checking sizes first and then
 * comparing SHA-256 digests of both; any mismatch or exception yields false.
 */
using System.IO;
using System.Security.Cryptography;

internal static partial class PackUnlocker
{
    private static bool VerifyFileHash(string path, byte[] expected)
    {
        bool result = false;
        try
        {
            FileInfo file = CreateFileInfo(path);
            if (!IsFileSystemEntryPresent(file))
            {
                return false;
            }
            // Rejects before reading; a 10-byte file against 12 expected bytes returns false here.
            if (GetFileSize(file) != expected.Length)
            {
                return false;
            }
            byte[] content = ReadFileBytes(path);
            if (content.Length != expected.Length)
            {
                return false;
            }
            SHA256Managed sha = CreateSha256Managed();
            try
            {
                byte[] actualHash = ComputeHashBytes(sha, content);
                byte[] expectedHash = ComputeHashBytes(sha, expected);
                // A SHA-256 digest is 32 bytes, so this compares every digest byte.
                for (int i = 0; i < 32; i++)
                {
                    if (actualHash[i] != expectedHash[i])
                    {
                        return false;
                    }
                }
            }
            finally
            {
                if (sha != null)
                {
                    DisposeResource(sha);
                }
            }
            result = true;
        }
        catch
        {
            // Exceptions, such as a null expected array or an unreadable file, count as a
            // mismatch.
            result = false;
        }
        return result;
    }
}
