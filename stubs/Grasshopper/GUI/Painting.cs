// Stand-in for the host's canvas drawing helpers (Grasshopper.GUI.Canvas): the viewport's zoom,
// wire paths as cubic curves between grips, and the menu text box. Not the host's code.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    public enum GH_WireDirection { left, right }

    public partial class GH_Viewport
    {
        public float Zoom { get; set; } = 1f;
        public float ZoomInverse => 1f / Zoom;

        /// <summary>Where the canvas origin shows on the control: screen = canvas * Zoom + (Tx, Ty).</summary>
        public int Tx { get; set; }
        public int Ty { get; set; }

        public PointF UnprojectPoint(PointF screen) => new PointF((screen.X - Tx) / Zoom, (screen.Y - Ty) / Zoom);

        public PointF ProjectPoint(PointF canvas) => new PointF(canvas.X * Zoom + Tx, canvas.Y * Zoom + Ty);

        public RectangleF ProjectRectangle(RectangleF canvas) =>
            new RectangleF(ProjectPoint(canvas.Location), new SizeF(canvas.Width * Zoom, canvas.Height * Zoom));

        /// <summary>The canvas rectangle the control shows: its client area through the pan and zoom.</summary>
        public RectangleF VisibleRegion
        {
            get
            {
                Rectangle port = ScreenPort;
                return new RectangleF(UnprojectPoint(port.Location), new SizeF(port.Width / Zoom, port.Height / Zoom));
            }
        }
    }

    public class GH_Painter
    {
        private readonly GH_Canvas _canvas;

        internal GH_Painter(GH_Canvas canvas) { _canvas = canvas; }

        /// <summary>Whether a wire between the points could show in the visible region.</summary>
        public bool ConnectionVisible(PointF start, PointF end)
        {
            RectangleF box = RectangleF.FromLTRB(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Max(start.X, end.X), Math.Max(start.Y, end.Y));
            box.Inflate(50, 50);
            return box.IntersectsWith(_canvas.Viewport.VisibleRegion);
        }

        public delegate void ConnectionDrawer(Graphics graphics, PointF outGrip, PointF inGrip, IGH_Param source, IGH_Param target);

        /// <summary>What draws each wire in the paint pass; a plug-in may put its own in place.</summary>
        public static ConnectionDrawer WireDrawer { get; set; } = DrawDefaultConnection;

        /// <summary>A 2-unit grey curve; none for a target whose wires are hidden.</summary>
        public static void DrawDefaultConnection(Graphics graphics, PointF outGrip, PointF inGrip, IGH_Param source, IGH_Param target)
        {
            if (target.WireDisplay == GH_ParamWireDisplay.hidden) return;
            using (GraphicsPath path = ConnectionPath(outGrip, inGrip, GH_WireDirection.right, GH_WireDirection.left))
            using (var pen = new Pen(Color.FromArgb(target.WireDisplay == GH_ParamWireDisplay.faint ? 60 : 150, Color.Black), 2f))
                graphics.DrawPath(pen, path);
        }

        /// <summary>A wire: a cubic curve leaving each grip horizontally in its direction.</summary>
        public static GraphicsPath ConnectionPath(PointF start, PointF end, GH_WireDirection startDirection, GH_WireDirection endDirection)
        {
            float reach = Math.Max(20f, Math.Abs(end.X - start.X) / 2f);
            float s = startDirection == GH_WireDirection.right ? reach : -reach;
            float e = endDirection == GH_WireDirection.left ? -reach : reach;
            var path = new GraphicsPath();
            path.AddBezier(start, new PointF(start.X + s, start.Y), new PointF(end.X + e, end.Y), end);
            return path;
        }
    }
}

namespace Grasshopper.GUI
{
    /// <summary>A text box in a menu, telling of key presses and text changes.</summary>
    public class GH_MenuTextBox
    {
        public delegate void KeyDownEventHandler(GH_MenuTextBox sender, KeyEventArgs e);
        public delegate void TextChangedEventHandler(GH_MenuTextBox sender, string text);

        public GH_MenuTextBox(ToolStripDropDown menu, string text, bool lockOnFocus)
        {
            TextBox = new ToolStripTextBox { Text = text };
            menu.Items.Add(TextBox);
            TextBox.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
            TextBox.TextChanged += (s, e) => TextChanged?.Invoke(this, TextBox.Text);
        }

        public ToolStripTextBox TextBox { get; }
        public string Text { get => TextBox.Text; set => TextBox.Text = value; }

        public event KeyDownEventHandler KeyDown;
        public event TextChangedEventHandler TextChanged;
    }
}
