using System.Drawing;
using System.Drawing.Drawing2D;
using AlneVia;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using WildBoar;

namespace RichedWireTypes
{
    /// <summary>The shapes a wire can be drawn in.</summary>
    public enum WireType { Curved, Straight, Elbow }

    /// <summary>
    /// Draws the canvas's wires in the chosen shape, with the thickness, colour and hiding the
    /// wire menu stores per wire and the thickening factor applied to all.
    /// </summary>
    public static class WireDrawReplacer
    {
        /// <summary>The host's wire width, before any factor.</summary>
        private const float BaseWidth = 2f;

        public static WireType Type { get; set; } = WireType.Curved;

        public static void Init()
        {
            GH_Painter.WireDrawer = DrawConnection;
        }

        /// <summary>The path a wire from an output grip to an input grip is drawn along.</summary>
        public static GraphicsPath GetDrawConnection(PointF outGrip, PointF inGrip, GH_WireDirection outDirection, GH_WireDirection inDirection)
        {
            if (Type == WireType.Curved) return GH_Painter.ConnectionPath(outGrip, inGrip, outDirection, inDirection);
            var path = new GraphicsPath();
            if (Type == WireType.Straight)
            {
                path.AddLine(outGrip, inGrip);
            }
            else
            {
                float midX = (outGrip.X + inGrip.X) / 2f;
                path.AddLines(new[] { outGrip, new PointF(midX, outGrip.Y), new PointF(midX, inGrip.Y), inGrip });
            }
            return path;
        }

        private static void DrawConnection(Graphics graphics, PointF outGrip, PointF inGrip, IGH_Param source, IGH_Param target)
        {
            if (target.WireDisplay == GH_ParamWireDisplay.hidden || WireStyleRegistry.IsHiddenEffective(inGrip, outGrip)) return;
            float width = BaseWidth;
            Color color = Color.FromArgb(150, Color.Black);
            if (WireStyleRegistry.Query(inGrip, outGrip, out float factor, out Color styled))
            {
                width *= factor;
                if (styled != Color.Empty) color = styled;
            }
            if (WireThickening.Enabled) width *= WireThickening.Factor;
            using (GraphicsPath path = GetDrawConnection(outGrip, inGrip, GH_WireDirection.right, GH_WireDirection.left))
            using (var pen = new Pen(color, width))
                graphics.DrawPath(pen, path);
        }
    }
}
