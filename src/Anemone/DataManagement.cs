/*
 * Builds, records and splits Grasshopper data trees, using the first path index as a slot number
 * that ties each group of branches to one parameter. The merge methods read several inputs and
 * fold them into one tree by prepending each input's offset to its paths. The dispatch methods do
 * the reverse: they group a tree's branches by first index, cull that index and write each group
 * to an output through IGH_DataAccess. RecordData appends a copy of a tree to an accumulated
 * record with a counter inserted as the second index. The map variants take slot and parameter
 * numbers from MappingList pairs, skip pairs marked -1, and use an offset of 2 between a pair's
 * number and the path's first index.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Anemone
{
    static class DataManagement
    {
        /// <summary>
        /// Copies every branch of Anydata into RecData under its path with Counter put after the
        /// first index, which names the output the branch goes to. Anydata itself is never
        /// modified, because a duplicate is read.
        /// </summary>
        public static void RecordData(ref GH_Structure<IGH_Goo> Anydata, ref GH_Structure<IGH_Goo> RecData, int Counter)
        {
            GH_Structure<IGH_Goo> dupli = null;
            int l;
            GH_Path p;
            GH_Path pthes;
            int n;

            // Duplicate
            dupli = Anydata.Duplicate();
            if (dupli == null)
                return;
            l = dupli.Paths.Count - 1;

            // [: Path | Parent branch] ot [:: Path] - :| Counter
            for (int i = 0; i <= l; i++)
            {
                pthes = new GH_Path(dupli.Paths[i]);
                p = new GH_Path(dupli.Paths[i]);
                // Inserts Counter as the second index, so with Counter 3 the path {1,0} becomes
                // {1,3,0} and the first index still names the output slot.
                p = p.CullFirstElement().PrependElement(Counter).PrependElement(pthes.get_Dimension(0));

                // Nesting of existing paths
                if (RecData.PathExists(p))
                {
                    // When that path already exists in RecData, the first index is dropped and the
                    // new first index, which is Counter, is prepended again: {1,3,0} becomes
                    // {3,3,0}.
                    p = p.CullFirstElement();
                    n = p.get_Dimension(0);
                    p = p.PrependElement(n);
                }

                // AppendRange adds to the end of an existing branch, so records made under the
                // same path build up rather than replace each other.
                RecData.AppendRange(dupli.get_DataList(pthes), p);
            }
        }

        // Outputs Branches [:: Data] per first path index to IGH_DataAccess
        public static void DispatchInputData(ref GH_Structure<IGH_Goo> @struct, ref IGH_DataAccess da, int firstInd)
        {
            GH_Structure<IGH_Goo> container;
            if (@struct == null)
                return;
            else
            container = new GH_Structure<IGH_Goo>();

            int m = 0;
            GH_Path pth;
            GH_Path pth2;

            // Paths are read in stored order, and a group is written only when the first index
            // changes, so branches with the same first index must be adjacent; an empty tree
            // writes no output.
            for (int i = 0; i <= @struct.PathCount - 1; i++)
            {
                pth = new GH_Path(@struct.Paths[i]);
                pth2 = new GH_Path(pth);

                // Path starts a new output
                if (i > 0)
                    if (pth2.get_Dimension(0) != m)
                    {
                        // The finished group goes to output firstInd plus the previous first
                        // index, and the same container is then emptied for the next group.
                        da.SetDataTree(firstInd + m, container);
                        container.Clear();
                    }

                // Wrap the path as list [: Path] ot [:: Path] - :| Index 
                m = pth2.get_Dimension(0);
                pth = pth.CullFirstElement();
                // Example with firstInd 2: branches {0,0}, {0,1} and {1,0} send {0} and {1} to
                // output 2 and {0} to output 3.
                container.AppendRange(@struct.get_DataList(pth2), pth);

                // The last group has no later change of index to trigger its write, so it is
                // written here.
                if (i == @struct.PathCount - 1)
                    da.SetDataTree(firstInd + m, container);
            }
        }

        // Outputs Branches [:: Data] per Branch to IGH_DataAccess wrapped by Map
        public static void DispatchWithMap(ref GH_Structure<IGH_Goo> @struct, ref IGH_DataAccess da, MappingList map)
        {
            int m = map.Count() - 1;
            MappingPair item1;
            GH_Path pth2;
            GH_Structure<IGH_Goo> container = new GH_Structure<IGH_Goo>();

            for (int i = 0; i <= m; i++)
            {
                item1 = map.Item(i);

                // Null
                if (item1.Target == -1)
                    continue;

                // Filter Data
                foreach (GH_Path pth in @struct.Paths)
                {
                    pth2 = pth.CullFirstElement();

                    // Data is Source Map
                    if (pth.Indices[0] == item1.Source - 2)
                        container.AppendRange(@struct.get_DataList(pth), pth2);
                }
                // Assign Data to Map
                da.SetDataTree(item1.Target, container);

                // Reset
                container.Clear();
            }

        }


        // Concatenate Branches
        public static void MergeInputData(ref GH_Structure<IGH_Goo> @struct, ref IGH_DataAccess da, int firstInd, GH_Component owner)   // Multiple to Single
        {
            // Reads every input from firstInd to the last; an input's distance from firstInd
            // becomes the first index of all its branches.
            int m = owner.Params.Input.Count - 1;
            GH_Structure<IGH_Goo> container = null;
            int n;
            GH_Path pth;
            GH_Path pth2;

            for (int i = firstInd; i <= m; i++)
            {
                container = null;
                da.GetDataTree<IGH_Goo>(i, out container);
                if (container != null && container.PathCount > 0)
                {
                    n = container.PathCount - 1;

                    for (int j = 0; j <= n; j++)
                    {
                        pth = new GH_Path(container.Paths[j]);
                        pth2 = new GH_Path(0);

                        // Example with firstInd 2: branch {0,1} of input 3 becomes {1,0,1}, and
                        // the empty branch {1,0} is ensured as well.
                        pth = pth.PrependElement(i - firstInd);
                        pth2 = pth2.PrependElement(i - firstInd);

                        // Every nested input has a {offset,0} branch, made without an item.
                        @struct.EnsurePath(pth2);
                        @struct.AppendRange(container.get_DataList(j), pth);
                    }
                }
            }
        }
        public static void MergeInputData(ref GH_Structure<IGH_Goo> @struct, ref IGH_DataAccess da, int firstInd, GH_Component owner, int Indices)
        {
            // Unlike the other overloads, the inputs read end at Indices - 1 rather than at the
            // last input.
            int m = Indices - 1;
            GH_Structure<IGH_Goo> container = null;
            int n;
            GH_Path pth;

            for (int i = firstInd; i <= m; i++)
            {
                da.GetDataTree<IGH_Goo>(i, out container);
                if (container.PathCount > 0)
                {
                    n = container.PathCount - 1;

                    for (int j = 0; j <= n; j++)
                    {
                        pth = new GH_Path(container.Paths[j]);

                        // The first input read keeps its paths as they are; later inputs get their
                        // offset prepended, and every branch after the first also gets j - 1
                        // prepended in front of that. For example, input firstInd + 1 with branch
                        // j = 2 at {0} becomes {1,0} and then {1,1,0}.
                        if (i > firstInd)
                            pth = pth.PrependElement(i - firstInd);
                        if (j > 0)
                            pth = pth.PrependElement(j - 1);

                        @struct.AppendRange(container.get_DataList(j), pth);

                    }
                }

            }
        }
        /// <summary>
        /// Gives the same result as the IGH_DataAccess overload, but takes each input's
        /// VolatileData, cast to GH_Structure&lt;IGH_Goo&gt;, instead of reading through da.
        /// </summary>
        public static void MergeInputData(ref GH_Structure<IGH_Goo> @struct, int firstInd, GH_Component owner)   // Multiple to Single
        {
            int m = owner.Params.Input.Count - 1;
            GH_Structure<IGH_Goo> container = null;
            int n;
            GH_Path pth;
            GH_Path pth2;

            for (int i = firstInd; i <= m; i++)
            {
                container = (GH_Structure<IGH_Goo>)owner.Params.Input[i].VolatileData;
                if (container != null && container.PathCount > 0)
                {
                    n = container.PathCount - 1;

                    for (int j = 0; j <= n; j++)
                    {
                        pth = new GH_Path(container.Paths[j]);
                        pth2 = new GH_Path(0);

                        pth = pth.PrependElement(i - firstInd);
                        pth2 = pth2.PrependElement(i - firstInd);

                        @struct.EnsurePath(pth2);
                        @struct.AppendRange(container.get_DataList(j), pth);
                    }
                }
            }
        }

        public static void MergeWithMap(ref GH_Structure<IGH_Goo> @struct, GH_Component owner, MappingList map)
        {
            int pmap = map.Count() - 1;
            MappingPair item1;
            GH_Structure<IGH_Goo> container;
            GH_Path item2;
            GH_Path item3;
            int j;
            GH_Path pth;
            GH_Path pth2;

            for (int i2 = 0; i2 <= pmap; i2++)
            {
                item1 = map.Item(i2);

                // Branch is nullified
                if (item1.Source == -1)
                    continue;

                // Fetch Branch holding Nesting Information of Local Branch
                container = (GH_Structure<IGH_Goo>)owner.Params.Input[item1.Source].VolatileData;

                // If the mapped has stuff
                if (container != null && container.PathCount > 0)
                {

                    // Nest it and append to Single
                    item2 = new GH_Path(new int[]
                    {
                        item1.Target - 2, 0
                    });
                    // The empty {Target-2,0} branch marks the slot before the real branches are added.
                    @struct.EnsurePath(item2);

                    j = container.PathCount - 1;
                    // Merge Paths
                    for (int k = 0; k <= j; k++)
                    {
                        pth = new GH_Path(container.Paths[k]);
                        // Example with Target 4: branch {0,2} of the source input is appended as
                        // {2,0,2}.
                        pth2 = pth.PrependElement(item1.Target - 2);

                        @struct.AppendRange(container.get_DataList(k), pth2);
                    }
                }
                else
                {
                    // An empty or missing input still gets an empty {Target-2,0} branch, so its slot
                    // exists in the merged tree.
                    item3 = new GH_Path(0);
                    item3 = item3.PrependElement(item1.Target - 2);
                    @struct.EnsurePath(item3);
                }
            }
            
        }
    }
}
