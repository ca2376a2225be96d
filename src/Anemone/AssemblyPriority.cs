/*
 * Sets a category icon and default aliases for seven loop components when Grasshopper loads the
 * assembly. PriorityLoad first attaches a bitmap to a category, then takes the component server
 * and, for each component id in GuidsBase.Anemone04, sets an alias only where none exists, so
 * aliases already assigned are kept. Both return paths give Proceed, so loading continues either
 * way.
 */
namespace Anemone
{
	public class AssemblyPriority : global::Grasshopper.Kernel.GH_AssemblyPriority
	{
		public override global::Grasshopper.Kernel.GH_LoadingInstruction PriorityLoad()
		{
			// The category name is resolved through Module1 at run time, and the icon is the
			// IkoBitmap16 resource.
			global::Grasshopper.Instances.ComponentServer.AddCategoryIcon(Module1.njy<string>(unchecked(4034135504u + 3785157443u) ^ 369142883u ^ 369142883u), global::Anemone.My.Resources.Resources.IkoBitmap16);
			global::Grasshopper.Kernel.GH_ComponentServer server = global::Grasshopper.Instances.ComponentServer;
			// With no server there is nothing to alias, so loading proceeds without setting any
			// alias.
			if (server == null)
			{
				return global::Grasshopper.Kernel.GH_LoadingInstruction.Proceed;
			}
			// An existing non-empty alias for this id is left in place; only a null or empty one
			// gets the default text resolved through Module1. The same pattern repeats for each id
			// below.
			if (string.IsNullOrEmpty(server.GetAlias(global::Anemone.GuidsBase.Anemone04.ClassicLoopStart)))
			{
				server.SetAlias(Module1.njz<string>(unchecked(3428015238u + 3768778513u + 4099381463u) ^ 1688511203u ^ 1688511203u), global::Anemone.GuidsBase.Anemone04.ClassicLoopStart);
			}
			if (string.IsNullOrEmpty(server.GetAlias(global::Anemone.GuidsBase.Anemone04.ClassicLoopEnd)))
			{
				server.SetAlias(Module1.ResolveAccessibleName<string>(unchecked(1334113389u - 931837479u - 1414052659u + 2033200163u)), global::Anemone.GuidsBase.Anemone04.ClassicLoopEnd);
			}
			if (string.IsNullOrEmpty(server.GetAlias(global::Anemone.GuidsBase.Anemone04.SpeedyLoopStart)))
			{
				server.SetAlias(Module1.nih<string>(unchecked((353819347u ^ 507355015u) + 2741814350u)), global::Anemone.GuidsBase.Anemone04.SpeedyLoopStart);
			}
			if (string.IsNullOrEmpty(server.GetAlias(global::Anemone.GuidsBase.Anemone04.SpeedyLoopEnd)))
			{
				server.SetAlias(Module1.nif<string>(unchecked(1170346164u + 1671163937u - 892173290u)), global::Anemone.GuidsBase.Anemone04.SpeedyLoopEnd);
			}
			if (string.IsNullOrEmpty(server.GetAlias(global::Anemone.GuidsBase.Anemone04.OutOfCoreLoop)))
			{
				server.SetAlias(Module1.ResolveLogPrefix<string>(unchecked((4019488698u ^ 12412178u) - 1692419919u + 2769131745u)), global::Anemone.GuidsBase.Anemone04.OutOfCoreLoop);
			}
			if (string.IsNullOrEmpty(server.GetAlias(global::Anemone.GuidsBase.Anemone04.OutOfCoreInput)))
			{
				server.SetAlias(Module1.GetResultText<string>(2023502159u ^ 1975045011u ^ 1804679530u), global::Anemone.GuidsBase.Anemone04.OutOfCoreInput);
			}
			if (string.IsNullOrEmpty(server.GetAlias(global::Anemone.GuidsBase.Anemone04.OutOfCoreOutput)))
			{
				server.SetAlias(Module1.ResolveSeparatorText<string>(unchecked(1915589927u - 1598520500u)), global::Anemone.GuidsBase.Anemone04.OutOfCoreOutput);
			}
			// Proceed is returned whether or not any alias was set.
			return global::Grasshopper.Kernel.GH_LoadingInstruction.Proceed;
		}
	}
}
