// Stand-in for the host's geometry library (Rhino.Geometry): only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Point3d Unset => new Point3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);
        public static Point3d Origin => new Point3d(0, 0, 0);

        /// <summary>
        /// Only a point with all three coordinates unset counts as unset here, and infinite
        /// coordinates pass. Rhino's check treats a point as invalid when any single coordinate is
        /// unset, NaN or infinite.
        /// </summary>
        public bool IsValid => this != Unset && !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z);

        public double DistanceTo(Point3d other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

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

    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static double Multiply(Vector3d a, Vector3d b) => a * b;
        public bool IsValid => !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z) && !double.IsInfinity(X) && !double.IsInfinity(Y) && !double.IsInfinity(Z);

        /// <summary>The angle from a to b turning about the plane's normal, from 0 to 2 pi.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            Vector3d n = plane.ZAxis;
            double angle = Math.Atan2(CrossProduct(a, b) * n, a * b);
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public bool Unitize()
        {
            double l = Length;
            if (l < 1e-300) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
    }

    public enum PlaneFitResult { Success, Inclined, Failure }

    public struct Plane
    {
        public static Plane Unset => new Plane { Origin = Point3d.Unset };

        /// <summary>The least-squares plane: through the centroid, normal along the least spread.</summary>
        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
        {
            plane = Unset;
            var pts = points.ToList();
            if (pts.Count < 3) return PlaneFitResult.Failure;
            var c = new Point3d(pts.Average(p => p.X), pts.Average(p => p.Y), pts.Average(p => p.Z));
            var m = new double[3, 3];
            foreach (Point3d p in pts)
            {
                double[] d = { p.X - c.X, p.Y - c.Y, p.Z - c.Z };
                for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) m[i, j] += d[i] * d[j];
            }
            double[,] v = Eigen(m, out double[] values);
            int smallest = values[0] <= values[1] ? (values[0] <= values[2] ? 0 : 2) : (values[1] <= values[2] ? 1 : 2);
            int largest = values[0] >= values[1] ? (values[0] >= values[2] ? 0 : 2) : (values[1] >= values[2] ? 1 : 2);
            if (smallest == largest) largest = (smallest + 1) % 3;
            var normal = new Vector3d(v[0, smallest], v[1, smallest], v[2, smallest]);
            var x = new Vector3d(v[0, largest], v[1, largest], v[2, largest]);
            plane = new Plane(c, x, Vector3d.CrossProduct(normal, x));
            return PlaneFitResult.Success;
        }

        /// <summary>Jacobi rotations: the eigenvectors of a symmetric 3x3 matrix as columns.</summary>
        private static double[,] Eigen(double[,] a, out double[] values)
        {
            a = (double[,])a.Clone();
            var v = new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off < 1e-15) break;
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (Math.Abs(a[p, q]) < 1e-300) continue;
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta == 0 ? 1 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double cs = 1 / Math.Sqrt(t * t + 1), sn = t * cs;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = cs * akp - sn * akq; a[k, q] = sn * akp + cs * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = cs * apk - sn * aqk; a[q, k] = sn * apk + cs * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = cs * vkp - sn * vkq; v[k, q] = sn * vkp + cs * vkq;
                        }
                    }
            }
            values = new[] { a[0, 0], a[1, 1], a[2, 2] };
            return v;
        }

        /// <summary>The point in this plane's frame: X and Y along its axes, Z along its normal.</summary>
        public bool RemapToPlaneSpace(Point3d point, out Point3d local)
        {
            Vector3d d = point - Origin, x = XAxis, y = YAxis;
            x.Unitize();
            y.Unitize();
            local = new Point3d(d * x, d * y, d * Normal);
            return IsValid;
        }

        /// <summary>Signed distance along the normal.</summary>
        public double DistanceTo(Point3d point) => (point - Origin) * Normal;

        /// <summary>
        /// The axes are stored exactly as given, neither unitized nor made perpendicular, and ZAxis
        /// is their raw cross product, so Normal, RemapToPlaneSpace and IsValid rescale or check
        /// lengths themselves. Rhino's constructor unitizes X and makes Y perpendicular to it.
        /// </summary>
        public Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin; XAxis = xAxis; YAxis = yAxis;
            ZAxis = new Vector3d(xAxis.Y * yAxis.Z - xAxis.Z * yAxis.Y, xAxis.Z * yAxis.X - xAxis.X * yAxis.Z, xAxis.X * yAxis.Y - xAxis.Y * yAxis.X);
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        public bool IsValid => Origin.IsValid && XAxis.Length > 1e-12 && YAxis.Length > 1e-12 && ZAxis.Length > 1e-12;

        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

        public Vector3d Normal => ZAxis * (1 / ZAxis.Length);

        public Point3d ClosestPoint(Point3d point)
        {
            Vector3d n = Normal;
            return point + n * -((point - Origin) * n);
        }

        public override string ToString() => "O" + Origin + " Z" + new Point3d(ZAxis.X, ZAxis.Y, ZAxis.Z);
    }

    /// <summary>An affine map, rows of a 4x4 matrix.</summary>
    public struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23;

        public static Transform Identity => new Transform { M00 = 1, M11 = 1, M22 = 1 };

        public static Transform Translation(Vector3d v) => new Transform { M00 = 1, M11 = 1, M22 = 1, M03 = v.X, M13 = v.Y, M23 = v.Z };

        public Point3d Apply(Point3d p) => new Point3d(
            M00 * p.X + M01 * p.Y + M02 * p.Z + M03,
            M10 * p.X + M11 * p.Y + M12 * p.Z + M13,
            M20 * p.X + M21 * p.Y + M22 * p.Z + M23);
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = new Point3d(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Min(min.Z, max.Z));
            Max = new Point3d(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z));
        }

        /// <summary>The box around the points.</summary>
        public BoundingBox(IEnumerable<Point3d> points)
        {
            var all = points.ToList();
            Min = new Point3d(all.Min(p => p.X), all.Min(p => p.Y), all.Min(p => p.Z));
            Max = new Point3d(all.Max(p => p.X), all.Max(p => p.Y), all.Max(p => p.Z));
        }

        public Point3d Min { get; private set; }
        public Point3d Max { get; private set; }

        public static BoundingBox Empty => new BoundingBox { Min = Point3d.Unset, Max = Point3d.Unset };

        public Vector3d Diagonal => IsValid ? Max - Min : new Vector3d(0, 0, 0);
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            this = IsValid ? new BoundingBox(new[] { Min, Max, other.Min, other.Max }) : other;
        }

        public void Inflate(double amount)
        {
            if (!IsValid) return;
            var d = new Vector3d(amount, amount, amount);
            this = new BoundingBox(Min + -d, Max + d);
        }

        public bool IsValid => Min.IsValid && Max.IsValid;

        /// <summary>
        /// Only the Min and Max corners go through the transform, and the box is rebuilt from those
        /// two points, so a rotation can give a box that misses part of the geometry. Rhino's
        /// version takes the box around all eight transformed corners.
        /// </summary>
        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            this = new BoundingBox(xform.Apply(Min), xform.Apply(Max));
            return true;
        }
    }

    /// <summary>A deformation of space that geometry can be put through.</summary>
    public abstract class SpaceMorph
    {
        public abstract Point3d MorphPoint(Point3d point);

        public bool Morph(GeometryBase geometry) => geometry.MorphPoints(MorphPoint);
    }

    /// <summary>
    /// Geometry as the document keeps it. Shapes that the joined code only hands on answer with
    /// their kind and a copy; TextEntity also moves with a transform or a morph.
    /// </summary>
    public abstract class GeometryBase
    {
        public virtual GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();

        /// <summary>
        /// Kinds with no override, such as NurbsCurve, Extrusion, Mesh and SubD, report
        /// BoundingBox.Empty here, while in Rhino each of them has a real box.
        /// </summary>
        public virtual BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Empty;

        /// <summary>
        /// Transform and MorphPoints answer false and leave the geometry unchanged for every kind
        /// except TextEntity. Transform and SpaceMorph.Morph therefore do nothing to polylines,
        /// breps or points here, unlike in Rhino.
        /// </summary>
        public virtual bool Transform(Transform xform) => false;

        internal virtual bool MorphPoints(Func<Point3d, Point3d> morph) => false;

        public override string ToString() => GetType().Name;
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double T0 { get; }
        public double T1 { get; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double ParameterAt(double normalized) => T0 + (T1 - T0) * normalized;
        public double Mid => (T0 + T1) / 2;
    }

    public enum CurveOffsetCornerStyle { None, Sharp, Round, Smooth, Chamfer }

    [Flags]
    public enum CurveSimplifyOptions { None = 0, SplitAtFullyMultipleKnots = 1, RebuildLines = 2, RebuildArcs = 4, RebuildRationals = 8, AdjustG1 = 16, Merge = 32, All = 63 }

    public enum BlendContinuity { Position, Tangency, Curvature }

    public abstract class Curve : GeometryBase
    {
        public Curve DuplicateCurve() => (Curve)Duplicate();
        public virtual bool IsClosed => false;
        public virtual Point3d PointAtStart => Point3d.Unset;
        public virtual Point3d PointAtEnd => Point3d.Unset;
        public virtual bool Reverse() => false;
        public virtual bool ClosestPoint(Point3d point, out double t) { t = 0; return false; }
        public virtual Point3d PointAt(double t) => Point3d.Unset;
        public virtual Vector3d TangentAt(double t) => new Vector3d(0, 0, 0);
        /// <summary>Whether all the curve's points lie in one plane.</summary>
        public bool IsPlanar() => TryGetPlane(out _, 1e-9) || IsLinear();

        private bool IsLinear() => this is PolylineCurve p && p.Points.All(q => Vector3d.CrossProduct(p.PointAtEnd - p.PointAtStart, q - p.PointAtStart).Length < 1e-9);

        /// <summary>The plane of a curve that bends; a straight curve has none.</summary>
        public virtual bool TryGetPlane(out Plane plane, double tolerance) { plane = Plane.WorldXY; return false; }

        public virtual Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle) => null;

        /// <summary>The stand-in blends with a straight line from the end of one to the start of the other.</summary>
        public static Curve CreateBlendCurve(Curve from, Curve to, BlendContinuity continuity) =>
            new PolylineCurve(new[] { from.PointAtEnd, to.PointAtStart });

        /// <summary>The curve dropped straight onto the plane.</summary>
        public static Curve ProjectToPlane(Curve curve, Plane plane) =>
            curve is PolylineCurve p ? new PolylineCurve(p.Points.Select(plane.ClosestPoint)) : null;

        public Point3d PointAtNormalizedLength(double length) =>
            NormalizedLengthParameter(length, out double t) ? PointAt(t) : Point3d.Unset;

        /// <summary>The pieces between the parameters, in order.</summary>
        public Curve[] Split(IEnumerable<double> parameters)
        {
            var cuts = new List<double> { Domain.Min };
            cuts.AddRange(parameters.Where(t => t > Domain.Min && t < Domain.Max).OrderBy(t => t));
            cuts.Add(Domain.Max);
            return cuts.Zip(cuts.Skip(1), Trim).Where(c => c != null).ToArray();
        }

        /// <summary>The same curve with points that lie on a straight run dropped; null when nothing changes.</summary>
        public Curve Simplify(CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians)
        {
            // Only polylines are simplified, and other curves give null. The options and
            // distanceTolerance are ignored, and a point is dropped only by the angle test,
            // whereas Rhino's Simplify also rebuilds lines, arcs and rationals as the options ask.
            if (!(this is PolylineCurve p)) return null;
            var pts = p.Points.ToList();
            bool closed = IsClosed;
            var kept = new List<Point3d>();
            for (int i = 0; i < pts.Count; i++)
            {
                bool end = i == 0 || i == pts.Count - 1;
                if (end && !closed) { kept.Add(pts[i]); continue; }
                Point3d prev = kept.Count > 0 ? kept[kept.Count - 1] : pts[pts.Count - 2];
                Point3d next = i == pts.Count - 1 ? pts[1] : pts[i + 1];
                Vector3d a = pts[i] - prev, b = next - pts[i];
                bool straight = a.Length > 0 && b.Length > 0 && Vector3d.CrossProduct(a, b).Length / (a.Length * b.Length) <= Math.Sin(angleToleranceRadians) && a * b > 0;
                if (!straight) kept.Add(pts[i]);
            }
            if (closed && kept.Count > 0 && kept[0] != kept[kept.Count - 1]) kept.Add(kept[0]);
            return kept.Count == pts.Count || kept.Count < 2 ? null : new PolylineCurve(kept);
        }

        /// <summary>The curve moved along the direction onto the plane of each face not parallel to it.</summary>
        public static Curve[] ProjectToBrep(Curve curve, Brep brep, Vector3d direction, double tolerance)
        {
            // Only polyline curves are projected, and each face is treated as its unbounded plane.
            // The result holds one curve per face that is not parallel to the direction, and it is
            // not trimmed to the face, unlike Rhino, which keeps only the parts that land on the
            // brep. The tolerance is ignored.
            if (!(curve is PolylineCurve polyline) || brep == null) return null;
            var result = new List<Curve>();
            foreach (Point3d[] face in brep.Polygons)
            {
                Vector3d n = Brep.AreaVector(face);
                double along = direction * n;
                if (Math.Abs(along) < 1e-12) continue;
                result.Add(new PolylineCurve(polyline.Points.Select(p => p + direction * (((face[0] - p) * n) / along))));
            }
            return result.ToArray();
        }

        /// <summary>Chains curves whose ends meet within the tolerance, turning them where needed.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> curves, double tolerance)
        {
            // Curves of any kind other than PolylineCurve are dropped from the input without
            // notice, whereas Rhino joins them too.
            var pieces = curves.OfType<PolylineCurve>().Select(c => c.Points.ToList()).ToList();
            var joined = new List<Curve>();
            while (pieces.Count > 0)
            {
                List<Point3d> chain = pieces[0];
                pieces.RemoveAt(0);
                bool grew = true;
                while (grew)
                {
                    grew = false;
                    for (int i = 0; i < pieces.Count && !grew; i++)
                    {
                        List<Point3d> p = pieces[i];
                        if (p[0].DistanceTo(chain[chain.Count - 1]) <= tolerance) chain.AddRange(p.Skip(1));
                        else if (p[p.Count - 1].DistanceTo(chain[chain.Count - 1]) <= tolerance) chain.AddRange(Enumerable.Reverse(p).Skip(1));
                        else if (p[p.Count - 1].DistanceTo(chain[0]) <= tolerance) chain.InsertRange(0, p.Take(p.Count - 1));
                        else if (p[0].DistanceTo(chain[0]) <= tolerance) chain.InsertRange(0, Enumerable.Reverse(p).Take(p.Count - 1));
                        else continue;
                        pieces.RemoveAt(i);
                        grew = true;
                    }
                }
                joined.Add(new PolylineCurve(chain));
            }
            return joined.ToArray();
        }
        public virtual bool IsValid => false;

        public virtual double GetLength() => 0;

        public virtual int SpanCount => 0;

        public virtual int Degree => 1;

        /// <summary>Points at equal lengths along the curve; false where it can't divide.</summary>
        public virtual bool DivideByCount(int segments, bool includeEnds, out Point3d[] points) { points = null; return false; }

        public virtual Interval Domain => new Interval(0, 0);

        /// <summary>The parameter at that fraction of the curve's length.</summary>
        public virtual bool NormalizedLengthParameter(double s, out double t) { t = 0; return false; }

        /// <summary>The piece between two parameters; null where it can't be made.</summary>
        public virtual Curve Trim(double t0, double t1) => null;
    }

    /// <summary>A curve of the stand-in's kind that answers nothing; only the polyline measures.</summary>
    public class NurbsCurve : Curve { }

    /// <summary>Straight segments through points; a line is one of two points.</summary>
    public class PolylineCurve : Curve
    {
        private readonly List<Point3d> _points;

        public PolylineCurve(IEnumerable<Point3d> points) { _points = points.ToList(); }

        public IReadOnlyList<Point3d> Points => _points;
        public override bool IsValid => _points.Count >= 2 && _points.All(p => p.IsValid);
        public override double GetLength() => _points.Zip(_points.Skip(1), (a, b) => a.DistanceTo(b)).Sum();

        public override GeometryBase Duplicate() => new PolylineCurve(_points);

        public override bool IsClosed => _points.Count > 3 && _points[0] == _points[_points.Count - 1];

        public override int SpanCount => _points.Count - 1;

        public override bool DivideByCount(int segments, bool includeEnds, out Point3d[] points)
        {
            points = null;
            if (!IsValid || segments < 1) return false;
            var result = new List<Point3d>();
            for (int i = includeEnds ? 0 : 1; i <= (includeEnds ? segments : segments - 1); i++)
                if (NormalizedLengthParameter(i / (double)segments, out double t)) result.Add(PointAt(t));
            points = result.ToArray();
            return true;
        }
        public override Point3d PointAtStart => _points[0];
        public override Point3d PointAtEnd => _points[_points.Count - 1];

        public override bool Reverse()
        {
            _points.Reverse();
            return true;
        }

        public override bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.WorldXY;
            Point3d o = _points[0];
            Vector3d x = _points[1] - o;
            foreach (Point3d p in _points.Skip(2))
            {
                Vector3d n = Vector3d.CrossProduct(x, p - o);
                if (n.Length <= 1e-9) continue;
                x.Unitize();
                n.Unitize();
                Plane candidate = new Plane(o, x, Vector3d.CrossProduct(n, x));
                if (_points.Any(q => Math.Abs((q - o) * n) > Math.Max(tolerance, 1e-12))) return false;
                plane = candidate;
                return true;
            }
            return false;
        }

        public override bool ClosestPoint(Point3d point, out double t)
        {
            t = 0;
            if (!IsValid) return false;
            double best = double.MaxValue;
            for (int i = 0; i + 1 < _points.Count; i++)
            {
                Vector3d d = _points[i + 1] - _points[i];
                double f = d * d > 0 ? Math.Max(0, Math.Min(1, ((point - _points[i]) * d) / (d * d))) : 0;
                double dist = PointAt(i + f).DistanceTo(point);
                if (dist < best) { best = dist; t = i + f; }
            }
            return true;
        }

        public override Vector3d TangentAt(double t)
        {
            int i = Math.Max(0, Math.Min(_points.Count - 2, (int)Math.Floor(t)));
            Vector3d d = _points[i + 1] - _points[i];
            d.Unitize();
            return d;
        }

        /// <summary>
        /// The polyline moved sideways in the plane by the distance, towards the tangent crossed
        /// with the plane's normal; corners are mitred (sharp).
        /// </summary>
        public override Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            // The tolerance and cornerStyle arguments have no effect, and corners are always
            // mitred, whereas Rhino rounds, smooths or chamfers them as asked.
            if (!IsValid) return null;
            List<Point3d> pts = _points.Select(plane.ClosestPoint).ToList();
            bool closed = IsClosed;
            if (closed) pts.RemoveAt(pts.Count - 1);
            int n = pts.Count, segments = closed ? n : n - 1;
            Vector3d normal = plane.Normal;
            var lines = new List<(Point3d p, Vector3d d)>();
            for (int i = 0; i < segments; i++)
            {
                Vector3d d = pts[(i + 1) % n] - pts[i];
                if (!d.Unitize()) return null;
                Vector3d side = Vector3d.CrossProduct(d, normal);
                lines.Add((pts[i] + side * distance, d));
            }
            var result = new List<Point3d>();
            for (int i = 0; i < n; i++)
            {
                bool hasPrev = closed || i > 0, hasNext = closed || i < segments;
                if (!hasPrev) { result.Add(lines[0].p); continue; }
                var prev = lines[(i - 1 + segments) % segments];
                if (!hasNext) { result.Add(prev.p + prev.d * (pts[i] - pts[i - 1]).Length); continue; }
                var next = lines[i % segments];
                Vector3d cross = Vector3d.CrossProduct(prev.d, next.d);
                if (cross.Length < 1e-12) { result.Add(next.p); continue; }
                // Where the two offset lines meet: prev.p + prev.d * s.
                double s = (Vector3d.CrossProduct(next.p - prev.p, next.d) * cross) / (cross * cross);
                result.Add(prev.p + prev.d * s);
            }
            if (closed) result.Add(result[0]);
            return new Curve[] { new PolylineCurve(result) };
        }

        /// <summary>Parameter i is the i-th point; fractions lie along the segment after it.</summary>
        public override Interval Domain => new Interval(0, _points.Count - 1);

        public override Point3d PointAt(double t)
        {
            int i = Math.Max(0, Math.Min(_points.Count - 2, (int)Math.Floor(t)));
            Point3d a = _points[i], b = _points[i + 1];
            double f = t - i;
            return new Point3d(a.X + (b.X - a.X) * f, a.Y + (b.Y - a.Y) * f, a.Z + (b.Z - a.Z) * f);
        }

        public override bool NormalizedLengthParameter(double s, out double t)
        {
            t = 0;
            if (!IsValid || s < 0 || s > 1) return false;
            double target = s * GetLength(), walked = 0;
            for (int i = 0; i + 1 < _points.Count; i++)
            {
                double segment = _points[i].DistanceTo(_points[i + 1]);
                if (walked + segment >= target || i + 2 == _points.Count)
                {
                    t = i + (segment > 0 ? Math.Min(1, (target - walked) / segment) : 0);
                    return true;
                }
                walked += segment;
            }
            return false;
        }

        public override Curve Trim(double t0, double t1)
        {
            if (!(t1 > t0)) return null;
            var points = new List<Point3d> { PointAt(t0) };
            for (int i = (int)Math.Floor(t0) + 1; i < t1; i++) points.Add(_points[i]);
            points.Add(PointAt(t1));
            return new PolylineCurve(points);
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(_points);
    }

    /// <summary>A boundary made of planar polygon faces, such as a box.</summary>
    /// <summary>A straight line as a curve.</summary>
    public class LineCurve : PolylineCurve
    {
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }) { }
    }

    public class Brep : GeometryBase
    {
        private readonly List<Point3d[]> _faces;

        public Brep() : this(new Point3d[0][]) { }

        public Brep(IEnumerable<Point3d[]> faces) { _faces = faces.Select(f => (Point3d[])f.Clone()).ToList(); }

        /// <summary>The six faces of the box, each wound outward.</summary>
        public static Brep CreateFromBox(BoundingBox box)
        {
            Point3d a = box.Min, b = box.Max;
            Point3d P(double x, double y, double z) => new Point3d(x, y, z);
            return new Brep(new[]
            {
                new[] { P(a.X, a.Y, a.Z), P(a.X, b.Y, a.Z), P(b.X, b.Y, a.Z), P(b.X, a.Y, a.Z) },
                new[] { P(a.X, a.Y, b.Z), P(b.X, a.Y, b.Z), P(b.X, b.Y, b.Z), P(a.X, b.Y, b.Z) },
                new[] { P(a.X, a.Y, a.Z), P(b.X, a.Y, a.Z), P(b.X, a.Y, b.Z), P(a.X, a.Y, b.Z) },
                new[] { P(a.X, b.Y, a.Z), P(a.X, b.Y, b.Z), P(b.X, b.Y, b.Z), P(b.X, b.Y, a.Z) },
                new[] { P(a.X, a.Y, a.Z), P(a.X, a.Y, b.Z), P(a.X, b.Y, b.Z), P(a.X, b.Y, a.Z) },
                new[] { P(b.X, a.Y, a.Z), P(b.X, b.Y, a.Z), P(b.X, b.Y, b.Z), P(b.X, a.Y, b.Z) },
            });
        }

        /// <summary>A single planar face bounded by the closed polyline's points.</summary>
        public static Brep CreatePlanarFace(IEnumerable<Point3d> outline) => new Brep(new[] { outline.ToArray() });

        public IReadOnlyList<BrepFace> Faces => _faces.Select(f => new BrepFace(f)).ToList();

        internal IReadOnlyList<Point3d[]> Polygons => _faces;

        public Brep DuplicateBrep() => new Brep(_faces);

        /// <summary>
        /// The faces cut by curves lying on them (each point within the tolerance of the face's
        /// plane) that cross a face from edge to edge; one brep for each piece, whole faces too.
        /// </summary>
        public Brep[] Split(IEnumerable<Curve> splitters, double tolerance)
        {
            // Splitters other than PolylineCurve are skipped silently, whereas Rhino splits with
            // curves of any kind.
            var pieces = _faces.ToList();
            foreach (PolylineCurve cut in splitters.OfType<PolylineCurve>())
                pieces = pieces.SelectMany(f => OnPlane(f, cut, tolerance) ? Cut(f, cut.Points, tolerance) : new[] { f }).ToList();
            return pieces.Select(p => new Brep(new[] { p })).ToArray();
        }

        /// <summary>One face for each closed loop that the curves join into.</summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> curves, double tolerance)
        {
            var loops = Curve.JoinCurves(curves, tolerance).OfType<PolylineCurve>().Where(c => c.IsClosed).ToList();
            return loops.Count == 0 ? null : loops.Select(l => new Brep(new[] { l.Points.Take(l.Points.Count - 1).ToArray() })).ToArray();
        }

        /// <summary>
        /// The union of coplanar planar faces, by Clipper2 in the first face's plane: one face for
        /// each outer boundary (holes are dropped). Other breps have no union here: null.
        /// </summary>
        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance)
        {
            var faces = breps.Where(b => b != null).SelectMany(b => b._faces).ToList();
            if (faces.Count == 0) return null;
            Vector3d n = AreaVector(faces[0]);
            n.Unitize();
            Point3d o = faces[0][0];
            if (faces.Any(f => f.Any(p => Math.Abs((p - o) * n) > Math.Max(tolerance, 1e-9)))) return null;
            var frame = new Plane(o, faces[0][1] - o, Vector3d.CrossProduct(n, faces[0][1] - o));
            var paths = new Clipper2Lib.PathsD();
            foreach (Point3d[] f in faces)
            {
                var path = new Clipper2Lib.PathD();
                foreach (Point3d p in f)
                {
                    frame.RemapToPlaneSpace(p, out Point3d l);
                    path.Add(new Clipper2Lib.PointD(l.X, l.Y));
                }
                paths.Add(path);
            }
            Clipper2Lib.PathsD union = Clipper2Lib.Clipper.BooleanOp(Clipper2Lib.ClipType.Union, paths, null, Clipper2Lib.FillRule.NonZero, 8);
            Vector3d x = frame.XAxis, y = frame.YAxis;
            x.Unitize();
            y.Unitize();
            return union.Where(Clipper2Lib.Clipper.IsPositive)
                .Select(path => new Brep(new[] { path.Select(q => o + x * q.x + y * q.y).ToArray() })).ToArray();
        }

        /// <summary>Each edge once, with how many faces use it.</summary>
        public IReadOnlyList<BrepEdge> Edges
        {
            get
            {
                var edges = new List<BrepEdge>();
                foreach (Point3d[] f in _faces)
                    for (int i = 0; i < f.Length; i++)
                    {
                        Point3d a = f[i], b = f[(i + 1) % f.Length];
                        BrepEdge known = edges.FirstOrDefault(e => (e.A == a && e.B == b) || (e.A == b && e.B == a));
                        if (known != null) known.TrimCount++;
                        else edges.Add(new BrepEdge(a, b));
                    }
                return edges;
            }
        }

        /// <summary>Adds the other brep's faces when an edge of it meets one of this brep's within the tolerance.</summary>
        public bool Join(Brep other, double tolerance, bool compact)
        {
            // The compact argument is ignored, and the other brep's faces are appended without
            // merging their shared edges.
            if (other == null || !other._faces.Any(f => _faces.Any(g => SharesEdge(f, g, tolerance) || SharesEdge(f, g.Reverse().ToArray(), tolerance)))) return false;
            Append(other);
            return true;
        }

        /// <summary>Adds the other brep's faces as further parts of this one, joined or not.</summary>
        public void Append(Brep other) => _faces.AddRange(other._faces.Select(f => (Point3d[])f.Clone()));

        /// <summary>Turns every face over.</summary>
        public void Flip()
        {
            for (int i = 0; i < _faces.Count; i++) _faces[i] = _faces[i].Reverse().ToArray();
        }

        /// <summary>
        /// The stand-in's patch: the first closed curve dropped onto the plane fitted to all the
        /// given points and curve points.
        /// </summary>
        public static Brep CreatePatch(IEnumerable<GeometryBase> geometry, int uSpans, int vSpans, double tolerance)
        {
            // uSpans, vSpans and tolerance are ignored, and inputs other than points and closed
            // polylines play no part. Rhino fits a surface with those spans through all of the
            // given geometry.
            var items = geometry.ToList();
            var loop = items.OfType<PolylineCurve>().FirstOrDefault(c => c.IsClosed);
            if (loop == null) return null;
            var points = items.OfType<Point>().Select(p => p.Location).Concat(loop.Points);
            if (Plane.FitPlaneToPoints(points, out Plane plane) != PlaneFitResult.Success) return null;
            return new Brep(new[] { loop.Points.Take(loop.Points.Count - 1).Select(plane.ClosestPoint).ToArray() });
        }

        /// <summary>The stand-in merges no faces; it answers false, "nothing merged".</summary>
        public bool MergeCoplanarFaces(double tolerance) => false;

        private static bool OnPlane(Point3d[] face, PolylineCurve curve, double tolerance)
        {
            Vector3d n = AreaVector(face);
            n.Unitize();
            return curve.Points.All(p => Math.Abs((p - face[0]) * n) <= Math.Max(tolerance, 1e-9));
        }

        /// <summary>
        /// Splits the polygon along the path where it first enters and last leaves it: one side
        /// runs along the boundary from the exit to the entry and back down the path, the other
        /// the opposite way.
        /// </summary>
        private static IEnumerable<Point3d[]> Cut(Point3d[] face, IReadOnlyList<Point3d> path, double tolerance)
        {
            var hits = new List<(int edge, double along, int pathSegment, double pathAlong, Point3d point)>();
            for (int s = 0; s + 1 < path.Count; s++)
                for (int e = 0; e < face.Length; e++)
                    if (Intersect(face[e], face[(e + 1) % face.Length], path[s], path[s + 1], out double a, out double b))
                        hits.Add((e, a, s, b, new Point3d(face[e].X + (face[(e + 1) % face.Length].X - face[e].X) * a,
                                                          face[e].Y + (face[(e + 1) % face.Length].Y - face[e].Y) * a,
                                                          face[e].Z + (face[(e + 1) % face.Length].Z - face[e].Z) * a)));
            if (hits.Count < 2) return new[] { face };
            var entry = hits.OrderBy(h => h.pathSegment + h.pathAlong).First();
            var exit = hits.OrderBy(h => h.pathSegment + h.pathAlong).Last();
            if (entry.point.DistanceTo(exit.point) <= tolerance) return new[] { face };
            var inside = path.Skip(entry.pathSegment + 1).Take(exit.pathSegment - entry.pathSegment).ToList();

            List<Point3d> Walk(int fromEdge, double fromAlong, Point3d from, int toEdge, double toAlong, Point3d to)
            {
                var points = new List<Point3d> { from };
                int e = fromEdge;
                if (e == toEdge && toAlong > fromAlong) { points.Add(to); return points; }
                do { e = (e + 1) % face.Length; points.Add(face[e]); } while (e != toEdge);
                points.Add(to);
                return points;
            }

            var first = Walk(exit.edge, exit.along, exit.point, entry.edge, entry.along, entry.point);
            first.AddRange(inside);
            var second = Walk(entry.edge, entry.along, entry.point, exit.edge, exit.along, exit.point);
            second.AddRange(Enumerable.Reverse(inside));
            return new[] { first.ToArray(), second.ToArray() };
        }

        /// <summary>Where segment pq meets segment rs, as fractions along each; parallel segments never meet.</summary>
        private static bool Intersect(Point3d p, Point3d q, Point3d r, Point3d s, out double a, out double b)
        {
            a = b = 0;
            Vector3d d1 = q - p, d2 = s - r, w = r - p;
            Vector3d c = Vector3d.CrossProduct(d1, d2);
            double cc = c * c;
            if (cc < 1e-18) return false;
            a = (Vector3d.CrossProduct(w, d2) * c) / cc;
            b = (Vector3d.CrossProduct(w, d1) * c) / cc;
            return a >= 0 && a < 1 && b >= 0 && b <= 1;
        }

        public bool IsValid => _faces.Count > 0 && _faces.All(f => f.Length >= 3 && f.All(p => p.IsValid));

        /// <summary>Closed: every edge is shared by exactly two faces, run in opposite directions.</summary>
        public bool IsSolid
        {
            get
            {
                var edges = new Dictionary<(Point3d, Point3d), int>();
                foreach (Point3d[] f in _faces)
                    for (int i = 0; i < f.Length; i++)
                    {
                        var e = (f[i], f[(i + 1) % f.Length]);
                        edges[e] = edges.TryGetValue(e, out int n) ? n + 1 : 1;
                    }
                return IsValid && edges.All(e => e.Value == 1 && edges.TryGetValue((e.Key.Item2, e.Key.Item1), out int back) && back == 1);
            }
        }

        public override GeometryBase Duplicate() => new Brep(_faces);

        /// <summary>Joins breps that share edges (within the tolerance) into one; the rest stay apart.</summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> breps, double tolerance)
        {
            var groups = new List<List<Point3d[]>>();
            foreach (Brep brep in breps.Where(b => b != null))
            {
                var touching = groups.Where(g => g.Any(f => brep._faces.Any(h => SharesEdge(f, h, tolerance)))).ToList();
                var merged = touching.SelectMany(g => g).Concat(brep._faces).ToList();
                groups.RemoveAll(touching.Contains);
                groups.Add(merged);
            }
            return groups.Select(g => new Brep(g)).ToArray();
        }

        private static bool SharesEdge(Point3d[] f, Point3d[] h, double tolerance)
        {
            for (int i = 0; i < f.Length; i++)
                for (int j = 0; j < h.Length; j++)
                    if (f[i].DistanceTo(h[(j + 1) % h.Length]) <= tolerance && f[(i + 1) % f.Length].DistanceTo(h[j]) <= tolerance)
                        return true;
            return false;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var all = _faces.SelectMany(f => f).ToList();
            return all.Count == 0 ? BoundingBox.Empty : new BoundingBox(all);
        }

        /// <summary>A face's area vector (Newell): half the sum of its edges' cross products.</summary>
        internal static Vector3d AreaVector(Point3d[] f)
        {
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < f.Length; i++)
            {
                Point3d p = f[i], q = f[(i + 1) % f.Length];
                x += (p.Y - q.Y) * (p.Z + q.Z);
                y += (p.Z - q.Z) * (p.X + q.X);
                z += (p.X - q.X) * (p.Y + q.Y);
            }
            return new Vector3d(x / 2, y / 2, z / 2);
        }
    }

    /// <summary>A straight edge of a brep; one used by a single face is naked.</summary>
    public class BrepEdge : PolylineCurve
    {
        internal BrepEdge(Point3d a, Point3d b) : base(new[] { a, b }) { }
        internal Point3d A => Points[0];
        internal Point3d B => Points[1];
        public int TrimCount { get; internal set; } = 1;
    }

    /// <summary>A face's boundary loop.</summary>
    public class BrepLoop
    {
        private readonly Point3d[] _outline;
        internal BrepLoop(Point3d[] outline) { _outline = outline; }
        public Curve To3dCurve() => new PolylineCurve(_outline.Concat(new[] { _outline[0] }));
    }

    /// <summary>A point as geometry.</summary>
    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; }
    }

    /// <summary>The stand-in's four-cornered surface: a bilinear patch.</summary>
    public class NurbsSurface : Surface
    {
        private readonly Point3d[] _corners;
        private NurbsSurface(Point3d[] corners) { _corners = corners; }
        public static NurbsSurface CreateFromCorners(Point3d a, Point3d b, Point3d c, Point3d d) => new NurbsSurface(new[] { a, b, c, d });
        public Brep ToBrep() => new Brep(new[] { _corners });
        public override Interval Domain(int direction) => new Interval(0, 1);
        public override Point3d PointAt(double u, double v) => new Brep(new[] { _corners }).Faces[0].PointAt(u, v);
    }

    public enum PointFaceRelation { Exterior, Interior, Boundary }

    public abstract class Surface : GeometryBase
    {
        public abstract Interval Domain(int direction);
        public abstract Point3d PointAt(double u, double v);

        /// <summary>The normal from the partial derivatives at the parameters.</summary>
        public Vector3d NormalAt(double u, double v)
        {
            const double h = 1e-6;
            Vector3d n = Vector3d.CrossProduct(PointAt(u + h, v) - PointAt(u - h, v), PointAt(u, v + h) - PointAt(u, v - h));
            n.Unitize();
            return n;
        }

        /// <summary>The parameters of the nearest point: the best of a grid, then Gauss-Newton steps.</summary>
        public bool ClosestPoint(Point3d point, out double u, out double v)
        {
            Interval du = Domain(0), dv = Domain(1);
            u = du.Min; v = dv.Min;
            double best = double.MaxValue;
            for (int i = 0; i <= 20; i++)
                for (int j = 0; j <= 20; j++)
                {
                    double a = du.ParameterAt(i / 20.0), b = dv.ParameterAt(j / 20.0), d = PointAt(a, b).DistanceTo(point);
                    if (d < best) { best = d; u = a; v = b; }
                }
            const double h = 1e-7;
            for (int step = 0; step < 20; step++)
            {
                Vector3d su = (PointAt(u + h, v) - PointAt(u - h, v)) * (0.5 / h), sv = (PointAt(u, v + h) - PointAt(u, v - h)) * (0.5 / h);
                Vector3d r = point - PointAt(u, v);
                double a11 = su * su, a12 = su * sv, a22 = sv * sv, det = a11 * a22 - a12 * a12;
                if (Math.Abs(det) < 1e-18) break;
                double b1 = su * r, b2 = sv * r;
                u = Math.Max(du.Min, Math.Min(du.Max, u + (a22 * b1 - a12 * b2) / det));
                v = Math.Max(dv.Min, Math.Min(dv.Max, v + (a11 * b2 - a12 * b1) / det));
            }
            return true;
        }
    }

    /// <summary>
    /// One face of a brep. A four-sided face is the bilinear patch through its corners, so a
    /// warped quad is a curved face; any other face is its polygon, parametrised by its own
    /// frame and trimmed to the outline.
    /// </summary>
    public class BrepFace : Surface
    {
        private readonly Point3d[] _outline;
        private readonly Point3d _origin;
        private readonly Vector3d _x, _y;
        private readonly Interval _u, _v;

        internal BrepFace(Point3d[] outline)
        {
            _outline = outline;
            if (IsQuad) { _u = _v = new Interval(0, 1); return; }
            _origin = outline[0];
            _x = outline[1] - _origin;
            _x.Unitize();
            Vector3d n = Brep.AreaVector(outline);
            n.Unitize();
            _y = Vector3d.CrossProduct(n, _x);
            _u = new Interval(outline.Min(p => (p - _origin) * _x), outline.Max(p => (p - _origin) * _x));
            _v = new Interval(outline.Min(p => (p - _origin) * _y), outline.Max(p => (p - _origin) * _y));
        }

        private bool IsQuad => _outline.Length == 4;

        /// <summary>
        /// Every face answers true here, the trimmed polygon faces included. In Rhino, IsSurface is
        /// true only when the face's trims are its surface's natural edges.
        /// </summary>
        public bool IsSurface => true;

        public Brep DuplicateFace(bool duplicateMeshes) => new Brep(new[] { _outline });

        public Surface UnderlyingSurface() => this;

        public IEnumerable<BrepLoop> Loops => new[] { new BrepLoop(_outline) };

        public override Interval Domain(int direction) => direction == 0 ? _u : _v;

        public override Point3d PointAt(double u, double v)
        {
            if (!IsQuad) return _origin + _x * u + _y * v;
            Point3d Lerp(Point3d a, Point3d b, double t) => a + (b - a) * t;
            return Lerp(Lerp(_outline[0], _outline[1], u), Lerp(_outline[3], _outline[2], u), v);
        }

        /// <summary>The stand-in's faces are not NURBS: they have no spans.</summary>
        public double[] GetSpanVector(int direction) => throw new NotSupportedException("The stand-in's faces have no spans.");

        public int Degree(int direction) => 1;

        public PointFaceRelation IsPointOnFace(double u, double v)
        {
            if (IsQuad) return u >= 0 && u <= 1 && v >= 0 && v <= 1 ? PointFaceRelation.Interior : PointFaceRelation.Exterior;
            Point3d p = PointAt(u, v);
            bool inside = false;
            double px = (p - _origin) * _x, py = (p - _origin) * _y;
            for (int i = 0, j = _outline.Length - 1; i < _outline.Length; j = i++)
            {
                double xi = (_outline[i] - _origin) * _x, yi = (_outline[i] - _origin) * _y;
                double xj = (_outline[j] - _origin) * _x, yj = (_outline[j] - _origin) * _y;
                if ((yi > py) != (yj > py) && px < (xj - xi) * (py - yi) / (yj - yi) + xi) inside = !inside;
            }
            return inside ? PointFaceRelation.Interior : PointFaceRelation.Exterior;
        }

        /// <summary>The iso curve at the parameter, as the part of it on the face.</summary>
        public Curve[] TrimAwareIsoCurve(int direction, double parameter)
        {
            Interval along = Domain(direction == 0 ? 0 : 1);
            const int samples = 32;
            var runs = new List<Curve>();
            var run = new List<Point3d>();
            for (int i = 0; i <= samples; i++)
            {
                double t = along.ParameterAt(i / (double)samples);
                double u = direction == 0 ? t : parameter, v = direction == 0 ? parameter : t;
                if (IsPointOnFace(u, v) != PointFaceRelation.Exterior) run.Add(PointAt(u, v));
                else if (run.Count > 0) { if (run.Count > 1) runs.Add(new PolylineCurve(run)); run = new List<Point3d>(); }
            }
            if (run.Count > 1) runs.Add(new PolylineCurve(run));
            return runs.ToArray();
        }

        private double MaxDeviation(out Plane plane)
        {
            var points = new List<Point3d>(_outline);
            for (int i = 0; i <= 8; i++)
                for (int j = 0; j <= 8; j++)
                {
                    double u = _u.ParameterAt(i / 8.0), v = _v.ParameterAt(j / 8.0);
                    if (IsPointOnFace(u, v) != PointFaceRelation.Exterior) points.Add(PointAt(u, v));
                }
            if (Plane.FitPlaneToPoints(points, out plane) != PlaneFitResult.Success) return double.MaxValue;
            Plane fitted = plane;
            return points.Max(p => Math.Abs(fitted.DistanceTo(p)));
        }

        public bool IsPlanar(double tolerance) => MaxDeviation(out _) <= tolerance;

        public bool TryGetPlane(out Plane plane, double tolerance) => MaxDeviation(out plane) <= tolerance;
    }

    public class AreaMassProperties
    {
        public double Area { get; private set; }

        /// <summary>The summed area of the faces; null for a brep with no usable face.</summary>
        public static AreaMassProperties Compute(Brep brep) =>
            brep == null || !brep.IsValid ? null : new AreaMassProperties { Area = brep.Polygons.Sum(f => Brep.AreaVector(f).Length) };
    }

    /// <summary>
    /// Lays the planar faces of a brep flat on the world XY plane as one connected net: the first
    /// face keeps its own frame, and each neighbour turns about the edge it shares with a face
    /// already laid, so shared edges stay joined and every face keeps its shape.
    /// </summary>
    public class Unroller
    {
        private readonly Brep _brep;

        public Unroller(Brep brep) { _brep = brep; }

        public Brep[] PerformUnroll(out Curve[] unrolledCurves, out Point3d[] unrolledPoints, out TextDot[] unrolledDots)
        {
            unrolledCurves = new Curve[0];
            unrolledPoints = new Point3d[0];
            unrolledDots = new TextDot[0];
            if (_brep == null || !_brep.IsValid) return new Brep[0];
            var faces = _brep.Polygons;
            var placed = new Dictionary<int, Point3d[]>();
            var edgeAt = new Dictionary<(Point3d, Point3d), (int face, int index)>();
            for (int f = 0; f < faces.Count; f++)
                for (int i = 0; i < faces[f].Length; i++)
                    edgeAt[(faces[f][i], faces[f][(i + 1) % faces[f].Length])] = (f, i);
            var result = new List<Brep>();
            for (int seed = 0; seed < faces.Count; seed++)
            {
                if (placed.ContainsKey(seed)) continue;
                double shift = result.Count == 0 ? 0 : new BoundingBox(placed.Values.SelectMany(p => p)).Max.X + 1;
                placed[seed] = Flat(faces[seed]).Select(p => new Point3d(p.X + shift, p.Y, 0)).ToArray();
                var queue = new Queue<int>(new[] { seed });
                var net = new List<int> { seed };
                while (queue.Count > 0)
                {
                    int f = queue.Dequeue();
                    Point3d[] face = faces[f];
                    for (int i = 0; i < face.Length; i++)
                    {
                        Point3d a = face[i], b = face[(i + 1) % face.Length];
                        if (!edgeAt.TryGetValue((b, a), out var other) || placed.ContainsKey(other.face)) continue;
                        placed[other.face] = Align(Flat(faces[other.face]), other.index, placed[f][(i + 1) % face.Length], placed[f][i]);
                        net.Add(other.face);
                        queue.Enqueue(other.face);
                    }
                }
                result.AddRange(net.Select(n => new Brep(new[] { placed[n] })));
            }
            return result.ToArray();
        }

        /// <summary>The face in its own frame: first vertex at the origin, first edge along X, outward normal up.</summary>
        private static Point3d[] Flat(Point3d[] face)
        {
            Vector3d n = Brep.AreaVector(face);
            Point3d o = face[0];
            var x = new Vector3d(face[1].X - o.X, face[1].Y - o.Y, face[1].Z - o.Z);
            x = x * (1 / x.Length);
            n = n * (1 / n.Length);
            var y = new Vector3d(n.Y * x.Z - n.Z * x.Y, n.Z * x.X - n.X * x.Z, n.X * x.Y - n.Y * x.X);
            return face.Select(p =>
            {
                double dx = p.X - o.X, dy = p.Y - o.Y, dz = p.Z - o.Z;
                return new Point3d(dx * x.X + dy * x.Y + dz * x.Z, dx * y.X + dy * y.Y + dz * y.Z, 0);
            }).ToArray();
        }

        /// <summary>Turns and moves the flat face so its edge from vertex i to i+1 lies from a to b.</summary>
        private static Point3d[] Align(Point3d[] flat, int i, Point3d a, Point3d b)
        {
            Point3d p = flat[i], q = flat[(i + 1) % flat.Length];
            double angle = Math.Atan2(b.Y - a.Y, b.X - a.X) - Math.Atan2(q.Y - p.Y, q.X - p.X);
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return flat.Select(v =>
            {
                double dx = v.X - p.X, dy = v.Y - p.Y;
                return new Point3d(a.X + dx * cos - dy * sin, a.Y + dx * sin + dy * cos, 0);
            }).ToArray();
        }
    }

    public class VolumeMassProperties
    {
        public double Volume { get; private set; }

        /// <summary>The enclosed volume (divergence theorem over the faces); null for an open brep.</summary>
        public static VolumeMassProperties Compute(Brep brep)
        {
            if (brep == null || !brep.IsSolid) return null;
            double v = brep.Polygons.Sum(f => { Vector3d n = Brep.AreaVector(f); return n.X * f[0].X + n.Y * f[0].Y + n.Z * f[0].Z; }) / 3;
            return new VolumeMassProperties { Volume = Math.Abs(v) };
        }
    }

    public class Extrusion : GeometryBase { }

    public class Mesh : GeometryBase { }

    public class SubD : GeometryBase { }

    public class PointCloud : GeometryBase { }

    public class Hatch : GeometryBase { }

    public class TextDot : GeometryBase { }

    public class LinearDimension : GeometryBase { }

    public class AngularDimension : GeometryBase { }

    public class RadialDimension : GeometryBase { }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public BoundingBox BoundingBox => new BoundingBox(From, To);
        public Point3d From { get; set; }
        public Point3d To { get; set; }
    }

    public struct Arc { }

    public struct Circle { }

    public struct Rectangle3d
    {
        /// <summary>
        /// This returns an empty NurbsCurve that answers nothing, not the rectangle's outline as
        /// Rhino does.
        /// </summary>
        public NurbsCurve ToNurbsCurve() => new NurbsCurve();
    }

    public static class RhinoMath
    {
        public const double ZeroTolerance = 2.3283064365386963e-10;

        public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
    }

    /// <summary>Text on a plane as the viewport draws it; its box is 0.6 of the height a character wide.</summary>
    public class Text3d
    {
        public Text3d(string text, Plane plane, double height) { Text = text; TextPlane = plane; Height = height; }
        public string Text { get; }
        public Plane TextPlane { get; }
        public double Height { get; }
        public BoundingBox BoundingBox => new BoundingBox(TextPlane.Origin, TextPlane.PointAt(Height * 0.6 * (Text ?? "").Length, Height, 0));
    }

    /// <summary>Text placed on a plane.</summary>
    public class TextEntity : GeometryBase
    {
        public string PlainText { get; set; }
        public Plane Plane { get; set; } = Plane.WorldXY;
        public double TextHeight { get; set; } = 1;
        public DocObjects.TextJustification Justification { get; set; }
        public DocObjects.Font Font { get; set; }

        public override bool Transform(Transform xform)
        {
            // Only the plane's origin moves, while its axes and TextHeight stay as they were, so a
            // rotation or scale leaves the text's direction and size unchanged. Rhino transforms
            // the whole entity. MorphPoints below does the same with a morph.
            Plane p = Plane;
            p.Origin = xform.Apply(p.Origin);
            Plane = p;
            return true;
        }

        internal override bool MorphPoints(Func<Point3d, Point3d> morph)
        {
            Plane p = Plane;
            p.Origin = morph(p.Origin);
            Plane = p;
            return true;
        }

        /// <summary>A box around the text: as wide as 0.6 height a character, as tall as one line.</summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            double w = TextHeight * 0.6 * (PlainText ?? "").Length;
            return new BoundingBox(Plane.Origin, Plane.PointAt(w, TextHeight, 0));
        }
    }
}
