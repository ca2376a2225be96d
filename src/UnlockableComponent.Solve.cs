/*
 * Runs a nested Grasshopper document as the body of this component. On each solve, every input's
 * data tree is copied into the document parameter its hook points to, the document is solved, and
 * every output takes the data of the parameter its own hook points to. The document is enabled
 * only for that span. AttachToDocument binds a document and rebuilds this component's parameters
 * from it, refilling hookMap, the shared table that links component parameters to document
 * parameters.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using WildBoar;

public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
    public override void CreateAttributes()
    {
        m_attributes = CreateAttributes2(this);
    }

    public override Guid ComponentGuid
    {
        get
        {
            return new Guid(Module1.niz<string>(unchecked((762316751u ^ 3843933292u) + 3717021015u)));
        }
    }

    /// <summary>
    /// Only iteration zero does any work, because inputs are moved as whole trees rather than item
    /// by item.
    /// </summary>
    protected override void SolveInstanceCore(IGH_DataAccess da)
    {
        DisableGapHandling(da);
        if (GetIteration(da) > 0)
            return;

        // With no document bound, one of two error messages is posted, chosen by whether packBytes
        // is null.
        if (document == null)
        {
            PostRuntimeMessage(this, GH_RuntimeMessageLevel.Error, packBytes == null
                ? Module1.GetParseErrorMessage<string>(unchecked(3385049577u - 2211768395u))
                : Module1.njj<string>(unchecked((3767206825u + 514823327u ^ 482703384u) - 3323748336u)));
            return;
        }

        SetDocumentEnabled(document, true);

        for (int inputIndex = 0; inputIndex < GetInputParams(GetComponentParams()).Count; inputIndex++)
        {
            IGH_Param input = GetInputParams(GetComponentParams())[inputIndex];
            // An unmapped or unresolved input posts an error and is skipped, while the remaining
            // inputs are still handled.
            if (!IsMappedParameter(hookMap, input))
            {
                PostRuntimeMessage(this, GH_RuntimeMessageLevel.Error, Module1.nin<string>(unchecked(2631168674u + 3495369024u)));
                continue;
            }

            IGH_Param target = FindParamByHook(document, GetParameterHook(hookMap, input));
            if (target == null)
            {
                PostRuntimeMessage(this, GH_RuntimeMessageLevel.Error, Module1.nkg<string>(unchecked((1431663445u - 1679282006u ^ 1698044397u) - 131535111u)));
                continue;
            }

            // The target is cleared and expired even when the input is empty, so old data never
            // survives into the new run.
            ClearActiveData(target);
            IGH_Structure data = GetVolatileData(input);
            if (data != null && GetPathCount(data) > 0)
            {
                if (!AddVolatileTree(target, data))
                    PostRuntimeMessage(this, GH_RuntimeMessageLevel.Error, Module1.njf<string>(unchecked(3534022211u - 1804628218u - 2326633325u - 1149760756u)));
            }
            ExpireObjectSolution(target, false);
        }

        // The document is solved only once every input is in place, and before any output is read.
        StartNewSolution(document, false);

        for (int outputIndex = 0; outputIndex < GetOutputParams(GetComponentParams()).Count; outputIndex++)
        {
            IGH_Param output = GetOutputParams(GetComponentParams())[outputIndex];
            // Each output is cleared before its mapping is checked, so a failed mapping leaves it
            // empty rather than holding the previous result.
            ClearStructure(GetVolatileData(output));
            if (!IsMappedParameter(hookMap, output))
            {
                PostRuntimeMessage(this, GH_RuntimeMessageLevel.Error, Module1.ResolveLogSuffix<string>(unchecked(2846554150u + 2309085789u)));
                continue;
            }

            IGH_Param source = FindParamByHook(document, GetParameterHook(hookMap, output));
            if (source == null)
            {
                PostRuntimeMessage(this, GH_RuntimeMessageLevel.Error, Module1.GetLabelText<string>(unchecked(3877280209u + 4248679114u - 1933327824u + 3638897856u)));
                continue;
            }

            AddVolatileTree(output, GetVolatileData(source));
        }

        SetDocumentEnabled(document, false);
    }

    internal void AttachToDocument(GH_Document doc)
    {
        // This call runs before the equality check, so it happens even when the same document is
        // passed again.
        ReleaseResource(doc != null ? GetHash(doc) : 0);

        if (document == doc)
            return;

        // The document held so far is let go before the new one takes its place.
        RebindDocument();
        document = doc;
        if (document != null)
        {
            SetDocumentOwner(document, this);
            SetDocumentNested(document, true);
            DeselectAllObjects(document);
        }

        // Existing component parameters are keyed by their hook value, so that the sync steps can
        // find them again.
        SortedDictionary<Guid, IGH_Param> existingParams = new SortedDictionary<Guid, IGH_Param>();
        IEnumerator<KeyValuePair<Guid, Guid>> hooks = GetParamHookPairs(hookMap).GetEnumerator();
        try
        {
            while (AdvanceEnumerator(hooks))
            {
                KeyValuePair<Guid, Guid> pair = hooks.Current;
                IGH_Param param = FindParamById(GetComponentParams(), pair.Key);
                if (param != null)
                    existingParams[pair.Value] = param;
            }
        }
        finally
        {
            if (hooks != null)
                DisposeObject(hooks);
        }

        // The sync object is taken before the parameters are cleared and applied after they are
        // rebuilt.
        GH_ComponentParamServer.IGH_SyncObject sync = CreateSyncObject(GetComponentParams());
        ClearParams(GetComponentParams(), false);
        // The hook map is emptied so that the two sync steps can fill it afresh.
        ClearHookMap(hookMap);
        SyncClusterInputs(existingParams);
        SyncClusterOutputs(existingParams);
        SyncParams(GetComponentParams(), sync);

        GH_Document owner = PingOwnerDocument();
        if (owner != null)
            DestroyCache(owner);
        // Expiring this component makes it solve again against the newly bound document.
        ExpireDocObjectSolution(this, false);
    }
}
