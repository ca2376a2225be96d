/*
 * Loads and unlocks a pack and tracks its native handle and unlock tier. TryLoadPack reads pack
 * info and tries a keyless unlock when the info is unreadable or the pack is encrypted.
 * TryValidate rebuilds the package from the document when one exists, then unlocks it and stores
 * the new handle and tier.
 */
using Grasshopper.Kernel;
using System;

public partial class UnlockableComponent : WildBoar.WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
    void ReleaseHandle()
    {
        if (nativeHandle != IntPtr.Zero)
        {
            ReleaseUnlockHandle(nativeHandle);
            // Zeroing stops a later call from releasing the same handle twice.
            nativeHandle = IntPtr.Zero;
        }
    }

    internal bool TryLoadPack(byte[] bytes)
    {
        PackUnlocker.PackInfo pack = default;
        if (!ReadPackInfo(bytes, ref pack))
        {
            // Unreadable info resets the tier and leaves packBytes unchanged.
            unlockTier = PackUnlocker.UnlockTier.None;
            return ApplyUnlockKey(this, null) == PackUnlocker.UnlockResult.Ok;
        }
        packBytes = bytes;
        if (!pack.IsEncrypted)
            return true;
        isDirty = true;
        if (ApplyUnlockKey(this, null) != PackUnlocker.UnlockResult.Ok)
            return false;
        return true;
    }

    internal bool TryValidate(string key, string password)
    {
        byte[] chunk = null;
        byte[] unlocked = null;
        PackUnlocker.UnlockTier tier = default;
        IntPtr handle = IntPtr.Zero;

        if (document != null)
        {
            chunk = BuildChunkBytes();
            if (chunk == null)
                return false;
            packBytes = BuildPackage(chunk, key, password);
        }
        if (packBytes == null)
            return false;

        // With neither key nor password, the package is accepted and the earlier handle and tier
        // are kept.
        if (IsNullOrEmptyText(key) && IsNullOrEmptyText(password))
            return true;

        // The password wins over the key, so key "a" with an empty password gives "a".
        string secret = IsNullOrEmptyText(password) ? key : password;

        ReleaseHandle();
        if (UnlockWithTier(packBytes, secret, ref unlocked, ref tier, ref handle) != PackUnlocker.UnlockResult.Ok)
        {
            // On failure the new handle is never stored, and unlockTier keeps its old value.
            ReleaseHandle();
            return false;
        }
        nativeHandle = handle;
        unlockTier = tier;
        return true;
    }
}
