/*
 * Grasshopper component that opens a loop body by exposing a link output, an iteration counter and
 * one or more tree outputs of looped data. Each solve first checks through FindEnd that the link
 * output feeds exactly one parameter, that the parameter's parent is a LoopOutput, and that the
 * LoopOutput has as many inputs as this component has outputs. Only then does it send the stored
 * LoopData to the outputs from index 2 onward and publish Counter. The user can add or remove
 * outputs after the first two, and nicknames are refreshed on each change.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Anemone
{
    public class LoopInput : GH_Component, IGH_VariableParameterComponent
    {
        #region Constructor

        /// <summary>
        /// Looped data sent to the Variables outputs; created empty in the constructor, so a first
        /// solve has an empty structure rather than null.
        /// </summary>
        private GH_Structure<IGH_Goo> _LoopData;
        /// <summary>
        /// Published on the Iterator output; it stays 0 unless it is set through the Counter
        /// property.
        /// </summary>
        private int _Counter;

        public LoopInput()
            : base("Loop Input", "Loop In", "Opens the body of an out-of-core loop: the iteration and the data that is looped.", "Anemone", "Anemone Loops")
        {
            _LoopData = new GH_Structure<IGH_Goo>();
        }

        public override Guid ComponentGuid
        {
            get
            {
                return GuidsBase.Anemone04.OutOfCoreInput;
            }
        }

        protected override System.Drawing.Bitmap Internal_Icon_24x24
        {
            get { return My.Resources.Resources.Loop_Inputs; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        internal GH_Structure<IGH_Goo> LoopData
        {
            get { return this._LoopData; }
            set { this._LoopData = value; }
        }
        internal int Counter
        {
            get { return this._Counter; }
            set { this._Counter = value; }
        }

        #endregion // Constructor

        #region Methods

        public override void CreateAttributes()
        {
            this.m_attributes = new LoopInputAttributes(this);
        }

        /// <summary>
        /// Scans every document object for a second component with this ComponentGuid; finding one
        /// only adds an error message, and base.AddedToDocument still runs.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            foreach (IGH_DocumentObject doc in document.Objects)
            {
                if (doc is GH_Component)
                {
                    GH_Component comp = (GH_Component)doc;

                    // The InstanceGuid test keeps this component from matching itself.
                    if (comp.InstanceGuid != this.InstanceGuid
                        && comp.ComponentGuid == GuidsBase.Anemone04.OutOfCoreInput)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Only a single Loop Input can appear on the Rhino canvas");
                        break;
                    }
                }
            }

            base.AddedToDocument(document);
        }

        #endregion //Methods

        #region I/O

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        /// <summary>
        /// Output indices are fixed: 0 is Link, 1 is Iterator and 2 onward are Variables.
        /// SolveInstance, the insert and remove checks and FindEnd all rely on this order.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            LinkParameter link = new LinkParameter();
            pManager.AddParameter(link, "Link", "L", "Loop End Identifier Link", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Iterator", "I", "Number of the iteration", GH_ParamAccess.item);

            IGH_Param param = new Grasshopper.Kernel.Parameters.Param_GenericObject();
            pManager.AddParameter(param, "Variables", "Variable data", "Data that will be looped", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (FindEnd())
            {
                GH_Structure<IGH_Goo> data = this.LoopData;
                // Data goes in by ref and is stored back, so any replacement structure made by the
                // helper is kept for the next solve.
                DataManagement.DispatchInputData(ref data, ref DA, 2);
                this.LoopData = data;

                DA.SetData(1, this.Counter);
            }
        }

        #endregion // I/O

        #region Parameter Maintenance

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Only positions after Iterator may take a new output; for example, with 3 outputs
            // index 2 or 3 is allowed but index 0 or 1 is not.
            if (side == GH_ParameterSide.Output && index > 1)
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
            // Needs more than 3 outputs, so at least one Variables output always remains; with
            // exactly 3 outputs, removing index 2 is refused.
            if (side == GH_ParameterSide.Output && index > 1 && Params.Output.Count > 3)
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
            // New outputs mirror the original Variables parameter: generic objects with tree
            // access.
            Param_GenericObject param = new Param_GenericObject();
            param.Access = GH_ParamAccess.tree;
            param.Name = "Variables";
            param.NickName = "V";
            param.Description = "Data that will be looped";
            VariableParameterMaintenance();
            return param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            VariableParameterMaintenance();
            return true;
        }

        /// <summary>
        /// Updates the parameters to avoid not-aligning output and input parameters
        /// after toggling.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            GH_ComponentParamServer pManager = Params;
            // Index 2 is the first Variables output, so the helper receives the same offset as
            // SolveInstance.
            Naming.FixOutputNicknames(ref pManager, 2);
        }

        /// <summary>
        /// Checks if there is an End object in the document. If not, it will not
        /// solve the instance.
        /// </summary>
        /// <returns>Returns true or false depending from End is found or not.</returns>
        private bool FindEnd()
        {
            LoopOutput autoEnd = null;
            bool flag = true;

            // The Link output is the only route to the End component, so zero or several
            // recipients stop the solve.
            if (Params.Output[0].Recipients.Count == 0)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "There is no End of the loop");
                return flag = false;
            }

            if (Params.Output[0].Recipients.Count > 1)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "There are multiple End components");
                return flag = false;
            }

            // A recipient that belongs to no component has a null parent, which leaves autoEnd
            // null and is reported below.
            IGH_Attributes parent = Params.Output[0].Recipients[0].Attributes.Parent;

            if (parent != null && parent.DocObject.ComponentGuid == GuidsBase.Anemone04.OutOfCoreOutput)
            {
                autoEnd = parent.DocObject as LoopOutput;
            }

            if (autoEnd == null)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Input is not a valid End of the loop component");
                return flag = false;
            }

            // The counts must pair one for one; for example, 4 outputs here need 4 inputs on the
            // LoopOutput.
            if (autoEnd.Params.Input.Count != Params.Output.Count)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "End does not correspond to the number of variables");
                return flag = false;
            }

            // flag is still true only when every check above passed, because each failed check
            // returns false after adding its message.
            return flag;
        }
        #endregion // Parameter Maintenance
    }
}
