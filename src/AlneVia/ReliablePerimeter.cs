/*
 * Turns a list of curves in a Grasshopper component into one closed outline lying in a chosen
 * plane. The curves are flattened onto the plane and duplicates are dropped. They are then split
 * repeatedly at self and mutual intersections into segments, wrapped as Edge objects. Segment
 * endpoints are merged into Node objects, and edges hanging off nodes that touch only one live
 * edge are pruned. The survivors are turned into planar Breps whose naked edges are joined into a
 * candidate outline. If that candidate is open, live edges lying along it are joined instead.
 * BuildNodes must run before PruneDangling, because nodes store edge indices that are positions in
 * the edge list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using WildBoar;

namespace AlneVia
{
    /// <summary>
    /// ReliablePerimeter
    /// 1. 将任意循环叠加线转换为绑定指定平面的循环边界线；
    /// 2. 当交线不闭合时，使用同一曲面上的交线拟合闭合轮廓线。
    /// </summary>
    public class ReliablePerimeter : WB_Component
    {
        public ReliablePerimeter()
            : base("生成闭合轮廓线", "Outline", "平面上一组曲线叠加所得的闭合轮廓线", "WildBoar", "Geometry") { }

        protected override Bitmap Icon => AlneVia.Properties.Resources.生成闭合轮廓线;

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this Guid, so changing it
        /// orphans existing instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("F13C6AF8-7C3A-4E0A-B2BC-7F3D2E1A9C01");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "循环叠加可得闭合轮廓线的任意曲线集合", GH_ParamAccess.list);
            // The default lets the plane input stay unconnected, in which case the world XY plane
            // is used.
            pManager.AddPlaneParameter("Plane", "P", "绑定平面，投影与输出使用此平面（缺省为世界XY）", GH_ParamAccess.item, Plane.WorldXY);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Outline", "O", "闭合轮廓线", GH_ParamAccess.item);
        }

        /// <summary>
        /// Each early exit posts a warning and sets no output. The error at the end is reached only
        /// when patch extraction fails, or when it yields an open curve and the edge-matching
        /// fallback also fails.
        /// </summary>
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            var curves = new List<Curve>();
            if (!DA.GetDataList(0, curves)) return;

            // Null and invalid curves are removed before projection, so later steps can assume
            // valid geometry.
            curves = curves.Where(c => c != null && c.IsValid).ToList();
            if (curves.Count == 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid curves"); return; }

            Plane plane = Plane.WorldXY;
            // The return value is ignored; if reading fails, the plane keeps its world XY value.
            DA.GetData(1, ref plane);

            double tol = DocumentTolerance();
            double angleTol = DocumentAngleTolerance();

            // 1. 投影到绑定平面并去重
            List<Curve> projected = ProjectAll(curves, plane, tol);
            if (projected.Count == 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Projection produced no curves"); return; }

            // Deduplication runs after projection because distinct 3D curves can coincide once
            // flattened.
            projected = DedupCurves(projected, tol);
            if (projected.Count == 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No curves left after removing duplicates"); return; }

            // A lone curve needs no graph: it is returned as-is when closed and rejected
            // otherwise.
            if (projected.Count == 1)
            {
                if (!projected[0].IsClosed) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Single curve is not closed"); return; }
                DA.SetData(0, projected[0]);
                return;
            }

            // 2. 线切分建图
            List<Edge> edges = ChopAll(projected, tol, angleTol);
            // Edge indices recorded in nodes are positions in this exact list, so edges must not
            // be reordered or removed after this call; pruning only clears Alive.
            List<Node> nodes = BuildNodes(edges, tol, plane);

            // 3. 剪枝悬挂边
            PruneDangling(edges, nodes);

            // With no surviving edges there is no region to enclose.
            if (edges.Count(e => e.Alive) < 1) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Not enough edges to form an outline"); return; }
            var aliveEdges = edges.Where(e => e.Alive).ToList();

            // 4. 用同一曲面上的交线组合成闭合轮廓
            Curve outline = ExtractByPatch(aliveEdges, tol, angleTol);

            // A closed patch outline is final. An open one triggers the fallback, which itself
            // needs at least three edges near the outline.
            if (outline != null && outline.IsValid)
            {
                if (outline.IsClosed)
                {
                    DA.SetData(0, outline);
                    return;
                }

                // 5. 匹配边界链并合并为闭合整体
                if (aliveEdges.Count >= 2)
                {
                    Curve joined = MatchAndJoin(aliveEdges, outline, tol, angleTol);
                    if (joined != null && joined.IsValid)
                    {
                        DA.SetData(0, joined);
                        return;
                    }
                }
            }

            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Cannot form outline");
        }

        // ======================================================================
        //  1. 投影 & 去重
        // ======================================================================

        private List<Curve> ProjectAll(List<Curve> curves, Plane plane, double tol)
        {
            // A curve whose flattened length is at most tol is dropped; for example, a segment
            // perpendicular to the plane collapses to near zero.
            var list = new List<Curve>();
            foreach (var c in curves)
            {
                var p = Curve.ProjectToPlane(c, plane);
                if (p != null && p.IsValid && p.GetLength() > tol)
                    list.Add(p);
            }
            return list;
        }

        /// <summary>
        /// Keeps the first of any group of matching curves. Two curves match when their lengths
        /// differ by at most 2·tol and seven samples at normalized lengths 0, 1/6 … 1 lie within
        /// tol of each other, either in the same direction or reversed. With one curve or none, the
        /// list is returned unfiltered.
        /// </summary>
        private List<Curve> DedupCurves(List<Curve> curves, double tol)
        {
            if (curves.Count <= 1) return curves;
            var unique = new List<Curve>();
            foreach (var c in curves)
            {
                if (c == null || !c.IsValid) continue;
                double len = c.GetLength();
                // Written as a negation so that a NaN length is also rejected.
                if (!(len >= tol)) continue;

                bool dup = false;
                for (int i = unique.Count - 1; i >= 0; i--)
                {
                    var u = unique[i];
                    if (Math.Abs(len - u.GetLength()) > tol * 2d) continue;

                    // 同向或反向逐点比较
                    bool same = true;
                    bool reverse = true;
                    // For a line from (0,0) to (6,0) against its reverse, each sample of c meets u
                    // at 1−t, so the reverse check survives all seven steps.
                    for (int k = 0; k <= 6; k++)
                    {
                        double t = k / 6d;
                        var a = c.PointAtNormalizedLength(t);
                        var b = u.PointAtNormalizedLength(t);
                        var r = u.PointAtNormalizedLength(1d - t);
                        if (same && a.DistanceTo(b) > tol) same = false;
                        if (reverse && a.DistanceTo(r) > tol) reverse = false;
                        if (!(same || reverse)) break;
                    }
                    if (same || reverse) { dup = true; break; }
                }
                if (!dup) unique.Add(c);
            }
            return unique;
        }

        // ======================================================================
        //  2. 线切分建图
        // ======================================================================

        private List<Edge> ChopAll(List<Curve> curves, double tol, double angleTol)
        {
            // At most 10 passes of splitting are made. Each pass cuts every curve at all
            // intersections found among the current pieces, so new cuts can appear after earlier
            // splits.
            var current = curves.Where(c => c.GetLength() > tol).ToList();
            if (current.Count == 0) return new List<Edge>();

            // The segment cap scales with input but is clamped: 10 curves give max(200, 500) =
            // 500, and 300 curves give min(6000, 5000) = 5000.
            int limit = Math.Min(Math.Max(current.Count * 20, 500), 5000);

            for (int iter = 0; iter < 10; iter++)
            {
                var cuts = new List<List<double>>();
                for (int i = 0; i < current.Count; i++) cuts.Add(new List<double>());

                // 自交点
                for (int i = 0; i < current.Count; i++)
                {
                    try
                    {
                        foreach (var ev in Intersection.CurveSelf(current[i], tol))
                        {
                            if (ev == null) continue;
                            // Events whose two parameters are within tol are skipped; only a
                            // genuine crossing at two distinct parameters cuts the curve, and both
                            // of its parameters cut the same curve.
                            if (Math.Abs(ev.ParameterA - ev.ParameterB) <= tol) continue;
                            cuts[i].Add(ev.ParameterA);
                            cuts[i].Add(ev.ParameterB);
                        }
                    }
                    catch { }
                }

                // 两两相交
                for (int i = 0; i < current.Count; i++)
                {
                    for (int j = i + 1; j < current.Count; j++)
                    {
                        try
                        {
                            // The intersection tolerance is 2·tol and the overlap tolerance is
                            // tol. A pair that throws is skipped, and neither curve is cut by it.
                            foreach (var ev in Intersection.CurveCurve(current[i], current[j], tol * 2d, tol))
                            {
                                if (ev == null) continue;
                                cuts[i].Add(ev.ParameterA);
                                cuts[j].Add(ev.ParameterB);
                            }
                        }
                        catch { }
                    }
                }

                bool changed = false;
                var next = new List<Curve>();
                for (int i = 0; i < current.Count; i++)
                {
                    var dom = current[i].Domain;
                    // Parameters within half a tolerance of either domain end are dropped, so
                    // splitting does not produce sliver pieces at the ends.
                    var inner = cuts[i].Where(t => t > dom.Min + tol * 0.5 && t < dom.Max - tol * 0.5).ToList();
                    double[] split = DistinctParams(inner, tol);

                    // A curve with no interior cut passes through unchanged and does not mark the
                    // pass as changed.
                    if (split.Length == 0)
                    {
                        if (current[i].GetLength() > tol) next.Add(current[i]);
                        continue;
                    }

                    // This is set before splitting, so even a failed split forces another pass, up
                    // to the 10-pass limit.
                    changed = true;
                    try
                    {
                        var sub = current[i].Split(split);
                        if (sub != null)
                        {
                            foreach (var seg in sub)
                            {
                                if (seg == null || !seg.IsValid) continue;
                                if (seg.GetLength() <= tol) continue;
                                next.Add(seg);
                            }
                        }
                    }
                    catch
                    {
                        // When splitting throws, the whole original curve is kept.
                        next.Add(current[i]);
                    }
                }

                next = DedupCurves(next, tol);
                // When the cap is exceeded, current is not replaced, so the segments from the
                // previous pass are used.
                if (next.Count > limit)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format("Iteration {0}: segment count {1} exceeds the limit, splitting stopped", iter + 1, next.Count));
                    break;
                }

                current = next;
                if (!changed) break;
            }

            current = DedupCurves(current, tol);

            var edges = new List<Edge>();
            foreach (var c in current)
            {
                if (c == null || !c.IsValid) continue;
                if (c.GetLength() <= tol) continue;
                // Every edge starts alive and is linked to nodes only in BuildNodes.
                edges.Add(new Edge { Geometry = c });
            }
            return edges;
        }

        // ======================================================================
        //  3. 节点 & 剪枝
        // ======================================================================

        private List<Node> BuildNodes(List<Edge> edges, double tol, Plane plane)
        {
            // Each live edge registers both endpoints. A closed edge gets the same node for both
            // ends and is listed twice there, so it counts as degree 2 and survives pruning.
            var nodes = new List<Node>();
            for (int i = 0; i < edges.Count; i++)
            {
                if (!edges[i].Alive) continue;
                var edge = edges[i];
                edge.StartNode = RegisterNode(nodes, edge.Geometry.PointAtStart, tol, plane);
                edge.EndNode = RegisterNode(nodes, edge.Geometry.PointAtEnd, tol, plane);
                nodes[edge.StartNode].IncidentEdges.Add(i);
                nodes[edge.EndNode].IncidentEdges.Add(i);
            }
            return nodes;
        }

        /// <summary>
        /// Returns the first existing node whose in-plane X/Y distance to pt is below tol.
        /// Plane-normal offsets are ignored. The stored coordinate is the first point registered,
        /// not an average, and the linear scan makes building quadratic in endpoint count.
        /// </summary>
        private int RegisterNode(List<Node> nodes, Point3d pt, double tol, Plane plane)
        {
            double tol2 = tol * tol;
            Point3d ptLocal;
            plane.RemapToPlaneSpace(pt, out ptLocal);

            for (int i = 0; i < nodes.Count; i++)
            {
                Point3d ndLocal;
                plane.RemapToPlaneSpace(nodes[i].Coordinate, out ndLocal);
                var dx = ptLocal.X - ndLocal.X; double dy = ptLocal.Y - ndLocal.Y;
                if (dx * dx + dy * dy < tol2) return i;
            }
            nodes.Add(new Node { Coordinate = pt });
            return nodes.Count - 1;
        }

        /// <summary>
        /// Each round collects every edge that is the only live edge at some node, kills them
        /// together, and repeats. A free-ended chain loses one segment per end per round, so a
        /// branch longer than 100 segments is only partly removed.
        /// </summary>
        private void PruneDangling(List<Edge> edges, List<Node> nodes)
        {
            // 反复删除只连一条活跃边的节点上的边
            int rounds = 0;
            while (rounds < 100)
            {
                var dangling = new HashSet<int>();
                for (int n = 0; n < nodes.Count; n++)
                {
                    int count = 0;
                    int last = -1;
                    foreach (int idx in nodes[n].IncidentEdges)
                    {
                        if (idx < 0 || idx >= edges.Count) continue;
                        if (!edges[idx].Alive) continue;
                        count++;
                        last = idx;
                    }
                    // Nodes with zero, two or more live edges leave their edges alone; only true
                    // dead ends are pruned.
                    if (count != 1) continue;
                    if (last < 0) continue;
                    dangling.Add(last);
                }

                if (dangling.Count == 0) return;

                foreach (int idx in dangling)
                    edges[idx].Alive = false;

                rounds++;
            }
        }

        // ======================================================================
        //  4. 提取同一曲面上的交线组合成闭合轮廓
        // ======================================================================

        private Curve ExtractByPatch(List<Edge> aliveEdges, double tol, double angleTol)
        {
            // A failure in Brep creation or union is swallowed and yields null, which leads to the
            // final error in SolveInstanceCore.
            var ok = aliveEdges.Select(e => e.Geometry).Where(c => c != null && c.IsValid && c.GetLength() > tol).ToList();
            if (ok.Count == 0) return null;

            Brep[] breps = null;
            try { breps = Brep.CreatePlanarBreps(ok, tol); }
            catch { }
            if (breps == null || breps.Length == 0) return null;

            Brep[] cands = null;
            try
            {
                // A single Brep skips the boolean union, which needs at least two inputs to merge.
                if (breps.Length == 1) { cands = breps; }
                else { cands = Brep.CreateBooleanUnion(breps, tol); }
            }
            catch { }
            if (cands == null || cands.Length == 0) return null;

            // 收集所有裸边（外轮廓）
            var paths = new List<Curve>();
            for (int i = 0; i < cands.Length; i++)
            {
                if (cands[i] == null) continue;
                foreach (var e in cands[i].Edges)
                {
                    if (e == null) continue;
                    // An edge with one trim borders only one face, so it lies on the outer
                    // boundary or a hole. Edges shared between faces have two trims and are
                    // skipped.
                    if (e.TrimCount != 1) continue;
                    var c = e.DuplicateCurve();
                    if (c != null && c.IsValid) paths.Add(c);
                }
            }
            if (paths.Count == 0) return null;

            // TryJoin scales this again by 2, 5 and 10; with tol = 0.01, the join tolerances tried
            // are 0.1, 0.25 and 0.5.
            var jj = TryJoin(paths, tol * 5d);
            // Only the longest joined piece is kept, as in MatchAndJoin. Others, such as hole
            // boundaries inside it, are ignored.
            Curve res = jj?.Where(c => c != null).OrderByDescending(c => c.GetLength()).FirstOrDefault();

            if (res != null && res.IsValid)
            {
                // Simplify returns null when it cannot simplify, hence the fallback to the
                // unsimplified curve.
                var s = res.Simplify(CurveSimplifyOptions.All, tol, angleTol);
                return s ?? res;
            }
            return null;
        }

        // ======================================================================
        //  5. 匹配 & 合并
        // ======================================================================

        private Curve MatchAndJoin(List<Edge> aliveEdges, Curve patchOutline, double tol, double angleTol)
        {
            // 找到中点靠近轮廓（within tol*5）的曲线
            var matched = new List<Curve>();
            foreach (var edge in aliveEdges)
            {
                if (!edge.Alive || edge.Geometry == null) continue;
                if (!edge.Geometry.IsValid) continue;
                // The midpoint is taken in parameter space, not by arc length, and is accepted
                // when it lies within 5·tol of its closest point on the patch outline.
                var edgePt = edge.Geometry.PointAt((edge.Geometry.Domain.Min + edge.Geometry.Domain.Max) * 0.5);
                double t;
                if (!patchOutline.ClosestPoint(edgePt, out t)) continue;
                var cp = patchOutline.PointAt(t);
                if (edgePt.DistanceTo(cp) >= tol * 5d) continue;

                // A copy is joined so the Edge geometry is not handed to JoinCurves.
                var dupe = edge.Geometry.DuplicateCurve();
                if (dupe == null || !dupe.IsValid) continue;
                matched.Add(dupe);
            }

            if (matched.Count == 0) return null;
            if (matched.Count < 3) return null;

            var allParts = TryJoin(matched, tol * 5d);

            if (allParts == null || allParts.Length == 0) return null;
            // A null or invalid first joined part rejects the whole result, even if later parts
            // are valid.
            if (allParts[0] == null || !allParts[0].IsValid) return null;
            Curve[] parts = allParts;
            Curve result = null;
            double maxLen = 0;
            // Keeps the longest closed part. The strict comparison keeps the earlier of two equal
            // lengths, and open parts are ignored.
            for (int i = 0; i < parts.Length; i++)
            {
                var p = parts[i];
                if (p == null || !p.IsValid) continue;
                if (!p.IsClosed) continue;
                double bLen = p.GetLength();
                if (bLen <= maxLen) continue;

                maxLen = bLen;
                result = p;
            }

            if (result == null) return null;
            return result.Simplify(CurveSimplifyOptions.All, tol, angleTol) ?? result;
        }

        // ======================================================================
        //  util
        // ======================================================================

        private double[] DistinctParams(List<double> values, double tol)
        {
            // Sorts, then keeps a value only if it exceeds the last kept one by more than 0.1·tol.
            // With tol = 0.01, the values 1.0, 1.0005 and 1.002 become 1.0 and 1.002.
            if (values == null || values.Count == 0) return new double[0];
            var sorted = values.OrderBy(t => t).ToArray();
            var unique = new List<double> { sorted[0] };
            for (int i = 1; i < sorted.Length; i++)
                if (sorted[i] - unique[unique.Count - 1] > tol * 0.1) unique.Add(sorted[i]);
            return unique.ToArray();
        }

        /// <summary>
        /// Curves no longer than the given tolerance are dropped first. A single survivor is
        /// returned unjoined. Otherwise join tolerances of 2×, 5× and 10× are tried in turn, and
        /// the first result whose first curve is valid is returned. Null means every attempt failed
        /// or threw.
        /// </summary>
        private Curve[] TryJoin(List<Curve> curves, double tol)
        {
            if (curves == null || curves.Count == 0) return null;
            var ok = curves.Where(c => c != null && c.IsValid && c.GetLength() > tol).ToList();
            if (ok.Count == 0) return null;
            if (ok.Count == 1) return new Curve[]{ ok[0] };
            var thresholds = new[] { tol * 2d, tol * 5d, tol * 10d };
            for (int i = 0; i < thresholds.Length; i++)
            {
                try
                {
                    var rr = Curve.JoinCurves(ok, thresholds[i]);
                    if (rr == null) continue;
                    var first = rr.FirstOrDefault();
                    if (first != null && first.IsValid) return rr;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// StartNode and EndNode are indices into the node list built by BuildNodes. Alive is
        /// cleared only by pruning.
        /// </summary>
        private class Edge
        {
            public Curve Geometry;
            public int StartNode;
            public int EndNode;
            public bool Alive = true;
        }

        /// <summary>
        /// IncidentEdges holds positions in the edge list; a closed edge appears twice.
        /// </summary>
        private class Node
        {
            public Point3d Coordinate;
            public List<int> IncidentEdges = new List<int>();
        }
    }
}
