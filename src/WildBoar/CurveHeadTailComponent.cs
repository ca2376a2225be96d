/*
 * Grasshopper component that cuts a start piece and an end piece, each of a requested arc length,
 * from one input curve. Negative or NaN lengths are reset to 0 with a warning. If the two lengths
 * add up to more than the curve, both are shrunk by the same ratio so the pieces meet without
 * overlapping. Each cut point is found by turning a fraction of the total length into a curve
 * parameter and trimming there.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Linq;

namespace WildBoar
{
    public class CurveHeadTailComponent : WB_Component
    {
        public CurveHeadTailComponent()
            : base("截取曲线头尾", "HeadTail", "按长度截取曲线的头部和尾部；两段重叠时按比例缩短", "WildBoar", "Geometry") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("曲线", "曲线", "截取头尾后的曲线，也可以直接输入待排序的curve", GH_ParamAccess.item);
            pManager.AddNumberParameter("头长度", "头长度", "头部要截取的长度", GH_ParamAccess.item, 30);
            pManager.AddNumberParameter("尾长度", "尾长度", "尾部要截取的长度", GH_ParamAccess.item, 30);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("头曲线", "头曲线", "截取的头部曲线", GH_ParamAccess.item);
            pManager.AddCurveParameter("尾曲线", "尾曲线", "截取的尾部曲线", GH_ParamAccess.item);
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            Curve curve = null;
            double headLength = 0.0;
            double tailLength = 0.0;

            if (!DA.GetData(0, ref curve)) return;
            if (curve == null) return;
            if (!curve.IsValid) return;

            if (!DA.GetData(1, ref headLength)) return;
            if (!DA.GetData(2, ref tailLength)) return;

            // Written as a negated comparison so NaN also fails the test, not just negative
            // values.
            if (!(headLength >= 0))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "开头截取长度不能为负值，已重置为0");
                headLength = 0;
            }
            if (!(tailLength >= 0))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "尾部截取长度不能为负值，已重置为0");
                tailLength = 0;
            }

            double curveLength = curve.GetLength();
            // A zero-length or NaN-length curve ends the solve with no output and avoids dividing
            // by zero below.
            if (!(curveLength > 0)) return;

            if (headLength + tailLength > curveLength)
            {
                // Example: a 50-long curve with 30 and 30 gives a scale of 50/60, so each piece
                // becomes 25 and they meet at the midpoint.
                double scale = curveLength / (headLength + tailLength);
                headLength *= scale;
                tailLength *= scale;
            }

            Curve headCurve = null;
            if (headLength > 0)
            {
                double headSegment = headLength;
                // Clamp keeps the fraction at or below 1 in case rounding after scaling pushes it
                // just past the curve length.
                if (headSegment > curveLength)
                {
                    headSegment = curveLength;
                }
                double tailT = 0.0;
                if (curve.NormalizedLengthParameter(headSegment / curveLength, out tailT))
                {
                    headCurve = curve.Trim(curve.Domain.Min, tailT);
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "计算头部截取点的参数时失败");
                }
            }

            Curve tailCurve = null;
            if (tailLength > 0)
            {
                // Example: curve 100, tail 30 gives a start of 70, which is fraction 0.7 along the
                // curve.
                double tailStart = curveLength - tailLength;
                if (!(tailStart >= 0))
                {
                    tailStart = 0;
                }
                double headT;
                if (curve.NormalizedLengthParameter(tailStart / curveLength, out headT))
                {
                    tailCurve = curve.Trim(headT, curve.Domain.Max);
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "计算尾部截取点的参数时失败");
                }
            }

            // A piece stays null when its length is 0 or its parameter lookup failed.
            DA.SetData(0, headCurve);
            DA.SetData(1, tailCurve);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.截取曲线头尾;

        /// <summary>
        /// Grasshopper uses this GUID to find the component in saved definitions, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("a2f3c674-8c6c-4fa2-9c5c-14fc8f47a22d");
    }
}
