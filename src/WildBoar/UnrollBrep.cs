/*
 * Defines a Grasshopper component that flattens one input Brep into planar pieces using Rhino's
 * Unroller. SolveInstanceCore reads the Brep, unrolls it, then reads the Join flag. It then
 * outputs either the raw unrolled pieces or those pieces joined together.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;

namespace WildBoar
{
    /// <summary>
    /// 展开多重曲面
    /// </summary>
    public class UnrollBrep : WB_Component
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public UnrollBrep()
            : base("展开多重曲面", "Unroll", "展开多重曲面的平面面片，可合并", "WildBoar", "Geometry")
        {
        }

        /// <summary>
        /// 暴露级别
        /// </summary>
        public override GH_Exposure Exposure
        {
            // Secondary exposure places the component in the second group of its toolbar panel.
            get{return GH_Exposure.secondary;}
        }

        /// <summary>
        /// ID
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{167661d6-a80d-49b4-8835-9eaa2af1dc93}"); }
        }

        /// <summary>
        /// 图标
        /// </summary>
        protected override  Bitmap Internal_Icon_24x24
        {
            get { return WildBoar.Properties.Resources.展开多重曲面; }
        }

        /// <summary>
        /// 输入栏
        /// </summary>
        /// <param name="pManager"></param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep", GH_ParamAccess.item);
            // Join defaults to false, so if nothing is connected the pieces are output separately.
            pManager.AddBooleanParameter("Join", "J", "开启则将形成的网格块合并", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// 输出栏
        /// </summary>
        /// <param name="pManager"></param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("BRep", "Br", "Планарные куски");
        }

        /// <summary>
        /// 输入数据流
        /// </summary>
        /// <param name="DA"></param>
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            Brep B = null;    // 输入的几何体

            DA.GetData(0, ref B);

            Unroller unroller = new Unroller(B);
            Curve[] crv;
            Point3d[] pt;
            TextDot[] txtss;

            // Only the returned Breps are used; the curves, points and text dots from the out
            // parameters are not output.
            Brep[] unrl = unroller.PerformUnroll(out crv, out pt, out txtss);

            bool join = false;
            // The flag is read after unrolling, so the unroll always runs whatever its value.
            DA.GetData(1, ref join);

            // JoinBreps merges pieces whose edges meet within 0.01, so the output can hold fewer
            // items than unrl.
            if (join)
                DA.SetDataList(0, Brep.JoinBreps(unrl, 0.01));
            else
                DA.SetDataList(0, unrl);
        }
    }
}
