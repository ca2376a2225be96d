/*
 * Closes an out-of-core loop inside a Grasshopper definition by pairing with a loop input
 * component through the link input at index 0. Each solve first runs FindStart to locate and check
 * that partner, and only when the check passes does it read the exit flag and gather the data
 * inputs from index 2 on. Both results go into fields that the internal LoopData and ExitLoop
 * properties expose to other code in the assembly. Inputs after ExitLoop are variable, and their
 * nicknames are renumbered whenever one is created or destroyed.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Anemone
{
    public class LoopOutput : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Holds the tree gathered on the last successful solve. It starts as an empty tree so that
        /// the first Clear in SolveInstance has an object to act on.
        /// </summary>
        private GH_Structure<IGH_Goo> _LoopData;
        /// <summary>
        /// Keeps its value between solves, and SolveInstance reads it as the fallback when the
        /// ExitLoop input yields no value.
        /// </summary>
        private bool _ExitLoop;
        /// <summary>
        /// FindStart sets this to null on every call, so it refers to a partner only when the
        /// latest link check found one.
        /// </summary>
        private LoopInput MyLoopStart;

        public LoopOutput()
            : base("Loop Output", "Loop Out", "Closes the body of an out-of-core loop: the data handed to the next pass and the exit flag.", "Anemone", "Anemone Loops")
        {
            _LoopData = new GH_Structure<IGH_Goo>();
        }

        public override Guid ComponentGuid
        {
            get
            {
                return GuidsBase.Anemone04.OutOfCoreOutput;
            }
        }

        protected override System.Drawing.Bitmap Internal_Icon_24x24
        {
            get
            {
                return My.Resources.Resources.Loop_Outputs;
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        internal GH_Structure<IGH_Goo> LoopData
        {
            get
            {
                return _LoopData;
            }
            set
            {
                _LoopData = value;
            }
        }

        internal bool ExitLoop
        {
            get
            {
                return _ExitLoop;
            }
            set
            {
                _ExitLoop = value;
            }
        }

        public override void CreateAttributes()
        {
            m_attributes = new LoopOutputAttributes(this);
        }

        /// <summary>
        /// Every other component in the document that has this same ComponentGuid adds one error to
        /// this instance. The component is still added to the document.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {

            foreach (IGH_DocumentObject obj in document.Objects)
            {
                if (obj != null)
                {

                    if (obj is GH_Component)
                    {
                        GH_Component docComponent;
                        docComponent = (GH_Component)obj;

                        if (docComponent.InstanceGuid != this.InstanceGuid)
                        {
                            if (docComponent.ComponentGuid == GuidsBase.Anemone04.OutOfCoreOutput)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "[ERROR][1601] Defined loop output is already used");
                            }
                        }

                    }

                }
            }

            base.AddedToDocument(document);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The link parameter is input 0, which FindStart inspects to find the paired loop
            // input.
            pManager.AddParameter(new LinkParameter());

            pManager.AddBooleanParameter("External control for breaking loop",
                                         "ExitLoop",
                                         "set to True to break a loop early",
                                         GH_ParamAccess.item,
                                         false);

            Param_GenericObject AnyParameter = new Param_GenericObject();
            //register an input parameter for anything
            pManager.AddParameter(AnyParameter,
                                  "Loop persistent data from loop-entrance",
                                  "LoopData",
                                  "Cached data for entire loop",
                                  GH_ParamAccess.tree);
            // Index 0 is the link and index 1 is ExitLoop. The LoopData input after them is
            // therefore index 2 and stays required.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {


            bool ExitMe;
            GH_Structure<IGH_Goo> loopTree;

            if (FindStart())
            {
                ExitMe = this.ExitLoop;
                // ExitMe is seeded from the field, so if GetData provides no value the previous
                // flag carries over unchanged.
                DA.GetData<bool>(1, ref ExitMe);
                this.ExitLoop = ExitMe;
                // loopTree refers to the same object as _LoopData, so the Clear below also empties
                // any reference that was handed out earlier through LoopData.
                loopTree = this.LoopData;
                // Each pass hands on only its own data.
                loopTree.Clear();
                // Merges every input from index 2 on into the tree. It is passed by ref and may be
                // replaced, which is why the result is written back on the next line.
                DataManagement.MergeInputData(ref loopTree, ref DA, 2, this);
                this.LoopData = loopTree;
            }

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inserting is allowed only past index 1, which keeps the link and ExitLoop inputs
            // fixed at 0 and 1. For example, index 2 is accepted and index 1 is refused.
            if (side == GH_ParameterSide.Input && index > 1)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // The count check keeps at least one data input. With inputs link, ExitLoop and one
            // data input, the count is 3 and removal is refused.
            if (side == GH_ParameterSide.Input && index > 1 && Params.Input.Count > 3)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {


            Param_GenericObject MyParameter = new Param_GenericObject();
            MyParameter.Access = GH_ParamAccess.tree;
            MyParameter.Name = "Loop-Forward Data";
            MyParameter.NickName = "LoopData";
            MyParameter.Description = "Cached data for entire loop";

            VariableParameterMaintenance();
            return MyParameter;

        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            VariableParameterMaintenance();
            return true;
        }

        public void VariableParameterMaintenance()
        {
            GH_ComponentParamServer fixed_params = this.Params;
            // Passes 2, the index of the first data input, so renumbering leaves the link and
            // ExitLoop inputs alone.
            Naming.FixInputNicknames(ref fixed_params, 2);

        }

        private bool FindStart()
        {
            bool success = true;

            //set default first loop entrance GUID & declare iterator
            Guid LoopStart = GuidsBase.Anemone04.OutOfCoreInput;
            IGH_DocumentObject PossibleStart;

            MyLoopStart = null;

            // With no link source, MyLoopStart stays null and the error below is raised. With two
            // or more sources, the warning below fires and the null error follows as well.
            if (this.Params.Input[0].SourceCount != 0)
            {
                if (this.Params.Input[0].SourceCount == 1)
                {
                    // Takes the component that owns the linked output, not the output parameter
                    // itself.
                    PossibleStart = this.Params.Input[0].Sources[0].Attributes.Parent.DocObject;
                    if (PossibleStart.ComponentGuid == LoopStart)
                    {
                        // If the GUID matches but the object is not a LoopInput, the as-cast
                        // yields null and the error below still fires.
                        MyLoopStart = PossibleStart as LoopInput;
                    }
                    else
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "[ERROR][1607] Impartial pair");
                        success = false;
                    }
                }
                else
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "[ERROR] Only one loop link source is allowed");
                    success = false;
                }
            }

            if (MyLoopStart == null)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "[ERROR][1609] There was no valid matching input to loop output");
                success = false;
            }
            else
            {
                // The partner's outputs and this component's inputs must match in count, so three
                // inputs here need three outputs there. A mismatch fails the check but leaves
                // MyLoopStart set.
                if (MyLoopStart.Params.Output.Count != this.Params.Input.Count)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "[ERROR][1608] Loop number not synced");
                    success = false;
                }
            }

            return success;
        }

    }
}
