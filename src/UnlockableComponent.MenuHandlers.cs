/*
 * Click handlers for the component's reset, flush, pack, finish and unlock commands. Pack and
 * unlock stop with a message box when the document field is null, and unlock also stops when
 * GetFlag is false. Each then builds or transforms the package bytes and assigns packBytes only
 * once every step returns non-null data. PrepareState and FinishState bracket the work.
 */
using System;
using System.Windows.Forms;
using Grasshopper.Kernel;

public partial class UnlockableComponent : WildBoar.WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
	private void OnResetClicked(object a, EventArgs b)
	{
		// When GetFlag is false, the user is told to save the document and nothing is reset.
		if (GetFlag(this))
		{
			ResetState(this);
		}
		else
		{
			ShowMessage("Please save the document to use this function.", "Can't Change Reference Document Path",
				MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
	}

	private void OnFlushClicked(object a, EventArgs b)
	{
		FlushPending(this);
	}

	private void OnPackClicked(object a, EventArgs b)
	{
		PackUnlocker.PackInfo info = default;
		string firstPath = null, secondPath = null;

		// Packing is refused only when an existing package parses and reports itself as not
		// encrypted; a null or unreadable packBytes lets packing go ahead.
		bool isPlain = packBytes != null && ReadPackInfo(packBytes, ref info) && !info.IsEncrypted;
		if (isPlain)
		{
			ShowMessage(Module1.njp<string>(unchecked((566913614u + 3738180158u ^ 344222884u) + 2710739265u)),
				Module1.GetUnknownTokenMessage<string>(3989478380u ^ 4153184436u),
				MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return;
		}

		// PrepareState runs before the document check, so it also runs when packing is then
		// abandoned.
		PrepareState(this);

		if ((object)document == null)
		{
			ShowMessage(Module1.ResolveLabel<string>(3749119225u ^ 3546565719u),
				Module1.nkd<string>(1282457321u),
				MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return;
		}

		// Each step below returns without a message of its own here, and packBytes stays as it was until
		// all of them succeed.
		if (!TryGetPaths(ref firstPath, ref secondPath))
			return;

		byte[] chunk = BuildChunkBytes();
		if (chunk == null)
			return;

		// The package combines the built chunk with both paths from TryGetPaths.
		byte[] package = BuildPackage(chunk, firstPath, secondPath);
		if (package == null)
			return;

		packBytes = package;
		// PrepareState runs again so it sees the newly stored package.
		PrepareState(this);
	}

	private void OnFinishClicked(object a, EventArgs b)
	{
		FinishState(this);
		ShowMessage(Module1.njo<string>(unchecked(60233302u - 3108668895u) ^ 2304160481u ^ 3335619659u),
			Module1.GetUnexpectedCharMessage<string>(3531956468u),
			MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	}

	private void OnUnlockClicked(object a, EventArgs b)
	{
		string cPass = null, cPass2 = null;

		if ((object)document == null)
		{
			ShowMessage(Module1.nip<string>(3092346010u ^ 3809194549u),
				Module1.nji<string>(3910702810u ^ 3050211229u ^ 3793632377u ^ 2169203976u),
				MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return;
		}

		if (!GetFlag(this))
		{
			ShowMessage(Module1.njj<string>(3320521174u),
				Module1.GetInputTooltip<string>(96033754u ^ 648542513u),
				MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return;
		}

		if (!TryGetNames(false, ref cPass, ref cPass2))
			return;

		// An empty or null first name ends the unlock silently, before any state change.
		if (IsNullOrEmptyText(cPass))
			return;

		PrepareState(this);
		byte[] newData = TransformWithKeys(nativeHandle, packBytes, cPass, null);
		// FinishState runs whether or not the transform succeeded, closing the PrepareState
		// bracket.
		FinishState(this);

		if (newData == null)
		{
			ShowMessage(Module1.nip<string>(727660465u ^ 837749098u),
				Module1.ResolveSnippetText<string>(3711845033u),
				MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}

		// packBytes is replaced only after a successful transform; on failure the old package is kept.
		packBytes = newData;
		IsUnlockValid(this);
	}
}
