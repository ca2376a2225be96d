/*
 * Closes down an embedded Grasshopper document and rebuilds the component's inputs and outputs
 * from the cluster input and output hooks that document holds. Each sync pass looks up every
 * hook's instance guid in a caller-supplied map, reuses a matching parameter or builds a new one,
 * registers it on the component and records the parameter–hook pair in hookMap. A parameter keeps
 * its own name and nickname unless they are empty or equal a fixed text, in which case the hook's
 * are used. New input parameters come from CreateInputParameter.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using WildBoar;

public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
    /// <summary>
    /// Does nothing when no document is held; otherwise closes the document's context, detaches its
    /// owner, unmarks it as nested and disposes it before clearing the field, so a repeated call
    /// finds null and returns.
    /// </summary>
    private void RebindDocument()
    {
        if (this.document != null)
        {
            SetDocumentContext(this.document, GH_DocumentContext.Close);
            SetDocumentOwner(this.document, null);
            SetDocumentNested(this.document, false);
            DisposeDocument(this.document);
            this.document = null;
        }
    }

    /// <summary>
    /// MapParam is keyed by hook instance guid, so a hook that already has a parameter keeps that
    /// same parameter instead of getting a new one.
    /// </summary>
    private void SyncClusterInputs(SortedDictionary<Guid, IGH_Param> MapParam)
    {
        if (this.document == null)
        {
            return;
        }
        GH_ClusterInputHook[] gH_ClusterInputHooks = GetClusterInputHooks(this.document);
        if (gH_ClusterInputHooks == null)
        {
            return;
        }
        for (int i = 0; i < gH_ClusterInputHooks.Length; i++)
        {
            GH_ClusterInputHook gH_ClusterInputHook = gH_ClusterInputHooks[i];
            IGH_Param iGH_Param;
            if (!MapParam.TryGetValue(GetInstanceGuid(gH_ClusterInputHook), out iGH_Param))
            {
                iGH_Param = CreateInputParameter(gH_ClusterInputHook);
                if (iGH_Param == null)
                {
                    // A hook with no parameter gets no registration and no hookMap entry, so the
                    // component has fewer inputs than the document has hooks.
                    continue;
                }
            }
            // A reused parameter was taken off the list with the others, so it is registered again too.
            RegisterInput(GetComponentParams(), iGH_Param);
            AddHookMapping(this.hookMap, iGH_Param, gH_ClusterInputHook);
            // Example: a reused parameter named by the user keeps that name, while an empty name
            // is replaced by the hook's name.
            SetName(iGH_Param, (IsNullOrEmptyText(GetName(iGH_Param)) || AreStringsEqual(GetName(iGH_Param), Module1.GetMissingParenMessage<string>(unchecked((1273179211u ^ 177881800u) + 2991910653u) ^ 1185940421u ^ 1185940421u))) ? GetDocObjectName(gH_ClusterInputHook) : GetName(iGH_Param));
            SetNickName(iGH_Param, (IsNullOrEmptyText(GetNickName(iGH_Param)) || AreStringsEqual(GetNickName(iGH_Param), Module1.ResolveSwitchKey<string>(unchecked(1221818264u + 1189120930u) ^ 4094239446u ^ 3086652746u))) ? GetDocObjectNickName(gH_ClusterInputHook) : GetNickName(iGH_Param));
        }
    }

    private void SyncClusterOutputs(SortedDictionary<Guid, IGH_Param> MapParam)
    {
        if (this.document == null)
        {
            return;
        }
        GH_ClusterOutputHook[] gH_ClusterOutputHooks = GetClusterOutputHooks(this.document);
        if (gH_ClusterOutputHooks == null)
        {
            return;
        }
        for (int i = 0; i < gH_ClusterOutputHooks.Length; i++)
        {
            GH_ClusterOutputHook gH_ClusterOutputHook = gH_ClusterOutputHooks[i];
            IGH_Param iGH_Param;
            if (!MapParam.TryGetValue(GetInstanceGuid(gH_ClusterOutputHook), out iGH_Param))
            {
                // Outputs use ResolveOutputParam, not CreateInputParameter, so any cases where it
                // gives null drop those hooks from the outputs.
                iGH_Param = ResolveOutputParam(gH_ClusterOutputHook);
                if (iGH_Param == null)
                {
                    continue;
                }
            }
            // A reused parameter was taken off the list with the others, so it is registered again too.
            RegisterOutput(GetComponentParams(), iGH_Param);
            AddHookMapping(this.hookMap, iGH_Param, gH_ClusterOutputHook);
            SetName(iGH_Param, (IsNullOrEmptyText(GetName(iGH_Param)) || AreStringsEqual(GetName(iGH_Param), Module1.GetDigitsSettingName<string>(unchecked(1848254374u + 2048499221u) ^ 2118130544u))) ? GetDocObjectName(gH_ClusterOutputHook) : GetName(iGH_Param));
            SetNickName(iGH_Param, (IsNullOrEmptyText(GetNickName(iGH_Param)) || AreStringsEqual(GetNickName(iGH_Param), Module1.GetUnknownTokenMessage<string>(unchecked((961067542u ^ 2897038454u) + 4206475478u - 516812573u)))) ? GetDocObjectNickName(gH_ClusterOutputHook) : GetNickName(iGH_Param));
        }
    }

    /// <summary>
    /// Tries three sources in order: a parameter type found from the recipients through the
    /// component server, a copy of the only recipient, then a generic parameter, so the result is
    /// never null.
    /// </summary>
    private static IGH_Param CreateInputParameter(GH_ClusterInputHook hook)
    {
        IGH_Param result = null;
        Guid CustomTypeId = FindSourceGuid(hook.Recipients);
        if (CustomTypeId != Guid.Empty)
        {
            result = EmitComponentObject(GetComponentServer(), CustomTypeId) as IGH_Param;
        }
        // With zero or several recipients no copy is made and the generic parameter is used unless
        // a type was found.
        if (result == null && hook.Recipients.Count == 1)
        {
            result = CreateParamDuplicate(hook.Recipients[0]);
            if (result != null)
            {
                // The copy is stripped of proxies and effects so it starts as a plain parameter.
                ClearParamProxies(result);
                RemoveParamEffects(result);
            }
        }
        if (result == null)
        {
            result = CreateGenericParam();
        }
        // Labels come from the only recipient when there is exactly one, otherwise from the hook
        // itself.
        if (hook.Recipients.Count == 1)
        {
            SetName(result, GetName(hook.Recipients[0]));
            SetNickName(result, GetNickName(hook.Recipients[0]));
            SetDescription(result, GetDescription(hook.Recipients[0]));
        }
        else
        {
            SetName(result, GetDocObjectName(hook));
            SetNickName(result, GetDocObjectNickName(hook));
            SetDescription(result, GetDocDescription(hook));
        }
        // Marked optional, and given a fresh instance id so a copied parameter does not share the
        // recipient's id.
        SetParamOptional(result, true);
        RegenerateInstanceGuid(result);
        return result;
    }
}
