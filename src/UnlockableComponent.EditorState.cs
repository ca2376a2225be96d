/*
 * Switches the component's stored pack between a locked and a plain form in response to a toggle,
 * and refreshes editor text from two state checks. When packBytes reads as an unencrypted pack, it
 * is wrapped into a new package with a name and key. Otherwise it is transformed back using the
 * native handle. Both successful paths replace packBytes and expire the component's solution.
 * Failures show a message and leave packBytes as it was.
 */
using System;
using System.Windows.Forms;
using Grasshopper.Kernel;
using WildBoar;

public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
	private void OnToggleLockClicked(object sender, EventArgs args)
	{
		PackUnlocker.PackInfo info = default(PackUnlocker.PackInfo);
		string unlockName = null;
		string unlockKey = null;
		string lockName = null;
		string lockKey = null;

		// A null pack, one that cannot be read, or an encrypted one is not plain, so it takes the
		// unlock path.
		bool isPlain = packBytes != null && ReadPackInfo(packBytes, ref info) && !info.IsEncrypted;
		if (!isPlain)
		{
			// Unlocking needs the native handle; without one, an error is shown and nothing
			// changes.
			if (nativeHandle == IntPtr.Zero)
			{
				unchecked
				{
					ShowMessage(Module1.njj<string>(839679959u + 950969600u), Module1.ResolveSeparatorTip<string>(3571085568u + 1484109398u), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				return;
			}
			// A false result from TryGetNames ends the toggle with no message.
			if (!TryGetNames(false, ref unlockName, ref unlockKey))
			{
				return;
			}
			byte[] unlocked = TransformWithKeys(nativeHandle, packBytes, unlockName, unlockKey);
			if (unlocked == null)
			{
				ShowMessage(Module1.GetInputTooltip<string>(1398054747u ^ 408709066u), Module1.njf<string>(unchecked((1137518794u ^ 3261706280u) - 4199159033u) ^ 2437161291u ^ 1461210024u ^ 1461210024u), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			packBytes = unlocked;
			ExpireDocObjectSolution(this, true);
			ShowMessage(Module1.ResolveSnippetText<string>(unchecked(1363303058u + 3792437164u + 1417178959u)), Module1.nkk<string>(1577131026u ^ 1064768195u ^ 3480823647u), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return;
		}

		if (!TryGetNames(true, ref lockName, ref lockKey))
		{
			return;
		}
		byte[] chunk = BuildChunkBytes();
		if (chunk == null)
		{
			unchecked
			{
				ShowMessage(Module1.njq<string>(3230057889u + 162414046u), Module1.nij<string>(280152076u - 584299311u - 1126085856u ^ 322980511u ^ 322980511u), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return;
		}
		byte[] package = BuildPackage(chunk, lockName, lockKey);
		if (package == null)
		{
			unchecked
			{
				ShowMessage(Module1.niu<string>(2638820924u - 1705221146u), Module1.nkd<string>(3772231204u + 1383490139u ^ 2134814358u), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return;
		}
		// The old bytes are kept so that the new package can be rolled back if applying the key
		// fails.
		byte[] previous = packBytes;
		packBytes = package;
		// When lockKey counts as empty text, the name is applied as the key instead.
		string key = IsNullOrEmptyText(lockKey) ? lockName : lockKey;
		// A non-zero result from ApplyUnlockKey counts as failure and restores the previous bytes.
		if (key != null && (int)ApplyUnlockKey(this, key) != 0)
		{
			packBytes = previous;
			ShowMessage(Module1.GetUnexpectedCharMessage<string>(4067526363u ^ 1012147980u ^ 4034442904u ^ 4034442904u), Module1.nkf<string>(3530785994u ^ 2843661862u), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return;
		}
		ExpireDocObjectSolution(this, true);
		unchecked
		{
			ShowMessage(Module1.nkf<string>((3592556627u + 732257141u ^ 401850069u) - 4091729362u), Module1.nie<string>(1002962992u + 1333321077u), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
	}

	/// <summary>
	/// Passes text to ExecuteWithText when either state check holds and null otherwise, then
	/// flushes pending work.
	/// </summary>
	internal void RefreshEditorState()
	{
		if (GetWwdState(this) || GetFlag(this))
		{
			ExecuteWithText(this, Module1.ResolveSnippetText<string>(unchecked((2249627304u + 3840926555u ^ 1676382822u) + 841289627u) ^ 2135853652u ^ 2135853652u));
		}
		else
		{
			ExecuteWithText(this, null);
		}
		FlushPending(this);
	}
}
