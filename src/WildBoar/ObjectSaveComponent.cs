/*
 * Grasshopper component that, when Save is true, bakes each input geometry onto one named layer of
 * the active Rhino document and exports it as its own .3dm file. It pairs file names and
 * geometries by index. For each pair it clears the selection, bakes the geometry, selects
 * everything on the layer, exports the selection, then deletes it, so each file holds only its own
 * geometry. The written paths are the only output.
 */
using Grasshopper.Kernel;
using Rhino.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.Render;
using GH_IO.Serialization;
using System.Drawing;
using Rhino;
using Rhino.Commands;
using System.Data.SqlTypes;

namespace WildBoar
{
    public class ObjectSaveComponent : WB_Component
    {
        public ObjectSaveComponent()
            : base("导出对象", "Save", "将每个几何体烘焙到图层并单独导出为 .3dm 文件", "WildBoar", "Document") { }


        protected override Bitmap Icon => WildBoar.Properties.Resources.导出对象;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Save", "S", "保存", GH_ParamAccess.item, false);
            pManager.AddTextParameter("FolderPath", "Fd", "保存文件夹路径", GH_ParamAccess.item);
            pManager.AddTextParameter("FileNames(EnglishOnly)", "Fn", "(仅限英文)批量保存为名称，路径支持高级编辑器格式", GH_ParamAccess.list);
            pManager.AddGenericParameter("Geometries", "Geos", "需要保存的几何体", GH_ParamAccess.list);
            pManager.AddTextParameter("GroupLayerName(EnglishOnly)", "组层名称", "(仅限英文)the Layer Name in Rhino App", GH_ParamAccess.item, "MyDrawingSet");
            pManager.AddTextParameter("SetName(EnglishOnly)", "保存对象集合名称", "(仅限英文)geometry attribute name in Rhino App", GH_ParamAccess.item, "Objects");
            pManager.AddColourParameter("ObjectsColor(EnglishOnly)", "保存对象集合颜色", "(仅限英文)set Objects Color in Rhino App", GH_ParamAccess.item, System.Drawing.Color.White);
            pManager.AddColourParameter("GroupLayerColor(EnglishOnly)", "组层名称", "(仅限英文)the Color of Layer", GH_ParamAccess.item, System.Drawing.Color.White);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "Fp", "每个文件的路径", GH_ParamAccess.list);
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            bool save = false;
            DA.GetData("Save", ref save);
            // With Save false the method returns before reading other inputs, so no output is set.
            if (!save)
                return;

            string folderPath = null;
            List<string> fileNames = new List<string>();
            List<Object> geos = new List<Object>();
            string layerName = "Drawings";
            string setNames = "Set";
            System.Drawing.Color layerColor = System.Drawing.Color.White;
            System.Drawing.Color setColor = System.Drawing.Color.White;

            DA.GetData("FolderPath", ref folderPath);
            DA.GetDataList("FileNames(EnglishOnly)", fileNames);
            DA.GetDataList("Geometries", geos);
            DA.GetData("GroupLayerName(EnglishOnly)", ref layerName);
            DA.GetData("SetName(EnglishOnly)", ref setNames);
            DA.GetData("ObjectsColor(EnglishOnly)", ref setColor);
            DA.GetData("GroupLayerColor(EnglishOnly)", ref layerColor);
            List<string> filePathes = new List<string>();

            RhinoDoc rhinoDoc = RhinoDoc.ActiveDoc;

            if (rhinoDoc == null) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "无法打开活动文档"); return; }

            // Any existing layer with this name is deleted before the folder and list checks, so
            // this happens even when a warning below stops the run.
            int LayerIndex = rhinoDoc.Layers.Find(layerName, true);
            if (LayerIndex >= 0)
                rhinoDoc.Layers.Delete(LayerIndex, true);

            if (string.IsNullOrWhiteSpace(folderPath)) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "保存路径为空"); return; }
            Directory.CreateDirectory(folderPath);

            if (fileNames.Count == 0 || geos.Count == 0) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "保存文件名或几何体为空"); return; }

            // Extra entries in the longer list are skipped; for example, 3 names and 5 geometries
            // give count 3, and geometries 4 and 5 are not saved.
            int count = Math.Min(fileNames.Count, geos.Count);
            if (fileNames.Count != geos.Count)
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "文件名与几何体数量不一致，只保存前" + count.ToString() + "个文件");

            // The layer is looked up again because the delete above may have removed it; if it is
            // missing, it is created with the layer colour.
            int LayerIndex2 = rhinoDoc.Layers.Find(layerName, true);
            if (LayerIndex2 < 0)
                LayerIndex2 = rhinoDoc.Layers.Add(layerName, layerColor);

            ObjectAttributes objectAttributes = new ObjectAttributes();
            objectAttributes.LayerIndex = LayerIndex2;
            objectAttributes.Name = setNames;
            // The object colour is applied only when it differs from the layer colour; otherwise
            // the attributes keep their default colour source.
            if (setColor != layerColor)
            {
                objectAttributes.ColorSource = ObjectColorSource.ColorFromObject;
                objectAttributes.ObjectColor = setColor;
            }

            int savedCount = 0;
            for (int i = 0; i < count; i++)
            {
                // ".3dm" is appended later, so names should not include it; if a name is an
                // absolute path, Path.Combine returns it unchanged and the folder is ignored.
                string filePath = System.IO.Path.Combine(folderPath, fileNames[i]);

                // Clearing the selection first keeps objects selected earlier out of the export.
                RhinoApp.RunScript("_SelNone", true);
                if (BakeGeoHelper.AddGeometry(rhinoDoc, geos[i], objectAttributes, out var guid))
                {
                    // Layer name and path are quoted into script commands; export writes the
                    // current selection, and the final delete removes the baked objects before the
                    // next geometry is processed.
                    RhinoApp.RunScript("_-SelLayer \"" + layerName + "\" _Enter", true);
                    RhinoApp.RunScript("_-Export \"" + filePath + ".3dm\" _Enter", true);
                    RhinoApp.RunScript("_-SelLayer \"" + layerName + "\" _Enter _Delete", true);
                    // Only geometries that bake successfully are recorded, so an output index can
                    // differ from its input index after a failed bake.
                    filePathes.Add(filePath + ".3dm");
                    savedCount++;
                }
            }

            DA.SetDataList(0, filePathes);

            // The saved count is reported as a warning-level message, which makes it visible on
            // the component.
            if (savedCount > 0)
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, savedCount.ToString() + "个文件已保存");
        }


        /// <summary>
        /// This fixed GUID identifies the component in saved definitions; changing it breaks
        /// existing files that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{06392B10-6B9F-467D-BE37-146182411BC6}");
    }
}
