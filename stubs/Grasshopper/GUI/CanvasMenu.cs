// Stand-in for more of the host's canvas (Grasshopper.GUI.Canvas): its old-style right-click
// menu, double clicks on objects, whether it takes modifier keys and widget clicks, the screen part of its viewport, named
// views, and the application-data folder. Not the host's code.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Grasshopper.GUI.Canvas
{
    public partial class GH_Canvas
    {
        /// <summary>Whether the canvas answers keys and the mouse; off while a control inside it is typed into.</summary>
        public bool ModifiersEnabled => !HasControlWithFocus;

        /// <summary>Whether a widget has the mouse.</summary>
        public bool IsActiveWidget { get; set; }

        /// <summary>A double click goes to the topmost object under the mouse.</summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (Document == null) return;
            var ev = new GH_CanvasMouseEvent(Viewport, e);
            Kernel.IGH_DocumentObject obj = Document.Objects.LastOrDefault(o => o.Attributes.Bounds.Contains(ev.CanvasLocation));
            if (obj != null && obj.Attributes.RespondToMouseDoubleClick(this, ev) != GH_ObjectResponse.Ignore) Invalidate();
        }

        /// <summary>The canvas menu as the host builds it, not shown yet.</summary>
        public ToolStripDropDownMenu CanvasOldSchoolMenu()
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add(new ToolStripMenuItem("Canvas") { Enabled = false });
            menu.Items.Add(new ToolStripMenuItem("Cluster") { Enabled = Document != null && Document.SelectedCount > 0 });
            return menu;
        }
    }

    public partial class GH_Viewport
    {
        /// <summary>The control's client area, in pixels.</summary>
        public Rectangle ScreenPort => Owner?.ClientRectangle ?? Rectangle.Empty;
    }

    /// <summary>A view that shows a canvas rectangle in a screen rectangle.</summary>
    public class GH_NamedView
    {
        private readonly Rectangle _screen;
        private readonly RectangleF _canvas;

        public GH_NamedView(Rectangle screenPort, RectangleF canvasRegion) { _screen = screenPort; _canvas = canvasRegion; }

        /// <summary>Zooms and pans the canvas so the region fills the screen rectangle; the host animates over the given milliseconds.</summary>
        public void SetToViewport(GH_Canvas canvas, int milliseconds)
        {
            if (_canvas.Width <= 0 || _canvas.Height <= 0 || _screen.Width <= 0 || _screen.Height <= 0) return;
            GH_Viewport v = canvas.Viewport;
            v.Zoom = Math.Min(_screen.Width / _canvas.Width, _screen.Height / _canvas.Height);
            v.Tx = (int)Math.Round(_screen.X + _screen.Width / 2f - (_canvas.X + _canvas.Width / 2f) * v.Zoom);
            v.Ty = (int)Math.Round(_screen.Y + _screen.Height / 2f - (_canvas.Y + _canvas.Height / 2f) * v.Zoom);
            canvas.Invalidate();
        }
    }
}

namespace Grasshopper.Kernel
{
    public static partial class GH_Convert
    {
        /// <summary>The point rounded to whole units.</summary>
        public static Point ToPoint(PointF point) => Point.Round(point);
    }
}

namespace Grasshopper
{
    public static class Folders
    {
        /// <summary>The host's folder under the user's application data.</summary>
        public static string AppDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper");
    }
}
