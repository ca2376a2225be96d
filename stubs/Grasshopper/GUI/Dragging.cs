// Stand-in for the host's own moving and sizing of objects on the canvas: the drag that moves
// the pressed object (and the rest of the selection with it), objects that are sized by their
// edges, and the border strips such an object is sized by. Not the host's code.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas.Interaction
{
    /// <summary>
    /// Moves the objects picked up at the press by as much as the mouse moved since; pressing an
    /// unselected object selects it alone first. A press on empty canvas picks up nothing.
    /// </summary>
    public class GH_DragInteraction : GH_AbstractInteraction
    {
        private readonly PointF _start;
        private readonly List<KeyValuePair<IGH_Attributes, PointF>> _picked = new List<KeyValuePair<IGH_Attributes, PointF>>();

        public GH_DragInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e) : base(canvas, e, true)
        {
            _start = e.CanvasLocation;
            GH_Document doc = canvas.Document;
            IGH_DocumentObject pressed = doc?.Objects.LastOrDefault(o => o.Attributes.Bounds.Contains(e.CanvasLocation));
            if (pressed == null) return;
            if (!pressed.Attributes.Selected)
                foreach (IGH_DocumentObject o in doc.Objects) o.Attributes.Selected = o == pressed;
            foreach (IGH_DocumentObject o in doc.Objects.Where(o => o.Attributes.Selected))
                _picked.Add(new KeyValuePair<IGH_Attributes, PointF>(o.Attributes, o.Attributes.Pivot));
        }

        /// <summary>The press that starts the drag was taken when it was made; it is left to the objects.</summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            float dx = e.CanvasLocation.X - _start.X, dy = e.CanvasLocation.Y - _start.Y;
            foreach (KeyValuePair<IGH_Attributes, PointF> p in _picked)
            {
                p.Key.Pivot = new PointF(p.Value.X + dx, p.Value.Y + dy);
                p.Key.ExpireLayout();
            }
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Release;
    }
}

namespace Grasshopper.GUI.Canvas
{
    /// <summary>One side strip of an object that is sized by its edges, its corners left out.</summary>
    public class GH_Border
    {
        private readonly RectangleF _strip;

        private GH_Border(RectangleF strip) { _strip = strip; }

        public static List<GH_Border> CreateBorders(RectangleF bounds, Padding padding)
        {
            float inner = bounds.Top + padding.Top, height = bounds.Height - padding.Top - padding.Bottom;
            float left = bounds.Left + padding.Left, width = bounds.Width - padding.Left - padding.Right;
            var strips = new[]
            {
                new RectangleF(bounds.Left, inner, padding.Left, height),
                new RectangleF(bounds.Right - padding.Right, inner, padding.Right, height),
                new RectangleF(left, bounds.Top, width, padding.Top),
                new RectangleF(left, bounds.Bottom - padding.Bottom, width, padding.Bottom),
            };
            return strips.Where(s => s.Width > 0 && s.Height > 0).Select(s => new GH_Border(s)).ToList();
        }

        public bool Contains(PointF point) => _strip.Contains(point);
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>Objects the canvas talks to while the mouse is near their edges.</summary>
    internal interface IGH_Sizable
    {
        bool InSizingZone(PointF point);
    }

    /// <summary>
    /// Attributes of an object sized by dragging its edges: a press within six units of an edge
    /// moves that edge (two at a corner) with the mouse.
    /// </summary>
    public class GH_ResizableAttributes<T> : GH_Attributes<T>, IGH_Sizable where T : IGH_DocumentObject
    {
        internal const float Margin = 6f;

        public GH_ResizableAttributes(T owner) : base(owner) { }

        bool IGH_Sizable.InSizingZone(PointF p)
        {
            RectangleF b = Bounds;
            return b.Contains(p) && !RectangleF.Inflate(b, -Margin, -Margin).Contains(p);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Left || !((IGH_Sizable)this).InSizingZone(e.CanvasLocation)) return GH_ObjectResponse.Ignore;
            sender.ActiveInteraction = new SizeInteraction(sender, e, this);
            return GH_ObjectResponse.Handled;
        }

        private sealed class SizeInteraction : GH_AbstractInteraction
        {
            private readonly IGH_Attributes _target;
            private readonly RectangleF _from;
            private readonly PointF _start;
            private readonly int _h, _v; // -1 the left or top edge, 1 the right or bottom one, 0 neither

            public SizeInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e, IGH_Attributes target) : base(canvas, e, true)
            {
                _target = target;
                _from = target.Bounds;
                _start = e.CanvasLocation;
                _h = _start.X <= _from.Left + Margin ? -1 : _start.X >= _from.Right - Margin ? 1 : 0;
                _v = _start.Y <= _from.Top + Margin ? -1 : _start.Y >= _from.Bottom - Margin ? 1 : 0;
            }

            public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                float dx = e.CanvasLocation.X - _start.X, dy = e.CanvasLocation.Y - _start.Y;
                float l = _from.Left + (_h < 0 ? dx : 0), r = _from.Right + (_h > 0 ? dx : 0);
                float t = _from.Top + (_v < 0 ? dy : 0), b = _from.Bottom + (_v > 0 ? dy : 0);
                _target.Bounds = RectangleF.FromLTRB(l, t, System.Math.Max(r, l + 2 * Margin), System.Math.Max(b, t + 2 * Margin));
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }

            public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Release;
        }
    }
}

namespace Grasshopper.Kernel.Special
{
    public class GH_NumberSliderAttributes : Attributes.GH_ResizableAttributes<GH_NumberSlider>
    {
        public GH_NumberSliderAttributes(GH_NumberSlider owner) : base(owner) { }
    }
}
