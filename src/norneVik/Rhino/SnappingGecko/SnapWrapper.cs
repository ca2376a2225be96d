/*
 * Each gesture gets its own instance: the drag constructor wraps the host's drag, and the sizing
 * constructor wraps one object. Both constructors collect anchors and guides only once, at the
 * press. Each mouse move then finds the guides within reach again, from the original positions,
 * and applies the result. The instance hooks the canvas's post-paint event to draw the winning
 * guides, and Destroy unhooks it. Sizing happens only when the caller also sets Resizing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using norneVik.Rhino.SnappingGecko.Settings;

namespace norneVik.Rhino.SnappingGecko
{
    /// <summary>
    /// Takes over the host's drag, or sizes an object by the corner nearest the press, and snaps
    /// what moves onto the edges, centres and wire grips of the other visible objects: the nearest
    /// guide on each axis within reach wins, the move is shifted by guide minus anchor, and the
    /// winning guides are drawn while the canvas paints. With snapping off it only moves or sizes.
    /// </summary>
    public class SnapWrapper : GH_AbstractInteraction
    {
        /// <summary>
        /// Null for a sizing gesture, so every call on it is null-conditional.
        /// </summary>
        private readonly GH_DragInteraction _drag;
        /// <summary>
        /// Null for a drag gesture. Resizing has no effect without it.
        /// </summary>
        private readonly IGH_Attributes _sized;
        private readonly RectangleF _sizedFrom;
        private readonly PointF _start;
        private readonly List<IGH_Attributes> _moved = new List<IGH_Attributes>();
        private readonly SnapList _snaps = new SnapList();
        private readonly WireSnapList _wireSnaps = new WireSnapList();
        /// <summary>
        /// The guides that won on the last move, one per axis at most. They are cleared on every
        /// move and on release.
        /// </summary>
        private readonly List<SnapGuide> _shown = new List<SnapGuide>();

        /// <summary>True when the object's corner is dragged rather than the object.</summary>
        public bool Resizing { get; set; }

        public SnapWrapper(GH_Canvas canvas, GH_CanvasMouseEvent e, GH_DragInteraction dragInteraction) : base(canvas, e, true)
        {
            _drag = dragInteraction;
            _start = e.CanvasLocation;
            GH_Document doc = canvas.Document;
            // The host's drag moves the selection only when the press is on an object.
            if (doc != null && doc.Objects.Any(o => o.Attributes.Bounds.Contains(_start)))
                _moved.AddRange(doc.Objects.Where(o => o.Attributes.Selected).Select(o => o.Attributes));
            foreach (IGH_Attributes moved in _moved)
            {
                _snaps.AddAnchorsFromBounds(moved.Bounds);
                _snaps.AddPivotAnchors(Centre(moved.Bounds));
                AddWireAnchors(moved.DocObject);
            }
            // Guides are added after the move set is filled, because AddGuides skips the objects
            // in it. Otherwise an object would snap to itself.
            AddGuides(canvas);
            // Destroy removes this handler, so the instance is not left drawing after the gesture
            // ends.
            canvas.CanvasPostPaintObjects += DrawGuides;
        }

        public SnapWrapper(GH_Canvas canvas, GH_CanvasMouseEvent e, IGH_Attributes attributes) : base(canvas, e, true)
        {
            _sized = attributes;
            // This is set before Corner runs, because Corner reads it together with _start.
            _sizedFrom = attributes.Bounds;
            _start = e.CanvasLocation;
            _moved.Add(attributes);
            // The moving corner is the anchor on both axes.
            _snaps.AddPivotAnchors(Corner(PointF.Empty));
            AddGuides(canvas);
            canvas.CanvasPostPaintObjects += DrawGuides;
        }

        private static bool Activated(SnapSettings s) => s.GlobalToggle && (s.SnapToEdges || s.SnapToCenters || s.SnapToWires);

        private static PointF Centre(RectangleF b) => new PointF(b.Left + b.Width / 2, b.Top + b.Height / 2);

        /// <summary>The sized object's corner nearest the press, moved by the offset.</summary>
        private PointF Corner(PointF offset)
        {
            PointF c = Centre(_sizedFrom);
            // Each axis picks the side on the press's half. For example, with bounds
            // (0,0)–(100,50) the centre is (50,25). A press at (90,10) gives the corner (100,0).
            return new PointF((_start.X < c.X ? _sizedFrom.Left : _sizedFrom.Right) + offset.X, (_start.Y < c.Y ? _sizedFrom.Top : _sizedFrom.Bottom) + offset.Y);
        }

        /// <summary>Guides from every visible object that does not move, for the kinds switched on.</summary>
        private void AddGuides(GH_Canvas canvas)
        {
            SnapSettings s = SnapSettings.Instance;
            if (canvas.Document == null) return;
            RectangleF visible = VisibleCanvas(canvas);
            foreach (IGH_DocumentObject obj in canvas.Document.Objects)
            {
                RectangleF b = obj.Attributes.Bounds;
                // Only objects that stay put and intersect the view give guides. Wires are handled
                // separately, through the wire anchors.
                if (_moved.Contains(obj.Attributes) || !b.IntersectsWith(visible)) continue;
                if (s.SnapToEdges) _snaps.AddGuidesFromBounds(b, s.SnapToEdges_Distance, s.SnapToEdges_Pen);
                if (s.SnapToCenters) _snaps.AddPivotGuides(Centre(b), b, s.SnapToCenters_Distance, s.SnapToCenters_Pen);
            }
        }

        /// <summary>Each wired grip of a moved object, with the grips at the other ends of its wires.</summary>
        private void AddWireAnchors(IGH_DocumentObject obj)
        {
            SnapSettings s = SnapSettings.Instance;
            if (!s.SnapToWires) return;
            // A component contributes its own input and output parameters. A bare parameter stands
            // on both sides. Any other object contributes nothing.
            var inputs = obj is IGH_Component c ? c.Params.Input : obj is IGH_Param p ? new List<IGH_Param> { p } : new List<IGH_Param>();
            var outputs = obj is IGH_Component c2 ? c2.Params.Output : obj is IGH_Param p2 ? new List<IGH_Param> { p2 } : new List<IGH_Param>();
            foreach (IGH_Param input in inputs.Where(i => i.Sources.Count > 0))
                _wireSnaps.AddWireSnap(input.Attributes.InputGrip, input.Sources.Select(x => x.Attributes.OutputGrip), s.SnapToWires_Distance, s.SnapToWires_Pen, true);
            foreach (IGH_Param output in outputs.Where(o => o.Recipients.Count > 0))
                _wireSnaps.AddWireSnap(output.Attributes.OutputGrip, output.Recipients.Select(x => x.Attributes.InputGrip), s.SnapToWires_Distance, s.SnapToWires_Pen, false);
        }

        private static RectangleF VisibleCanvas(GH_Canvas canvas)
        {
            // The control's top-left and bottom-right pixels are converted to canvas units. This
            // limits guide search to what is on screen.
            PointF a = canvas.Viewport.UnprojectPoint(PointF.Empty), b = canvas.Viewport.UnprojectPoint(new PointF(canvas.Width, canvas.Height));
            return RectangleF.FromLTRB(a.X, a.Y, b.X, b.Y);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // A drag lets the press through to a button under it; sizing keeps it.
            return _drag?.RespondToMouseDown(sender, e) ?? GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            PointF delta = e.CanvasLocation.Sub(_start);
            PointF shift = PointF.Empty;
            _shown.Clear();
            if (Activated(SnapSettings.Instance))
            {
                var horizontal = new SortedList<float, KeyValuePair<SnapGuide, SnapGuide>>(new EqualityComparer<float>());
                var vertical = new SortedList<float, KeyValuePair<SnapGuide, SnapGuide>>(new EqualityComparer<float>());
                float zoom = sender.Viewport.Zoom, radius = (float)SnapSettings.Instance.SnapRadius;
                RectangleF visible = VisibleCanvas(sender);
                _snaps.FindHorizontalGuides(e.CanvasLocation, visible, zoom, radius, delta, ref horizontal);
                _snaps.FindVerticalGuides(e.CanvasLocation, visible, zoom, radius, delta, ref vertical);
                _wireSnaps.FindGuides(zoom, delta, ref horizontal);
                if (horizontal.Count > 0)
                {
                    // The entry with the lowest key is taken. The wire guides compete only on this
                    // Y list.
                    KeyValuePair<SnapGuide, SnapGuide> best = horizontal.Values[0];
                    // The shift moves the anchor from where the raw delta puts it onto the guide.
                    // For example, an anchor at Y 100, a delta of 18 and a guide at 120 give a
                    // shift of 2.
                    shift.Y = best.Value.Y - (best.Key.Y + delta.Y);
                    _shown.Add(best.Value);
                }
                if (vertical.Count > 0)
                {
                    KeyValuePair<SnapGuide, SnapGuide> best = vertical.Values[0];
                    shift.X = best.Value.X - (best.Key.X + delta.X);
                    _shown.Add(best.Value);
                }
            }

            if (Resizing && _sized != null)
            {
                PointF from = Corner(PointF.Empty), to = Corner(delta.Add(shift));
                // The corner opposite the pressed one stays in place.
                PointF fixedCorner = new PointF(from.X == _sizedFrom.Left ? _sizedFrom.Right : _sizedFrom.Left, from.Y == _sizedFrom.Top ? _sizedFrom.Bottom : _sizedFrom.Top);
                // Min and max keep the width and height positive when the corner crosses the fixed
                // one. For example, with bounds (0,0)–(100,50), dragging corner (100,0) by −150 in
                // X gives L −50, R 0.
                _sized.Bounds = RectangleF.FromLTRB(System.Math.Min(fixedCorner.X, to.X), System.Math.Min(fixedCorner.Y, to.Y), System.Math.Max(fixedCorner.X, to.X), System.Math.Max(fixedCorner.Y, to.Y));
            }
            else
            {
                // The host's drag first places each picked-up object at its start plus the raw
                // delta. The snap shift is then added on top, so it does not build up across
                // moves.
                _drag?.RespondToMouseMove(sender, e);
                foreach (IGH_Attributes moved in _moved)
                    moved.Pivot = moved.Pivot.Add(shift);
            }
            // Repainting is needed so the guides in _shown are drawn or removed.
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            _drag?.RespondToMouseUp(sender, e);
            _shown.Clear();
            sender.Invalidate();
            // Release makes the canvas end the gesture and call Destroy.
            return GH_ObjectResponse.Release;
        }

        public override void Destroy()
        {
            Canvas.CanvasPostPaintObjects -= DrawGuides;
            _drag?.Destroy();
        }

        private void DrawGuides(GH_Canvas sender)
        {
            foreach (SnapGuide guide in _shown)
                guide.DrawGuide(sender.Graphics);
        }
    }
}
