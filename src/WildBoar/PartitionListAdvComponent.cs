/*
 * Splits a generic list into consecutive chunks whose sizes follow a repeating pattern of counts.
 * Each chunk becomes its own branch of one output tree, and any leftover items go to a second
 * tree. The whole pattern is applied again and again until fewer items remain than one full cycle
 * needs. Each chunk takes the next integer path, and the leftover branch takes the path number
 * after the last chunk. Invalid or empty inputs return early, some of them without setting the
 * outputs.
 */
using System.Linq;
using Microsoft.VisualBasic;

namespace WildBoar
{
    public class PartitionListAdvComponent : WB_Component
    {
        public PartitionListAdvComponent()
            : base("定距等分列表", "PartitionList", "Partitions a list by a repeating pattern of counts", "WildBoar", "List") { }

        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("数据集", "_数据集", "待处理的数据集，可以是任意类型，数量不限", Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.AddIntegerParameter("划分数量", "_划分数量", "每份数据集包含的元素个数", Grasshopper.Kernel.GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("成功划分的数据集", "数据集_成功划分", "输出分割后的多个数据集", Grasshopper.Kernel.GH_ParamAccess.tree);
            pManager.AddGenericParameter("未能划分的数据集", "数据集_未划分", "输出不能分割的数据集", Grasshopper.Kernel.GH_ParamAccess.tree);
        }

        protected override void SolveInstanceCore(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            System.Collections.Generic.List<Grasshopper.Kernel.Types.IGH_Goo> items = new System.Collections.Generic.List<Grasshopper.Kernel.Types.IGH_Goo>();

            if (DA.GetDataList(0, items)) { }
            else { return; }

            System.Collections.Generic.List<int> counts = new System.Collections.Generic.List<int>();

            if (DA.GetDataList(1, counts)) { }
            else { return; }

            // An empty item list still sets both outputs to empty trees, while the other early
            // returns leave the outputs unset.
            if (items.Count != 0) { }
            else
            {
                DA.SetDataTree(0, new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.IGH_Goo>());
                DA.SetDataTree(1, new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.IGH_Goo>());
                return;
            }

            if (counts.Count != 0) { }
            else { return; }

            // A zero in the pattern is rejected with an error before any summing or slicing.
            if (counts.Contains(0))
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, "数据集分割错误");
                return;
            }

            int total = counts.Sum();

            // A pattern such as 3 and -3 has no zero yet sums to zero, and this return keeps the
            // loop below from never advancing.
            if (total == 0) { return; }

            Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.IGH_Goo> tree = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.IGH_Goo>();
            Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.IGH_Goo> remainderTree = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.IGH_Goo>();

            int offset = 0;
            int pathIndex = 0;
            // Only whole cycles are taken. With 10 items and counts 2 and 3, total is 5, so the
            // loop runs at offsets 0 and 5. That gives paths 0 to 3 with sizes 2, 3, 2, 3, and
            // offset ends at 10.
            while (offset + total <= items.Count)
            {
                int position = 0;
                foreach (int count in counts)
                {
                    tree.AppendRange(items.GetRange(offset + position, count), new Grasshopper.Kernel.Data.GH_Path(pathIndex++));
                    position += count;
                }

                offset += total;
            }

            DA.SetDataTree(0, tree);

            // With 12 items and the same pattern, offset stops at 10, so items 10 and 11 go to
            // path 4.
            if (offset < items.Count)
            {
                remainderTree.AppendRange(items.GetRange(offset, items.Count - offset), new Grasshopper.Kernel.Data.GH_Path(pathIndex));
                DA.SetDataTree(1, remainderTree);
            }
            else
            {
                DA.SetDataTree(1, new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.IGH_Goo>());
            }
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.定距等分列表;

        public override System.Guid ComponentGuid => new System.Guid("3273ca7a-f75c-42f4-9aad-fb295fb4aeec");
    }
}
