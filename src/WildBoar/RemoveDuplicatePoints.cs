/*
 * Merges nearby points in one greedy pass. Each surviving point, in input order, claims every
 * later point within the tolerance of it, and the claimed points are marked Unset so later passes
 * skip them. Survivors go to the point output in order. Each group's input indices go to their own
 * branch of an index tree, and the branch number matches the survivor's position in the point
 * output. Unset input points are dropped and appear in no branch.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using Curve = Rhino.Geometry.Curve;
using Plane = Rhino.Geometry.Plane;

namespace WildBoar
{
    public class RemoveDuplicatePoints : WB_Component
    {
        public RemoveDuplicatePoints()
            : base("删除重复点", "RemoveDupPts", "Merges points within a distance of an earlier point; outputs one point per group and each group's indices", "WildBoar", "Point") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("点集", "点集", "点集", GH_ParamAccess.list);
            pManager.AddNumberParameter("距离", "距离", "距离", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("点", "点", "点", GH_ParamAccess.list);
            pManager.AddIntegerParameter("索引", "索引", "索引", GH_ParamAccess.tree);
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            double distance = 0.0;
            List<Point3d> ptLst = new List<Point3d>();
            List<Point3d> ptLstOut;
            DataTree<int> output = new DataTree<int>();
            int collectionIndex = 0;
            GH_Path pth;
            Point3d pt;
            if(!DA.GetDataList(0, ptLst))
            {
                return;
            }
            ptLst = new List<Point3d>(ptLst);
            // An empty list ends the solve before any output is set.
            if (ptLst.Count == 0)
            {
                return;
            }
            if (!DA.GetData(1, ref distance))
            {
                distance = 0.01;
            }
            ptLstOut = new List<Point3d>();
            for (int i = 0; i < ptLst.Count; i++)
            {
                // Skips points already claimed by an earlier group as well as Unset inputs.
                if(ptLst[i] == Point3d.Unset)
                {
                    continue;
                }
                // The branch path is {0; iteration; group number}, so groups from different solve
                // iterations land in separate branches.
                pth = CreatePath(new int[] { 0, GetIteration(DA), collectionIndex });
                pt = ptLst[i];
                for (int j = i+1; j < ptLst.Count; j++)
                {
                    if(ptLst[j] == Point3d.Unset)
                    {
                        continue;
                    }
                    // Distance is measured only to the group's first point, not to other members,
                    // so chains are not merged. With tolerance 0.01, points at x=0, 0.005 and
                    // 0.012 give the groups [1,0] and [2], even though the last two are only 0.007
                    // apart. The 1e-9 slack lets points exactly at the tolerance merge, and a
                    // negative tolerance merges nothing.
                    if (pt.DistanceTo(ptLst[j]) > distance + 1e-9)
                    {
                        continue;
                    }
                    output.Add(j, pth);
                    ptLst[j] = Point3d.Unset;
                }
                collectionIndex++;
                ptLstOut.Add(pt);
                // The survivor's own index is added after the claimed ones, so it comes last in
                // its branch.
                output.Add(i, pth);
            }
            DA.SetDataList(0, ptLstOut);
            DA.SetDataTree(1, output);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.删除重复点;

        public override Guid ComponentGuid => new Guid(Module1.GetFormatPrefix<string>(unchecked(2025811852u+ 2819633967u- 2430521530u)^ 1484144248u^ 1484144248u));

        /// <summary>
        /// Thin wrappers that forward to the parameter managers, the iteration counter and the
        /// GH_Path constructor.
        /// </summary>
        internal static int AddInputPoint(Grasshopper.Kernel.GH_Component.GH_InputParamManager a, string b, string c, string d, GH_ParamAccess e)
        {
            return a.AddPointParameter(b, c, d, e);
        }

        internal static int AddInputNumber(Grasshopper.Kernel.GH_Component.GH_InputParamManager a, string b, string c, string d, GH_ParamAccess e, double f)
        {
            return a.AddNumberParameter(b, c, d, e, f);
        }

        internal static int AddOutputPoint(Grasshopper.Kernel.GH_Component.GH_OutputParamManager a, string b, string c, string d, GH_ParamAccess e)
        {
            return a.AddPointParameter(b, c, d, e);
        }

        internal static int AddOutputInteger(Grasshopper.Kernel.GH_Component.GH_OutputParamManager a, string b, string c, string d, GH_ParamAccess e)
        {
            return a.AddIntegerParameter(b, c, d, e);
        }

        internal static int GetIteration(IGH_DataAccess a)
        {
            return a.Iteration;
        }

        internal static GH_Path CreatePath(int[] a)
        {
            return new GH_Path(a);
        }
    }
}
