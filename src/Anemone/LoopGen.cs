/*
 * Routes the trees wired into this Grasshopper component's inputs to matching outputs, dropping
 * branches whose second path index equals the integer from input 0. SolveInstance merges every
 * data input into one tree, tagging each branch with the input's position as a new leading path
 * element, then checks it and splits it back out by that leading element. The variable-parameter
 * members keep one output for each data input, so input k always feeds output k-1 and shares its
 * name.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Microsoft.VisualBasic.CompilerServices;


namespace Anemone
{
    public partial class LoopGen : GH_Component, IGH_VariableParameterComponent
    {

        protected override System.Drawing.Bitmap Internal_Icon_24x24
        {
            get
            {
                return Anemone.My.Resources.Resources.browse23;
            }
        }
        public override Guid ComponentGuid
        {
            get
            {
                return GuidsBase.Anemone026.loopGen;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Defaults to 0, so with nothing wired every branch whose second path element is 0 is
            // dropped.
            pManager.AddIntegerParameter("amountOfLoop", "num", "This num will deside how many times output forloop class.", GH_ParamAccess.item, 0);
            pManager.AddGenericParameter("Parameters", "data", "Functions of forloop (can be gh script component or standard anemone components).", GH_ParamAccess.tree);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("output", "output", "", GH_ParamAccess.tree);
        }
        /// <summary>
        /// Call order matters: merge first, then check, then dispatch, since dispatch reads the
        /// leading path element that the merge adds.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int iter = 0;
            bool wk = false;
            GH_Structure<IGH_Goo> input = new GH_Structure<IGH_Goo>();
            DA.GetData(0, ref iter);
            mergeInputData(ref input,ref DA,1);
            if (input != null) wk = checkData(ref input,iter);
            // When the check fails, the merged tree is emptied, so dispatch has no paths to walk
            // and sets no outputs.
            if (wk == false) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid data input.");
                if (input != null) input.Clear();
            }
            dispatchInputData(ref input, ref DA, 0, iter);
        }
        /// <summary>
        /// Inputs are read in order from firstInd, so the leading elements added to the merged
        /// paths rise in the same order that dispatchInputData relies on. For example, with
        /// firstInd 1, branch {0;1} of input 2 becomes {1;0;1}.
        /// </summary>
        private void mergeInputData(ref GH_Structure<IGH_Goo> @struct, ref IGH_DataAccess da, int firstInd) {
            GH_Structure<IGH_Goo> value;
            int j;
            GH_Path path;
            GH_Path path2;
            int lastInput = Params.Input.Count - 1;
            for (int i = firstInd; i <= lastInput; i++)
            {
                value = null;
                da.GetDataTree(i, out value);
                // A missing tree still leaves a marker: a null item at path {i-firstInd;0}, which
                // keeps that input's slot in the merged tree.
                if (value == null)
                {
                    path2 = new GH_Path(0);
                    path2 = path2.PrependElement(i - firstInd);
                    @struct.Append(null, path2 );
                    continue;
                }
                // An input with an empty tree adds no paths, so dispatch never sets the output
                // that matches it.
                if (value.PathCount <= 0) continue;
                int lastPath = value.PathCount - 1;
                for (j = 0; j <= lastPath; j++)
                {
                    path = new GH_Path(value.Paths[j]);
                    path = path.PrependElement(i - firstInd);
                    @struct.AppendRange(value.get_DataList(j), path);
                }
            }
        }
        /// <summary>
        /// Walks the merged paths in order and collects branches into one buffer until the leading
        /// element changes. At that point it writes the buffer to output firstInd plus that element
        /// and clears it. The last group is written when the final path is reached.
        /// </summary>
        private void dispatchInputData(ref GH_Structure<IGH_Goo> @struct, ref IGH_DataAccess da, int firstInd, int it) {
            int lastIndex = @struct.PathCount - 1;
            int outputIndex = 0;
            GH_Path value;
            GH_Path fullPath;
            GH_Structure<IGH_Goo> branches = new GH_Structure<IGH_Goo>();
            for (int i = 0; i <= lastIndex; i++)
            {
                value = new GH_Path(@struct.Paths[i]);
                fullPath = new GH_Path(value);
                // The leading element is stripped, so each branch leaves with the path it had on
                // its own input.
                value = value.CullFirstElement();
                if (fullPath.get_Dimension(0) != outputIndex)
                {
                    // A change at the very first path only records the index, because nothing has
                    // been collected yet.
                    if (i > 0)
                    {
                        da.SetDataTree(firstInd + outputIndex, branches);
                        branches.Clear();
                    }
                    outputIndex = fullPath.get_Dimension(0);
                }
                // The filter that drops branches. With it = 3, path {1;3;0} is skipped and {1;2;0}
                // goes to output 1 as {2;0}.
                if (fullPath.Length > 1 && fullPath.get_Dimension(1) != it)
                {
                    branches.AppendRange(@struct.get_DataList(fullPath), value);
                }
                if (i == @struct.PathCount - 1)
                {
                    da.SetDataTree(firstInd + outputIndex, branches);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any merged path is longer than one element and has a second
        /// element different from it. If every branch would be filtered out, it returns false.
        /// </summary>
        private bool checkData(ref GH_Structure<IGH_Goo> @struct, int it) {
            int lastIndex = @struct.PathCount - 1;
            for (int j = 0; j <= lastIndex; j++)
            {
                GH_Path path = new GH_Path(@struct.Paths[j]);
                if (path.get_Dimension(1) != it &&  path.Length > 1)
                {         
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// New parameters may only be added on the input side, and only after the last input.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output)
                return false;

            if (index >= Params.Input.Count)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if the parameter can be removed from the specified location.
        /// </summary>
        /// <param name="side">The side of the component from which to check.</param>
        /// <param name="index">The index of the parameter that needs to be removed.</param>
        /// <returns>True if the parameter can be removed, otherwise false.</returns>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // The outputs follow the inputs, so they cannot be removed directly, and inputs 0 and
            // 1 are fixed.
            if (side == GH_ParameterSide.Output)
                return false;
            if (index == 0)
                return false;
            if (index == 1)
                return false;
            // Only data inputs between index 2 and the next-to-last one can be removed.
            if (index < Params.Input.Count - 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a new instance of a parameter ready to be inserted in this component.
        /// </summary>
        /// <param name="side">The side of the component on which to create the parameter.</param>
        /// <param name="index">The desired index of the parameter.</param>
        /// <returns>A new instance of IGH_Param that can be inserted at the specified location.</returns>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // Registers the matching output at index-1 before the input is added, so input k and
            // output k-1 stay paired.
            Param_GenericObject var = new Param_GenericObject();
            base.Params.RegisterOutputParam(var, index - 1);

            Grasshopper.Kernel.Parameters.Param_GenericObject result = new Grasshopper.Kernel.Parameters.Param_GenericObject();
            // An empty nickname lets VariableParameterMaintenance give the input its generated
            // nickname.
            result.NickName = string.Empty;
            return result;
        }


        /// <summary>
        /// Destroys the specified parameter from the specified location.
        /// </summary>
        /// <param name="side">The side of the component from which to check.</param>
        /// <param name="index">The index of the parameter that needs to be removed.</param>
        /// <returns></returns>
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Always removes the last output, whatever index is removed, which keeps the counts
            // equal.
            base.Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
            return true;
        }

        /// <summary>
        /// This method can be used to update the component to make sure all parameters are still valid.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            int lastInput = Params.Input.Count - 1;
            // Index 0 is skipped, since the iteration count is not a data input.
            for (int i = 1; i <= lastInput; i++)
            {
                IGH_Param param = Params.Input[i];
                // The numeric suffix comes from the total input count, so every data input gets
                // the same suffix in one pass.
                string text = Module1.njq<string>(1762897542u ^ 569625221u) + Conversions.ToString(Params.Input.Count - 2);
                if (Operators.CompareString(param.NickName, string.Empty, false) == 0)
                {
                    param.NickName = text;
                }
                param.Name = Module1.nir<string>(unchecked(685026895u - 3718289589u) ^ 3916467479u ^ 1508464496u) + Conversions.ToString(Params.Input.Count - 2);
                param.Description = Module1.nkg<string>(840993901u ^ 4031726716u);
                param.Access = GH_ParamAccess.tree;
                param.Optional = true;
            }

            // The outputs must number one fewer than the inputs for the index copy below to line
            // up.
            if (Params.Output.Count + 1 != Params.Input.Count)
            {
                RepairParameterMatching();
            }

            int lastOutput = Params.Output.Count - 1;
            for (int i = 0; i <= lastOutput; i++)
            {
                // Output i takes its names from input i+1, matching the routing in
                // dispatchInputData.
                Params.Output[i].NickName = Params.Input[i + 1].NickName;
                Params.Output[i].Name = Params.Input[i + 1].Name;
                Params.Output[i].Description = Module1.nil<string>(651481539u);
            }
        }
        private void RepairParameterMatching()
        {
            // Adds or removes outputs at the end, one at a time, until there are exactly
            // Input.Count - 1.
            while (checked(Params.Output.Count + 1) != Params.Input.Count)
            {
                if (checked(Params.Output.Count + 1) < Params.Input.Count)
                {
                    base.Params.RegisterOutputParam(new Param_GenericObject());
                }
                else if (checked(Params.Output.Count + 1) > Params.Input.Count)
                {
                    base.Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
                }
            }
            // This call back into maintenance stops after one round, because the counts now match
            // and the repair branch is not taken again.
            VariableParameterMaintenance();
        }
    }
   
}
