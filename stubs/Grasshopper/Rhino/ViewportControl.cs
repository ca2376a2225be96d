// Stand-in for the host's embeddable viewport (RhinoWindows.Controls.ViewportControl): it draws
// the active document's objects from above, each as its bounding box. Not the host's code.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Geometry;

namespace RhinoWindows.Controls
{
    /// <summary>
    /// Unlike the host's control, this stub has no Viewport to set a camera on and no mouse
    /// navigation; it only repaints the boxes.
    /// </summary>
    public class ViewportControl : Control
    {
        public ViewportControl()
        {
            DoubleBuffered = true;
            BackColor = Color.FromArgb(190, 190, 190);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var boxes = (RhinoDoc.ActiveDoc?.Objects.Select(o => o.Geometry?.GetBoundingBox(true) ?? BoundingBox.Empty) ?? Enumerable.Empty<BoundingBox>())
                .Where(b => b.IsValid).ToList();
            if (boxes.Count == 0) return;
            BoundingBox all = boxes[0];
            foreach (BoundingBox b in boxes) all.Union(b);
            double size = System.Math.Max(all.Max.X - all.Min.X, all.Max.Y - all.Min.Y);
            float scale = size <= 0 ? 1f : (float)(0.9 * System.Math.Min(Width, Height) / size);
            foreach (BoundingBox b in boxes)
                e.Graphics.DrawRectangle(Pens.Black, Width / 2f + (float)(b.Min.X - (all.Min.X + all.Max.X) / 2) * scale,
                    Height / 2f - (float)(b.Max.Y - (all.Min.Y + all.Max.Y) / 2) * scale,
                    (float)(b.Max.X - b.Min.X) * scale, (float)(b.Max.Y - b.Min.Y) * scale);
        }
    }
}
