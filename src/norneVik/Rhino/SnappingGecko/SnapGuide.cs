/*
 * Describes one straight snapping guide and draws it across the full visible clip area of a
 * Graphics. The guide is horizontal at Y or vertical at X.
 */
using System.Drawing;

namespace norneVik.Rhino.SnappingGecko
{
    public class SnapGuide
    {
        public SnapGuideOrientation Orientation { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Length { get; set; }

        public Pen LinePen { get; set; }

        public int ThresholdDistance { get; set; }

        /// <summary>
        /// LinePen takes precedence over overridePen, so overridePen is used only when LinePen is
        /// null. If both are null, the method returns without drawing.
        /// </summary>
        public void DrawGuide(Graphics graphics, Pen overridePen = null)
        {
            Pen drawPen;
            if (LinePen != null)
            {
                drawPen = LinePen;
            }
            else
            {
                drawPen = overridePen;
            }

            if (drawPen == null)
            {
                return;
            }

            PointF P1, P2;
            // Any orientation other than Horizontal is drawn as a vertical line.
            if (Orientation == SnapGuideOrientation.Horizontal)
            {
                // The int cast truncates toward zero, so a Y of 10.7 draws at 10. This keeps the
                // line on whole pixel rows.
                P1 = new PointF(
                    graphics.VisibleClipBounds.Left,
                    (int)Y);
                P2 = new PointF(
                    graphics.VisibleClipBounds.Right,
                    (int)Y);
            }
            else
            {
                // X is truncated the same way, for example 3.9 to 3, and the line spans the clip
                // bounds from Top to Bottom.
                P1 = new PointF(
                    (int)X,
                    graphics.VisibleClipBounds.Top);
                P2 = new PointF(
                    (int)X,
                    graphics.VisibleClipBounds.Bottom);
            }

            graphics.DrawLine(drawPen, P1, P2);
        }
    }
}
