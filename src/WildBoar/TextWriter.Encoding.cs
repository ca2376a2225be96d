/*
 * Chooses the encoding for writing a file by inspecting the bytes already in it. A missing or
 * empty file gets UTF-8 with a BOM. Otherwise a BOM in the first bytes picks UTF-16LE, UTF-16BE or
 * UTF-8. Without a BOM, up to 4096 bytes are test-decoded as strict UTF-8, after
 * TrimToCharBoundary drops a character cut off by the sample's end. Bytes that fail fall back to
 * an encoding looked up by name, then to UTF-8 without a BOM.
 */
using System;
using System.IO;
using System.Text;

namespace WildBoar
{
    public partial class TextWriter : WB_Component
    {
        static Encoding DetectWriteEncoding(string filePath)
        {
            Encoding encoding = null;
            try
            {
                if (File.Exists(filePath) == false)
                    return new UTF8Encoding(true);
                if (new FileInfo(filePath).Length == 0L)
                    return new UTF8Encoding(true);
                // FileShare.ReadWrite lets the probe open a file that another handle still has
                // open for writing.
                using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] bom = new byte[4];
                    int bytesRead = fs.Read(bom, 0, 4);
                    if (bytesRead >= 2 && bom[0] == 0xff && bom[1] == 0xfe)
                    {
                        return new UnicodeEncoding(false, true);
                        // UTF-16LE BOM
                    }
                    if (bytesRead >= 2 && bom[0] == 0xfe && bom[1] == 0xff)
                    {
                        return new UnicodeEncoding(true, true);
                        // UTF-16BE BOM
                    }
                    if (bytesRead >= 3 && bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf)
                    {
                        return new UTF8Encoding(true);
                        // UTF-8 BOM
                    }
                    // Rewinds after the BOM probe so the sample starts at byte zero; a short file
                    // yields fewer than 4096 bytes.
                    fs.Seek(0L, SeekOrigin.Begin);
                    int photoPlaceParts = (int)Math.Min(4096L, fs.Length);
                    var buffer = new byte[photoPlaceParts];
                    var read = fs.Read(buffer, 0, photoPlaceParts);
                    try
                    {
                        var decoded = TrimToCharBoundary(buffer, read);
                        // The string is discarded; strict decoding runs only so that invalid UTF-8
                        // throws into the catch below.
                        new UTF8Encoding(false, true).GetString(buffer, 0, decoded);
                        encoding = new UTF8Encoding(false);
                    }
                    catch
                    {
                        try
                        {
                            encoding = Encoding.GetEncoding(Module1.nie<string>(unchecked(791471209u + 2317464676u + 3018487454u) ^ 3105634517u ^ 3105634517u));
                        }
                        catch
                        {
                            encoding = new UTF8Encoding(false);
                        }
                    }
                }
            }
            catch
            {
                // Any failure while probing yields UTF-8 with a BOM, as for a new file.
                encoding = new UTF8Encoding(true);
            }
            return encoding;
        }
        /// <summary>
        /// Returns how many leading bytes to decode so the sample does not end mid-character.
        /// Example: count 4096 and byte 4095 is 0xE2, a three-byte lead; 4095+3 exceeds 4096, so
        /// 4095 is returned.
        /// </summary>
        private static int TrimToCharBoundary(byte[] data, int count)
        {
            int i = 0, pendingBytes = 0;
            byte b;
            if (count > 0)
            {
                i = count - 1;
                // Walks back over continuation bytes; an ASCII byte means nothing was cut, and if
                // all bytes are continuations the count comes back unchanged.
                while (i >= 0)
                {
                    b = data[i];
                    if ((b & 0x80) == 0)
                        return count;
                    if ((b & 0xC0) == 0xC0)
                    {
                        pendingBytes = 1;
                        if ((b & 0xE0) == 0xC0)
                            pendingBytes = 2;
                        if ((b & 0xF0) == 0xE0)
                            pendingBytes = 3;
                        if ((b & 0xF8) == 0xF0)
                            pendingBytes = 4;
                        break;
                    }
                    i--;
                }
                if (pendingBytes > 0)
                {
                    if (i + pendingBytes <= count)
                        return count;
                    return i;
                }
                return count;
            }
            return 0;
        }
    }
}
