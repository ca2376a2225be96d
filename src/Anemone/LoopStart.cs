/*
 * Starts a Grasshopper loop. Each solve first checks that the Link output feeds exactly one Speedy
 * Loop End whose input count equals this component's output count. When CalledByLoopEnd is false,
 * it reads the loop count N and copies the inputs from index 1 onward into LoopData. It then sends
 * LoopData to the outputs from index 2 onward and outputs Counter. The variable-parameter members
 * keep input i paired with output i+1, because output 0 is Link.
 */
using System;
using System.Drawing;
using Anemone.My.Resources;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Anemone;

public class LoopStart : GH_Component, IGH_VariableParameterComponent
{
	/// <summary>
	/// While false, SolveInstance reloads N and LoopData from the inputs; while true, it re-emits
	/// the stored LoopData without reading inputs.
	/// </summary>
	internal bool CalledByLoopEnd = false;

	private LoopEnd MyLoopEnd;

	internal double InceptValue;

	internal int NumOfLoop;

	/// <summary>
	/// Holds the loop state that is sent to the outputs from index 2 onward on every solve.
	/// </summary>
	internal GH_Structure<IGH_Goo> LoopData;

	internal int Counter;

	public LoopStart()
		: base("Speedy Loop Start", "Loop Start", "Starts a loop that its Speedy Loop End runs on a copy of the document.", "Anemone", "Anemone Loops")
	{
		LoopData = new GH_Structure<IGH_Goo>();
	}

	public override Guid ComponentGuid => GuidsBase.Anemone04.SpeedyLoopStart;

	protected override Bitmap Internal_Icon_24x24 => Resources.Loop_Start_Fast;

	public override void CreateAttributes()
	{
		m_attributes = new LoopStartAttributes(this);
	}

	protected override void RegisterInputParams(GH_InputParamManager pManager)
	{
		pManager.AddIntegerParameter("Loop Number", "N", "Number of loop", GH_ParamAccess.item, 0);
		pManager.AddGenericParameter("All Inputs", "All", "All of the output of the Compound", GH_ParamAccess.list);
		// At least one data input is kept; CanRemoveParameter refuses to drop below two inputs.
		Params.Input[1].Optional = true;
	}

	protected override void RegisterOutputParams(GH_OutputParamManager pManager)
	{
		pManager.AddParameter(new LinkParameter(), "Link", "Link", "Pass to ReferInput to execute loop simutaneously", GH_ParamAccess.item);

		pManager.AddIntegerParameter("Current Loop", "n", "Index of current loop", GH_ParamAccess.item);

		pManager.AddGenericParameter("All Outputs", "All outputs", "", GH_ParamAccess.list);
	}

	public override void AddedToDocument(GH_Document document)
	{
		base.AddedToDocument(document);
	}

	protected override void SolveInstance(IGH_DataAccess DA)
	{
		// If FindEnd fails, the method returns before writing any output.
		if (!FindEnd())
		{
			return;
		}

		if (!CalledByLoopEnd)
		{
			if (!DA.GetData(0, ref NumOfLoop))
			{
				return;
			}

			// The clear is needed so that data from an earlier solve is not merged together with
			// the new inputs.
			LoopData.Clear();
			DataManagement.MergeInputData(ref LoopData, ref DA, 1, this);
			CalledByLoopEnd = false;
		}

		checked
		{
			DataManagement.DispatchInputData(ref LoopData, ref DA, 2);
			DA.SetData(1, Counter);
		}
	}

	/// <summary>
	/// Returns true only if Link has exactly one recipient, that recipient belongs to a LoopEnd,
	/// and that LoopEnd has as many inputs as this component has outputs; each failing check sets
	/// flag to false.
	/// </summary>
	private bool FindEnd()
	{
		bool flag = true;
		checked
		{
			if (Params.Output[0].Recipients.Count == 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No recipient is detected, unable to cast loop");
				flag = false;
			}
			else if (Params.Output[0].Recipients.Count > 1)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "More than one recipient are detected, unable to cast loop as prefect");
				flag = false;
			}
			else
			{
				if (Params.Output[0].Recipients[0].Attributes.Parent != null)
				{
					if (Params.Output[0].Recipients[0].Attributes.Parent.DocObject.ComponentGuid != GuidsBase.Anemone04.SpeedyLoopEnd)
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "LoopEnd only supports SpeedyLoopEnd, not native LoopEnd");
						flag = false;
					}
					// The cast gives null when the parent is not a LoopEnd, and the null check
					// below then reports the missing LoopEnd.
					MyLoopEnd = Params.Output[0].Recipients[0].Attributes.Parent.DocObject as LoopEnd;
				}

				if (MyLoopEnd != null)
				{
					if (MyLoopEnd.Params.Input.Count != Params.Output.Count)
					{
						flag = false;
					}
				}
				else
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No LoopEnd is detected, unable to cast loop as prefect");
					flag = false;
				}
			}
		}

		return flag;
	}

	public bool CanInsertParameter(GH_ParameterSide side, int index)
	{
		return side == GH_ParameterSide.Input && index >= 1;
	}

	public bool CanRemoveParameter(GH_ParameterSide side, int index)
	{
		// With inputs N and All, the count is 2, so All cannot be removed.
		return side == GH_ParameterSide.Input && index > 0 && Params.Input.Count > 2;
	}

	public IGH_Param CreateParameter(GH_ParameterSide side, int index)
	{
		checked
		{
			Param_GenericObject param_GenericObject = new()
			{
				Name = "Out",
				NickName = "Out",
				Access = GH_ParamAccess.list
			};
			// Example: inserting input 2 registers a matching output at index 3.
			Params.RegisterOutputParam(param_GenericObject, index + 1);
			Param_GenericObject param_GenericObject2 = new()
			{
				Name = "Out",
				NickName = "Out",
				Access = GH_ParamAccess.list,
				Optional = true
			};
			return param_GenericObject2;
		}
	}

	public bool DestroyParameter(GH_ParameterSide side, int index)
	{
		checked
		{
			// Removes the output paired with the removed input, using the same +1 offset.
			Params.UnregisterOutputParameter(Params.Output[index + 1]);
			return true;
		}
	}

	public void VariableParameterMaintenance()
	{
		checked
		{
			GH_ComponentParamServer @params = Params;
			Naming.FixInputNicknames(ref @params, 1);
			@params = Params;
			Naming.FixOutputNicknames(ref @params, 2);
			// Inputs N and All pair with outputs Link, n and All outputs, so the output count must
			// be one more than the input count.
			if (Params.Output.Count != Params.Input.Count + 1)
			{
				RepairParameterMatching();
			}
		}
	}

	private void RepairParameterMatching()
	{
		checked
		{
			while (Params.Output.Count != Params.Input.Count + 1)
			{
				if (Params.Output.Count >= Params.Input.Count + 1)
				{
					// Extra outputs are removed from the end until the counts match; missing
					// outputs are added as generic parameters.
					Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
				}
				else
				{
					Params.RegisterOutputParam(new Param_GenericObject());
				}
			}

			// This call runs again after the counts match, so its nickname fix covers the changed
			// outputs without starting another repair.
			VariableParameterMaintenance();
		}
	}
}
