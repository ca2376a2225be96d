/*
 * Builds a length dimension for one open, planar curve on each solve and keeps it in a list that
 * grows across solves until ClearData empties it. Inputs are read and checked in order, and any
 * failed check returns early with a warning. The curve's own plane comes before the Plane input,
 * which is read only when that plane can't be found. The stored records are used in three places:
 * they enlarge the clipping box, they are drawn as viewport wires, and each one is baked into the
 * Rhino document, with the new object ids collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Display;

namespace WildBoar
{
    /// <summary>
    /// 曲线长度标注工具 - 轻量版
    /// </summary>
    public class CurveLengthDimensionComponent : WB_Component
    {
        public CurveLengthDimensionComponent()
            : base("曲线长度标注", "CrvDim", "在曲线旁预览并烘焙长度标注：偏移线、端部标记和长度文字", "WildBoar", "Geometry") { }

        /// <summary>
        /// Holds one record per successful solve. It is shared by drawing, clipping and baking, and
        /// it is emptied only by ClearData.
        /// </summary>
        private readonly List<CurveLengthDimensionData> _dims = new List<CurveLengthDimensionData>();

        protected override System.Drawing.Bitmap Icon
            => Properties.Resources.曲线长度标注;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "输入曲线", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "标注平面 (默认世界XY平面)", GH_ParamAccess.item, Plane.WorldXY); // 默认XY平面
            pManager.AddNumberParameter("Offset", "O", "偏移距离 (沿平面Z轴正方向，默认1)", GH_ParamAccess.item, 1.0);
            pManager.AddTextParameter("Prefix", "X", "文本前缀 (如 DN)", GH_ParamAccess.item, ""); // Default empty
            pManager.AddNumberParameter("Factor", "F", "标注长度与曲线长度的比例因子 (默认1)", GH_ParamAccess.item, 1.0); // Default 1.0

            // Hides the preview of the Plane input at index 1, so its default WorldXY plane is not
            // drawn in the viewport.
            pManager.HideParameter(1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // No direct outputs, just geometry
        }

        public override void ClearData()
        {
            base.ClearData();
            _dims.Clear();
        }

        public override BoundingBox ClippingBox
        {
            get
            {
                var bb = base.ClippingBox;
                // Adds each dimension's box, so offset lines and text drawn away from the curve
                // are not clipped out of the viewport.
                foreach (var d in _dims) bb.Union(d.BoundingBox);
                return bb;
            }
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            Curve curve = null;
            Plane plane = Plane.WorldXY; // Default to WorldXY
            double offset = 1.0;
            string prefix = string.Empty;
            double factor = 1.0; 

            if (!DA.GetData(0, ref curve) || curve == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input curve is null.");
                return;
            }

            // Check if the supplied curve is valid before trying to use it
            if (!curve.IsValid)
            {                
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input Curve is not valid.");
                return;
            }

            // Closed curves are rejected before the planarity check, so a closed planar curve gets
            // this warning.
            if (curve.IsClosed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Closed curves are not supported.");
                return;
            }

            if (!curve.IsPlanar())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input curve is not planar.");
                return;
            }

            // When the curve yields its own plane, that plane is used and the Plane input is never
            // read.
            if (!curve.TryGetPlane(out plane, RhinoMath.ZeroTolerance))
            {
                // Curve plane not available, use the supplied plane (default WorldXY)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not determine the curve plane, using the input plane.");
                DA.GetData(1, ref plane);
            }

            DA.GetData(2, ref offset);
            // Only exactly zero is replaced. A negative offset such as -2 stays -2.
            if (offset == 0) offset = 1.0;
            DA.GetData(3, ref prefix);
            DA.GetData(4, ref factor);
            // A factor of 0 or -0.5 becomes 1, while 2.0 stays 2.0.
            if (factor <= 0) factor = 1.0;

            try
            {
                // A null result gives a warning and a thrown exception gives an error. In both
                // cases nothing is added to _dims.
                var dim = CurveLengthDimensionData.Create(
                    curve,
                    plane,
                    offset,
                    prefix, 
                    factor 
                );
                if (dim == null)
                {
                     AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to create dimension data.");
                     return;
                }
                _dims.Add(dim);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error creating dimension: {ex.Message}");
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);
            // Use Selected colors if component is selected
            var color = Attributes.Selected ? args.WireColour_Selected : args.WireColour;
            // Every stored record is drawn with the same colour, which switches to the selected
            // wire colour when the component is selected.
            foreach (var d in _dims) d.Draw(args.Display, args.Viewport, color);
        }

        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // Use doc default attributes if none provided
            att = att ?? doc.CreateDefaultAttributes();

            // Iterate and bake each dimension
            foreach (var d in _dims)
            {
                // An id is collected only when the record reports a successful bake, so obj_ids
                // lists only objects that were created.
                if (d.BakeGeometry(doc, att, out Guid id))
                {
                    obj_ids.Add(id);
                }
            }
        }

        /// <summary>
        /// This fixed id identifies the component type in saved Grasshopper definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("E1C2A3D4-5B6C-4D5E-8F9A-0B1C2D3E4F5A");
    }
}
