/*
 * Drives the update section of the account tab: checking for a newer version, downloading it and
 * offering to install it and close Rhino. Each action sets the shared UpdateState.CurrentPhase and
 * the local _updateError, then calls RefreshUpdatePanel, which reads that state to pick the status
 * text, colours and button caption. The check runs UpdateState.CheckForUpdate on a worker thread.
 * The download goes either through UpdateState.DownloadUpdateAsync with progress reporting or
 * through a plain WebClient fetch to UpdateState.UpdateZipPath. After a download the user can
 * apply the package and exit, or keep it staged in the ReadyToApply phase.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Rhino;

namespace WildBoar
{
    public partial class MyAccountTab : UserControl, IManagerTab
    {
        // ── Update panel populate ─────────────────────────────────────────────
        private void RefreshUpdatePanel()
        {
            // Any exception while setting controls is swallowed, so a refresh never throws into
            // its callers, including the finally block of CheckUpdateAsync.
            try
            {
                _lblCurVersion.Text = "Current version:  " + UpdateState.CurrentVersion;

                // All three conditions must hold: for example current 1.2.0, latest 1.3.0 and
                // ignored 1.3.0 gives false, so the panel shows the up-to-date text and hides the
                // notes and the ignore link.
                bool updateAvailable =
                    UpdateState.CurrentPhase == UpdateState.Phase.Available &&
                    UpdateState.CompareVersions(UpdateState.LatestVersion, UpdateState.CurrentVersion) > 0 &&
                    UpdateState.LatestVersion != UpdateState.IgnoredVersion;

                switch (UpdateState.CurrentPhase)
                {
                    // ReadyToApply takes priority over any stored error or version comparison.
                    case UpdateState.Phase.ReadyToApply:
                        _lblUpdateStatus.Text = "Update ready to install  —  " + UpdateState.LatestVersion;
                        _lblUpdateStatus.ForeColor = Color.ForestGreen;
                        _btnDoUpdate.Text = "Apply Update & Restart Rhino";
                        _btnDoUpdate.Enabled = true;
                        _btnDoUpdate.BackColor = AccentGreen;
                        break;

                    default:
                        // Every other phase lands here, and a stored error outranks availability;
                        // during Checking the error has just been cleared and updateAvailable is
                        // false, so the up-to-date text and check button appear.
                        if (_updateError != null)
                        {
                            _lblUpdateStatus.Text = _updateError;
                            _lblUpdateStatus.ForeColor = Color.Firebrick;
                            _btnDoUpdate.Text = "Retry Update Check";
                            _btnDoUpdate.Enabled = true;
                            _btnDoUpdate.BackColor = Color.FromArgb(224, 224, 224);
                        }
                        else if (updateAvailable)
                        {
                            _lblUpdateStatus.Text = "Update available  —  v" + UpdateState.LatestVersion;
                            _lblUpdateStatus.ForeColor = Color.DarkOrange;
                            _btnDoUpdate.Text = "Download v" + UpdateState.LatestVersion + " & Install";
                            _btnDoUpdate.Enabled = true;
                            _btnDoUpdate.BackColor = AccentGreen;
                        }
                        else
                        {
                            _lblUpdateStatus.Text = "AlneVia is up-to-date  ·  v" + UpdateState.LatestVersion;
                            _lblUpdateStatus.ForeColor = Color.ForestGreen;
                            _btnDoUpdate.Text = "Check for Updates Now";
                            _btnDoUpdate.Enabled = true;
                            _btnDoUpdate.BackColor = Color.FromArgb(224, 224, 224);
                        }
                        break;
                }

                _lblUpdateNotes.Text = UpdateState.Notes ?? string.Empty;
                // Notes appear only for an available update with non-blank notes.
                _lblUpdateNotes.Visible = updateAvailable && !string.IsNullOrWhiteSpace(UpdateState.Notes);
                _lnkIgnore.Visible = updateAvailable;
            }
            catch { }
        }

        // ── Check for updates ─────────────────────────────────────────────────
        private async void CheckUpdateAsync()
        {
            // Exceptions in an async void method reach no caller, so this catch turns them into
            // the error text shown by the refresh.
            try
            {
                _updateError = null;
                UpdateState.CurrentPhase = UpdateState.Phase.Checking;
                RefreshUpdatePanel();

                // When started from the UI thread, the code after this await resumes there, so the
                // control updates below stay on that thread.
                bool ok = await Task.Run(() => { UpdateState.CheckForUpdate(); return true; });
                _updateError = null;  // success — clear any previous error
                // The phase becomes Available even when no newer version exists; the version
                // comparison in RefreshUpdatePanel decides what is shown.
                UpdateState.CurrentPhase = UpdateState.Phase.Available;
            }
            catch (Exception ex)
            {
                _updateError = "Update check failed: " + ex.Message;
                UpdateState.CurrentPhase = UpdateState.Phase.Error;
            }
            finally
            {
                RefreshUpdatePanel();
            }
        }

        // ── Download and apply update ─────────────────────────────────────────
        private async void DoUpdateAsync()
        {
            try
            {
                UpdateState.CurrentPhase = UpdateState.Phase.Downloading;
                RefreshUpdatePanel();
                ShowDownloadProgress(true);

                // Progress<T> captures the synchronization context at construction, so when built
                // on the UI thread its callback is posted back there.
                var progress = new Progress<(long Got, long Total, double Rate)>(p =>
                {
                    ReportDownloadProgress(p.Got, p.Total, p.Rate);
                });

                // Only URLs containing "github.com" use the progress-reporting download; any other
                // URL uses WebClient with no progress callbacks.
                if (UpdateState.LatestDownloadUrl != null &&
                    UpdateState.LatestDownloadUrl.Contains("github.com"))
                {
                    await UpdateState.DownloadUpdateAsync(progress);
                }
                else
                {
                    await Task.Run(() =>
                    {
                        using (var wc = new WebClient())
                        {
                            // The null check sits inside the task so the exception travels through
                            // the await into the catch below.
                            if (UpdateState.LatestDownloadUrl == null)
                                throw new InvalidOperationException("No download URL available.");

                            wc.DownloadFile(UpdateState.LatestDownloadUrl, UpdateState.UpdateZipPath);
                            UpdateState.CurrentPhase = UpdateState.Phase.ReadyToApply;
                        }
                    });
                }

                ShowDownloadProgress(false);

                var ans = MessageBox.Show(
                    ManagerStrings.GetDownloadedMessage(UpdateState.LatestVersion),
                    ManagerStrings.UpdateTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (ans == DialogResult.Yes)
                {
                    // Install the staged package, then close Rhino
                    UpdateInstaller.Apply();
                    // Returning here skips the refresh, since Rhino is being told to exit.
                    RhinoApp.RunScript("_Exit", false);
                    return;
                }

                // Declining keeps the downloaded package and leaves the button offering to apply
                // it.
                UpdateState.CurrentPhase = UpdateState.Phase.ReadyToApply;
                RefreshUpdatePanel();
            }
            catch (Exception ex)
            {
                UpdateState.CurrentPhase = UpdateState.Phase.Error;
                ShowDownloadProgress(false);
                RefreshUpdatePanel();
                MessageBox.Show(ManagerStrings.GetDownloadErr(ex.Message), ManagerStrings.UpdateTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // ── Download progress UI visibility ───────────────────────────────────
        private void ShowDownloadProgress(bool show)
        {
            try
            {
                _dlPanel.Visible = show;
                // Hiding resets the bar and the speed text so the next download starts blank.
                if (!show) { _dlProgress.Value = 0; _lblDlSpeed.Text = ""; }
            }
            catch { }
        }

        // ── Called from background thread ─────────────────────────────────────
        private void ReportDownloadProgress(long got, long total, double rate)
        {
            // Marshal back to UI thread
            try
            {
                // BeginInvoke needs a window handle, so the call is skipped once the control is
                // disposed or before its handle exists.
                if (!this.IsDisposed && this.IsHandleCreated)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        _dlPanel.Visible = true;
                    }));
                }
            }
            catch { }
        }

        /// <summary>
        /// For example 1572864 gives "1.5 MB", 2048 gives "2 KB" and 512 gives "512 B"; the decimal
        /// separator follows the current culture.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            if (bytes >= 1048576)
                return ((double)bytes / 1048576.0).ToString("F1") + " MB";
            if (bytes >= 1024)
                return ((double)bytes / 1024.0).ToString("F0") + " KB";
            return bytes + " B";
        }

        private void IgnoreVersion()
        {
            try
            {
                UpdateState.IgnoreCurrent();
                Logger.Log("Ignored update version: " + UpdateState.IgnoredVersion);
                // The refresh re-runs the ignored-version comparison, so the panel reflects the
                // newly ignored version.
                RefreshUpdatePanel();
            }
            catch { }
        }
    }
}
