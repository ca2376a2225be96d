/*
 * Splits an input list into a chosen number of equal consecutive parts, as a Grasshopper
 * component. Registration declares one generic list input, an integer input defaulting to 2, and
 * two tree outputs. SolveInstanceCore reads both inputs and derives the part size by integer
 * division. It puts each full part on its own branch of the first output and any leftover items on
 * the next branch index of the second output. The static helpers pass straight through to the
 * parameter manager and data access calls.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Collections.Generic;
using System.Drawing;
using System;

///<summary>
/// divides a list into a fixed number of equal lists
///</summary>
namespace WildBoar
{
	public class DivideListComponent : WB_Component
	{
		public DivideListComponent()
			: base("定数等分列表", "DivideList", "Divides a list into a fixed number of equal lists", "WildBoar", "List") { }

		///<summary>
		/// register input method
		///</summary>
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			AddGenericInput(pManager, @"source",
				@"source",
				@"List",
				GH_ParamAccess.list
			);
			// SolveInstanceCore reads this value into divCount and uses it as the number of parts.
			AddIntegerInput(pManager, @"length",
				@"length",
				@"Length of each list",
				GH_ParamAccess.item,
				2
			);
		}
		///<summary>
		/// register output method
		///</summary>
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			AddGenericOutput(pManager, @"long",
				@"long",
				@"List with the specified length",
				GH_ParamAccess.tree
			);
			// This output gets data only when the items do not divide evenly; otherwise it is left
			// unset.
			AddGenericOutput(pManager, @"short",
				@"short",
				@"The list whose data is insufficient",
				GH_ParamAccess.tree
			);
		}
		///<summary>
		/// solve method
		///</summary>
		protected override void SolveInstanceCore(IGH_DataAccess DA)
		{
			List<IGH_Goo> list = new List<IGH_Goo> { };
			int divCount = 0, unitLen, surplus;
			GH_Structure<IGH_Goo> longTree, shortTree;

			//Data collection
			if (!DA.GetDataList(0, list)) return;
			if (!DA.GetData(1, ref divCount)) return;

			// A zero or negative count returns before the division, so there is no divide by zero
			// and both outputs stay unset.
			if (divCount < 1) return;

			//calculation
			unitLen = list.Count / divCount;
			// Example: 7 items split into 3 parts gives unitLen 2 and surplus 1.
			surplus = list.Count % divCount;

			// When there are more parts than items, such as 2 items into 3 parts, unitLen is 0;
			// returning here also keeps the loop below from stepping by zero forever.
			if (unitLen < 1) return;

			//Register the equal parts as the long list
			longTree = new GH_Structure<IGH_Goo> { };
			int branch = 0;
			// The loop stops before the surplus so every GetRange takes a full unitLen; with 7
			// items and 3 parts, i runs 0, 2, 4 and fills branches {0}, {1}, {2}.
			for (int i = 0; i < list.Count - surplus; i += unitLen)
				longTree.AppendRange(
					list.GetRange(i, unitLen),
					MakePath(branch++)
				);
			SetTree(DA, 0, longTree);

			//Process only if necessary
			if (surplus <= 0) return;

			//Excess is registered as a shortlist
			shortTree = new GH_Structure<IGH_Goo> { };
			// The leftover items go on the branch after the last long branch, {3} in the example,
			// so the paths in the two outputs never overlap.
			shortTree.AppendRange(
				list.GetRange(list.Count - surplus, surplus),
				MakePath(branch)
			);
			SetTree(DA, 1, shortTree);

			return;
		}
		
		///<summary>
		/// Icon
		///</summary>
		protected override System.Drawing.Bitmap Icon
		{
			get { return Properties.Resources.定数等分列表; }
		}

		///<summary>
		///Component ID
		///</summary>
		public override Guid ComponentGuid
		{
			// Grasshopper identifies this component type in saved files by this fixed value, so it
			// must stay unchanged.
			get { return new Guid(@"244f7a99-97c6-472d-8da6-8e1567b0ecac"); }
		}

		internal static int AddGenericInput(GH_InputParamManager manager, string name, string nickname, string description, GH_ParamAccess access)
		{
			return manager.AddGenericParameter(name, nickname, description, access);
		}

		internal static int AddIntegerInput(GH_InputParamManager manager, string name, string nickname, string description, GH_ParamAccess access, int defaultValue)
		{
			return manager.AddIntegerParameter(name, nickname, description, access, defaultValue);
		}

		internal static int AddGenericOutput(GH_OutputParamManager manager, string name, string nickname, string description, GH_ParamAccess access)
		{
			return manager.AddGenericParameter(name, nickname, description, access);
		}

		/// <summary>
		/// Builds a one-level path such as {3}.
		/// </summary>
		internal static GH_Path MakePath(int index)
		{
			return new GH_Path(index);
		}

		internal static bool SetTree(IGH_DataAccess access, int index, IGH_Structure tree)
		{
			return access.SetDataTree(index, tree);
		}
	}
}
