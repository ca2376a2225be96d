/*
 * Grasshopper component that projects each input curve onto a working copy of the input Brep along
 * the Z axis of its paired plane, splits that copy along the projected curves and outputs each
 * resulting piece. Inputs are read first, and planes are either broadcast to every curve or
 * matched to curves one by one. When there are no curves, or none of them project, the faces of
 * the copy are output as separate Breps instead. Invalid curves, planes and projection results are
 * skipped without a message, while a failed split is reported as a runtime message. The Copy input
 * decides whether each split piece is duplicated and has its coplanar faces merged before output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace WildBoar
{
    public class Component_BrepSplitByCurves : WB_Component
    {
        public Component_BrepSplitByCurves()
            : base("曲线分割多重曲面", "SplitBrep", "沿平面 Z 向投影的曲线分割多重曲面；无曲线时输出各面", "WildBoar", "Geometry") { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "输入的多重曲面", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve", "C", "用于分割多重曲面的曲线，可以在平面外", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "P", "曲线投影到多重曲面的平面，可以使用Deconstruct Curve的分段工具获取", GH_ParamAccess.list, Plane.WorldXY);
            pManager.AddBooleanParameter("Copy", "Cp", "指示是否复制输入的多重曲面，以免原多重曲面被修改", GH_ParamAccess.item, false);
            // Curves and planes may be left empty, and the checks in SolveInstanceCore decide what
            // happens in each case.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Results", "B", "分割后的多重曲面内的面的列表", GH_ParamAccess.list);
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            Brep brep = null;
            List<Curve> curves = new List<Curve>();
            List<Plane> planes = new List<Plane>();
            bool copy = false;
            //
            #region 获取输入数据

            {
                GH_Brep brepGoo = null;
                if (!DA.GetData(0, ref brepGoo))
                {
                    return;
                }
                //
                brep = brepGoo?.Value;
            }
            //
            if (brep is null || !brep.IsValid)
            {
                return;
            }
            //
            _ = DA.GetData(3, ref copy);
            // The Brep is duplicated whatever the Copy value, so projection and splitting work on
            // a separate Brep from the one read from the input.
            brep = brep.DuplicateBrep();
            //
            _ = DA.GetDataList(1, curves);
            if (curves is null || curves.Count is 0)
            {
                // With no curves there is nothing to split by, so each face of the Brep is output
                // on its own.
                DA.SetDataList(0, BrepFacesToGHBrep(brep));
                return;
            }
            //
            _ = DA.GetDataList(2, planes);
            // The pattern matches both a null list and an empty one.
            if (planes?.Count is null or 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"You didn't provide target plane(s). The component will use world XY as plane.{Environment.NewLine}您没有提供目标平面(s)。该组件将使用世界 XY 作为平面。");
                planes = new List<Plane> { Plane.WorldXY };
            }
            //
            if (planes.Count is 1)
            {
                Plane firstPlane = planes[0];
                if (firstPlane.IsValid)
                {
                    // One valid plane is repeated once per curve, so three curves and one plane
                    // give three copies. One invalid plane is left as is, so with more than one
                    // curve it fails the count check below.
                    planes = Enumerable.Repeat(planes[0], curves.Count).ToList();
                }
            }
            //
            if (planes.Count != curves.Count)
            {
                // Planes pair with curves by index, so any other count mismatch stops the solve.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format("Planes count ({0}) does not equal to Curves count ({1}).", planes.Count, curves.Count) + "\r\n平面数不等于曲线数。");
                return;
            }

            #endregion

            #region 核心计算

            // Projection, splitting and merging all use one tenth of the document tolerance, so a
            // document tolerance of 0.01 gives 0.001.
            double docTol = DocumentTolerance() * 0.1;
            List<Curve> projectPolys = new List<Curve>();
            for (int i = 0; i < curves.Count; i++)
            {
                Curve curve = curves[i];
                Plane plane = planes[i];
                //
                if (curve is null || !curve.IsValid || !plane.IsValid)
                {
                    continue;
                }
                //
                Curve[] projectCrvs = null;
                try
                {
                    // Projecting along the plane's Z axis lets a curve lying away from the Brep
                    // still reach it, and one curve can yield several projected pieces, which are
                    // all collected.
                    projectCrvs = Curve.ProjectToBrep(curve, brep, plane.ZAxis, docTol);
                }
                catch
                {
                    // An exception here drops only this curve, and the loop goes on with the rest.
                    continue;
                }

                if (projectCrvs is null)
                {
                    continue;
                }

                foreach (Curve crv_i in projectCrvs)
                {
                    if (crv_i is null || !crv_i.IsValid)
                    {
                        continue;
                    }
                    projectPolys.Add(crv_i);
                }
            }

            if (projectPolys.Count is 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No curves could be projected onto the Brep!");
                DA.SetDataList(0, BrepFacesToGHBrep(brep));
                return;
            }
            //
            Brep[] splitterBreps;
            try
            {
                // All projected curves split the Brep in a single call.
                splitterBreps = brep.Split(projectPolys, docTol);
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error due to: " + e.Message);
                return;
            }

            if (splitterBreps is null || splitterBreps.Length is 0)
            {
                // Unlike the no-projection case, nothing is written to the output here.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input curves were not crossing the Brep completely!");
                return;
            }

            var outputList = new List<GH_Brep>();
            foreach (Brep b in splitterBreps)
            {
                if (b is null || !b.IsValid)
                {
                    continue;
                }
                Brep brep_i = b;
                // With Copy off, the pieces are output exactly as Split returned them.
                if (copy)
                {
                    try
                    {
                        // 尝试合并共面的面——如果多重曲面过于复杂有可能须要很长时间或者出现崩溃，所以用 try-catch 包围操作
                        brep_i = b.DuplicateBrep();
                        // If either step throws, the piece is still output, as the split piece
                        // itself or as its duplicate.
                        brep_i.MergeCoplanarFaces(docTol);
                    }
                    catch { }
                }
                outputList.Add(new GH_Brep(brep_i));
            }
            //
            DA.SetDataList(0, outputList);

            #endregion
        }

        /// <summary>
        /// A null Brep yields an empty list, and faces whose duplicate is null or invalid are left
        /// out.
        /// </summary>
        private static List<GH_Brep> BrepFacesToGHBrep(Brep brep)
        {
            List<GH_Brep> results = new List<GH_Brep>();
            if (brep is null)
            {
                return results;
            }
            //
            foreach (BrepFace f in brep.Faces)
            {
                // Passing false skips copying the face's meshes.
                Brep b = f.DuplicateFace(false);
                if (b is not null && b.IsValid)
                {
                    results.Add(new GH_Brep(b));
                }
            }

            return results;
        }

        protected override Bitmap Icon => Properties.Resources.曲线分割多重曲面;

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this fixed GUID, so it must
        /// stay unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("62bf819f-f680-4baf-b2c1-6e7a4efa146d");
    }
}
