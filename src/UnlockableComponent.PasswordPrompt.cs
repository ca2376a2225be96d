/*
 * Drives the interactive unlock and export of this component. PromptPassword first checks a name
 * and a stored lockout time, picks a default prompt from the pack's password kinds when none is
 * given, then passes the entered password to ApplyLicenseKey. A wrong password raises the
 * MaskedValue counter, and from five failures on it also moves StoredDate into the future. Success
 * resets both, and they persist between calls. OnSaveClick asks for a file path, hands it to
 * ApplyPath and reports the outcome.
 */
using System;
using System.Windows.Forms;
using Grasshopper.Kernel;
using WildBoar;

public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
    internal void PromptPassword(String prompt)
    {
        // When ValidateName returns true for this resolved text, a warning is shown and no
        // password is requested.
        if (ValidateName(Module1.ResolveSearchText<string>(unchecked((3919718594u - 3387672523u ^ 3945948277u) + 790784088u))))
        {
            System.Windows.Forms.MessageBox.Show(Module1.niq<string>(unchecked(433968351u - 2863225216u - 2261819267u + 797711861u)), Module1.nkf<string>(unchecked(1428404424u - 3011269369u - 1298665277u - 3643933606u)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            return;
        }

        // Lockout holds while now is before StoredDate. For example, 90.5 seconds left shows 1 and
        // 30, since TotalMinutes is truncated by the int cast and Seconds is the seconds part.
        if (DateTime.Now < StoredDate)
        {
            TimeSpan remaining = StoredDate - DateTime.Now;
            System.Windows.Forms.MessageBox.Show(string.Format(Module1.GetResultText<string>(3444933133u ^ 2850564028u ^ 1163561018u), (int)remaining.TotalMinutes, remaining.Seconds), Module1.GetLabelText<string>(unchecked(4105935185u - 3560524315u) ^ 2330474385u ^ 3445756815u), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            return;
        }

        // A default prompt is chosen only for a null prompt, and the edit password takes
        // precedence over the compute one. If the pack info can't be read or neither flag is set,
        // the prompt stays null.
        if (prompt == null)
        {
            PackUnlocker.PackInfo info;
            if (PackUnlocker.TryReadPackInfo(packBytes, out info))
            {
                if (info.HasEditPassword)
                {
                    prompt = Module1.GetIdentifierText<string>(2002920243u ^ 4002726640u);
                }
                else if (info.HasComputePassword)
                {
                    prompt = Module1.njp<string>(777344271u ^ 3799187818u);
                }
            }
        }

        String password;
        // Cancelling the dialog returns without counting an attempt or touching the lockout.
        if (!PasswordDialogs.PromptPassword(prompt, out password))
        {
            return;
        }

        PackUnlocker.UnlockResult result = ApplyLicenseKey(password);
        if (result == PackUnlocker.UnlockResult.WrongPassword)
        {
            // Counts wrong passwords since the last success. From the fifth on, every failure sets
            // a fresh lockout whose length GetRetryDelay derives from the count.
            MaskedValue += 1;
            if (MaskedValue >= 5)
            {
                StoredDate = DateTime.Now + GetRetryDelay(MaskedValue);
            }

            // The second format argument changes with the count: counts up to 5 share one text, 6
            // and 7 each get their own, and 8 or more share a last one.
            System.Windows.Forms.MessageBox.Show(string.Format(Module1.ResolveSearchText<string>(unchecked(1087094152u - 2441791877u - 326401140u) ^ 3046120018u), MaskedValue, MaskedValue <= 5 ? Module1.GetLabelTooltip<string>(unchecked((513929805u - 622830716u ^ 397416868u) - 2379245533u)) : MaskedValue == 6 ? Module1.nio<string>(unchecked(2207043568u - 607272037u) ^ 159824926u) : MaskedValue == 7 ? Module1.GetIdentifierText<string>(unchecked(3343652635u - 1766349847u + 3728762905u) ^ 1396760862u ^ 1955108493u ^ 1955108493u) : Module1.nip<string>(unchecked((634041950u ^ 1582046585u ^ 3466006843u) + 1366602706u))), Module1.nii<string>(unchecked((3160380888u + 3708118114u ^ 328758634u) + 4139778408u)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            return;
        }

        // Any other non-Ok result is shown as an error but leaves the counter and lockout
        // unchanged.
        if (result != PackUnlocker.UnlockResult.Ok)
        {
            System.Windows.Forms.MessageBox.Show(Module1.nji<string>(unchecked(4112480096u + 283893793u)), Module1.GetFormatPrefix<string>(2438744660u ^ 1199868121u), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            return;
        }

        // A successful unlock clears the failure count and lifts any lockout.
        MaskedValue = 0;
        StoredDate = DateTime.MinValue;

        String message;
        // Reads unlockTier after ApplyLicenseKey has run, so the message matches the tier just
        // granted.
        if (unlockTier != PackUnlocker.UnlockTier.Edit)
        {
            message = Module1.njs<string>(unchecked(3390933569u + 1320543681u - 3152929227u));
        }
        else
        {
            message = Module1.nie<string>(81909779u ^ 3722850884u ^ 1901118765u);
        }
        System.Windows.Forms.MessageBox.Show(message, Module1.GetUnexpectedCharMessage<string>(unchecked(3216108291u + 380684283u - 64836106u)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);

        // ExpireSolution(true) is called only when isDirty is false. It asks Grasshopper to
        // recompute so the outputs reflect the unlocked state.
        if (!isDirty)
        {
            this.ExpireSolution(true);
        }
    }

    private void OnSaveClick(Object sender, EventArgs e)
    {
        SaveFileDialog dialog = CreateSaveDialog();
        try
        {
            SetDialogTitle(dialog, Module1.njv<string>(2672250608u ^ 1205925823u));
            SetDialogFilter(dialog, Module1.niu<string>(2652342803u ^ 2284615934u ^ 1988649653u ^ 3651572741u ^ 3651572741u));
            SetInitialDirectory(dialog, GetDefaultDirectory());
            // An empty or null nickname falls back to a fixed file name. Otherwise the nickname is
            // joined with a suffix text.
            SetDialogFileName(dialog, IsNullOrEmptyText(GetDocObjectNickName(this)) ? Module1.GetUnknownTokenMessage<string>(unchecked(3970286135u - 1241033519u) ^ 4273926556u) : CombineText(GetDocObjectNickName(this), Module1.niu<string>(unchecked((3456060377u - 2988901324u ^ 739548443u) + 2401950569u))));

            // Any result other than OK aborts before anything is written.
            if (ShowDialogResult(dialog) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The message depends only on the boolean ApplyPath returns for the chosen path.
            if (ApplyPath(this, GetDialogFileName(dialog)))
            {
                ShowMessage(CombineText(Module1.GetResultText<string>(unchecked(4103323300u + 3215041961u)), GetDialogFileName(dialog)), Module1.nit<string>(unchecked(906118700u - 2847323487u)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
            else
            {
                ShowMessage(Module1.njp<string>(unchecked(2089522504u - 2600344581u - 1030823488u)), Module1.nit<string>(unchecked((112386400u ^ 2521432234u) - 3036596660u - 1336837961u ^ 1747168850u ^ 1747168850u)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }
        finally
        {
            // Runs in finally, so the dialog is disposed on the early return and on exceptions
            // too.
            if (dialog != null)
            {
                DisposeObject(dialog);
            }
        }
    }
}
