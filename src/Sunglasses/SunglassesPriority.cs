/*
 * Adds a Sunglasses item to Grasshopper's Display menu after the first canvas is created, and
 * disposes Settings whenever a canvas is destroyed. PriorityLoad only subscribes the handlers that
 * do this work.
 */
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using AlneVia;

namespace Sunglasses
{
    public class SunglassesPriority : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            Instances.CanvasCreated += new Instances.CanvasCreatedEventHandler(Instances_CanvasCreated);
            Instances.CanvasDestroyed += new Instances.CanvasDestroyedEventHandler(Instances_CanvasDestroyed);
            return GH_LoadingInstruction.Proceed;
        }
        private void Instances_CanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribing first makes the insertion run once, so later canvases add no duplicate
            // item.
            Instances.CanvasCreated -= new Instances.CanvasCreatedEventHandler(Instances_CanvasCreated);
            GH_DocumentEditor f = Instances.DocumentEditor;
            if (f != null)
            {
                ToolStripItem[] displayItems = f.MainMenuStrip.Items.Find("&Display", false);

                if (displayItems.Length > 0)
                {
                    ToolStripItemCollection items = ((ToolStripMenuItem)displayItems[0]).DropDownItems;
                    // Without a Show Tooltip entry, the menu is left unchanged.
                    if (items.Find("Show Tooltip", false).Length > 0)
                    {
                        // Index 3 makes the new entry the fourth item in the dropdown.
                        items.Insert(3, new SunglassesMenuItem());
                    }
                }
            }
        }
        private void Instances_CanvasDestroyed(GH_Canvas canvas)
        {
            // This handler stays subscribed, so disposal runs on every canvas destruction.
            Settings.Dispose();
        }
    }
}
