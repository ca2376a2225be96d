/*
 * Builds one Rhino text entity from seven inputs and outputs it wrapped in a WbTextGoo with the
 * chosen colour, height and plane. Inputs are registered in a fixed order, and the two integer
 * inputs get their named values by position. Solving reads inputs by name and stops with a warning
 * on empty text, an invalid plane or a non-positive height. It then clamps the justification code
 * to index JustMap and turns the style code into bold and italic flags before resolving the font.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace WildBoar
{
    // ---------------------------------------------------------------
    //  直接使用 Rhino.Geometry.TextEntity 创建文本实体，
    //  输出为 WbTextGoo（文本实体 + 颜色材质）
    // ---------------------------------------------------------------
    public class TextEntityComponent : WB_Component
    {
        public TextEntityComponent()
            : base("文本", "Text", "野猪·文本实体：文本、平面、高度、对齐、颜色、字体和样式", "WildBoar", "Document") { }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.文本;

        // 对齐方式映射: 0左 1中 2右 3左上 4中上 5右上 6左下 7中下 8右下
        private static readonly TextJustification[] JustMap = {
            TextJustification.MiddleLeft,
            TextJustification.MiddleCenter,
            TextJustification.MiddleRight,
            TextJustification.TopLeft,
            TextJustification.TopCenter,
            TextJustification.TopRight,
            TextJustification.BottomLeft,
            TextJustification.BottomCenter,
            TextJustification.BottomRight
        };

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("文本内容", "文本内容", "要创建的文本字符串", GH_ParamAccess.item, "");
            pManager.AddPlaneParameter("文本平面", "文本平面", "文本所在的工作平面（默认 WorldXY）", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("文本高度", "文本高度", "字符高度，单位：模型单位。λ大于零。", GH_ParamAccess.item, 5.0);
            // The default 4 selects JustMap[4], TopCenter, matching the named value 中上.
            pManager.AddIntegerParameter("对齐方式", "对齐方式", "相对于锚点的对齐方式", GH_ParamAccess.item, 4);
            // Index 3 is the justification input only because of registration order, so inserting
            // an input before it would attach these names to the wrong parameter.
            var justParam = pManager[3] as Param_Integer;
            if (justParam != null)
            {
                justParam.AddNamedValue("左", 0);
                justParam.AddNamedValue("中", 1);
                justParam.AddNamedValue("右", 2);
                justParam.AddNamedValue("左上", 3);
                justParam.AddNamedValue("中上", 4);
                justParam.AddNamedValue("右上", 5);
                justParam.AddNamedValue("左下", 6);
                justParam.AddNamedValue("中下", 7);
                justParam.AddNamedValue("右下", 8);
            }
            pManager.AddColourParameter("显示颜色", "显示颜色", "文本实体的显示材质颜色", GH_ParamAccess.item, Color.Red);
            pManager.AddTextParameter("字体族名", "字体族名", "字体家族名", GH_ParamAccess.item, "Microsoft YaHei");
            pManager.AddIntegerParameter("字体样式", "字体样式", "0=常规 1=粗体 2=斜体 3=粗斜体", GH_ParamAccess.item, 0);
            // Index 6 depends on the same ordering and points at the style input.
            var styleParam = pManager[6] as Param_Integer;
            if (styleParam != null)
            {
                styleParam.AddNamedValue("常规", 0);
                styleParam.AddNamedValue("粗体", 1);
                styleParam.AddNamedValue("斜体", 2);
                styleParam.AddNamedValue("粗斜体", 3);
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("文本实体", "文本实体", "野猪·文本实体（含颜色材质）", GH_ParamAccess.item);
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            string text = null;
            // If the text cannot be read, the method returns and sets no output.
            if (!DA.GetData("文本内容", ref text)) return;
            if (string.IsNullOrEmpty(text)) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "文本内容为空"); return; }
            Plane plane = Plane.WorldXY;
            DA.GetData("文本平面", ref plane);
            if (!plane.IsValid) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "文本平面无效"); return; }
            double textHeight = 5.0;
            DA.GetData("文本高度", ref textHeight);
            if (textHeight <= 0) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "文本高度必须大于零"); return; }
            int just = 4;
            DA.GetData("对齐方式", ref just);
            // Clamping keeps the index inside the nine-entry JustMap, so 12 becomes 8
            // (BottomRight) and -1 becomes 0 (MiddleLeft) instead of throwing.
            just = Math.Max(0, Math.Min(8, just));
            Color col = Color.Red;
            DA.GetData("显示颜色", ref col);

            string fontName = "Microsoft YaHei";
            int fontStyle = 0;
            bool bold = false, italic = false;
            DA.GetData("字体族名", ref fontName);
            // The style is read only when a font name is present, so a blank name leaves both
            // flags false. FromQuartetProperties is still called with that blank name.
            if (!string.IsNullOrWhiteSpace(fontName)) {
                DA.GetData("字体样式", ref fontStyle);
                // Code 3 sets both flags. Any value outside 1 to 3 leaves both false, which gives
                // the regular face.
                bold = (fontStyle == 1 || fontStyle == 3);
                italic = (fontStyle == 2 || fontStyle == 3);
            }

            // 用 Rhino.Geometry.TextEntity 创建文本实体
            var te = new TextEntity();
            te.PlainText = text;
            te.Plane = plane;
            te.TextHeight = textHeight;
            te.Justification = JustMap[just];

            // 设置字体 (QuartetProperties: 字族, 粗体, 斜体)
            Rhino.DocObjects.Font wbFont = Rhino.DocObjects.Font.FromQuartetProperties(fontName, bold, italic);
            // When no font matches the name and flags, the entity keeps the font it was
            // constructed with rather than failing.
            if (wbFont != null) te.Font = wbFont;

            // The height and plane are passed again alongside the entity, and the result goes to
            // output 0, the only output.
            DA.SetData(0, new WbTextGoo(te, col, textHeight, plane));
        }

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so changing it
        /// breaks existing files that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8fd9d1b9-391e-4bea-ac19-86d9f1379d4f");
    }
}
