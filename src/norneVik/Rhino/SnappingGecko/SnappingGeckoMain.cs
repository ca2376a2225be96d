/*
 * Lets a Grasshopper plugin replace the default left-button drag and resize on the canvas with a
 * SnapWrapper interaction, and adds a "Snapping Gecko" menu that edits the shared SnapSettings
 * singleton. PriorityLoad only subscribes to canvas creation. The first CanvasCreated handler
 * unsubscribes itself, then attaches or detaches Canvas_MouseDown according to Activated. It
 * re-runs that step whenever SnapSettings reports a property change, and then builds the menu.
 * Menu clicks write into SnapSettings, and the dropdown re-reads it on opening, so changes made
 * elsewhere show up there too.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using System;
using System.Windows.Forms;
using norneVik.Rhino.SnappingGecko.Settings;

namespace norneVik.Rhino.SnappingGecko
{
    /// <summary>
    /// Grasshopper plugin main class
    /// </summary>
    public class SnappingGeckoMain : GH_AssemblyPriority
    {
        /// <summary>
        /// Kept as fields so the dropdown refresh, the global toggle click and the shortcut
        /// aggregation can reach the same item instances after SetupMenu has run.
        /// </summary>
        private ToolStripMenuItem sgGlobalToggleMenuItem;
        private ToolStripMenuItem sgSnapToEdgesMenuItem;
        private ToolStripMenuItem sgSnapToCentersMenuItem;
        private ToolStripMenuItem sgSnapToWiresMenuItem;

        /// <summary>
        /// True only when the global toggle is on and at least one snap kind is on; for example,
        /// global on with edges, centers and wires all off gives false, and the mouse handler is
        /// then detached.
        /// </summary>
        private static bool Activated =>
            SnapSettings.Instance.GlobalToggle &&
            (SnapSettings.Instance.SnapToEdges || SnapSettings.Instance.SnapToCenters || SnapSettings.Instance.SnapToWires);

        /// <summary>
        /// Nothing is hooked here; the canvas work waits for the CanvasCreated event.
        /// </summary>
        public override GH_LoadingInstruction PriorityLoad()
        {
            Instances.CanvasCreated += CanvasCreatedEventHandler;

            return GH_LoadingInstruction.Proceed;
        }

        /// <summary>
        /// Looks only at top-level Panel controls of the document editor and their direct GH_Canvas
        /// children, and returns quietly when there is no editor or control collection.
        /// </summary>
        public static void ToggleSnappingGecko(bool activate)
        {
            // Get grasshopper canvas
            var docEdit = Instances.DocumentEditor;
            var controls = docEdit?.Controls;
            if (controls == null)
                return;

            foreach (Control control in controls)
            {
                if (!(control is Panel panel))
                    continue;

                foreach (Control child in panel.Controls)
                {
                    var canvas = child as GH_Canvas;

                    // Update canvas mouse down eventhandlers
                    if (canvas != null)
                    {
                        // Removing first makes repeated calls harmless: calling with true twice
                        // leaves one subscription, and calling with false leaves none.
                        canvas.MouseDown -= Canvas_MouseDown;
                        if (activate)
                            canvas.MouseDown += Canvas_MouseDown;
                    }
                }
            }
        }

        /// <summary>
        /// Handles only left presses on a GH_Canvas and leaves a running GH_DragInteraction alone.
        /// A press with no active object wraps a new drag in SnapWrapper. A press on an object
        /// starts a resizing SnapWrapper unless snapping is off or the press lands on the border of
        /// resizable attributes.
        /// </summary>
        private static void Canvas_MouseDown(object sender, MouseEventArgs e)
        {
            // Validate sender and left button
            if (!(sender is GH_Canvas canvas) || e.Button != MouseButtons.Left)
                return;

            // Get mouse event args
            var mouseEvent = new GH_CanvasMouseEvent(canvas.Viewport, e);

            // Existing drag interaction
            if (canvas.ActiveInteraction is GH_DragInteraction)
                return;

            // Wrap a new drag interaction when no object is active
            if (canvas.ActiveObject == null)
            {
                // The plain GH_DragInteraction is built first and handed to SnapWrapper, which
                // receives it along with the canvas and the mouse event.
                var dragInteraction = new GH_DragInteraction(canvas, mouseEvent);
                var snapDragInteraction = new SnapWrapper(canvas, mouseEvent, dragInteraction);
                // Setting ActiveInteraction puts the wrapper in charge of this press in place of
                // the interaction the canvas would otherwise start.
                canvas.ActiveInteraction = snapDragInteraction;
                return;
            }

            // Get active object properties
            var resizableAttributes = canvas.ActiveObject.Attributes;
            // Worked out before the type test below, so it runs for every active object.
            var isMouseDownOnBorders = IsMouseDownOnBorders(resizableAttributes, mouseEvent);

            // Return if default action conditions are met
            if (!Activated ||
                (Utils.IsSubclassOfRawGeneric(typeof(GH_ResizableAttributes<GH_Panel>).GetGenericTypeDefinition(), resizableAttributes.GetType()) && isMouseDownOnBorders))
            {
                // The open generic GH_ResizableAttributes<> is passed, so the test covers
                // attributes derived from it with any type argument. A border press on those, or
                // any press while Activated is false, is left to Grasshopper's own handling.
                return;
            }

            // Create interactions
            var snapInteraction = new SnapWrapper(canvas, mouseEvent, resizableAttributes)
            {
                // Set resize param
                Resizing = true
            };

            // Setup interaction
            canvas.ActiveInteraction = snapInteraction;
        }

        /// <summary>
        /// Finds the padding around the attributes' Bounds and reports whether the canvas location
        /// falls in any border built from those bounds and that padding. Padding comes from a
        /// non-public instance "Padding" property read by reflection. If that fails, number sliders
        /// use right-side padding of 6 and everything else uses 6 on all sides.
        /// </summary>
        private static bool IsMouseDownOnBorders(IGH_Attributes resizableAttributes, GH_CanvasMouseEvent me)
        {
            Padding? padding = null;

            // Get padding property
            try
            {
                // Only the immediate base type is searched. Any exception is swallowed, and a
                // value that is not a Padding becomes null through "as", so both cases fall
                // through to the defaults below.
                padding = resizableAttributes.GetType().BaseType?.GetProperty("Padding", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(resizableAttributes) as Padding?;
            }
            catch (Exception)
            {
            }

            // Use default number slider padding
            if (padding == null && resizableAttributes is GH_NumberSliderAttributes)
                padding = new Padding(0, 0, 6, 0);

            // Ensure there is a padding
            if (padding == null)
                padding = new Padding(6);

            // Get new bounds and check is mouse location is contained
            var borders = GH_Border.CreateBorders(resizableAttributes.Bounds, padding.Value);
            foreach (var border in borders)
            {
                if (border.Contains(me.CanvasLocation))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Unsubscribing here means hooking, the settings subscription and the menu are set up
        /// once, for the first canvas only.
        /// </summary>
        private void CanvasCreatedEventHandler(GH_Canvas canvas)
        {
            Instances.CanvasCreated -= CanvasCreatedEventHandler;

            // Toggle snaps
            ToggleSnappingGecko(Activated);
            // The canvas is hooked or let go whatever turns snapping on or off: the menu, the
            // settings page or its reset.
            SnapSettings.Instance.PropertyChanged += (s, e) => ToggleSnappingGecko(Activated);

            // Get document editor
            var docEdit = Instances.DocumentEditor;
            // Without an editor no menu is built, but the canvas hook and settings subscription
            // above are already in place.
            if (docEdit == null)
                return;

            SetupMenu(docEdit);
        }

        /// <summary>
        /// CheckOnClick makes WinForms flip Checked before raising Click, so each click handler
        /// reads the new state. Every item starts from the current SnapSettings values.
        /// </summary>
        private void SetupMenu(GH_DocumentEditor docEdit)
        {
            // Create snap menu
            var sgMenu = new ToolStripMenuItem();

            // Setup global toggle menu item
            sgGlobalToggleMenuItem = new ToolStripMenuItem();
            sgGlobalToggleMenuItem.Name = "sgGlobalToggleMenuItem";
            sgGlobalToggleMenuItem.Text = "Global Toggle";
            sgGlobalToggleMenuItem.CheckOnClick = true;
            sgGlobalToggleMenuItem.Checked = SnapSettings.Instance.GlobalToggle;
            sgGlobalToggleMenuItem.Click += SgGlobalToggleMenuItem_Click;

            // Setup snap to edges menu item
            sgSnapToEdgesMenuItem = new ToolStripMenuItem();
            sgSnapToEdgesMenuItem.Name = "sgSnapToEdgesMenuItem";
            sgSnapToEdgesMenuItem.Text = "Snap To Edges";
            sgSnapToEdgesMenuItem.CheckOnClick = true;
            sgSnapToEdgesMenuItem.Checked = SnapSettings.Instance.SnapToEdges;
            sgSnapToEdgesMenuItem.Click += SgSnapToEdgesMenuItem_Click;

            // Setup snap to centers menu item
            sgSnapToCentersMenuItem = new ToolStripMenuItem();
            sgSnapToCentersMenuItem.Name = "sgSnapToCentersMenuItem";
            sgSnapToCentersMenuItem.Text = "Snap To Centers";
            sgSnapToCentersMenuItem.CheckOnClick = true;
            sgSnapToCentersMenuItem.Checked = SnapSettings.Instance.SnapToCenters;
            sgSnapToCentersMenuItem.Click += SgSnapToCentersMenuItem_Click;

            // Setup snap to wires menu item
            sgSnapToWiresMenuItem = new ToolStripMenuItem();
            sgSnapToWiresMenuItem.Name = "sgSnapToWiresMenuItem";
            sgSnapToWiresMenuItem.Text = "Snap To Wires";
            sgSnapToWiresMenuItem.CheckOnClick = true;
            sgSnapToWiresMenuItem.Checked = SnapSettings.Instance.SnapToWires;
            sgSnapToWiresMenuItem.Click += SgSnapToWiresMenuItem_Click;

            // Update on dropdown checked results
            sgMenu.DropDownOpened += SgMenu_DropDownOpened;

            // Add menu items to the SG menu and add to the main menu
            docEdit.MainMenuStrip.SuspendLayout();
            // Items are added while layout is suspended, and ResumeLayout(false) followed by
            // PerformLayout gives a single layout pass.
            docEdit.MainMenuStrip.Items.AddRange(new ToolStripItem[] { sgMenu });
            sgMenu.DropDownItems.Add(sgGlobalToggleMenuItem);
            sgMenu.DropDownItems.Add(sgSnapToEdgesMenuItem);
            sgMenu.DropDownItems.Add(sgSnapToCentersMenuItem);
            sgMenu.DropDownItems.Add(sgSnapToWiresMenuItem);
            docEdit.MainMenuStrip.ResumeLayout(false);
            docEdit.MainMenuStrip.PerformLayout();

            // Setup menu item names for the shortcuts
            sgMenu.Name = "sgMenu";
            sgMenu.Text = "Snapping Gecko";

            // A static event, subscribed once because SetupMenu runs only from the self-removing
            // CanvasCreated handler.
            GH_DocumentEditor.AggregateShortcutMenuItems += GH_DocumentEditor_AggregateShortcutMenuItems;
        }

        /// <summary>
        /// Resyncing on every opening keeps the checks right after changes made outside this menu,
        /// such as on the settings page.
        /// </summary>
        private void SgMenu_DropDownOpened(object sender, EventArgs e)
        {
            sgGlobalToggleMenuItem.Checked = SnapSettings.Instance.GlobalToggle;
            sgSnapToEdgesMenuItem.Checked = SnapSettings.Instance.SnapToEdges;
            sgSnapToCentersMenuItem.Checked = SnapSettings.Instance.SnapToCenters;
            sgSnapToWiresMenuItem.Checked = SnapSettings.Instance.SnapToWires;
            // The kinds are greyed while the global toggle is off.
            sgSnapToEdgesMenuItem.Enabled = sgSnapToCentersMenuItem.Enabled = sgSnapToWiresMenuItem.Enabled = SnapSettings.Instance.GlobalToggle;
        }

        /// <summary>
        /// Each kind handler copies the item's new check state into SnapSettings. Re-hooking the
        /// canvas relies on the PropertyChanged subscription made at canvas creation.
        /// </summary>
        private void SgSnapToWiresMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem)
                SnapSettings.Instance.SnapToWires = menuItem.Checked;
        }

        private void SgSnapToCentersMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem)
                SnapSettings.Instance.SnapToCenters = menuItem.Checked;
        }

        private void SgSnapToEdgesMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem)
                SnapSettings.Instance.SnapToEdges = menuItem.Checked;
        }

        /// <summary>
        /// Besides storing the toggle, the three kind items are enabled or greyed at once,
        /// following the same rule the dropdown refresh uses.
        /// </summary>
        private void SgGlobalToggleMenuItem_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem menuItem))
                return;

            SnapSettings.Instance.GlobalToggle = menuItem.Checked;

            sgSnapToEdgesMenuItem.Enabled = menuItem.Checked;
            sgSnapToCentersMenuItem.Enabled = menuItem.Checked;
            sgSnapToWiresMenuItem.Enabled = menuItem.Checked;
        }

        /// <summary>
        /// Offers the same four item instances for shortcut assignment, so a shortcut acts exactly
        /// like a click on the menu item.
        /// </summary>
        private void GH_DocumentEditor_AggregateShortcutMenuItems(object sender, GH_MenuShortcutEventArgs e)
        {
            e.AppendItem(sgGlobalToggleMenuItem);
            e.AppendItem(sgSnapToEdgesMenuItem);
            e.AppendItem(sgSnapToCentersMenuItem);
            e.AppendItem(sgSnapToWiresMenuItem);
        }
    }
}
