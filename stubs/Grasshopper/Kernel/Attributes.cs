// Stand-in for the host's object attributes (Grasshopper.Kernel.Attributes): where an object
// sits on the canvas, how it lays out, draws and answers the mouse. Not the host's code.
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        bool Selected { get; set; }
        void PerformLayout();
        void ExpireLayout();
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e);
        IGH_Attributes Parent { get; set; }
        IGH_Attributes GetTopLevel { get; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        bool IsMenuRegion(PointF point);
    }

    public class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        private bool _laidOut;

        public GH_Attributes(T owner) { Owner = owner; Bounds = new RectangleF(0, 0, 100, 50); }

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public RectangleF Bounds { get; set; }
        public bool Selected { get; set; }

        public PointF Pivot
        {
            get => Bounds.Location;
            set => Bounds = new RectangleF(value, Bounds.Size);
        }

        protected virtual void Layout() { }

        public void PerformLayout() { Layout(); _laidOut = true; }

        /// <summary>Lays out now unless that was done since the last ExpireLayout.</summary>
        internal void EnsureLayout() { if (!_laidOut) PerformLayout(); }
        public void ExpireLayout() => _laidOut = false;

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;

        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;

        /// <summary>Where a right click opens the object's own menu: anywhere on it.</summary>
        public virtual bool IsMenuRegion(PointF point) => Bounds.Contains(point);

        private IGH_Attributes _parent;

        /// <summary>The attributes of the component a parameter belongs to; null for top-level objects.</summary>
        public IGH_Attributes Parent
        {
            get => _parent ?? ((Owner as ISolvedParam)?.Owner)?.Attributes;
            set => _parent = value;
        }

        /// <summary>The component's attributes for a parameter of one, else these.</summary>
        public IGH_Attributes GetTopLevel => Parent ?? this;

        /// <summary>A component's parameter sits on its edge, one 20-unit row per parameter.</summary>
        private PointF Grip(bool input)
        {
            if (Parent?.DocObject is IGH_Component c)
            {
                (Parent as GH_Attributes<IGH_Component>)?.EnsureLayout();
                int row = (input ? c.Params.Input : c.Params.Output).IndexOf(Owner as IGH_Param);
                if (row >= 0) return new PointF(input ? Parent.Bounds.Left : Parent.Bounds.Right, Parent.Bounds.Top + 14 + 20 * row);
            }
            return new PointF(input ? Bounds.Left : Bounds.Right, Bounds.Top + Bounds.Height / 2);
        }

        public virtual PointF InputGrip => Grip(true);

        public virtual PointF OutputGrip => Grip(false);

        /// <summary>A parameter draws the wires from its sources; any object draws its box.</summary>
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires && Owner is IGH_Param target)
                foreach (IGH_Param source in target.Sources)
                    GH_Painter.WireDrawer(graphics, source.Attributes.OutputGrip, InputGrip, source, target);
            if (channel != GH_CanvasChannel.Objects || Parent != null) return;
            graphics.FillRectangle(Brushes.Gainsboro, Bounds);
            graphics.DrawRectangle(Selected ? Pens.Green : Pens.Black, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            graphics.DrawString(Owner.NickName ?? "", SystemFonts.DefaultFont, Brushes.Black, Bounds.X + 4, Bounds.Y + 4);
        }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            if (!_laidOut) PerformLayout();
            Render(canvas, canvas.Graphics, channel);
        }
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public GH_ComponentAttributes(IGH_Component owner) : base(owner) { }

        /// <summary>The body between the input and output parameter columns.</summary>
        public RectangleF ContentBox => RectangleF.FromLTRB(Bounds.Left + 30, Bounds.Top, Bounds.Right - 30, Bounds.Bottom);

        /// <summary>A component's wires are those into its inputs.</summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
                foreach (IGH_Param p in Owner.Params.Input) p.Attributes.RenderToCanvas(canvas, channel);
            base.Render(canvas, graphics, channel);
        }

        /// <summary>Body height follows the longer side's parameter count.</summary>
        protected override void Layout()
        {
            int rows = System.Math.Max(1, System.Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            Bounds = new RectangleF(Pivot, new SizeF(120, rows * 20 + 8));
        }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_ObjectResponse { Ignore, Capture, Release, Handled }

    public enum GH_CanvasChannel { Groups, Wires, Objects, Overlay }
}

namespace Grasshopper.GUI
{
    /// <summary>A mouse event on the canvas, in canvas coordinates.</summary>
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(MouseButtons button, PointF canvasLocation)
        {
            Button = button;
            CanvasLocation = canvasLocation;
        }

        public GH_CanvasMouseEvent(GH_Viewport viewport, MouseEventArgs e)
            : this(e.Button, viewport.UnprojectPoint(e.Location))
        {
            ControlX = e.X;
            ControlY = e.Y;
        }

        /// <summary>Where the mouse is on the control, in pixels.</summary>
        public int ControlX { get; }
        public int ControlY { get; }

        public MouseButtons Button { get; }
        public PointF CanvasLocation { get; }
    }
}
