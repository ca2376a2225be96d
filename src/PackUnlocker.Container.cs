using System;
using System.IO;

/// <summary>
/// The pack container: a header (a four-byte mark, then IsEncrypted, HasComputePassword,
/// HasEditPassword and Iterations) and the document chunk. A plain pack holds the chunk as it
/// is; an encrypted one holds it as the native library WildBoarCore.dll transformed it, and only
/// that library opens, locks or re-locks it.
/// </summary>
internal static partial class PackUnlocker
{
    private static readonly byte[] Mark = { (byte)'W', (byte)'B', (byte)'P', (byte)'K' };

    private const int HeaderLength = 11;

    internal static bool TryReadPackInfo(byte[] data, out PackInfo info)
    {
        info = default(PackInfo);
        if (data == null || data.Length < HeaderLength)
            return false;
        for (int i = 0; i < Mark.Length; i++)
            if (data[i] != Mark[i])
                return false;
        info.IsEncrypted = data[4] != 0;
        info.HasComputePassword = data[5] != 0;
        info.HasEditPassword = data[6] != 0;
        info.Iterations = BitConverter.ToInt32(data, 7);
        return true;
    }

    /// <summary>A new pack of the chunk. With a compute password or an edit key it is encrypted, which only the native library does; null when it refuses.</summary>
    internal static byte[] BuildPack(byte[] chunk, string computePassword, string editKey)
    {
        if (chunk == null)
            return null;
        var info = new PackInfo
        {
            HasComputePassword = !IsNullOrEmptyText(computePassword),
            HasEditPassword = !IsNullOrEmptyText(editKey),
        };
        info.IsEncrypted = info.HasComputePassword || info.HasEditPassword;
        if (!info.IsEncrypted)
            return Join(info, chunk);
        try
        {
            int code;
            byte[] body = NativeAuthBridge.Transform(chunk, NativeAuthBridge.DeriveKey(info.HasEditPassword ? editKey : computePassword), out code);
            return body == null ? null : Join(info, body);
        }
        catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
        {
            return null;
        }
    }

    internal static UnlockResult Unlock(byte[] data, string password, out byte[] result, out UnlockTier tier)
    {
        nint handle;
        UnlockResult r = Unlock(data, password, out result, out tier, out handle);
        if (handle != 0)
            Release(handle);
        return r;
    }

    /// <summary>
    /// A plain pack opens with any password, for editing. An encrypted one is opened by the native
    /// library, which also keeps the opened chunk behind the handle; with no library it is Corrupt.
    /// </summary>
    internal static UnlockResult Unlock(byte[] data, string password, out byte[] result, out UnlockTier tier, out nint handle)
    {
        result = null;
        tier = UnlockTier.None;
        handle = 0;
        PackInfo info;
        if (!TryReadPackInfo(data, out info))
            return UnlockResult.Corrupt;
        byte[] body = new byte[data.Length - HeaderLength];
        Buffer.BlockCopy(data, HeaderLength, body, 0, body.Length);
        if (!info.IsEncrypted)
        {
            result = body;
            tier = UnlockTier.Edit;
            return UnlockResult.Ok;
        }
        try
        {
            int code;
            byte[] chunk = NativeAuthBridge.Transform(body, NativeAuthBridge.DeriveKey(password ?? ""), out code);
            if (chunk == null)
                return MapUnlockCode(code);
            handle = NativeAuthBridge.Protect(chunk);
            result = chunk;
            tier = info.HasEditPassword ? UnlockTier.Edit : UnlockTier.Compute;
            return UnlockResult.Ok;
        }
        catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
        {
            return UnlockResult.Corrupt;
        }
    }

    /// <summary>The chunk the handle keeps, locked again with new secrets; null without a handle or when the native library refuses.</summary>
    internal static byte[] Repack(nint handle, byte[] data, string computePassword, string editKey)
    {
        PackInfo info;
        if (handle == 0 || !TryReadPackInfo(data, out info))
            return null;
        byte[] chunk = new byte[data.Length - HeaderLength];
        CopyFromUnmanaged(handle, chunk, 0, chunk.Length);
        return BuildPack(chunk, computePassword, editKey);
    }

    internal static void Release(nint handle)
    {
        try
        {
            NativeAuthBridge.Release(handle);
        }
        catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
        {
        }
    }

    private static byte[] Join(PackInfo info, byte[] body)
    {
        using (var stream = new MemoryStream())
        using (var w = new BinaryWriter(stream))
        {
            w.Write(Mark);
            w.Write(info.IsEncrypted);
            w.Write(info.HasComputePassword);
            w.Write(info.HasEditPassword);
            w.Write(info.Iterations);
            w.Write(body);
            w.Flush();
            return stream.ToArray();
        }
    }
}
