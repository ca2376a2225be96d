/*
 * Runs the update check behind the account tab's button. A busy flag blocks re-entry, and the
 * button is disabled while a gray progress text is shown. The handler then awaits
 * UpdatePriority.CheckNow and maps the returned status either to a status-label text or to an
 * error message in _updateError. RefreshUpdatePanel then renders that state, on both the normal
 * and exception paths, and finally always restores the button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WildBoar
{
    public partial class MyAccountTab : UserControl, IManagerTab
    {
        // ════════════════════════════════════════════════════════════════════
        //  Software Update
        // ════════════════════════════════════════════════════════════════════

        async void OnCheckUpdateClick(object sender, EventArgs e)
        {
            // A second click while a check is still awaiting returns here, because the flag is set
            // before the first await.
            if (_busyUpdate) return;
            _busyUpdate         = true;
            // Cleared so an error left by an earlier check is not shown again by this check's
            // RefreshUpdatePanel.
            _updateError        = null;
            try
            {
                _btnCheckUpdate.Enabled    = false;
                _btnCheckUpdate.Text       = Module1.ResolveFallbackKey<string>(unchecked((3599189328u + 1138337132u ^ 3189711998u) + 776174911u));
                _lblUpdateStatus.Text      = Module1.GetResultText<string>(unchecked(3299506834u - 886956131u + 4204271518u) ^ 3446195905u ^ 3446195905u);
                _lblUpdateStatus.ForeColor = Color.Gray;

                var result = await UpdatePriority.CheckNow();

                // A null result is not treated as an error; it gets a gray status text that embeds
                // the current time, formatted with a looked-up format string.
                if (result == null)
                {
                    _lblUpdateStatus.Text      = unchecked(Module1.nkd<string>(2199761240u ^ 2692169805u ^ 218792403u ^ 746781687u ^ 746781687u) + DateTime.Now.ToString(Module1.ResolveLabel<string>(unchecked(1748210156u - 3406595206u))) + Module1.nkk<string>(3712355082u ^ 2077638726u ^ 503550772u ^ 503550772u));
                    _lblUpdateStatus.ForeColor = Color.Gray;
                }
                else
                {
                    // A status not listed below sets no text and no error, so the progress text
                    // from above stays on the label.
                    switch (result.Status)
                    {
                        case UpdateClient.CheckStatus.UpToDate:
                            _lblUpdateStatus.Text      = unchecked(Module1.nka<string>(unchecked((3300740400u ^ 3166098941u) - 1007580213u) ^ 561455302u) + DateTime.Now.ToString(Module1.nih<string>(2170792406u + 685044807u + 1354194827u)) + Module1.nkd<string>(1082090497u - 1859502033u ^ 2863407067u ^ 753975840u ^ 753975840u));
                            _lblUpdateStatus.ForeColor = Color.Gray;
                            break;

                        // Bad-manifest and invalid-signature results share one error message.
                        case UpdateClient.CheckStatus.BadManifest:
                        case UpdateClient.CheckStatus.InvalidSignature:
                            _updateError = Module1.njs<string>(663987745u ^ 2198391127u);
                            break;

                        // An available update is only logged here with result.Message; neither the
                        // label nor _updateError is set in this branch.
                        case UpdateClient.CheckStatus.Available:
                            Logger.tus(string.Format(Module1.ResolveLaunchText<string>(unchecked((3435116419u ^ 3090604999u) + 896195688u) ^ 783245245u ^ 783245245u), result.Message));
                            break;

                        case UpdateClient.CheckStatus.NetworkError:
                            _updateError = Module1.GetCopyCheckText<string>(unchecked((1666161220u ^ 2751946154u) - 1816704884u));
                            break;
                    }
                }

                RefreshUpdatePanel();
            }
            catch (Exception ex)
            {
                // The exception's own message is appended to a fixed prefix, so the shown error
                // keeps its wording.
                _updateError = Module1.ResolveSeparatorTip<string>(unchecked(2838817908u - 3413267074u - 3800497956u + 3960984905u)) + ex.Message;
                RefreshUpdatePanel();
            }
            finally
            {
                // Reset before touching the controls, so a failure while restoring the button
                // cannot leave later clicks blocked.
                _busyUpdate            = false;
                try {
                    _btnCheckUpdate.Enabled = true;
                    // Restores the button caption on every path, replacing the in-progress caption
                    // set at the start.
                    _btnCheckUpdate.Text    = Module1.ResolveSeparatorTip<string>(1359823379u ^ 147961498u ^ 3071559631u);
                } catch { /* control may have been disposed */ }
            }
        }
    }
}
