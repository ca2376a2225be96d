/*
 * Keeps this component's parameters editable and rebuilds its attached document when a modified
 * document is reported. Once the flag check passes, the modified document is written into a chunk
 * and read back into a new document. An undo record is then registered, the new document is
 * attached, and the owner document's cache is cleared; any error is shown in a message box.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Undo;
using System;
using System.Windows.Forms;
using WildBoar;

public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
    /// <summary>
    /// Every input becomes optional with a renamable nickname; outputs only get renamable
    /// nicknames.
    /// </summary>
    public void VariableParameterMaintenance()
    {
        foreach (var p in GetInputParams(GetComponentParams()))
        {
            SetParamOptional(p, true);
            SetMutableNickName(p, true);
        }

        foreach (var p in GetOutputParams(GetComponentParams()))
        {
            SetMutableNickName(p, true);
        }

    }
    public void DocumentModified(GH_Document modifiedDocument)
    {
        if (modifiedDocument == null)
        {
            return;
        }

        // Changes are ignored unless this component's flag is set.
        if (!GetFlag(this))
        {
            return;
        }

        GH_Document doc = PingOwnerDocument();
        if (doc == null)
        {
            return;
        }

        try
        {
            GH_LooseChunk chunk = CreateLooseChunk("DynamicParameters");
            WriteDocument(modifiedDocument, chunk);

            GH_Document copy = CreateDocument();
            // If the chunk can't be read, the new document is disposed and the cache is still
            // cleared, so nothing half-built is attached.
            if (!ReadDocument(copy, chunk))
            {
                DisposeDocument(copy);
                DestroyCache(doc);
                return;
            }

            // The undo action is recorded before the new document is attached, so it captures the
            // component's earlier state.
            GH_UndoRecord record = CreateUndoRecord(Module1.nij<string>(506736129u));
            AddUndoAction(record, CreateGenericAction(this));
            RecordUndo(record);

            AttachDocument(this, copy);
            IsUnlockValid(this);
            DestroyCache(doc);
        }
        catch (Exception e)
        {
            // Exceptions are reported to the user rather than rethrown.
            ShowMessage("Error restoring Parameters from save!\n" + e.Message, Module1.nin<string>(3657805439u ^ 298407317u), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
    public GH_Document OwnerDocument()
    {
        return PingOwnerDocument();
    }
}
