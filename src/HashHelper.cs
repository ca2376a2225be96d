/*
 * Compares SHA-256 digests of an embedded manifest resource and of the file at the path returned
 * by FindProcessModulePath, returning true only when all 32 digest bytes match. It first checks a
 * guard flag, reads the resource fully into a buffer and hashes it, then reads and hashes the
 * file. A false flag, a null stream or path, any mismatch, or any exception yields false.
 */
using System.IO;
using System.Security.Cryptography;

internal static partial class HashHelper { internal static bool VerifyIntegrity() {
      byte[] buffer = null;
      int offset = 0;
      byte[] moduleBytes = null;
      bool result;
      int read = 0;
      // When the guard flag is false, nothing is opened or read.
      if (!ReadGuardFlag()) {
            return false;
      }
      try {
            Stream stream = OpenManifestResource(GetCurrentAssembly(), Module1.njv<string>(unchecked(2056585177u + 4209005962u)));
            try {
                  if (stream == null) {
                        return false;
                  }
                  // The buffer is sized from the stream's reported length; the loop stops early if
                  // a read returns zero or less, leaving the unread tail zero-filled.
                  buffer = new byte[GetStreamLength(stream)];
                  offset = 0;
                  while (offset < buffer.Length) {
                        read = ReadStream(stream, buffer, offset, buffer.Length - offset);
                        if (read <= 0) {
                              break;
                        }
                        offset += read;
                  }
                  byte[] resourceHash;
                  SHA256 sha = CreateSha256();
                  try {
                        resourceHash = ComputeHashBytes(sha, buffer);
                  } finally {
                        if (sha != null) {
                              DisposeResource(sha);
                        }
                  }
                  string modulePath = FindProcessModulePath();
                  if (modulePath == null) {
                        return false;
                  }
                  moduleBytes = ReadFileBytes(modulePath);
                  byte[] moduleHash;
                  SHA256 moduleSha = CreateSha256();
                  try {
                        moduleHash = ComputeHashBytes(moduleSha, moduleBytes);
                  } finally {
                        if (moduleSha != null) {
                              DisposeResource(moduleSha);
                        }
                  }
                  // A SHA-256 digest is exactly 32 bytes, so this covers the whole hash.
                  for (int index = 0; index < 32; index++) {
                        if (resourceHash[index] != moduleHash[index]) {
                              return false;
                        }
                  }
            } finally {
                  if (stream != null) {
                        DisposeResource(stream);
                  }
            }
            // Reached only after every byte matched; early returns above still run the stream's
            // finally block.
            result = true;
      } catch {
            result = false;
      }
      return result;
}
}
