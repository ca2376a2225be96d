/*
 * Unpacks a component that holds its own inner document back onto the owner canvas. It measures
 * the inner objects, shifts owner objects aside to make room, then pastes copies of the inner
 * objects where the component sits. It rewires those copies to the component's upstream and
 * downstream wires through the cluster hooks, then removes the component. Every move, add and
 * remove goes into one undo record, which is pushed at the end so the whole change undoes as one
 * step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using WildBoar;

public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
    /// <summary>
    /// Places the contained objects back on the owner canvas, rewires them and removes this component.
    /// </summary>
    internal void ConvertSelectionToCluster()
    {
        GH_Document ownerDocument = PingOwnerDocument();
        if (ownerDocument == null)
            return;

        // The inner document holds the objects to unpack; without it there is nothing to place.
        if (document == null)
            return;

        GH_UndoRecord record = CreateUndoRecord(Module1.ResolveText<string>(unchecked(1471338899u - 2885742333u) ^ 2071310541u ^ 1871496372u));

        // Collect the contained objects and their combined extent
        List<Guid> ids = new List<Guid>();
        // The extent starts inverted so that the first object sets every edge.
        float left = float.MaxValue;
        float right = float.MinValue;
        float top = float.MaxValue;
        float bottom = float.MinValue;

        foreach (IGH_DocumentObject obj in GetDocumentObjects(document))
        {
            // Cluster input and output hooks are left out because the rewiring below takes their
            // place.
            if (GetComponentGuid(obj) == GetClusterInputId() || GetComponentGuid(obj) == GetClusterOutputId())
                continue;

            ids.Add(GetInstanceGuid(obj));
            left = Math.Min(left, GetBounds(GetAttributes(obj)).Left);
            right = Math.Max(right, obj.Attributes.Bounds.Right);
            top = Math.Min(top, obj.Attributes.Bounds.Top);
            bottom = Math.Max(bottom, obj.Attributes.Bounds.Bottom);
        }

        // Work out how much room the unpacked objects need
        RectangleF bounds = Attributes.Bounds;
        // Extra width is how much wider the contents are than the component. For example, contents
        // 300 wide and a component 100 wide give 200; contents narrower than the component give 0.
        int extraWidth = Convert.ToInt32(Math.Ceiling((double)(right - left)) - bounds.Width);
        extraWidth = Math.Max(extraWidth, 0);
        float threshold = bounds.Left;

        // Move everything to the right of this component aside
        foreach (IGH_DocumentObject obj in ownerDocument.Objects)
        {
            if (obj == this)
                continue;

            if (obj.ComponentGuid == GH_Group.GroupID)
                continue;

            // Only objects whose left edge is at or right of the component's left edge are
            // shifted. Groups are never moved here.
            if (obj.Attributes.Bounds.Left < threshold)
                continue;

            // The old pivot is recorded before the move so that undo can put the object back.
            record.AddAction(new GH_PivotAction(obj));
            PointF pivot = obj.Attributes.Pivot;
            pivot.X += extraWidth;
            // Rounds the shifted pivot to whole coordinates.
            pivot = GH_Convert.ToPoint(pivot);
            obj.Attributes.Pivot = pivot;
            obj.Attributes.ExpireLayout();
        }

        // Copy the contained objects and position them where this component sits
        GH_DocumentIO io = new GH_DocumentIO(document);
        io.Copy(GH_ClipboardType.Local, ids);
        io.Paste(GH_ClipboardType.Local);
        io.Document.DestroyProxySources();

        bounds = Attributes.Bounds;
        int offsetX = Convert.ToInt32(bounds.Left - left);
        // Left edges are aligned and vertical centres are matched. For example, a component
        // spanning 100 to 140 has its centre at 120. Contents spanning 0 to 200 have their centre
        // at 100. That gives offsetY = 20.
        int offsetY = Convert.ToInt32(0.5 * (bounds.Top + bounds.Bottom) - 0.5 * (top + bottom));
        io.Document.TranslateObjects(new Size(offsetX, offsetY), false);

        // Reconnect the incoming wires
        foreach (IGH_Param input in Params.Input)
        {
            Guid hookId = hookMap.GetHook(input);
            GH_ClusterInputHook inputHook = document.FindObject(hookId, true) as GH_ClusterInputHook;
            if (inputHook == null)
                continue;

            foreach (IGH_Param recipient in new List<IGH_Param>(inputHook.Recipients))
            {
                // The pasted copies still carry the inner document's instance ids, so a lookup by
                // the original id finds the copy. This is why ids are mutated only after rewiring.
                IGH_Param target = io.Document.FindParameter(recipient.InstanceGuid);
                if (target == null)
                    continue;

                // Every wire into the component input now feeds each copied parameter that the
                // input hook fed.
                foreach (IGH_Param source in new List<IGH_Param>(input.Sources))
                {
                    target.AddSource(source);
                }
            }
        }

        // Reconnect the outgoing wires
        foreach (IGH_Param output in Params.Output)
        {
            Guid hookId = hookMap.GetHook(output);
            GH_ClusterOutputHook outputHook = document.FindObject(hookId, true) as GH_ClusterOutputHook;
            if (outputHook == null)
                continue;

            foreach (IGH_Param source in new List<IGH_Param>(outputHook.Sources))
            {
                IGH_Param replacement = io.Document.FindParameter(source.InstanceGuid);
                if (replacement == null)
                    continue;

                foreach (IGH_Param recipient in new List<IGH_Param>(output.Recipients))
                {
                    // Downstream parameters switch from the component output to the copied
                    // parameter that fed the output hook.
                    recipient.ReplaceSource(output, replacement);
                }
            }
        }

        // Move the copied objects into the owner document
        io.Document.MutateAllIds();
        // The ids were made fresh just above, so the added objects do not take the inner
        // originals' ids.
        foreach (IGH_DocumentObject obj in io.Document.Objects)
        {
            ownerDocument.AddObject(obj, false, int.MaxValue);
            record.AddAction(new GH_AddObjectAction(obj));
        }

        // Remove this component
        record.AddAction(new GH_RemoveObjectAction(this));
        // The component's wires are detached before it is removed from the owner document.
        IsolateObject();
        ownerDocument.RemoveObject(this, false);
        ownerDocument.UndoServer.PushUndoRecord(record);
    }
}
