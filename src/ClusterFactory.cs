/*
 * Turns the selected objects of a Grasshopper document into a single cluster component that takes
 * their place. CreateCluster copies the selection into a separate document through the clipboard.
 * It then compares each copied parameter with its original to find wires that crossed the
 * selection edge, and adds input or output hooks for them. HookTargetMap records which outside
 * parameters each hook stood for. After the cluster is built, centred and added, those ids are
 * used to rewire it into the host document. Adding the cluster and removing the selection go into
 * one undo record, so a single undo reverses both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

using GH_IO.Serialization;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

internal static class ClusterFactory
{
    /// <summary>
    /// Returns null when there is no document, nothing is selected, the paste yields no document,
    /// or validation with the two tokens fails.
    /// </summary>
    internal static UnlockableComponent CreateCluster(GH_Document document, string primaryToken, string secondaryToken)
    {
        if (document == null)
        {
            return null;
        }
        if (GetSelectedCount(document) == 0)
        {
            return null;
        }

        // The record is created first so that the cluster addition and the selection removal below
        // can both be attached to it.
        GH_UndoRecord undoRecord = CreateUndoRecord(Module1.niz<string>(3483874762u ^ 1437897042u));

        GH_DocumentIO documentIO = CreateDocumentIO(document);
        CopyToClipboard(documentIO, GH_ClipboardType.Global, true);
        PasteFromClipboard(documentIO, GH_ClipboardType.Global);
        GH_Document clusterDocument = GetDocument(documentIO);
        if (clusterDocument == null)
        {
            return null;
        }

        // The bounds are taken from the copied selection, so the cluster can later be centred
        // where the selection was.
        DestroyProxySources(clusterDocument);
        RectangleF selectionBounds = GetBoundingBox(clusterDocument, false);
        PointF center = new PointF(selectionBounds.X + 0.5f * selectionBounds.Width, selectionBounds.Y + 0.5f * selectionBounds.Height);
        // Keyed by hook instance id and filled while hooks are created, so the host-side
        // connections can be restored once the cluster is in the document.
        HookTargetMap hookTargetMap = new HookTargetMap();

        // The attributes are copied into a list because hooks are added to the same document
        // inside the loop.
        List<IGH_Attributes> attributes = new List<IGH_Attributes>(clusterDocument.Attributes);
        foreach (IGH_Attributes attribute in attributes)
        {
            IGH_Param param = attribute.DocObject as IGH_Param;
            if (param == null)
            {
                continue;
            }
            // The copy keeps instance ids, so the original is found by the copied parameter's id;
            // a copied parameter with no original is skipped.
            IGH_Param original = document.FindParameter(param.InstanceGuid);
            if (original == null)
            {
                continue;
            }

            // A count mismatch means some of the original's sources are not wired in the copy. For
            // example, an original with three sources, one of them inside the selection, has one
            // in the copy, so the two outside sources are mapped to a new input hook.
            if (param.SourceCount != original.SourceCount)
            {
                GH_ClusterInputHook inputHook = new GH_ClusterInputHook(param);
                foreach (IGH_Param source in original.Sources)
                {
                    if (!ContainsParameter(param.Sources, source))
                    {
                        hookTargetMap.AddMapping(inputHook, source);
                    }
                }
                // A hook is added to the cluster document only if at least one outside source or
                // recipient was mapped to it.
                if (hookTargetMap.MappingExists(inputHook))
                {
                    clusterDocument.AddObject(inputHook, false, int.MaxValue);
                }
                else
                {
                    param.RemoveSource(inputHook);
                }
            }

            // Recipients are handled like sources, but the outside recipients are mapped to an
            // output hook.
            if (param.Recipients.Count != original.Recipients.Count)
            {
                GH_ClusterOutputHook outputHook = new GH_ClusterOutputHook(param);
                foreach (IGH_Param recipient in original.Recipients)
                {
                    if (!ContainsParameter(param.Recipients, recipient))
                    {
                        hookTargetMap.AddMapping(outputHook, recipient);
                    }
                }
                if (hookTargetMap.MappingExists(outputHook))
                {
                    clusterDocument.AddObject(outputHook, false, int.MaxValue);
                }
                else
                {
                    outputHook.RemoveAllSources();
                }
            }
        }

        // Writing the document to a chunk and reading it into a new document gives a copy. On
        // success the old document is disposed and replaced; if reading fails, the new document is
        // discarded and the pasted one is kept.
        GH_LooseChunk chunk = new GH_LooseChunk(Module1.GetIdentifierText<string>(unchecked((1551680074u - 2866271904u ^ 1836182780u) - 3349022464u)));
        GH_Document copiedDocument = new GH_Document();
        clusterDocument.Write(chunk);
        if (copiedDocument.Read(chunk))
        {
            clusterDocument.Dispose();
            clusterDocument = copiedDocument;
            try
            {
                // A non-public instance method taking a Guid is looked up by reflection and called
                // with a fresh id. Any exception is swallowed, so a missing or failing method does
                // not stop the cluster from being built.
                MethodInfo method = typeof(GH_Document).GetMethod(Module1.ResolveAccessibleName<string>(864471478u ^ 2059590556u ^ 2684697828u ^ 2684697828u), BindingFlags.Instance | BindingFlags.NonPublic);
                if (method != null)
                {
                    method.Invoke(clusterDocument, new object[] { Guid.NewGuid() });
                }
            }
            catch
            {
            }
        }
        else
        {
            copiedDocument.Dispose();
        }

        UnlockableComponent cluster = new UnlockableComponent();
        cluster.AttachToDocument(clusterDocument);
        cluster.CreateAttributes();
        cluster.Attributes.ExpireLayout();
        cluster.Attributes.PerformLayout();
        RectangleF bounds = cluster.Attributes.Bounds;
        // Moves the pivot so the cluster's centre lands on the selection's centre. If the
        // selection spans X 100–300 and Y 50–150, its centre is (200, 100). If the cluster's
        // bounds span 0–80 by 0–40, their centre is (40, 20), so the pivot shifts by (160, 80).
        cluster.Attributes.Pivot += new SizeF((float)(center.X - 0.5f * (bounds.Left + bounds.Right)), (float)(center.Y - 0.5f * (bounds.Top + bounds.Bottom)));
        cluster.Attributes.ExpireLayout();
        document.AddObject(cluster, false, int.MaxValue);
        undoRecord.AddAction(new GH_AddObjectAction(cluster));

        // The remove events are built before RemoveSelection runs, so they capture the selected
        // objects that undo must restore.
        foreach (IGH_UndoAction action in document.UndoUtil.CreateRemoveObjectEvent(Module1.nka<string>(unchecked((3368340525u ^ 2345358302u ^ 2130450686u) - 4074330328u) ^ 2292049842u ^ 2292049842u), document.SelectedObjects()).Actions)
        {
            undoRecord.AddAction(action);
        }
        document.RemoveSelection(false);

        // Each cluster input tied to a hook takes the hook's recorded outside parameters as
        // sources; parameters no longer found in the host document are skipped.
        foreach (IGH_Param input in cluster.Params.Input)
        {
            Guid hookId = cluster.HookMap.GetHook(input);
            if (hookId == Guid.Empty)
            {
                continue;
            }
            foreach (Guid targetId in hookTargetMap.GetTargets(hookId))
            {
                IGH_Param target = document.FindParameter(targetId);
                if (target == null)
                {
                    continue;
                }
                input.AddSource(target);
            }
        }

        // Outputs are wired the other way round: each recorded recipient takes the cluster output
        // as a source.
        foreach (IGH_Param output in cluster.Params.Output)
        {
            Guid hookId = cluster.HookMap.GetHook(output);
            if (hookId == Guid.Empty)
            {
                continue;
            }
            foreach (Guid targetId in hookTargetMap.GetTargets(hookId))
            {
                IGH_Param target = document.FindParameter(targetId);
                if (target == null)
                {
                    continue;
                }
                target.AddSource(output);
            }
        }

        document.UndoServer.PushUndoRecord(undoRecord);

        // Validation runs only after the cluster is placed, wired and its undo record is pushed;
        // on failure null is returned.
        if (!cluster.TryValidate(primaryToken, secondaryToken))
        {
            return null;
        }
        cluster.ExpireSolution(true);
        return cluster;
    }

    /// <summary>
    /// Matches by instance id rather than by reference, because the copied and original parameters
    /// are separate objects that share ids.
    /// </summary>
    private static bool ContainsParameter(IEnumerable<IGH_Param> parameters, IGH_Param parameter)
    {
        IEnumerator<IGH_Param> enumerator = parameters.GetEnumerator();
        try
        {
            while (AdvanceEnumerator(enumerator))
            {
                if (GetInstanceGuid(enumerator.Current) == GetInstanceGuid(parameter))
                {
                    return true;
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
        return false;
    }

    internal static int GetSelectedCount(GH_Document document)
    {
        return document.SelectedCount;
    }

    internal static GH_UndoRecord CreateUndoRecord(string name)
    {
        return new GH_UndoRecord(name);
    }

    internal static GH_DocumentIO CreateDocumentIO(GH_Document document)
    {
        return new GH_DocumentIO(document);
    }

    internal static bool CopyToClipboard(GH_DocumentIO documentIO, GH_ClipboardType clipboardType, bool selectionOnly)
    {
        return documentIO.Copy(clipboardType, selectionOnly);
    }

    internal static bool PasteFromClipboard(GH_DocumentIO documentIO, GH_ClipboardType clipboardType)
    {
        return documentIO.Paste(clipboardType);
    }

    internal static GH_Document GetDocument(GH_DocumentIO documentIO)
    {
        return documentIO.Document;
    }

    internal static void DestroyProxySources(GH_Document document)
    {
        document.DestroyProxySources();
    }

    internal static RectangleF GetBoundingBox(GH_Document document, bool includeLimits)
    {
        return document.BoundingBox(includeLimits);
    }

    internal static Guid GetInstanceGuid(IGH_InstanceDescription description)
    {
        return description.InstanceGuid;
    }

    internal static bool AdvanceEnumerator(IEnumerator enumerator)
    {
        return enumerator.MoveNext();
    }

    internal static void DisposeObject(IDisposable disposable)
    {
        disposable.Dispose();
    }

    /// <summary>
    /// Maps a hook's instance id to the ids of the host-document parameters it replaced. Targets
    /// are appended in order and may repeat.
    /// </summary>
    private sealed class HookTargetMap
    {
        private readonly Dictionary<Guid, List<Guid>> _map = new Dictionary<Guid, List<Guid>>();

        internal void AddMapping(IGH_DocumentObject hook, IGH_Param target)
        {
            List<Guid> value;
            if (!_map.TryGetValue(GetInstanceGuid(hook), out value))
            {
                value = new List<Guid>();
                _map[GetInstanceGuid(hook)] = value;
            }
            value.Add(GetInstanceGuid(target));
        }

        internal bool MappingExists(IGH_DocumentObject hook)
        {
            return _map.ContainsKey(GetInstanceGuid(hook));
        }

        /// <summary>
        /// Returns a new empty list for an unknown id, so callers can loop over the result without
        /// a null check.
        /// </summary>
        internal List<Guid> GetTargets(Guid hookId)
        {
            List<Guid> value;
            if (!_map.TryGetValue(hookId, out value))
            {
                return new List<Guid>();
            }
            return value;
        }

        internal static Guid GetInstanceGuid(IGH_InstanceDescription description)
        {
            return description.InstanceGuid;
        }
    }
}
