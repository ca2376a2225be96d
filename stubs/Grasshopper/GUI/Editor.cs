// Stand-in for the host's editor window (Grasshopper.GUI): a Form with the main menu, a ribbon,
// the canvas toolbar and the canvas, which announces its canvas as the host does. Not the
// host's code.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    public class GH_Canvas : Control
    {
        public GH_Canvas()
        {
            BackColor = Color.FromArgb(212, 208, 200);
            DoubleBuffered = true;
        }

        public GH_Document Document { get; set; }

        public GH_Viewport Viewport { get; } = new GH_Viewport();

        public GH_Painter Painter => new GH_Painter(this);

        /// <summary>The graphics of the paint pass under way.</summary>
        public Graphics Graphics { get; private set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Document == null) return;
            Graphics = e.Graphics;
            foreach (GH_CanvasChannel channel in new[] { GH_CanvasChannel.Objects, GH_CanvasChannel.Overlay })
                foreach (IGH_DocumentObject obj in Document.Objects)
                    obj.Attributes.RenderToCanvas(this, channel);
            Graphics = null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (Document == null) return;
            var ev = new GH_CanvasMouseEvent(e.Button, e.Location);
            foreach (IGH_DocumentObject obj in Document.Objects.Reverse())
                if (obj.Attributes.Bounds.Contains(e.Location) && obj.Attributes.RespondToMouseDown(this, ev) != GH_ObjectResponse.Ignore)
                {
                    Invalidate();
                    return;
                }
        }
    }
}

namespace Grasshopper.GUI.Ribbon
{
    public class GH_Ribbon : UserControl
    {
        public GH_Ribbon() { Height = 96; BackColor = SystemColors.Control; }
    }
}

namespace Grasshopper.GUI
{
    public class GH_DocumentEditor : Form
    {
        public GH_DocumentEditor()
        {
            Text = "Grasshopper";
            Size = new Size(1000, 700);
            Canvas = new GH_Canvas { Dock = DockStyle.Fill, Document = new GH_Document() };
            Ribbon = new GH_Ribbon { Dock = DockStyle.Top };
            CanvasToolbar = new ToolStrip { Name = "canvasToolbar", Dock = DockStyle.Top };
            var menu = new MenuStrip { Dock = DockStyle.Top };
            foreach (string title in new[] { "&File", "&Edit", "&View", "&Display", "&Solution", "&Help" })
                menu.Items.Add(new ToolStripMenuItem(title) { Name = title.Replace("&", "") + "Menu" });
            ((ToolStripMenuItem)menu.Items[3]).DropDownItems.Add(new ToolStripMenuItem("Show Tooltip") { Name = "Show Tooltip", CheckOnClick = true, Checked = true });
            // Docked controls stack from the last added: the menu on top, then ribbon, then toolbar.
            Controls.Add(Canvas);
            Controls.Add(CanvasToolbar);
            Controls.Add(Ribbon);
            Controls.Add(menu);
            MainMenuStrip = menu;
            Instances.DocumentEditor = this;
            Instances.ActiveCanvas = Canvas;
            Instances.OnCanvasCreated(Canvas);
        }

        public GH_Canvas Canvas { get; }
        public GH_Ribbon Ribbon { get; }
        public ToolStrip CanvasToolbar { get; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Instances.OnCanvasDestroyed(Canvas);
            if (Instances.DocumentEditor == this) { Instances.DocumentEditor = null; Instances.ActiveCanvas = null; }
        }
    }
}

namespace Grasshopper
{
    public static class Instances
    {
        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);
        public delegate void CanvasDestroyedEventHandler(GH_Canvas canvas);

        public static event CanvasCreatedEventHandler CanvasCreated;
        public static event CanvasDestroyedEventHandler CanvasDestroyed;

        public static GUI.GH_DocumentEditor DocumentEditor { get; internal set; }
        public static GH_Canvas ActiveCanvas { get; internal set; }
        public static GH_SettingsServer Settings { get; } = new GH_SettingsServer("grasshopper_kernel");
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
        public static GH_DocumentServer DocumentServer { get; } = new GH_DocumentServer();

        public static void RedrawCanvas() => ActiveCanvas?.Invalidate();

        internal static void OnCanvasCreated(GH_Canvas canvas) => CanvasCreated?.Invoke(canvas);
        internal static void OnCanvasDestroyed(GH_Canvas canvas) => CanvasDestroyed?.Invoke(canvas);
    }
}

namespace Grasshopper.GUI.Canvas
{
    /// <summary>Something the canvas asks before it acts; plug-ins register their own.</summary>
    public interface IGH_CanvasValidator { }
}
