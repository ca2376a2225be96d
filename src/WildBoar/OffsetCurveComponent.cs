/*
 * Offsets a planar curve toward the side where a reference point lies. For an open curve with a
 * nonzero type, it then closes the result into a loop by joining the source curve, two end
 * connectors and the reversed offset. The side is chosen from the sign of the point's displacement
 * from the nearest curve point, measured along the tangent crossed with the plane normal. Rhino's
 * Offset then runs with that signed distance and retries with the opposite sign if it returns
 * nothing.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;
using WildBoar.Properties;

namespace WildBoar
{
    public class OffsetCurveComponent : WB_Component
    {
        public OffsetCurveComponent()
            : base("参考点偏移曲线", "OffsetPt", "向参考点一侧偏移曲线；类型非 0 时开放曲线两端以混接线闭合", "WildBoar", "Geometry") { }

        // 注册输入参数
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "待偏移曲线", GH_ParamAccess.item);

            pManager.AddNumberParameter("Distance", "D", "偏移距离 (正值外偏/左侧, 负值内偏/右侧)", GH_ParamAccess.item, 1.0);
            pManager.AddPointParameter("Point", "P", "参考点 (曲线需投影到该点所在的平面, 如果不给, 默认为原点)", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "参考平面", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddIntegerParameter("Type", "T", "0:直接偏移; 1:闭合曲线", GH_ParamAccess.item, 0);
            // Point and Plane may be left unconnected; the solver's locals then keep the origin
            // and world XY.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        // 注册输出参数
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "偏移后的曲线", GH_ParamAccess.list);
        }

        // 主求解逻辑
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            // 获取输入
            double distance = 0;
            Point3d pt = Point3d.Origin;
            Plane pln = Plane.WorldXY;
            int type = 0;
            Curve crv = null;

            DA.GetData(0, ref crv);
            if (!DA.GetData(1, ref distance)) { distance = 0; }
            if (DA.GetData(2, ref pt)) { }
            if (DA.GetData(3, ref pln)) { }
            if (!DA.GetData(4, ref type)) { type = 0; }

            // 检查曲线是否为空或无效
            if (crv == null || !crv.IsValid)
            {
                return;
            }

            // 将参考点投影到参考平面
            Point3d projectedPoint = pln.ClosestPoint(pt);

            // 计算最终偏移距离 (保留符号)
            double offsetDist = distance;

            // 检查偏移距离是否有效
            if (Math.Abs(offsetDist) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                // The input curve is still output unchanged, so downstream components receive a
                // curve alongside the error.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "偏移距离接近零，可能导致空曲线！");
                DA.SetDataList(0, new[] { crv.DuplicateCurve() });
                return;
            }

            // 获取曲线在投影点处的切线
            double tval;
            // A failed closest-point search ends the solve with no output and no message.
            if (!crv.ClosestPoint(projectedPoint, out tval))
            {
                return;
            }
            Point3d curvePoint = crv.PointAt(tval);
            Vector3d tangent = crv.TangentAt(tval);
            // Unitizing is skipped for a near-zero vector, which is then left as it is.
            if (tangent.Length > 1e-12)
            {
                tangent.Unitize();
            }

            // 计算偏移方向
            Vector3d offsetDirection = Vector3d.CrossProduct(tangent, pln.Normal);
            if (offsetDirection.Length > 1e-12)
            {
                offsetDirection.Unitize();
            }

            // 投影点位于偏移方向的另一侧时，反转偏移距离
            if ((projectedPoint - curvePoint) * offsetDirection < -1e-12)
            {
                // Example: tangent (1,0,0) and normal (0,0,1) give direction (0,-1,0). A reference
                // point 5 units toward +Y gives a dot product of -5, so the distance is negated.
                offsetDist = -offsetDist;
            }

            // 执行偏移操作
            var cornerStyle = CurveOffsetCornerStyle.Sharp;
            try
            {
                var offset = crv.Offset(pln, offsetDist, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, cornerStyle);
                if (offset == null || offset.Length == 0)
                {
                    // If Rhino returns nothing for that sign, the opposite side is tried before
                    // giving up.
                    offset = crv.Offset(pln, -offsetDist, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, cornerStyle);
                }
                if (offset == null || offset.Length == 0)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "偏移操作未能生成结果，检查曲线形状或偏移参数！");
                    return;
                }
                // Only the first returned piece is kept; any further pieces are dropped.
                Curve offsetCurve = offset[0];

                // 直接偏移或闭合曲线时只输出偏移结果
                if (type == 0 || crv.IsClosed)
                {
                    DA.SetDataList(0, new[] { offsetCurve });
                    return;
                }

                // The reversed copy starts at the offset's end, so the loop runs along crv, back
                // along the offset, and returns to crv's start.
                Curve blendInCurve = offsetCurve.DuplicateCurve();
                blendInCurve.Reverse();
                // Type 1 gives positional blends; any other nonzero type gives tangent blends.
                var cblendType = type == 1 ? BlendContinuity.Position : BlendContinuity.Tangency;

                //偏移后的曲线进行首尾倒角
                try
                {
                    // The first blend spans crv's end to the reversed offset's start, and the
                    // second spans the reversed offset's end to crv's start.
                    Curve blendCurve = Curve.CreateBlendCurve(crv, blendInCurve, cblendType);
                    Curve reBlendCurve = Curve.CreateBlendCurve(blendInCurve, crv, cblendType);
                    // The original curve, both end blends and the reversed offset are joined
                    // into a closed loop through crv.
                    Curve[] joined = Curve.JoinCurves(new Curve[] { crv, blendCurve, blendInCurve, reBlendCurve }, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    if (joined == null || joined.Length == 0)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "偏移后的曲线发生合并失败！1");
                        DA.SetDataList(0, new[] { offsetCurve });
                        return;
                    }
                    DA.SetDataList(0, joined);
                }
                catch
                {
                    // If blending throws, straight lines connect the same endpoint pairs instead.
                    var yline = new LineCurve(offsetCurve.PointAtEnd, crv.PointAtEnd);
                    var yline2 = new LineCurve(crv.PointAtStart, offsetCurve.PointAtStart);
                    Curve[] joined2 = Curve.JoinCurves(new Curve[] { crv, yline, blendInCurve, yline2 }, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    if (joined2 == null || joined2.Length == 0)
                    {
                        // When this fallback join yields nothing, the bare offset is emitted
                        // without any message.
                        DA.SetDataList(0, new[] { offsetCurve });
                        return;
                    }
                    DA.SetDataList(0, joined2);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from offsetting or joining are reported as errors carrying the
                // exception's message.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "曲线偏移失败: " + ex.Message);
            }
        }

        //图标
        protected override Bitmap Icon => Resources.参考点偏移曲线;

        //ID
        public override Guid ComponentGuid => new Guid("16165d43-a81d-41d5-b647-74c8d8a1f265");
    }
}
