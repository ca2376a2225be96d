/*
 * Handles the account tab's logout button. When a session with a token is stored, the user is
 * asked to confirm, and the code calls AuthClient2.LogoutDeviceAsync with that token. It then logs
 * an event, flushes the log and refreshes the tab. Errors from the remote call are ignored so the
 * local steps still run, and the button is disabled during the call and restored in the finally
 * block.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Font = System.Drawing.Font;
using static WildBoar.UpdateClient;

namespace WildBoar
{
    public partial class MyAccountTab : UserControl, IManagerTab
    {
        /// <summary>
        /// As an async void handler, any exception here would escape to the UI thread, so the whole
        /// body is wrapped in a try/catch.
        /// </summary>
        private async void BtnLogout_Click(object sender, EventArgs e)
        {
            try
            {
                var session = Logger.LoadSession();

                if (session != null)
                {
                    // A blank or whitespace-only stored URL falls back to Logger.DefaultServerUrl.
                    var serverUrl =
                        string.IsNullOrWhiteSpace(session.ServerUrl)
                        ? Logger.DefaultServerUrl
                        : session.ServerUrl;

                    if (!string.IsNullOrEmpty(session.Token))
                    {
                        var result =
                            MessageBox.Show(
                                this,
                                "Do you want to log out this device?",
                                "Logout device",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question
                            );

                        // Returning here still runs the finally block, which puts the button back
                        // to its idle state.
                        if (result != DialogResult.Yes)
                            return;

                        _btnLogout.Enabled = false;
                        _btnLogout.Text = "logging out...";

                        try
                        {
                            await AuthClient2.LogoutDeviceAsync(serverUrl, session.Token);
                        }
                        catch { }
                    }
                }

                // The event is logged even when there is no session or token; a null session is
                // logged as "unknown".
                Logger.Event(
                    "account_logout_device username=" +
                    (
                        session == null
                        ? "unknown"
                        : session.Username
                    )
                );

                Logger.Flush();

                try
                {
                    // The tab may have been disposed during the await, so it is checked before
                    // being updated.
                    if (!IsDisposed)
                        RefreshState();
                }
                catch { }
            }
            catch (Exception ex)
            {
                Logger.Event("account_logout_device_error: " + ex.Message);
            }
            finally
            {
                try
                {
                    if (!IsDisposed)
                    {
                        _btnLogout.Enabled = true;
                        _btnLogout.Text = "Logout device";
                    }
                }
                catch { }
            }
        }
    }
}
