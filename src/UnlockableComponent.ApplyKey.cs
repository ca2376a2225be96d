/*
 * Builds output parameters for cluster output hooks and applies a license key to the stored pack
 * bytes. ResolveOutputParam copies a lone source parameter, or else uses a component type that
 * every source shares (found by FindSourceGuid), or else a generic parameter. ApplyLicenseKey
 * unlocks packBytes with the key, records the tier, reads the unlocked bytes as a GH_Document and
 * attaches it.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

public partial class UnlockableComponent : WildBoar.WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
    /// <summary>
    /// Pack data that ApplyLicenseKey unlocks; while null, every key attempt returns Corrupt.
    /// </summary>
    private byte[] packBytes;

    /// <summary>
    /// Set by each unlock that returns Ok, before the document is read, so it changes even if
    /// reading then fails.
    /// </summary>
    private PackUnlocker.UnlockTier unlockTier;

    private static IGH_Param ResolveOutputParam(GH_ClusterOutputHook a)
    {
        IGH_Param result = null;
        var guid = Guid.Empty;
        IList<IGH_Param> sources = ((GH_Param<IGH_Goo>)a).Sources;

        if (sources.Count == 1)
        {
            // A successful copy keeps the source's name, nickname and description and returns
            // early, skipping the hook's own labels below.
            result = CreateParamDuplicate(sources[0]);
            if (result != null)
            {
                RegenerateInstanceGuid(result);
                ClearParamProxies(result);
                RemoveParamEffects(result);
                SetName(result, GetName(sources[0]));
                SetNickName(result, GetNickName(sources[0]));
                SetDescription(result, GetDescription(sources[0]));
                return result;
            }
        }

        // A hook with no sources skips both branches and gets a generic parameter.
        if (sources.Count > 1)
        {
            // Example: three sources sharing one component GUID give that GUID; mixed types give
            // Guid.Empty and fall through to the generic parameter.
            guid = FindSourceGuid(sources);
            if (guid != Guid.Empty)
            {
                result = EmitComponentObject(GetComponentServer(), guid) as IGH_Param;
            }
        }

        if (result == null)
        {
            result = CreateGenericParam();
        }

        if (result != null)
        {
            SetName(result, GetDocObjectName(a));
            SetNickName(result, GetDocObjectNickName(a));
            SetDescription(result, GetDocDescription(a));
        }

        return result;
    }

    private static Guid FindSourceGuid(IEnumerable<IGH_Param> a)
    {
        Guid guid = Guid.Empty;
        if (a == null)
        {
            return guid;
        }

        IEnumerator<IGH_Param> enumerator = a.GetEnumerator();
        try
        {
            while (AdvanceEnumerator(enumerator))
            {
                IGH_Param iGH_Param = enumerator.Current;
                // The first source sets the reference GUID; any later mismatch ends the search
                // with Guid.Empty.
                if (guid == Guid.Empty)
                {
                    guid = GetComponentGuid(iGH_Param);
                }
                else if (guid != GetComponentGuid(iGH_Param))
                {
                    return Guid.Empty;
                }
            }
        }
        finally
        {
            if (enumerator != null)
            {
                DisposeObject(enumerator);
            }
        }
        return guid;
    }

    internal PackUnlocker.UnlockResult ApplyLicenseKey(string key)
    {
        byte[] array = null;
        IntPtr intPtr = default(IntPtr);
        PackUnlocker.UnlockTier tier = default(PackUnlocker.UnlockTier);
        GH_Document gH_Document = default(GH_Document);

        ReleaseResource(key != null ? GetHash(key) : 23100);

        if (packBytes == null)
        {
            return PackUnlocker.UnlockResult.Corrupt;
        }

        ReleaseHandle();

        PackUnlocker.UnlockResult result = UnlockWithTier(packBytes, key, ref array, ref tier, ref intPtr);
        // On failure, unlockTier, nativeHandle and the attached document keep their previous
        // values.
        if (result != PackUnlocker.UnlockResult.Ok)
        {
            return result;
        }

        unlockTier = tier;

        gH_Document = ReadDocument(array);
        if (gH_Document == null)
        {
            // The handle from the unlock is released here because it is not stored when the bytes
            // do not form a document.
            ReleaseUnlockHandle(intPtr);
            return PackUnlocker.UnlockResult.Corrupt;
        }

        // The handle is stored only once a document has been read.
        nativeHandle = intPtr;
        AttachDocument(this, gH_Document);
        return PackUnlocker.UnlockResult.Ok;
    }
}
