/*
 * Grasshopper component that measures the area of each Brep in an input list and outputs the
 * largest and smallest Brep with their indices, plus the mean and total area. Null or invalid
 * Breps raise a warning and are skipped. Breps whose area computation returns null are skipped
 * silently. All statistics therefore cover only the Breps that were measured.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace WildBoar
{
    public class BrepStatisticsComponent : WB_Component
    {
        public BrepStatisticsComponent()
            : base("按面积分析曲面", "AreaStats", "最大、最小面积曲面及其索引，平均面积和总面积", "WildBoar", "Geometry") { }

        protected override Bitmap Icon => Properties.Resources.按面积分析曲面;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("曲面", "BS", "要分析的曲面列表", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("最大面积面", "MaxA", "输出面积最大的曲面", GH_ParamAccess.item);
            pManager.AddIntegerParameter("最大面积面索引", "IMax", "最大面积曲面在原始输入列表中的索引", GH_ParamAccess.item);
            pManager.AddBrepParameter("最小面积面", "MinA", "输出面积最小的曲面", GH_ParamAccess.item);
            pManager.AddIntegerParameter("最小面积面索引", "IMin", "最小面积曲面在原始输入列表中的索引", GH_ParamAccess.item);
            pManager.AddNumberParameter("平均面积", "AVG", "输入曲面的平均面积", GH_ParamAccess.item);
            pManager.AddNumberParameter("总面积", "Total", "输入曲面的总面积", GH_ParamAccess.item);
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            List<Brep> breps = new List<Brep>();
            // When no list arrives or it is empty, every output is left unset.
            if (!DA.GetDataList(0, breps)) return;
            if (breps == null || breps.Count == 0) return;

            // 计算各个Brep数据
            List<(Brep Brep, int Index, double Area)> datas = new List<(Brep Brep, int Index, double Area)>();
            for (int i = 0; i < breps.Count; i++)
            {
                if (breps[i] == null || !breps[i].IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "輸入的面數據當中存在不可用的數據");
                    continue;
                }
                var datum = AreaMassProperties.Compute(breps[i]);
                if (datum == null)
                {
                    continue;
                }
                // Index keeps the position in the original input, not in datas, so inputs [null,
                // A, B] with A largest give IMax = 1.
                datas.Add(new(breps[i], i, datum.Area));
            }
            if(datas.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "未檢測到有效數據");
                return;
            }

            // 賦值
            var maxA = datas.OrderByDescending(a => a.Area).First();
            // OrderByDescending is stable, so when areas tie, the earliest input wins.
            DA.SetData(0, maxA.Brep);
            DA.SetData(1, maxA.Index);

            // Ties again resolve to the earliest input, so a list of equal areas reports the same
            // Brep as both max and min.
            var minA = datas.OrderBy(a => a.Area).First();
            DA.SetData(2, minA.Brep);
            DA.SetData(3, minA.Index);

            double totalArea = datas.Sum(a => a.Area);
            // datas.Count is at least 1 after the check above, so this never divides by zero;
            // areas 2 and 4 give a total of 6 and an average of 3.
            double avgArea = totalArea / datas.Count;
            DA.SetData(4, avgArea);
            DA.SetData(5, totalArea);
        }

        public override Guid ComponentGuid => new Guid("D5E234E6-8193-433F-84C9-CA3662059FDA");
    }
}
