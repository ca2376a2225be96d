// Stand-in for the host's geometry library (Rhino.Geometry): only what the plug-in calls.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Point3d Unset => new Point3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);
        public static Point3d Origin => new Point3d(0, 0, 0);

        public bool IsValid => this != Unset && !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z);

        public double DistanceTo(Point3d other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);

        /// <summary>Reads "x,y,z" (an optional pair of braces around it).</summary>
        public static bool TryParse(string text, out Point3d point)
        {
            point = Unset;
            string[] parts = (text ?? "").Trim('{', '}', ' ').Split(',');
            if (parts.Length != 3) return false;
            double[] v = new double[3];
            for (int i = 0; i < 3; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{{0}, {1}, {2}}}", X, Y, Z);
    }

    public struct Plane { }

    public abstract class Curve { }
}
