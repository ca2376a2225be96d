using System.Drawing.Imaging;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace WildBoar
{
    /// <summary>
    /// GH_AssemblyPriority that installs the toolbar shortcut manager
    /// as soon as the canvas is created.
    /// </summary>
    public partial class ToolbarManagerPriority : GH_AssemblyPriority
    {
        /// <summary>
        /// Runs while Grasshopper loads assemblies, before any canvas exists, so installation is
        /// deferred to CanvasCreated.
        /// </summary>
        public override GH_LoadingInstruction PriorityLoad()
        {
            GhRestartReset.EnsureHooked();
            SubscribeCanvasCreated(OnCanvasCreated);
            return GH_LoadingInstruction.Proceed;
        }

        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Install returns at once while installed; once GhRestartReset has reset it for a
            // destroyed canvas, the next canvas installs the toolbar again.
            ToolbarManager.Install();
            CanvasShortcutHook.Enable();
        }

        internal static void UnsubscribeCanvasCreated(Instances.CanvasCreatedEventHandler handler)
        {
            Instances.CanvasCreated -= handler;
        }
    }
}
