// Stand-in for the host's curve intersections (Rhino.Geometry.Intersect), for polyline curves:
// crossings and touches of their segments within the tolerance. Not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
        public Point3d PointA { get; internal set; }
        public Point3d PointB { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> _events;
        internal CurveIntersections(List<IntersectionEvent> events) { _events = events; }
        public int Count => _events.Count;
        public IntersectionEvent this[int index] => _events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => _events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Intersection
    {
        /// <summary>Where the two curves meet; parameters are each curve's own.</summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            var events = new List<IntersectionEvent>();
            // Only a pair of polyline curves is intersected here, and any other pair gives an
            // empty result, unlike RhinoCommon, which intersects general curves; the overlap
            // tolerance is also ignored, so overlapping segments come back as single points rather
            // than as overlap events.
            if (curveA is PolylineCurve a && curveB is PolylineCurve b)
                for (int i = 0; i + 1 < a.Points.Count; i++)
                    for (int j = 0; j + 1 < b.Points.Count; j++)
                        if (Meet(a.Points[i], a.Points[i + 1], b.Points[j], b.Points[j + 1], tolerance, out double s, out double t))
                            Add(events, i + s, j + t, a, b, tolerance);
            return new CurveIntersections(events);
        }

        /// <summary>Where the curve crosses itself, segments that are not neighbours.</summary>
        public static CurveIntersections CurveSelf(Curve curve, double tolerance)
        {
            var events = new List<IntersectionEvent>();
            // Only a polyline curve is tested here, and any other curve gives no events, unlike
            // RhinoCommon, which finds self-intersections of general curves.
            if (curve is PolylineCurve c)
            {
                int n = c.Points.Count - 1;
                for (int i = 0; i < n; i++)
                    for (int j = i + 2; j < n; j++)
                    {
                        if (i == 0 && j == n - 1 && c.IsClosed) continue;
                        if (Meet(c.Points[i], c.Points[i + 1], c.Points[j], c.Points[j + 1], tolerance, out double s, out double t))
                            Add(events, i + s, j + t, c, c, tolerance);
                    }
            }
            return new CurveIntersections(events);
        }

        private static void Add(List<IntersectionEvent> events, double pa, double pb, PolylineCurve a, PolylineCurve b, double tolerance)
        {
            Point3d p = a.PointAt(pa);
            if (events.Any(e => e.PointA.DistanceTo(p) <= tolerance)) return;
            events.Add(new IntersectionEvent { ParameterA = pa, ParameterB = pb, PointA = p, PointB = b.PointAt(pb) });
        }

        /// <summary>The closest points of two segments, when they are within the tolerance.</summary>
        private static bool Meet(Point3d p, Point3d q, Point3d r, Point3d s, double tolerance, out double a, out double b)
        {
            Vector3d d1 = q - p, d2 = s - r, w = p - r;
            double aa = d1 * d1, bb = d1 * d2, cc = d2 * d2, dd = d1 * w, ee = d2 * w;
            double den = aa * cc - bb * bb;
            a = den > 1e-18 ? Math.Max(0, Math.Min(1, (bb * ee - cc * dd) / den)) : 0;
            b = cc > 1e-18 ? Math.Max(0, Math.Min(1, (bb * a + ee) / cc)) : 0;
            a = aa > 1e-18 ? Math.Max(0, Math.Min(1, (bb * b - dd) / aa)) : 0;
            Point3d x = p + d1 * a, y = r + d2 * b;
            return x.DistanceTo(y) <= tolerance;
        }
    }
}
