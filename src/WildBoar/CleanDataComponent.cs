/*
 * Two Grasshopper list components that read their inputs by position, so the indices passed to DA
 * must follow the order in which parameters are registered. The first drops null, invalid or
 * blank-text items from a list according to three boolean switches and outputs what remains. The
 * second cuts a list into consecutive runs at a set of indices and outputs each run as its own
 * branch of a data tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Grasshopper;
using Grasshopper.Getters;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using Microsoft.VisualBasic.Logging;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using WildBoar.Properties;

namespace WildBoar
{
    public class CleanDataComponent : WB_Component
    {
        /// <summary>
        /// These constants serve as each parameter's name, nickname and description at once.
        /// </summary>
        private const string param_find_data = "FindData";
        private const string param_except = "ExceptNull";
        private const string param_custom_regex = "CustomRegex";
        private const string param_target = "Target";
        private const string param_conclude = "Conclude";
        /// <summary>
        /// Matches strings that are empty or made only of whitespace, such as "   ".
        /// </summary>
        private const string blank_regex = @"^\s*$";

        public CleanDataComponent()
            : base("清理数据", "CleanData", "Drops null, invalid and blank items from a list", "WildBoar", "List") { }

        protected override System.Drawing.Bitmap Icon { get => Resources.清理数据; }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Registration order fixes the input indices: FindData 0, ExceptNull 1, CustomRegex 2,
            // Target 3.
            pManager.AddBooleanParameter(param_find_data, param_find_data, param_find_data, GH_ParamAccess.item, true);
            pManager.AddBooleanParameter(param_except, param_except, param_except, GH_ParamAccess.item, true);
            pManager.AddBooleanParameter(param_custom_regex, param_custom_regex, param_custom_regex, GH_ParamAccess.item, true);
            pManager.AddGenericParameter(param_target, param_target, param_target, GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(param_conclude, param_conclude, param_conclude, GH_ParamAccess.list);
        }

        /// <summary>
        /// Built once and shared by every instance of the component.
        /// </summary>
        private static readonly Regex BlankRegex = new Regex(blank_regex, RegexOptions.Compiled);
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            bool FindData = true;
            bool ExceptNull = true;
            bool CustomRegex = true;
            List<IGH_Goo> TargetList = new List<IGH_Goo>();
            DA.GetData(0, ref FindData);
            DA.GetData(1, ref ExceptNull);
            DA.GetData(2, ref CustomRegex);
            // Without a Target list the method returns and sets no output.
            if (!DA.GetDataList(3, TargetList))
            {
                return;
            }
            // When FindData is false the output is left unset, so Conclude gets nothing rather
            // than the unfiltered list.
            if (!FindData)
            {
                return;
            }
            if (TargetList.Count > 0)
            {
                if (TargetList.Count != 0)
                {
                    // Walking from the end keeps RemoveAt from shifting items that are still to be
                    // visited; an empty list skips this and leaves the output unset.
                    for (int i = TargetList.Count - 1; i >= 0; i--)
                    {
                        var item = TargetList[i];
                        // A null is dropped only when ExceptNull is on; a non-null item is dropped
                        // when it is invalid, whatever the switches say, or when CustomRegex is on
                        // and its text is blank. For example, with CustomRegex on, an item whose
                        // ToString gives "  " is removed.
                        bool remove = (ExceptNull && item == null)
                            || (item != null
                                && (!item.IsValid
                                    || (CustomRegex && (item.ToString() == "" || BlankRegex.IsMatch(item.ToString())))));
                        if (remove)
                        {
                            TargetList.RemoveAt(i);
                        }
                    }
                    DA.SetDataList(0, TargetList);
                }
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("f86d8f42-c502-41e8-b5fb-cd5663395137"); }
        }
    }
    public class SplitListMultiComponent : WB_Component
    {
        private const string condition_list = "ConditionList";
        private const string split_number = "SplitNumber";
        private const string split_output_tree = "SplitOutputTree";

        public SplitListMultiComponent()
            : base("索引拆分列表", "SplitList", "Splits a list at the given indices", "WildBoar", "List") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(condition_list, condition_list, condition_list, GH_ParamAccess.list);
            pManager.AddIntegerParameter(split_number, split_number, split_number, GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(split_output_tree, split_output_tree, split_output_tree, GH_ParamAccess.tree);
        }
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            var l = new List<IGH_Goo>();
            var sl = new List<int>();
            var OutputReferenceTree = new GH_Structure<IGH_Goo>();
            // Registration order fixes the input indices: the list is 0 and the split indices are
            // 1.
            if (!DA.GetDataList(0, l))
            {
                return;
            }
            // An empty list yields an empty tree before the split indices are even read.
            if (l.Count == 0)
            {
                DA.SetDataTree(0, OutputReferenceTree);
                return;
            }
            if (!DA.GetDataList(1, sl))
            {
                return;
            }
            var SlBackup = new List<int>();
            // Keeps only distinct indices from 1 to Count-1, because 0 or Count would cut off an
            // empty run; for a list of 5, input [3,0,3,7,1] becomes [3,1], sorted below to [1,3].
            foreach (var item in sl)
            {
                if (!SlBackup.Contains(item))
                {
                    if (item > 0)
                    {
                        if (item < l.Count)
                        {
                            SlBackup.Add(item);
                        }
                    }
                }
            }
            SlBackup.Sort();
            int currentStart = 0;
            int outputBranchIndex = 0;
            // Each kept index closes the run that started at currentStart; for [1,3] on five items
            // this gives {0} on path 0 and {1,2} on path 1.
            foreach (var graphItem in SlBackup)
            {
                // Because the indices are distinct, sorted and above zero, count is positive on
                // every pass.
                int count = graphItem - currentStart ;
                if (count > 0)
                {
                    OutputReferenceTree.AppendRange(l.GetRange(currentStart, count), new GH_Path(outputBranchIndex++));
                }
                currentStart = graphItem;
            }
            // The tail from the last cut to the end becomes the final branch, {3,4} on path 2 in
            // the example; with no cuts the whole list lands on path 0.
            if (currentStart < l.Count)
            {
                OutputReferenceTree.AppendRange(l.GetRange(currentStart, l.Count - currentStart), new GH_Path(outputBranchIndex));
            }
            DA.SetDataTree(0, OutputReferenceTree);
        }

        protected override System.Drawing.Bitmap Icon { get => Resources.索引拆分列表; }
        public override Guid ComponentGuid
        {
            get { return new Guid("ab8ac7cf-98e6-430a-ae0a-18528180567b"); }
        }
    }
}
