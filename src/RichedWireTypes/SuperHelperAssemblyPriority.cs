/*
 * Once Grasshopper creates its canvas, this class adds a custom menu to the document editor's main
 * menu and sets up wire drawing replacement. PriorityLoad subscribes to canvas creation. That
 * handler detaches itself and then subscribes to the active canvas's document-change event. Both
 * handlers attempt the setup whenever a document editor exists. The setupDone flag ensures the
 * setup runs at most once, whichever handler gets there first.
 */
using Grasshopper.GUI.Ethereal;
using Grasshopper.Kernel;
using Grasshopper.Special;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace RichedWireTypes
{
  public class SuperHelperAssemblyPriority : GH_AssemblyPriority
  {
    public override GH_LoadingInstruction PriorityLoad()
    {
      Grasshopper.Instances.CanvasCreated += (Grasshopper.Instances.CanvasCreatedEventHandler) this.Instances_CanvasCreated;
      return GH_LoadingInstruction.Proceed;
    }

    private void Instances_CanvasCreated(Grasshopper.GUI.Canvas.GH_Canvas canvas)
    {
      // Detaching first means later canvas creations neither add more document-change handlers nor
      // repeat the setup attempt.
      Grasshopper.Instances.CanvasCreated -= new Grasshopper.Instances.CanvasCreatedEventHandler(this.Instances_CanvasCreated);
      Grasshopper.GUI.GH_DocumentEditor documentEditor = Grasshopper.Instances.DocumentEditor;
      // This subscription gives the setup a second chance if the editor is still null at this
      // point.
      Grasshopper.Instances.ActiveCanvas.DocumentChanged += new Grasshopper.GUI.Canvas.GH_Canvas.DocumentChangedEventHandler(this.ActiveCanvas_DocumentChanged);
      if (documentEditor != null)
        this.DoingSomethingFirst(documentEditor);
    }

    private void ActiveCanvas_DocumentChanged(
      Grasshopper.GUI.Canvas.GH_Canvas sender,
      Grasshopper.GUI.Canvas.GH_CanvasDocumentChangedEventArgs e)
    {
      // Detaching here limits this handler to the first document change.
      Grasshopper.Instances.ActiveCanvas.DocumentChanged -= new Grasshopper.GUI.Canvas.GH_Canvas.DocumentChangedEventHandler(this.ActiveCanvas_DocumentChanged);
      Grasshopper.GUI.GH_DocumentEditor documentEditor = Grasshopper.Instances.DocumentEditor;
      // The setup runs here only if it did not already run when the canvas was created.
      if (documentEditor != null)
        this.DoingSomethingFirst(documentEditor);
    }

    private bool setupDone;

    private void DoingSomethingFirst(Grasshopper.GUI.GH_DocumentEditor editor) {
      if (this.setupDone)
        return;
      // The flag is set before the menu insertion, so if the insertion throws, the setup is not
      // retried.
      this.setupDone = true;
      ((ToolStripMenuItem) editor.MainMenuStrip.Items[3]).DropDownItems.Insert(3, MenuCreator.CreateMajorMenu());

      // This line runs only after the menu insert succeeds.
      WireDrawReplacer.Init();
    }
  }
}
