/*
 * Finds repeated texts in a Grasshopper text list. A first pass counts each text, treating null as
 * an empty string, and later passes use those counts to build the outputs. Dp gets either every
 * repeated item in input order or, with the toggle on, each repeated text once. ID gives the first
 * index of each repeated text, and Validity gives one flag per input item.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using WildBoar;

namespace AlneVia
{
    /// <summary>
    /// 检索重复的字符串
    /// </summary>
    public class StringDuplicateComponent : WB_Component
    {
        public StringDuplicateComponent()
            : base("搜索重复字符串", "StrDup", "检索重复的字符串", "WildBoar", "Text") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("__Strings__", "__S__", "文本序列", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Alone(_OptionToggle_)", "Alo_O", "以仅呈现单一结果的形式显示", GH_ParamAccess.item, false);
            // With the default of false, Alone stays false when nothing is connected.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Duplicates", "Dp", "重复的字符串", GH_ParamAccess.list);
            pManager.AddIntegerParameter("ID", "ID", "在文本序列中的位置", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Validity", "Vlt", "如果没有重复项则返回 True；否则返回 False", GH_ParamAccess.list);
        }
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            // 输入参数向量化
            List<string> Texts = new List<string>();
            if (!DA.GetDataList(0, Texts)) return;
            // An empty list sets all three outputs to empty lists instead of leaving them unset.
            if (Texts.Count == 0)
            {
                DA.SetDataList(0, new List<string>());
                DA.SetDataList(1, new List<int>());
                DA.SetDataList(2, new List<bool>());
                return;
            }
            bool Alone = false;
            DA.GetData(1, ref Alone);

            #region 数据处理
            // 统计各字符串出现的次数
            Dictionary<string, int> statistics = new Dictionary<string, int>();
            foreach (string S in Texts)
            {
                // Null entries are counted as "", so they match real empty strings. Later lookups
                // apply the same mapping, or the dictionary key would be missing.
                string s = S ?? "";
                if (statistics.ContainsKey(s))
                    statistics[s] += 1;
                else
                    statistics.Add(s, 1);
            }

            // 分类（清单）
            List<string> output1 = new List<string>();
            for (int i = 0; i < Texts.Count; i++)
            {
                string s = Texts[i] ?? "";
                if (statistics[s] > 1)
                    output1.Add(s);
            }

            // 分类（重复项）
            List<string> output2 = new List<string>();
            List<int> output3 = new List<int>();
            List<bool> output4 = new List<bool>();
            HashSet<string> hashSet = new HashSet<string>();
            HashSet<string> hashSetid = new HashSet<string>();
            // Example: for a, b, a, null, a, "" the counts are a:3, b:1, "":2. This gives distinct
            // duplicates a and "", IDs 0 and 3, and flags F,T,F,F,F,F.
            for (int i = 0; i < Texts.Count; i++)
            {
                string s = Texts[i] ?? "";
                // One flag per item: true where its text occurs only once.
                output4.Add(statistics[s] == 1);
                if (statistics[s] > 1)
                {
                    if (hashSet.Add(s))
                        output2.Add(s);

                    // This set is keyed the same way as hashSet, so each ID lines up with the
                    // distinct text added at that same first occurrence.
                    if (hashSetid.Add(s))
                    {
                        output3.Add(i);
                    }
                }
            }
            #endregion

            // 输出参数向量化
            DA.SetDataList(0, Alone ? output2 : output1);
            // ID does not depend on the toggle. In list mode its entries do not pair item by item
            // with Dp.
            DA.SetDataList(1, output3);
            DA.SetDataList(2, output4);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.搜索重复字符串;

        public override Guid ComponentGuid => new Guid("{C9546CD6-385D-411D-AAF5-424169945BC5}");
    }
}
