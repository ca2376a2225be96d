/*
 * Runs a feedback loop for Grasshopper by copying the whole document and solving the copy pass by
 * pass, then writes the final or recorded data to its single output. SolveInstance first uses
 * FindStart to locate the LoopStart wired to the link input. It then duplicates the document and
 * marks the copied LoopEnd with Incept, so that when the copy solves, that copy only gathers its
 * data inputs. Each pass sets the copied LoopStart's Counter, expires it, and collects the copied
 * end's data, which is fed back into the start for the next pass. The variable-parameter methods
 * keep two fixed inputs plus one data input for each output.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;
using Anemone.GuidsBase;
using Anemone.My.Resources;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
namespace Anemone
{
	public class LoopEnd : GH_Component, IGH_VariableParameterComponent
	{
		/// <summary>
		/// Time limit in milliseconds for the whole loop; 0 means no limit.
		/// </summary>
		private long TimeOutVal;

		/// <summary>
		/// Set only on the LoopEnd inside a duplicated document, so that its next solve merely
		/// gathers its inputs instead of starting another nested loop.
		/// </summary>
		internal bool Incept;

		private GH_Structure<IGH_Goo> LoopData;

		private GH_Structure<IGH_Goo> RecordedData;

		private bool RecordData;

		/// <summary>
		/// Measures elapsed time from the start of a loop run so that it can be compared against
		/// TimeOutVal.
		/// </summary>
		private Stopwatch SafeStop = new Stopwatch();

		private LoopStart MyLoopStart;

		public LoopEnd()
			: base("Speedy Loop End", "Loop End", "Runs the loop from its Speedy Loop Start on a copy of the document and outputs the final or the recorded data.", "Anemone", "Anemone Loops")
		{
			LoopData = new GH_Structure<IGH_Goo>();
			RecordedData = new GH_Structure<IGH_Goo>();
		}

		public override Guid ComponentGuid => Anemone04.SpeedyLoopEnd;

		protected override System.Drawing.Bitmap Internal_Icon_24x24
		{
			get
			{
				return Resources.Loop_End_Fast;
			}
		}

		internal LoopStart LoopStart
		{
			get
			{
				return MyLoopStart;
			}
			set
			{
				MyLoopStart = value;
			}
		}

		public override void CreateAttributes()
		{
			base.m_attributes = new LoopEndAttributes(this);
		}

		protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
		{
			base.AppendAdditionalComponentMenuItems(menu);
			// The entered value becomes the timeout once it has been parsed by TimeTextChange.
			ToolStripMenuItem toolStripMenuItem = GH_DocumentObject.Menu_AppendItem(menu, "力\n　Terminate After x Milliseconds", null, Resources.stop20x20morph);
			GH_DocumentObject.Menu_AppendItem(toolStripMenuItem.DropDown, "力\n　Terminate After x Milliseconds", null, false, false);
			GH_DocumentObject.Menu_AppendTextItem(toolStripMenuItem.DropDown, Conversions.ToString(TimeOutVal), new GH_MenuTextBox.KeyDownEventHandler(TimeKeyDown), new GH_MenuTextBox.TextChangedEventHandler(TimeTextChange), true);
			GH_DocumentObject.Menu_AppendSeparator(menu);
			GH_DocumentObject.Menu_AppendItem(menu, "☰　Record Data", delegate
			{
				RecordSwitch();
			}, true, this.RecordData);
		}

		private void TimeKeyDown(object sender, KeyEventArgs e)
		{
			// Every key is suppressed except the top-row digits, the keypad digits and Backspace,
			// so the box can only hold a non-negative whole number or be empty.
			bool flag = true;
			if (e.KeyData >= Keys.D0 && e.KeyData <= Keys.D9)
			{
				flag = false;
			}
			if (e.KeyData >= Keys.NumPad0 && e.KeyData <= Keys.NumPad9)
			{
				flag = false;
			}
			if (e.KeyData == Keys.Back)
			{
				flag = false;
			}
			e.SuppressKeyPress = flag;
		}

		private void TimeTextChange(GH_MenuTextBox sender, string text)
		{
			long num = 0L;
			// Text that does not parse, such as an emptied box, resets the timeout to 0, which
			// turns the time limit off.
			if (!long.TryParse(text, out num))
			{
				TimeOutVal = 0L;
			}
			else
			{
				TimeOutVal = num;
			}
		}

		public override bool Write(GH_IO.Serialization.GH_IWriter writer)
		{
			writer.SetBoolean("力\nRecord", this.RecordData);
			writer.SetInt64("力\nTimeOut", TimeOutVal);
			return base.Write(writer);
		}

		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			// The keys must match the ones in Write; UpdateMessage restores the record marker
			// after loading.
			this.RecordData = reader.GetBoolean("力\nRecord");
			TimeOutVal = reader.GetInt64("力\nTimeOut");
			UpdateMessage();
			return base.Read(reader);
		}

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddParameter(new LinkParameter());
			// Inputs 0 and 1 are fixed; all data inputs start at index 2, which is why the
			// parameter methods below offset by 2.
			pManager.AddBooleanParameter("r_Redo", "r_Redo", "r_Redo", GH_ParamAccess.item, false);
			// The link carries no data, so it is optional like the stop flag.
			base.Params.Input[0].Optional = true;
			base.Params.Input[1].Optional = true;
			pManager.AddGenericParameter("q_LoopData", "q_LoopData", "q_LoopData", GH_ParamAccess.tree);
		}

		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("6_Data", "6_Data", "6_Data", GH_ParamAccess.tree);
		}

		private void RecordSwitch()
		{
			this.RecordData = !this.RecordData;
			if (this.LoopStart != null)
			{
				// Expiring the linked start triggers a new solve downstream, and that includes
				// this component through its link input, so the loop reruns in the new mode.
				this.LoopStart.ExpireSolution(true);
			}
			UpdateMessage();
		}

		private void UpdateMessage()
		{
			if (RecordData)
			{
				Message = "…";
			}
			else
			{
				Message = "";
			}
			OnDisplayExpired(true);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			GH_Document document = null;
			LoopStart loopStart = null;
			LoopEnd loopEnd = null;
			bool exit = false;
			if (!FindStart())
			{
				return;
			}
			LoopData.Clear();
			// This branch runs only on the copied LoopEnd: it clears its flag, gathers the data
			// inputs into LoopData and returns to the loop driver below.
			if (Incept)
			{
				Incept = false;
				DataManagement.MergeInputData(ref LoopData, ref DA, 2, this);
				return;
			}
			SafeStop.Restart();
			// All passes run on a duplicate, so nothing in the live document changes; the copies
			// are then found again by their instance GUIDs.
			document = GH_Document.DuplicateDocument(OnPingDocument());
			loopEnd = (LoopEnd)document.FindObject(InstanceGuid, false);
			loopStart = (LoopStart)document.FindObject(MyLoopStart.InstanceGuid, false);
			loopStart.NumOfLoop = MyLoopStart.NumOfLoop;
			loopStart.LoopData = this.LoopStart.LoopData.Duplicate();
			loopStart.CalledByLoopEnd = true;
			loopEnd.Incept = true;
			// The parameters are removed from the highest index down so that the remaining indices
			// stay valid while the list shrinks.
			for (int i = loopStart.Params.Input.Count - 1; i >= 0; i--)
			{
				loopStart.Params.UnregisterInputParameter(loopStart.Params.Input[i], true);
			}
			for (int i = loopEnd.Params.Output.Count - 1; i >= 0; i--)
			{
				loopEnd.Params.UnregisterOutputParameter(loopEnd.Params.Output[i], true);
			}
			RecordedData.Clear();
			int numOfLoop = loopStart.NumOfLoop;
			int counter = 0;
			while (true)
			{
				loopStart.Counter = counter;
				loopStart.ExpireSolution(false);
				loopEnd.CollectData();
				loopEnd.LoopData.Clear();
				// Data is merged from input index 2 on, leaving out the link and the r_Redo flag.
				DataManagement.MergeInputData(ref loopEnd.LoopData, 2, loopEnd);
				if (RecordData)
				{
					DataManagement.RecordData(ref loopEnd.LoopData, ref RecordedData, counter);
				}
				exit = false;
				// Only the first boolean on r_Redo matters; if it is missing or null, the loop
				// keeps going.
				GH_Structure<GH_Boolean> exitData = (GH_Structure<GH_Boolean>)loopEnd.Params.Input[1].VolatileData;
				if (exitData != null && exitData.DataCount > 0)
				{
					GH_Boolean exitValue = exitData.get_DataList(0)[0];
					if (exitValue != null)
					{
						exit = exitValue.Value;
					}
				}
				counter++;
				// The count is checked after the increment, so NumOfLoop 3 runs passes with
				// counter 0, 1, 2 and 3, four in all.
				if (exit || counter > numOfLoop)
				{
					break;
				}
				// The timeout is tested only after a full pass and after the exit test, so every
				// pass that starts also finishes.
				if (TimeOutVal != 0L && SafeStop.ElapsedMilliseconds > TimeOutVal)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "does not repeat");
					break;
				}
				loopStart.LoopData.Clear();
				// The end's result becomes the start's data for the next pass, which is what
				// closes the loop.
				loopStart.LoopData = loopEnd.LoopData.Duplicate();
			}
			// The result is copied out before the duplicate document is disposed.
			LoopData = loopEnd.LoopData.Duplicate();
			document.Dispose();
			SafeStop.Stop();
			if (RecordData)
			{
				DataManagement.DispatchInputData(ref RecordedData, ref DA, 0);
			}
			else
			{
				DataManagement.DispatchInputData(ref LoopData, ref DA, 0);
			}
		}

		private bool FindStart()
		{
			bool result = true;
			Guid b = Anemone04.SpeedyLoopStart;
			// Input 0 is the link, which must come from exactly one source.
			if (base.Params.Input[0].SourceCount == 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input needs to be connected to a LoopEnd");
				return false;
			}
			if (base.Params.Input[0].SourceCount != 1)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Exactly one LoopStart component must be connected as input to the Loop Stop component to use this component..");
				return false;
			}
			// The source is a parameter, so its parent's document object is the component that
			// owns it, and that object must have the speedy LoopStart GUID.
			IGH_Attributes parent = base.Params.Input[0].Sources[0].Attributes.Parent;
			IGH_DocumentObject attributes = (parent == null) ? null : parent.DocObject;
			if (attributes != null && attributes.ComponentGuid == b)
			{
				MyLoopStart = attributes as LoopStart;
			}
			else
			{
				MyLoopStart = null;
			}
			if (MyLoopStart == null)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The matching LoopStart component couldn't be found");
				result = false;
			}
			else if (MyLoopStart.Params.Output.Count != base.Params.Input.Count)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input and output lists are in conflict. Input isn't referencing correct LoopStart");
				result = false;
			}
			return result;
		}

		public bool CanInsertParameter(GH_ParameterSide side, int index)
		{
			if (side != GH_ParameterSide.Input)
			{
				return false;
			}
			if (index > 1)
			{
				return true;
			}
			return false;
		}

		public bool CanRemoveParameter(GH_ParameterSide side, int index)
		{
			if (side != GH_ParameterSide.Input)
			{
				return false;
			}
			// Inputs 0 and 1 and the last data input cannot be removed, so at least three inputs
			// always remain.
			if (index <= 1 || base.Params.Input.Count <= 3)
			{
				return false;
			}
			return true;
		}

		public IGH_Param CreateParameter(GH_ParameterSide side, int index)
		{
			Param_GenericObject param_GenericObject = new Param_GenericObject();
			param_GenericObject.NickName = "_";
			param_GenericObject.Name = "_";
			param_GenericObject.Access = GH_ParamAccess.tree;
			// Each new data input gets a matching output two positions lower, which keeps outputs
			// + 2 equal to inputs.
			base.Params.RegisterOutputParam(param_GenericObject, index - 2);
			Param_GenericObject param_GenericObject2 = new Param_GenericObject();
			param_GenericObject2.NickName = "r";
			param_GenericObject2.Name = "qData";
			param_GenericObject2.Access = GH_ParamAccess.tree;
			return param_GenericObject2;
		}

		public bool DestroyParameter(GH_ParameterSide side, int index)
		{
			base.Params.UnregisterOutputParameter(base.Params.Output[index - 2]);
			return true;
		}

		public void VariableParameterMaintenance()
		{
			GH_ComponentParamServer val = base.Params;
			Naming.FixInputNicknames(ref val, 2);
			Naming.FixOutputNicknames(ref val, 0);
			// Example: with 5 inputs and 1 output, RepairParameterMatching adds one output and
			// then recurses through this method until there are 3 outputs.
			if (base.Params.Output.Count + 2 != base.Params.Input.Count)
			{
				RepairParameterMatching();
			}
		}

		private void RepairParameterMatching()
		{
			// Each call adds or removes one output at the end and then calls
			// VariableParameterMaintenance again, which repeats until the counts agree.
			if (base.Params.Output.Count + 2 == base.Params.Input.Count)
			{
				return;
			}
			if (base.Params.Output.Count + 2 < base.Params.Input.Count)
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
