/*
 * A Grasshopper component that passes its geometric inputs straight through to its output and,
 * when the boolean switch is on, tries to bake each input item into the active Rhino document. All
 * inputs are read first, and the output is set before the switch is checked. Then the target layer
 * is found or created, and one attributes object is built and shared by every baked item. The
 * number of successful bakes is reported as a runtime message.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel.Types;


namespace WildBoar
{
    public class ObjectBakeComponent : WB_Component
    {
        public ObjectBakeComponent()
            : base("烘焙对象", "Bake", "将几何体烘焙到图层，带名称、颜色和用户字符串", "WildBoar", "Document") { }

        protected override Bitmap Icon => Properties.Resources.烘焙对象;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("bake off", "i", "打开开关即可烘焙几何体至当前视窗中", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("几何体(树结构)", "G", "任意几何体, 包括曲线，曲面，网格，点云，点块等", GH_ParamAccess.list);     
            pManager.AddTextParameter("图层", "L", "文本信息类型，输入将要烘焙的图层名称", GH_ParamAccess.item, "烘焙图层::__");
            pManager.AddTextParameter("对象名", "N", "对象名称(可空)", GH_ParamAccess.item, "");

            pManager.AddColourParameter("色彩", "C", "烘焙几何体的色彩，注意组件的图层颜色会覆盖 色彩参数", GH_ParamAccess.item, System.Drawing.Color.White);
            pManager.AddColourParameter("图层色彩", "LC", "新建图层时使用的图层颜色", GH_ParamAccess.item, System.Drawing.Color.White);
            pManager.AddTextParameter("值列表", "{}", "为几何物体写入字典的值列表", GH_ParamAccess.list, new List<string>() { "" });
            pManager.AddTextParameter("键列表", "{}", "为几何物体写入字典的键列表", GH_ParamAccess.list, new List<string>() { "" });
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("烘焙对象", "C", "输出已烘焙的对象", GH_ParamAccess.list);
        }
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            List<Object> listOjbs = new List<Object>();
            bool bakeSwitch = false;
            string layerName =  "";
            string objName = "";
            Color objColor = Color.White;
            Color layerColor = Color.White;

            List<string> keyStrings = new List<string>();
            List<string> valueStrings = new List<string>();
           
            List<IGH_GeometricGoo> geos = new List<IGH_GeometricGoo>();


            // Receiving Inputs
            DA.GetData(0, ref bakeSwitch);
            DA.GetDataList(1, listOjbs);
            DA.GetData(2, ref layerName);
            DA.GetData(3, ref objName);

            DA.GetData(4, ref objColor);
            DA.GetData(5, ref layerColor);
            DA.GetDataList(6, valueStrings);
            DA.GetDataList(7, keyStrings);

            // Add Objects/Prepare Data
            foreach (object o in listOjbs)
            {
                IGH_GeometricGoo tmpgeo = o as IGH_GeometricGoo;
                if (tmpgeo != null)
                {
                    geos.Add(tmpgeo);
                }
            }
            // The output is set before the switch check, so it shows the filtered geometry even
            // while baking is off. Items that are not geometric goo are left out of the output but
            // still go to the bake loop below.
            DA.SetDataList(0, geos);
            // Precheck Valid
            if (!bakeSwitch) return;
            // This checks the raw input list, not the filtered one, so a list with only
            // non-geometric items still goes on to the bake step.
            if (listOjbs.Count == 0)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No geometry to bake");
                return;
            }
            // Set Up Doc
            RhinoDoc tmpDoc = RhinoDoc.ActiveDoc;
            if (tmpDoc == null)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No active Rhino document");
                return;
            }

            // A negative index means no matching layer. Only then is a layer created, which makes
            // the layer colour input matter only for new layers.
            int layerIndex = tmpDoc.Layers.Find(layerName, true);
            if (layerIndex < 0)
            {
                 layerIndex = tmpDoc.Layers.Add(layerName, layerColor);
            }

            ObjectAttributes tmpAtts = new ObjectAttributes();
            tmpAtts.LayerIndex = layerIndex;
            tmpAtts.Name = objName;
            // The object colour is applied only when it differs from the layer colour. With both
            // at the default White, objects follow their layer; with Red against White, they are
            // drawn Red.
            if (objColor != layerColor)
            {
                tmpAtts.ColorSource = ObjectColorSource.ColorFromObject;
                tmpAtts.ObjectColor = objColor;
            }

            // Keys and values are paired by index, and any extra entries are ignored. For example,
            // three values and two keys give two user strings.
            int MaxNum = System.Math.Min(valueStrings.Count, keyStrings.Count);

            for (int i = 0; i < MaxNum; i++)
            {
                tmpAtts.SetUserString(keyStrings[i], valueStrings[i]);
            }
           
            int bakenum = 0;

            Guid bkid;
            // The same attributes instance, including its user strings, is used for every item.
            // Only items the helper reports as added are counted.
            foreach( object g in listOjbs){
                if (BakeGeoHelper.AddGeometry(tmpDoc, g, tmpAtts, out bkid))
                {
                    bakenum++;
                }
            }
            if (bakenum > 0) {
                // The success count is raised at warning level, so a successful bake still shows a
                // warning balloon.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, bakenum.ToString() + " object(s) baked");
            }
        }
        public override Guid ComponentGuid
        {
            // The GUID identifies the component in saved definitions. Changing it would stop
            // existing files from finding this component.
            get { return new Guid("4c1e9a7d-2b58-4f06-93d1-e8a5b7c36f20"); }
        }

    }

     
}
