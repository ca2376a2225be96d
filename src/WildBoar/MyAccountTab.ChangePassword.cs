/*
 * Handles the account tab's password change and reports download progress on the same control.
 * OnChangePassword checks the three password boxes locally, then the current session, then
 * password strength, before calling AuthClient2.ChangePasswordAsync. The _busyPwd flag and the
 * disabled button stop overlapping requests, and the finally block always resets both.
 * ProgressUpdater holds byte counts and a rate, and pushes them into the tab's progress bar and
 * speed label.
 */
using System;
using System.Windows.Forms;
using WildBoarEx.Runtime;

namespace WildBoar
{
    public partial class MyAccountTab : UserControl, IManagerTab
    {
        private async void OnChangePassword(object sender, EventArgs e)
        {
            // This guard sits outside the try, so a second click returns without running the
            // finally block. That keeps it from clearing the flag the first, still-running request
            // set.
            if (this._busyPwd)
            {
                return;
            }
            try
            {
                // The inputs are trimmed, so leading and trailing spaces are never part of the
                // password that is compared or sent.
                string text = this._oldPwd.Text.Trim();
                string text2 = this._newPwd.Text.Trim();
                string text3 = this._newPwd2.Text.Trim();
                // The checks run in this order, and only the first failure is shown, with focus
                // moved to the box at fault. An empty new password is not rejected here.
                if (string.IsNullOrEmpty(text))
                {
                    this._oldPwd.Focus();
                    this.SetPwdStatus(WB_Messages.CurrentPasswordRequired, ok: false);
                }
                else if (text2 != text3)
                {
                    this._newPwd2.Focus();
                    this.SetPwdStatus(WB_Messages.PasswordsDoNotMatch, ok: false);
                }
                else if (text == text2)
                {
                    this._newPwd.Focus();
                    this.SetPwdStatus(WB_Messages.NewPasswordSameAsCurrent, ok: false);
                }
                else
                {
                    AuthSessionData authSessionData = KeepAliveAnchor.GetSession();
                    // With no valid session, nothing is sent. If the dialog returns true, the main
                    // form is reopened, and any exception from that is swallowed.
                    if (!IsLoggedIn(authSessionData))
                    {
                        if (AuthUi.ShowSessionLostDialog(null))
                        {
                            try
                            {
                                ToolbarManager.ReopenMainForm();
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        // The strength check runs before _busyPwd is set. The finally block still
                        // runs on this return and re-enables the button.
                        if (!IsPasswordAcceptable(text2))
                        {
                            this._newPwd.Focus();
                            this.SetPwdStatus(WB_Messages.PasswordTooWeak, ok: false);
                            return;
                        }
                        this._busyPwd = true;
                        this._btnChangePwd.Enabled = false;
                        this._btnChangePwd.Text = Module1.nif<string>(unchecked((3175747723u - 3615798429u) ^ 891479108u));
                        this.SetPwdStatus("Changing password\u2026", ok: false);
                        // A blank ServerUrl in the session falls back to
                        // KeepAliveAnchor.DefaultServerUrl.
                        string serverUrl = string.IsNullOrWhiteSpace(authSessionData.ServerUrl) ? KeepAliveAnchor.DefaultServerUrl : authSessionData.ServerUrl;
                        AuthResult pwd = await AuthClient2.ChangePasswordAsync(serverUrl, authSessionData.Token, KeepAliveAnchor.GetClientId(), text, text2);
                        // Any nonzero status counts as failure. The server's message is shown if
                        // it has one, otherwise a generic message.
                        if (pwd.Status != 0)
                        {
                            this.SetPwdStatus(string.IsNullOrEmpty(pwd.ErrorMessage) ? WB_Messages.UnableToChangePassword : pwd.ErrorMessage, ok: false);
                            KeepAliveAnchor.Debug("ChangePassword retry auth parse=" + pwd.Status.ToString() + " msg=" + pwd.ErrorMessage);
                            return;
                        }
                        // On success, the inputs and status are cleared and the state is refreshed
                        // before the session is touched and the confirmation box is shown.
                        this.ClearPwdInputs();
                        this.SetPwdStatus(string.Empty, ok: false);
                        RefreshState();
                        KeepAliveAnchor.Debug(Module1.nkf<string>(unchecked((2908709549u - 2971786891u) ^ 2163502628u ^ 2163502628u)) + authSessionData.Username);
                        KeepAliveAnchor.Touch();
                        MessageBox.Show(WB_Messages.PasswordChanged, "Security", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the awaited call, ends up as status text plus
                // a debug log line.
                this.SetPwdStatus(Module1.niv<string>(unchecked((2057115532u + 1550936688u - 2645204614u) ^ 3345408646u ^ 3345408646u)) + ex.Message, ok: false);
                KeepAliveAnchor.Debug(Module1.nkk<string>(unchecked((1800970288u - 1691787824u + 1464425998u - 4036379432u) ^ 557907407u ^ 557907407u)) + ex.Message);
            }
            finally
            {
                // This runs on every path inside the try, including the early returns. The button
                // update is wrapped because the control may no longer be usable.
                this._busyPwd = false;
                try
                {
                    this._btnChangePwd.Enabled = true;
                    this._btnChangePwd.Text = Module1.ResolveAccessibleName<string>(unchecked(625307025u ^ 2288195540u));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Callers fill total, got, rate and Owner before calling UpdateProgress, which reads them
        /// without locking.
        /// </summary>
        private sealed class ProgressUpdater
        {
            public long total;

            public long got;

            public MyAccountTab Owner;

            public double rate;

            internal void UpdateProgress()
            {
                try
                {
                    // The percentage uses integer division and is capped at 100; a zero or
                    // negative total gives 0. For example, got 512 and total 2048 gives 51200 /
                    // 2048 = 25.
                    int percent = total > 0L ? (int)Math.Min(100L, got * 100L / total) : 0;
                    // The value is clamped to the bar's own Minimum and Maximum, so a bar with a
                    // different range never throws.
                    Owner._dlProgress.Value = Math.Max(Owner._dlProgress.Minimum, Math.Min(Owner._dlProgress.Maximum, percent));
                    // The label joins got, total and the rate (truncated to a long), each
                    // formatted by FormatBytes, with separator strings from Module1 between them.
                    Owner._lblDlSpeed.Text = string.Concat(new string[]
                    {
                        MyAccountTab.FormatBytes(got),
                        Module1.njs<string>(unchecked(4096543747u - 3201949020u + 3512259188u ^ 4145236564u ^ 3268734657u ^ 3268734657u)),
                        MyAccountTab.FormatBytes(total),
                        Module1.nir<string>(unchecked(2864366590u - 2634333527u ^ 2453405012u ^ 3552179395u)),
                        MyAccountTab.FormatBytes((long)rate),
                        Module1.ResolveStateKey<string>(unchecked(1546405848u - 719861786u))
                    });
                }
                catch
                {
                }
            }
        }
    }
}
