/*
 * Decides whether a face is flat within the document tolerance and outputs a plane plus the
 * largest sampled distance from it. SolveInstanceCore uses only the first BrepFace. Input 1
 * chooses between two paths: fit a plane through sampled points, or run IsPlanar first and then
 * measure against the face's own plane. Both paths share CollectInteriorPoints, which samples
 * trim-aware iso curves in both parameter directions and falls back to a trimmed 16×16 parameter
 * grid. Helpers return NaN when sampling or fitting fails, and the caller treats NaN as failure.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace WildBoar
{
    public class FlatCheck : WB_Component
    {
        public FlatCheck()
            : base("平面度检查", "Flat", "检查面是否在公差内为平面：拟合平面和最大偏差", "WildBoar", "Geometry") { }

        public override Guid ComponentGuid => new Guid("7C8F77D2-7A34-49D8-AE72-1AF2EE20F109");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.平面度检查;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Face", "F", "Input face to check.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Refresh Tolerance", "R", "Reload the current document tolerance when true.", GH_ParamAccess.item, true);
            // When input 1 is unconnected, the default of true registered above is what GetData
            // returns, so the best-fit path is taken.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Is Within Tolerance?", "Within", "True if max deviation <= tolerance.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Best-fit plane or boundary plane.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Deviation", "MaxDev", "Maximum deviation from fitted plane.", GH_ParamAccess.item);
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            Brep face = null;
            if (!DA.GetData(0, ref face)) return;

            // This initial value is kept if GetData fails to read input 1.
            bool useBestFit = true;
            DA.GetData(1, ref useBestFit);

            // The tolerance is read from the active document on every solve, so changing the
            // document tolerance changes the verdict.
            double tolerance = GH_Component.DocumentTolerance();
            bool withinTolerance = false;
            Plane plane;
            double maxDeviation;

            // A Brep with no faces has nothing to test. When there are several faces, only
            // Faces[0] is examined and the rest are ignored.
            if (face.Faces.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Exactly one surface face is required.");
                return;
            }

            BrepFace surfaceFace = face.Faces[0];
            if (!surfaceFace.IsSurface)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Face must be a true surface, not a polysurface or closed solid.");
                return;
            }

            if (useBestFit)
            {
                // On this path the verdict depends only on the fitted plane and the sampled
                // points, and IsPlanar is never consulted.
                maxDeviation = MeasureInteriorDeviation(surfaceFace, out plane);
                if (double.IsNaN(maxDeviation))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unable to evaluate interior points.");
                    withinTolerance = false;
                    plane = Plane.Unset;
                }
                else
                {
                    // The comparison is inclusive, so a deviation exactly equal to the tolerance
                    // counts as flat.
                    withinTolerance = maxDeviation <= tolerance;
                }
            }
            else
            {
                withinTolerance = surfaceFace.IsPlanar(tolerance);
                if (!withinTolerance)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Result: NOT PLANAR.");
                    // Here the fitted plane and deviation are only reported. withinTolerance stays
                    // false whatever value is measured, because IsPlanar already rejected the
                    // face.
                    maxDeviation = MeasureInteriorDeviation(surfaceFace, out plane);
                    if (double.IsNaN(maxDeviation))
                    {
                        // When fitting fails, maxDeviation stays NaN and is still written to
                        // output 2.
                        withinTolerance = false;
                        plane = Plane.Unset;
                    }
                }
                else
                {
                    BoundingBox box = face.GetBoundingBox(true);
                    // The bounding-box diagonal is a deliberately loose tolerance, since IsPlanar
                    // has already passed. For example, a box diagonal of 10 lets TryGetPlane
                    // accept deviations up to 10. The origin is then moved to the projection of
                    // the box centre.
                    if (surfaceFace.TryGetPlane(out plane, box.Diagonal.Length))
                        plane.Origin = plane.ClosestPoint(box.Center);
                    else
                        plane = Plane.WorldXY;

                    maxDeviation = MaxDeviationToPlane(surfaceFace, plane);
                    // The verdict is recomputed from sampled points, so a face that passed
                    // IsPlanar can still end up false.
                    withinTolerance = maxDeviation <= tolerance;
                }
            }

            DA.SetData(0, withinTolerance);
            // Plane.Unset is invalid, so the Plane output is left empty whenever fitting failed.
            if (plane.IsValid) DA.SetData(1, plane);
            DA.SetData(2, maxDeviation);
        }

        // ====================== Helper Methods ======================

        private static double MeasureInteriorDeviation(BrepFace face, out Plane plane)
        {
            var points = CollectInteriorPoints(face);
            // Fewer than three points cannot define a plane. Because of the short-circuit, the fit
            // is not even attempted in that case.
            if (points.Count < 3 || Plane.FitPlaneToPoints(points, out plane) != PlaneFitResult.Success)
            {
                plane = Plane.Unset;
                return double.NaN;
            }

            double maxDeviation = 0.0;
            foreach (var p in points)
            {
                // DistanceTo is signed, so the absolute value is taken to make points on either
                // side count alike.
                double dist = Math.Abs(plane.DistanceTo(p));
                if (dist > maxDeviation) maxDeviation = dist;
            }
            return maxDeviation;
        }

        private static double MaxDeviationToPlane(BrepFace face, Plane plane)
        {
            if (!plane.IsValid) return double.NaN;

            var points = CollectInteriorPoints(face);
            // No samples returns NaN rather than 0, so a face that could not be sampled is never
            // reported as perfectly flat.
            if (points.Count == 0) return double.NaN;

            double maxDeviation = 0.0;
            foreach (var p in points)
            {
                double dist = Math.Abs(plane.DistanceTo(p));
                if (dist > maxDeviation) maxDeviation = dist;
            }
            return maxDeviation;
        }

        private static List<Point3d> CollectInteriorPoints(BrepFace face)
        {
            List<Point3d> points = new List<Point3d>();

            // Iso curve points
            AppendInteriorPoints(face, 0, points);   // u parameter
            AppendInteriorPoints(face, 1, points);   // v parameter

            // If no iso curve points were found, add a parameter grid.
            if (points.Count == 0)
            {
                AppendGridPoints(face, points);
            }
            return points;
        }

        private static void AppendInteriorPoints(BrepFace face, int direction, List<Point3d> points)
        {
            // direction: 0 = u parameter, 1 = v parameter
            double[] span = null;
            int degree = 0;
            // If GetSpanVector or Degree throws, span is reset to null so the domain-based
            // sampling below runs instead.
            try
            {
                span = face.GetSpanVector(direction);
                degree = face.Degree(direction);
            }
            catch
            {
                span = null;
            }

            // Fallback for faces with no usable spans
            if (span == null)
            {
                Interval domain = face.Domain(direction);

                // Sample points along the ISO curves
                int samples = 10;
                // This evaluates 11 evenly spaced parameters, i/10 for i = 0..10, so both domain
                // ends are included.
                for (int i = 0; i <= samples; i++)
                {
                    double parameter = domain.ParameterAt(i / (double)samples);

                    AppendTrimAwareIsoCurvePoints(face, direction, parameter, points);
                }

                return;
            }

            if (span.Length < 2 || degree <= 0) return;

            // Each span is split into 3×degree steps, capped at 10. For example, degree 3 gives 9
            // steps and degree 5 gives 10. Because j stops at steps−1, the last span's end
            // parameter is never sampled.
            int steps = Math.Min(10, degree * 3);

            for (int i = 0; i < span.Length - 1; i++)
            {
                double spanStart = span[i];
                double spanEnd = span[i + 1];

                for (int j = 0; j < steps; j++)
                {
                    double t = (double)j / steps;
                    double parameter = spanStart + t * (spanEnd - spanStart);

                    AppendTrimAwareIsoCurvePoints(face, direction, parameter, points);
                }
            }
        }

        private static void AppendTrimAwareIsoCurvePoints(BrepFace face, int direction, double parameter, List<Point3d> points)
        {
            // direction: 0 = u parameter, 1 = v parameter
            // TrimAwareIsoCurve() takes the OPPOSITE direction parameter
            Curve[] isoCurveCandidates;

            try
            {
                // A trimmed face can return several curve pieces for one parameter, and each piece
                // is sampled separately.
                isoCurveCandidates = face.TrimAwareIsoCurve(1 - direction, parameter);
            }
            catch
            {
                return;
            }

            if (isoCurveCandidates == null)
                return;

            foreach (var isoCurve in isoCurveCandidates)
            {
                if (isoCurve == null) continue;

                // The number of segments is span count × degree, and at least 1. For example, 2
                // spans of degree 3 give 6 segments, which is 7 points with both ends included.
                int samples = Math.Max(1, isoCurve.SpanCount * Math.Max(1, isoCurve.Degree));

                Point3d[] dividedPoints;
                // The boolean result is not checked, and a null array is handled by the endpoint
                // fallback below.
                isoCurve.DivideByCount(samples, true, out dividedPoints);

                if (dividedPoints != null && dividedPoints.Length > 0)
                {
                    points.AddRange(dividedPoints);
                }
                else
                {
                    points.Add(isoCurve.PointAtStart);
                    points.Add(isoCurve.PointAtEnd);
                }
            }
        }

        private static void AppendGridPoints(BrepFace face, List<Point3d> points)
        {
            Interval uDomain = face.Domain(0);
            Interval vDomain = face.Domain(1);

            // This builds 16×16 = 256 candidate parameters at i/15 and j/15, covering both domain
            // ends.
            for (int i = 0; i <= 15; i++)
            {
                for (int j = 0; j <= 15; j++)
                {
                    double u = uDomain.ParameterAt(i / 15.0);
                    double v = vDomain.ParameterAt(j / 15.0);
                    // Casting to Surface evaluates the untrimmed surface, so trimming is applied
                    // separately by the IsPointOnFace check below.
                    Point3d pt = ((Surface)face).PointAt(u, v);

                    if (pt.IsValid)
                    {
                        // Points on the trim boundary are kept, and only exterior points are
                        // dropped.
                        if (face.IsPointOnFace(u, v) != PointFaceRelation.Exterior)
                        {
                            points.Add(pt);
                        }
                    }
                }
            }
        }
    }
}
