/*
 * Starts an Anemone loop as a Grasshopper component. Its output 0 must feed a loop end component,
 * which FindEnd checks and caches before a solve goes further. When Counter is zero, the data
 * inputs from index 2 on are merged into StartData and dispatched. When Counter is non-zero,
 * LoopData is dispatched instead, and the current Counter goes to output 1. When this component's
 * solution expires, reactionExp resets Counter to zero unless some source of input 1 or later is
 * outside the Blank phase. From index 2 on, each added input gets an output at the same index, and
 * each removed input drops that output.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Anemone
{
    /// <summary>
    /// Implements IGH_VariableParameterComponent so users can add or remove inputs from index 2,
    /// while the methods below keep the output list as long as the input list.
    /// </summary>
    public class ClassicLoopStart : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Pass count sent to output 1; reactionExp and DestroyParameter reset it to zero, which
        /// makes the next solve take the first-pass branch.
        /// </summary>
        private int _Counter;
        /// <summary>
        /// Merged input data of a zero-count solve; it is cleared at the end of each such solve.
        /// </summary>
        private GH_Structure<IGH_Goo> _StartData;
        /// <summary>
        /// Last loop number read from input 0, kept so that a solve in which GetData yields nothing
        /// reuses it.
        /// </summary>
        private int _loopNumber;
        /// <summary>
        /// Set true alongside every count reset.
        /// </summary>
        private bool _Clicked;
        /// <summary>
        /// Data dispatched on solves whose Counter is non-zero, in place of StartData.
        /// </summary>
        private GH_Structure<IGH_Goo> _LoopData;
        /// <summary>
        /// Loop end reached through output 0 and cached by FindEnd; its MyStop is restarted on each
        /// solve that gets past FindEnd.
        /// </summary>
        private ClassicLoopEnd MyLoopEnd;

        public ClassicLoopStart()
            : base("Loop Start", "Loop Start", "Starts a loop: the loop number, the pass count and the data going round.", "Anemone", "Anemone Loops")
        {
            _StartData = new GH_Structure<IGH_Goo>();
            _LoopData = new GH_Structure<IGH_Goo>();
            // Subscribing to this component's own SolutionExpired runs the reset check every time
            // the component is expired.
            SolutionExpired += reactionExp;
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        protected override System.Drawing.Bitmap Internal_Icon_24x24
        {
            get
            {
                return My.Resources.Resources.LsBitmapTwo;
            }
        }


        // GUID for Class
        public override System.Guid ComponentGuid
        {
            get
            {
                return GuidsBase.Anemone04.ClassicLoopStart;
            }
        }

        internal int Counter
        {
            get
            {
                return _Counter;
            }

            set
            {
                _Counter = value;
            }
        }

        internal GH_Structure<IGH_Goo> StartData
        {
            get
            {
                return _StartData;
            }

            set
            {
                _StartData = value;
            }
        }

        internal int loopNumber
        {
            get
            {
                return _loopNumber;
            }

            set
            {
                _loopNumber = value;
            }
        }

        internal bool Clicked
        {
            get
            {
                return _Clicked;
            }

            set
            {
                _Clicked = value;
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

        public override void CreateAttributes()
        {
            // Drawing and interaction come from ClassicLoopStartAttributes instead of the default
            // component attributes.
            m_attributes = new ClassicLoopStartAttributes(this);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Input order is fixed: 0 is the loop number, 1 the re-entry, and 2 onward the data;
            // SolveInstance, reactionExp and the parameter methods all rely on these indices.
            pManager.AddIntegerParameter("Loop Number", "L#", "Number of Iterations For This Loop", GH_ParamAccess.item, 0); // item access
            pManager.AddGenericParameter("Re-Entry", "Re", "Start of Loop Comes In", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Store", "S", "These will get collected for reference and? export in each loop.?", GH_ParamAccess.tree);


            pManager[1].Optional = true; // Re-Entry is optional.
            pManager[0].Optional = true;
            pManager[2].Optional = true;

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output 0 is the link FindEnd follows, and its first recipient must be the loop end.
            pManager.AddParameter(new LinkParameter(), "Loop", "L", "Start of Loop", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Count or Index", "i", "Counter, Number of Loop", GH_ParamAccess.item);
            pManager.AddGenericParameter("Store", "S", "Key/Values Dictionary to use throughout loop.", GH_ParamAccess.tree);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Without a valid loop end, no output is set on this solve.
            if (!FindEnd())
            {
                return;
            }


            GH_Structure<IGH_Goo> hold = StartData;
            GH_Structure<IGH_Goo> RollingConsole = LoopData;

            // loopNum starts from the stored value, so if GetData yields nothing the previous loop
            // number carries over.
            int loopNum = loopNumber;
            DA.GetData(0, ref loopNum);
            loopNumber = loopNum;

            // The first pass merges inputs 2 and up into StartData and sends them out; later
            // passes send the LoopData that the loop end handed back.
            if (Counter == 0)
            {
                DataManagement.MergeInputData(ref hold, ref DA, 2, this);
                DataManagement.DispatchInputData(ref hold, ref DA, 2);
            }
            else
            {
                DataManagement.DispatchInputData(ref RollingConsole, ref DA, 2);
            }
            StartData = hold;

            LoopData = RollingConsole;

            // FindEnd has already returned true here, so MyLoopEnd is set, and the count reaches
            // output 1 only on this path.
            if (StartData is not null & MyLoopEnd is not null)
            {
                DA.SetData(1, Counter);

                MyLoopEnd.MyStop.Restart();
            }

            if (Counter != 0)
            {
                hold = StartData;
            }
            else
            {
                // Clearing here means the next zero-count solve merges into an empty StartData
                // instead of adding to the inputs of this pass.
                StartData.Clear(); // Empty at the START.
            }
        }

        /// <summary>
        /// This component neeeds a loop end, and thus a packet of data going around.
        /// </summary>
        /// <returns></returns>
        private bool FindEnd()
        {
            // Some failures only clear bCheck, so later checks still run and post their messages;
            // others return false at once.
            bool bCheck = true;

            if (base.Params.Output[0].Recipients.Count == 0)
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Must complete loop - outptut loop information must return back to loop for counting (3).");
                return false;
            }

            // We really can't test this component before everything is wired up...
            if (base.Params.Output[0].Recipients[0].Attributes.Parent?.DocObject.ComponentGuid != GuidsBase.Anemone04.ClassicLoopEnd)
            {
                // This also runs when the recipient has no parent, since the null-conditional then
                // gives null, which never equals the loop end GUID.
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Must complete loop - outptut loop information must return back to loop for counting (1).");
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Must complete loop - outptut loop information must return back to loop for counting.");
                bCheck = false;
            }

            if (base.Params.Output[0].Recipients[0].Attributes.Parent != null)
            {
                // The as cast leaves MyLoopEnd null when the parent is some other component type.
                MyLoopEnd = base.Params.Output[0].Recipients[0].Attributes.Parent.DocObject as ClassicLoopEnd;
            }

            if (MyLoopEnd is null)
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Must complete loop - outptut loop information must return back to loop for counting (3).");
                return false;
            }

            // A second recipient on output 0 fails the check without any runtime message.
            if (base.Params.Output[0].Recipients.Count > 1)
            {
                bCheck = false;
            }

            if (base.Params.Output[0].Recipients.Count != 0)
            {
                // Loop end inputs must match this component's outputs one for one; for example, 4
                // outputs here need 4 loop end inputs.
                if (MyLoopEnd.Params.Input.Count != base.Params.Output.Count)
                {
                    base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loop End doesn't have same number of re-entry? parameters as parameters out of Loop Start, you may lose accumulations. Let's fix. Now.");
                    return false;
                }
            }

            return bCheck;
        }

        private void reactionExp(object sender, GH_SolutionExpiredEventArgs e)
        {
            // When input data has changed, we should reset our count
            if (base.Params.Input.Count > 0)
            {
                int n;
                int m;
                n = (base.Params.Input.Count - 1);
                // Any source of input 1 or later outside the Blank phase cancels the reset. Inputs
                // with no sources pass, and the sources of input 0 are not consulted.
                for (m = 1; m <= n; m += 1)
                {
                    int p2;
                    int p;
                    p = (base.Params.Input[m].Sources.Count - 1);
                    for (p2 = 0; p2 <= p; p2 += 1)
                    {
                        if (base.Params.Input[m].Sources[p2].Phase != GH_SolutionPhase.Blank)
                        {
                            return;
                        }
                    }
                }

                // Input 0's stored data is cleared together with the count reset.
                base.Params.Input[0].ClearData();

                Counter = 0;

                Clicked = true;
            }
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input)
            {
                return false;
            }

            // Indices 0 and 1 are fixed, so inserts are allowed only at index 2 or above.
            if (index < 2)
            {
                return false;
            }

            return true;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input)
            {
                return false;
            }

            // Only inputs from index 2 are removable, and only while more than three exist, so
            // removal never takes the input count below three.
            if (!(index > 1 & base.Params.Input.Count > 3))
            {
                return false;
            }

            return true;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // The first object becomes a new output at the same index, keeping input i paired with
            // output i. The second, optional object is returned, and Grasshopper inserts it as the
            // input.
            Param_GenericObject param = new()
            {
                Name = "In " + index,
                NickName = "In " + index,
                Access = GH_ParamAccess.tree
            };
            base.Params.RegisterOutputParam(param, index);
            param = new Param_GenericObject();
            param.Name = "In " + index;
            param.NickName = "In " + index;
            param.Access = GH_ParamAccess.tree;
            param.Optional = true;
            return param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // When input data has changed to certain parameters - we reset our count.
            Counter = 0;       // REMOVING OR ADDING A PARAMETER
            Clicked = true;
            // Removing the output at the removed input's index keeps the later pairs aligned; this
            // method returns true in every case.
            base.Params.UnregisterOutputParameter(base.Params.Output[index]);
            return true;

        }


        public void VariableParameterMaintenance()
        {
            GH_ComponentParamServer input = base.Params;
            // Both nickname passes are given start index 2, the first variable index.
            Naming.FixInputNicknames(ref input, 2);
            input = base.Params;
            Naming.FixOutputNicknames(ref input, 2);
            if (base.Params.Input.Count != base.Params.Output.Count)
            {
                RepairParameterMatching();
            }
        }

        private void RepairParameterMatching()
        {
            // Each call adds or removes one output, then re-runs maintenance, which recurses until
            // the counts match. For example, 5 inputs and 3 outputs add two generic outputs,
            // appended at the end over two rounds.
            if (base.Params.Input.Count != base.Params.Output.Count)
            {
                if (base.Params.Input.Count > base.Params.Output.Count)
                {
                    base.Params.RegisterOutputParam(new Param_GenericObject());
                }
                else
                {
                    base.Params.UnregisterOutputParameter(base.Params.Output[base.Params.Output.Count - 1]);
                }
                VariableParameterMaintenance();
            }
        }
    }
}
