/*
 * Extension helpers for PointF arithmetic (sum, difference, scaling, length, point distance) and
 * for converting a RectangleF to an integer Rectangle.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;

namespace norneVik.Rhino.SnappingGecko
{
    public static class UtilExtensions
    {
        public static PointF Add(this PointF a, PointF b) => new PointF(a.X + b.X, a.Y + b.Y);

        public static PointF Sub(this PointF a, PointF b) => new PointF(a.X - b.X, a.Y - b.Y);

        public static PointF Mult(this PointF a, float b) => new PointF(a.X * b, a.Y * b);
        
        public static float VectorLength(this PointF a) => (float)Math.Sqrt(Math.Pow(a.X, 2.0) + Math.Pow(a.Y, 2.0));

        public static float DistanceTo(this PointF a, PointF b) => (float)Math.Sqrt(Math.Pow((a.X - b.X), 2.0) + Math.Pow((a.Y - b.Y), 2.0));
        
        /// <summary>
        /// Each cast truncates toward zero instead of rounding, so X 2.7 becomes 2 and X -1.5
        /// becomes -1.
        /// </summary>
        public static Rectangle Round(this RectangleF rectF) => new Rectangle(new Point((int)rectF.Location.X, (int)rectF.Location.Y), new Size((int)rectF.Width, (int)rectF.Height));
    }
}
