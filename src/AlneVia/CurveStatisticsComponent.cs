/*
 * Measures the length of each curve in an input list and reports the shortest and longest curve
 * with their input positions, plus the total and average length. Null and invalid curves are
 * dropped first, so the statistics cover only the remaining curves, while the reported indices
 * still refer to positions in the original input list. Outputs are filled by position, so the
 * order registered in RegisterOutputParams must match the SetData indices in SolveInstanceCore.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using WildBoar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlneVia
{
    /// <summary>
    /// 按长度分析曲线组件 - 接收曲线列表并返回最短和最长曲线及其索引、平均长度和总长度
    /// </summary>
    public class CurveStatisticsComponent : WB_Component
    {
        public CurveStatisticsComponent()
            : base("按长度分析曲线", "CrvStats", "最短、最长曲线及其索引，平均长度和总长度", "WildBoar", "Geometry") { }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.按长度分析曲线;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("C", "C", "曲线列表", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Short", "Short", "最短曲线", GH_ParamAccess.item);
            pManager.AddIntegerParameter("ShortIndex", "ShortIndex", "最短曲线索引", GH_ParamAccess.item);
            pManager.AddCurveParameter("Long", "Long", "最长曲线", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Index", "Index", "最长曲线索引", GH_ParamAccess.item);
            pManager.AddNumberParameter("Average", "Average", "平均长度", GH_ParamAccess.item);
            pManager.AddNumberParameter("Total", "Total", "总长度", GH_ParamAccess.item);
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            var curveList = new List<Curve>();

            // If the input list cannot be read, the method returns without setting any output.
            if (!DA.GetDataList(0, curveList))
                return;

            if (curveList.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "输入曲线列表为空");
                return;
            }

            // Each entry keeps its original list position next to the curve, so skipped entries do
            // not shift the reported indices.
            var validCurves = new List<(Curve crv, int index, double length)>();

            // 分析曲线并计算长度
            for (int i = 0; i < curveList.Count; i++)
            {
                // Skipped curves count toward neither the total nor the average.
                if (curveList[i] == null || !curveList[i].IsValid)
                {
                    continue;
                }

                var length = curveList[i].GetLength();
                validCurves.Add((curveList[i], i, length));
            }

            if (validCurves.Count == 0)
            {
                // Reached when every item was null or invalid; returning here also keeps the
                // average from dividing by zero.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "没有有效的曲线可用于分析");
                return;
            }

            // 计算统计信息
            var longestCurve = validCurves.OrderByDescending(c => c.length).First();
            // OrderBy and OrderByDescending are stable, so on equal lengths the earliest input
            // wins. For example, lengths [3, null, 5, 3] give shortest index 0, longest index 2,
            // total 11 and average 11/3 ≈ 3.67.
            var shortestCurve = validCurves.OrderBy(c => c.length).First();
            var totalLength = validCurves.Sum(c => c.length);
            var averageLength = totalLength / validCurves.Count;

            // 输出结果
            DA.SetData(0, shortestCurve.crv);
            DA.SetData(1, shortestCurve.index);
            DA.SetData(2, longestCurve.crv);
            DA.SetData(3, longestCurve.index);
            DA.SetData(4, averageLength);
            DA.SetData(5, totalLength);
        }

        public override Guid ComponentGuid => new Guid("ECFC8C85-5B8F-4D4F-A06E-3B0C19ED9216");
    }
}
