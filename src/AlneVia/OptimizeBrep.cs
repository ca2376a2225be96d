using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using WildBoar;

namespace AlneVia
{
/// <summary>
/// Grasshopper component that simplifies brep geometry by:
/// 1. Optionally exploding all input breps and collecting every face as an individual brep,
///    sorted by area (largest first).
/// 2. Joining the pieces back into one brep.
/// 3. Optionally replacing faces that are close to their fitted plane with flat faces.
/// 4. Rebuilding faces whose edges stray from their surface as patches.
/// 5. Outputting the result as one joined brep.
/// </summary>
public class OptimizeBrep : WB_Component
{
    public OptimizeBrep()
        : base("优化多重曲面", "OptBrep", "按面积排序或复制后合并面，拉平近乎平面的面并修补松散边", "WildBoar", "Geometry") { }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("6D0086F9-5472-42A0-8F4D-985A4C285F39");

    protected override System.Drawing.Bitmap Icon => AlneVia.Properties.Resources.优化多重曲面;

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddBrepParameter("Brep List", "B", "Input breps (closed or surface breps).\n输入多个封闭的或独立曲面。", GH_ParamAccess.list);

        pManager.AddNumberParameter("Tolerance", "T", "Merge tolerance. Pieces whose distance from a fitted plane is less than this will be merged.\n误差值，曲面与它拟合平面的间距低于此值将会被合并。", GH_ParamAccess.item, 1d);

        pManager.AddBooleanParameter("Use Distance", "D", "Use polyline distance measurement instead of fitted plane.\n使用距离进行测量，而不是拟合平面。", GH_ParamAccess.item, true);

        pManager.AddBooleanParameter("Fix Loose Edges", "x", "Fix naked/loose edges by patching too-flat bounding-surface faces.\n修复松散边：若边界面与拟合平面间距小于对应公差，则将该面替换为由其外部边界构造的封闭边界面。", GH_ParamAccess.item, false);

        pManager.AddNumberParameter("Loose Edge Tolerance", "e", "Tolerance used to decide whether a bounding face is too flat to keep.\n边界面判定容差（间距 &lt;= 该值时认为过平）。", GH_ParamAccess.item, 0.01);

        // Inputs 1 to 4 are optional. Missing values keep the defaults assigned before each
        // GetData call.
        for (int i = 1; i <= 4; i++)
        {
            pManager[i].Optional = true; // 设置为可选和可输入
        }
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddBrepParameter("b0", "B0", "Simplified brep.\n简化后的多重曲面。", GH_ParamAccess.item);
    }

    protected override void SolveInstanceCore(IGH_DataAccess DA)
    {
        var breps = new List<Brep>();
        if (!DA.GetDataList(0, breps)) return;

        double tol = 1d;
        DA.GetData(1, ref tol);

        bool useDistance = true;
        DA.GetData(2, ref useDistance);

        bool fixLooseEdges = false;
        DA.GetData(3, ref fixLooseEdges);

        double looseEdgeTol = 0.01;
        DA.GetData(4, ref looseEdgeTol);

        // Falls back to 0.001 when no Rhino document is active.
        double docTol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;

        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "圆形包围盒公差" + tol.ToString() + "。");

        // Nulls are removed before the count check, so input made only of nulls returns with no
        // output.
        breps.RemoveAll(b => b == null);
        if (breps.Count == 0) return;

        // Tolerances below a tenth of the document tolerance skip merging and output the separated
        // faces (or copies). For example, docTol 0.001 means tol below 0.0001.
        if (tol < docTol * 0.1)
        {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "新的包围盒公差将被设为文档公差");
            // Output 0 is declared with item access, yet a list is set here.
            DA.SetDataList(0, useDistance ? ExplodeAndSortByArea(breps) : DeepCopy(breps));
            return;
        }

        if (!useDistance)
        {
            // Copies the input so that the in-place Join in MergeBreps leaves the caller's breps
            // unchanged.
            breps = DeepCopy(breps);
        }
        else
        {
            // Distance mode explodes every input into separate faces, sorted largest first.
            breps = ExplodeAndSortByArea(breps);
        }

        Brep result = MergeBreps(breps, tol);

        if (result == null)
        {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "合并结果为空");
            return;
        }

        if (fixLooseEdges)
        {
            var faces = ExplodeBrep(result);
            var flattened = new List<Brep>();
            int replacedCount = 0;
            foreach (var face in faces)
            {
                // A face is kept as is when its deviation exceeds looseEdgeTol or no flat
                // replacement could be built. ComputeFlatness returns double.MaxValue on failure,
                // which always takes this branch.
                if (ComputeFlatness(face, tol, out var flatBrep) > looseEdgeTol || flatBrep == null)
                {
                    flattened.Add(face);
                }
                else
                {
                    flattened.Add(flatBrep);
                    replacedCount++;
                }
            }

            if (replacedCount > 0)
            {
                // 按面积从大到小排序
                if (useDistance)
                    flattened = SortByArea(flattened);

                var remerged = MergeBreps(flattened, tol);
                // If the remerge fails, the first merge result is kept.
                if (remerged != null)
                    result = remerged;
            }
        }

        int patchedCount = 0;
        // Runs whether or not fixLooseEdges is set. Only the flattening step above depends on that
        // flag.
        result = FixLooseEdges(result, tol, docTol, out patchedCount);

        if (result != null && result.IsValid)
        {
            DA.SetData(0, result);
        }
        else
        {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "合并失败");
        }

        if (patchedCount > 0)
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "已修复松散边：替换面 " + patchedCount + " 个");
    }

    /// <summary>
    /// Returns duplicates of all non-null breps, keeping their order.
    /// </summary>
    /// <param name="breps"></param>
    /// <returns></returns>
    private List<Brep> DeepCopy(List<Brep> breps)
    {
        var faces = new List<Brep>();
        foreach (var brep in breps)
        {
            if (brep == null) continue;
            faces.Add(brep.DuplicateBrep());
        }

        return faces;
    }

    // 将单个 breps 生成单独 breps，并按面积排序。
    private List<Brep> ExplodeAndSortByArea(List<Brep> breps)
    {
        var faces = new List<Brep>();
        foreach (var brep in breps)
        {
            if (brep == null) continue;
            for (int i = 0; i < brep.Faces.Count; i++)
            {
                // 生成当前面的breps
                faces.Add(brep.Faces[i].DuplicateFace(false));
            }
        }

        // 按面积从大到小排序
        return SortByArea(faces);
    }

    private List<Brep> SortByArea(List<Brep> faces)
    {
        // Areas are cached per brep instance, so the sort comparer does not recompute mass
        // properties on every comparison.
        var areas = new Dictionary<Brep, double>();
        faces.RemoveAll(b => b == null);
        foreach (var brep in faces)
        {
            var area = AreaMassProperties.Compute(brep);
            areas[brep] = area != null ? area.Area : 0;
        }

        // Sorts descending by area, so the largest face comes first and becomes the base that
        // MergeBreps joins into. Faces whose area cannot be computed count as 0 and sink to the
        // end.
        faces.Sort((a, b) => areas[b].CompareTo(areas[a]));
        return faces;
    }

    private List<Brep> ExplodeBrep(Brep brep)
    {
        var faces = new List<Brep>();
        if (brep == null) return faces;
        for (int i = 0; i < brep.Faces.Count; i++)
        {
            faces.Add(brep.Faces[i].DuplicateFace(false));
        }

        return faces;
    }

    /// <summary>
    /// Joins all breps into the first one of the list.
    /// </summary>
    private Brep MergeBreps(List<Brep> breps, double tol)
    {
        breps.RemoveAll(b => b == null);
        if (breps.Count == 0) return null;

        var merged = breps[0];
        for (int i = 1; i < breps.Count; i++)
        {
            // Join mutates breps[0] in place, so the returned brep is the caller's first list
            // element, not a copy. Callers pass duplicates so input geometry is never modified.
            // Each later piece is joined in list order, so sorting by area decides which piece the
            // others attach to.
            merged.Join(breps[i], tol, true);
        }

        return merged;
    }

    /// <summary>
    /// Explodes the brep, replaces every face whose edges stray from its surface with a
    /// patch built from its boundary (see <see cref="PatchFaceToBorders"/>), and joins
    /// the faces again.
    /// </summary>
    /// <param name="brep">The input brep (possibly containing loose faces).</param>
    /// <param name="tol">The join tolerance from the component input.</param>
    /// <param name="docTol">Document absolute tolerance, used for the patch test.</param>
    /// <param name="patchedCount">Out count of faces that were patched.</param>
    private Brep FixLooseEdges(Brep brep, double tol, double docTol, out int patchedCount)
    {
        patchedCount = 0;
        if (brep == null) return null;

        var faces = ExplodeBrep(brep);
        var newFaces = new List<Brep>();
        foreach (var f in faces)
        {
            var patched = PatchFaceToBorders(f, docTol);
            if (patched != null)
            {
                newFaces.Add(patched);
                ++patchedCount;
            }
            else
            {
                newFaces.Add(f);
            }
        }

        // With nothing patched, the original brep is returned unchanged and no rejoin is
        // attempted.
        if (patchedCount == 0) return brep;

        // All joined pieces are appended into the first. If the faces do not join into one brep,
        // the other pieces are kept as separate parts of the returned brep.
        var joined = Brep.JoinBreps(newFaces, tol);
        if (joined != null && joined.Length > 0)
        {
            for (int i = 1; i < joined.Length; i++)
                joined[0].Append(joined[i]);
            return joined[0];
        }

        return brep;
    }

    /// <summary>
    /// Samples the brep's edges and measures how far they lie from the underlying surface
    /// of its first face. If that deviation exceeds ten times <paramref name="docTol"/>,
    /// returns a patch through the face's boundary curves and points sampled on the face;
    /// otherwise returns null.
    /// </summary>
    private Brep PatchFaceToBorders(Brep faceBrep, double docTol)
    {
        if (faceBrep == null) return null;
        if (faceBrep.Faces.Count == 0) return null;

        BrepFace face = faceBrep.Faces[0];
        Surface srf = face.UnderlyingSurface();
        if (srf == null) return null;

        double maxDeviation = 0d;
        foreach (var edge in faceBrep.Edges)
        {
            // Samples 21 points per edge, at normalized lengths 0, 0.05, ..., 1, including both
            // ends.
            for (int i = 0; i <= 20; i++)
            {
                var pt = edge.PointAtNormalizedLength(i / 20d);
                double u_, v_;
                // Points whose closest-point search fails are skipped, so they never raise
                // maxDeviation.
                if (!srf.ClosestPoint(pt, out u_, out v_)) continue;

                var deviation = pt.DistanceTo(srf.PointAt(u_, v_));
                if (deviation > maxDeviation) maxDeviation = deviation;
            }
        }

        // Faces whose edges lie within ten document tolerances of the surface are left untouched.
        // For example, with docTol 0.001 only deviations above 0.01 trigger a patch.
        if (maxDeviation <= docTol * 10d) return null;

        var geometry = new List<GeometryBase>();
        var loopEnumerator = face.Loops.GetEnumerator();
        while (loopEnumerator.MoveNext())
        {
            var curve = loopEnumerator.Current?.To3dCurve();
            if (curve != null)
                geometry.Add(curve);
        }

        Interval uDom = srf.Domain(0), vDom = srf.Domain(1);
        // An 11 by 11 grid over the full surface domain. Only samples not outside the trimmed face
        // are kept, so the patch follows the trimmed shape.
        for (int u = 0; u <= 10; u++)
        {
            double u_ = uDom.ParameterAt(u / 10.0);
            for (int v = 0; v <= 10; v++)
            {
                double v_ = vDom.ParameterAt(v / 10.0);
                if (face.IsPointOnFace(u_, v_) != PointFaceRelation.Exterior)
                    geometry.Add(new Rhino.Geometry.Point(srf.PointAt(u_, v_)));
            }
        }

        // The patch tolerance is at least docTol and grows to the measured deviation, so the patch
        // is not forced tighter than the edges it must meet.
        var patch = Brep.CreatePatch(geometry, 10, 10, Math.Max(docTol, maxDeviation));
        if (patch == null || !patch.IsValid) return null;

        return patch;
    }

    private double ComputeFlatness(Brep faceBrep, double tol, out Brep flatBrep)
    {
        flatBrep = null;
        if (faceBrep == null || faceBrep.Faces.Count == 0) return double.MaxValue;

        BrepFace face = faceBrep.Faces[0];
        Surface srf = face.UnderlyingSurface();
        if (srf == null) return double.MaxValue;
        Interval uDom = srf.Domain(0), vDom = srf.Domain(1);

        var points = new List<Point3d>(11 * 11);

        for (int u = 0; u <= 10; u++)
        {
            double u_ = uDom.ParameterAt(u / 10.0);
            for (int v = 0; v <= 10; v++)
            {
                double v_ = vDom.ParameterAt(v / 10.0);
                if (face.IsPointOnFace(u_, v_) != PointFaceRelation.Exterior)
                    points.Add(srf.PointAt(u_, v_));
            }
        }

        // Fewer than three points on the face cannot define a plane. Returning MaxValue marks the
        // face as not flat.
        if (points.Count < 3)
        {
            return double.MaxValue;
        }

        if (Plane.FitPlaneToPoints(points, out Plane fitPlane) != PlaneFitResult.Success)
        {
            return double.MaxValue;
        }

        var max = 0.0;

        foreach (var p in points)
        {
            var q = System.Math.Abs(fitPlane.DistanceTo(p));
            if (q > max) max = q;
        }

        // The flat replacement is built whatever the measured distance is. The caller decides
        // whether to use it by comparing the returned maximum.
        flatBrep = BuildFlatGeometry(srf, face, fitPlane, uDom, vDom, tol);

        return max;
    }


    /// <summary>
    /// Builds a reasonable flat brep patch from a fitted plane and boundary curves.
    /// Uses the original surface UV corners projected to the plane as the fallback.
    /// </summary>
    private Brep BuildFlatGeometry(Surface srf, BrepFace face, Plane fitPlane, Interval uDom, Interval vDom, double tol)
    {
        Brep flatBrep = null;

        // Trimmed faces are flattened from their projected loops. An untrimmed surface skips
        // straight to the four-corner surface below.
        if (!face.IsSurface)
        {
            List<Curve> loops = new List<Curve>();
            var loopEnumerator = face.Loops.GetEnumerator();
            while (loopEnumerator.MoveNext())
            {
                var curve = loopEnumerator.Current?.To3dCurve();
                if (curve != null)
                {
                    var projected = Curve.ProjectToPlane(curve, fitPlane);
                    if (projected != null)
                        loops.Add(projected);
                }
            }

            if (loops.Count > 0)
            {
                var planar = Brep.CreatePlanarBreps(loops.ToArray(), tol);
                if (planar != null && planar.Length > 0)
                    flatBrep = planar[0];
            }
        }

        // Fallback: the projected corners of the full surface domain, which ignores any trim.
        if (flatBrep == null)
        {
            var m = NurbsSurface.CreateFromCorners(
                fitPlane.ClosestPoint(srf.PointAt(uDom.T0, vDom.T0)),
                fitPlane.ClosestPoint(srf.PointAt(uDom.T1, vDom.T0)),
                fitPlane.ClosestPoint(srf.PointAt(uDom.T1, vDom.T1)),
                fitPlane.ClosestPoint(srf.PointAt(uDom.T0, vDom.T1))
            );

            if (m != null)
                flatBrep = m.ToBrep();
        }

        if (flatBrep == null || flatBrep.Faces.Count <= 0) return flatBrep;

        var currentface = flatBrep.Faces[0];
        var flatU = currentface.Domain(0);
        var flatV = currentface.Domain(1);
        var normalAvg = currentface.NormalAt(flatU.Mid, flatV.Mid);
        var faceNormal = face.NormalAt(uDom.Mid, vDom.Mid);

        // Flips the flat face when its normal points against the original face's normal at the
        // domain midpoint, so orientation is kept for the later join.
        if (faceNormal.IsValid && normalAvg.IsValid && faceNormal * normalAvg < 0)
            flatBrep.Flip();

        return flatBrep;
    }
}
}
