/*
 * Handles the account session: login, logout, reloading the account nickname and changing the
 * password against the configured API. It also holds click handlers that forward to these
 * operations, and one-line static wrappers around WinForms calls. A successful login runs
 * RefreshState, then an async /api/me request that may update ManagerConfig.Nickname and queues
 * another RefreshState on the UI thread. Logout posts the token but clears local state whatever
 * the request's outcome. A password change is checked locally, sent as hand-built JSON, and its
 * result is shown in a status label and a message box.
 */
using System;
using System.Net.Http;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WildBoar
{
    public partial class MyAccountTab : UserControl, IManagerTab
    {
        /// <summary>
        /// Runs once per type, before first use, so the shared font and accent colour exist before
        /// any instance builds its controls.
        /// </summary>
        static MyAccountTab()
        {
            _font = CreateFont("Segoe UI", 9f);
            AccentGreen = Color.FromArgb(48, 180, 160);
        }

        /// <summary>
        /// Refreshes state and fetches the profile only when AuthUi.tog returns true; any exception
        /// is handed to Logger.tus and the tab state is left untouched.
        /// </summary>
        private void DoLogin() { try { if (AuthUi.tog(this)) { RefreshState(); RefreshMeAsync(); } } catch (Exception ex) { Logger.tus(spv(Module1.ResolveSearchText<string>(unchecked(906999282u - 4258024712u - 993412919u + 150178289u)), spu(ex))); } }
        /// <summary>
        /// A failed or unreachable logout request is swallowed so that LicenseChecker.Logout and
        /// RefreshState still run; a null token is posted as an empty string.
        /// </summary>
        private async void DoLogout() { try { var http = NetUtil.CreateClient(); var tok = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("token", ManagerConfig.Token ?? "") }); await http.PostAsync(ManagerConfig.ApiUrl + "/api/auth/logout", tok); } catch { } LicenseChecker.Logout(); RefreshState(); }
        private async void RefreshMeAsync()
        {
            try
            {
                var http = NetUtil.CreateClient();
                // The token travels in the query string, so it is URL-escaped; a null token
                // becomes empty.
                var resp = await http.GetAsync(ManagerConfig.ApiUrl + "/api/me?token=" + Uri.EscapeDataString(ManagerConfig.Token ?? ""));
                if (!resp.IsSuccessStatusCode) return;
                var body = await resp.Content.ReadAsStringAsync(); string nk = JsonHelper.Get(body, "nick");
                // The nickname is only overwritten by a non-empty value that is not the literal
                // text "null" and differs from the stored one.
                if (!string.IsNullOrEmpty(nk) && nk != "null" && nk != ManagerConfig.Nickname) ManagerConfig.Nickname = nk;
                // BeginInvoke needs a window handle, so the refresh is skipped when the control
                // has none; otherwise RefreshState is queued on the control's thread.
                if (this.IsHandleCreated) this.BeginInvoke(new Action(RefreshState));
            }
            catch { }
        }

        private async void ChangePasswordAsync()
        {
            // Any exception, including network failure, is only reported through
            // LicenseChecker.ReportClientException; the user sees no dialog.
            try
            {
                // Checks run in order: old password, new password rules, confirmation match,
                // login. The first failure shows a message, focuses the field where there is one,
                // and returns without sending a request.
                string o = _oldPwd.Text, n1 = _newPwd.Text, n2 = _newPwd2.Text;
                if (string.IsNullOrEmpty(o)) { MessageBox.Show(this, "현재 비밀번호를 입력해주세요.", "비밀번호 변경", MessageBoxButtons.OK, MessageBoxIcon.Information); _oldPwd.Focus(); return; }
                if (!IsPasswordAcceptable(n1)) { MessageBox.Show(this, "새 비밀번호는 6자 이상, 영문+숫자를 포함해야 하며 공백을 사용할 수 없습니다.", "비밀번호 변경", MessageBoxButtons.OK, MessageBoxIcon.Information); _newPwd.Focus(); return; }
                if (n1 != n2) { MessageBox.Show(this, "새 비밀번호가 서로 일치하지 않습니다.", "비밀번호 변경", MessageBoxButtons.OK, MessageBoxIcon.Information); _newPwd2.Focus(); return; }
                if (!ManagerConfig.IsLoggedIn) { MessageBox.Show(this, "로그인 상태에서만 비밀번호를 변경할 수 있습니다.", "비밀번호 변경", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                // The JSON is built by concatenation, so every value passes through JsonEscape;
                // for example a"b is sent as a\"b.
                string payload = "{\"token\":\"" + JsonEscape(ManagerConfig.Token) + "\",\"old_password\":\"" + JsonEscape(o) + "\",\"new_password\":\"" + JsonEscape(n1) + "\"}";
                var http = NetUtil.CreateClient();
                var resp = await http.PostAsync(ManagerConfig.ApiUrl + "/api/me/password", new StringContent(payload, System.Text.Encoding.UTF8, "application/json"));
                var body = await resp.Content.ReadAsStringAsync();
                if (resp.IsSuccessStatusCode)
                {
                    // Inputs are cleared only on success; after a failure the typed passwords stay
                    // for another attempt.
                    ClearPwdInputs();
                    SetPwdStatus("비밀번호가 변경되었습니다.", true);
                    MessageBox.Show(this, "비밀번호가 변경되었습니다.", "비밀번호 변경", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    RefreshState();
                }
                else
                {
                    // Uses the server's "error" field, falling back to a generic message when it
                    // is missing or the literal text "null".
                    string msg = JsonHelper.Get(body, "error"); if (string.IsNullOrEmpty(msg) || msg == "null") msg = "비밀번호 변경에 실패했습니다.";
                    SetPwdStatus(msg, false);
                    MessageBox.Show(this, msg, "비밀번호 변경", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex) { LicenseChecker.ReportClientException("ChangePassword failed: " + ex.Message); }
        }
        private static string JsonEscape(string value)
        {
            // A null value yields an empty string. Backslashes are doubled first, so the
            // backslashes added before quotes are not doubled again.
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
        private static bool IsPasswordAcceptable(string pwd)
        {
            if (string.IsNullOrEmpty(pwd)) return false;
            bool hasL = false, hasD = false;
            foreach (var ch in pwd) { if (char.IsLetter(ch)) hasL = true; if (char.IsDigit(ch)) hasD = true; }
            // Accepts 6 to 12 characters with at least one letter and one digit: "abc123" passes,
            // "abcdef" lacks a digit, and 13 characters is too long. char.IsLetter also counts
            // non-Latin letters.
            return pwd.Length >= 6 && pwd.Length <= 12 && hasL && hasD;
        }
        private void SetPwdStatus(string text, bool ok)
        {
            // Green marks success and red marks failure; a null text shows as empty, and errors
            // while updating the label are swallowed.
            try { _pwdStatus.Text = text ?? string.Empty; _pwdStatus.ForeColor = ok ? Color.ForestGreen : Color.Firebrick; }
            catch { }
        }
        private void ClearPwdInputs()
        {
            try { _oldPwd.Text = string.Empty; _newPwd.Text = string.Empty; _newPwd2.Text = string.Empty; }
            catch { }
        }

        /// <summary>
        /// The async targets return void, so these handlers start them without awaiting.
        /// </summary>
        private void OnLoginClick(object s, EventArgs e) { DoLogin(); }
        private void OnLogoutClick(object s, EventArgs e) { DoLogout(); }

        private void OnDoUpdateClick(object s, EventArgs e) { DoUpdateAsync(); }
        private void OnIgnoreVersionClick(object s, EventArgs e) { IgnoreVersion(); }
        private void OnChangePasswordClick(object s, EventArgs e) { ChangePasswordAsync(); }
        private void OnClearCacheClick(object s, EventArgs e) { ClearCache(); }
        /// <summary>
        /// Passes the downloader's received amount, total and rate straight to
        /// ReportDownloadProgress.
        /// </summary>
        private void HandleDownloadProgress(long got, long total, double rate) { ReportDownloadProgress(got, total, rate); }

        /// <summary>
        /// Each wrapper below performs exactly one WinForms call or constructor and adds no logic.
        /// </summary>
        internal static Control.ControlCollection GetControls(Control control) { return control.Controls; }
        internal static void AddControl(Control.ControlCollection collection, Control control) { collection.Add(control); }
        internal static Panel CreatePanel() { return new Panel(); }
        internal static void SetDock(Control control, DockStyle dock) { control.Dock = dock; }
        internal static GroupBox CreateGroupBox() { return new GroupBox(); }
        internal static void SetText(Control control, string text) { control.Text = text; }
        internal static void SetFont(Control control, Font font) { control.Font = font; }
        internal static void SetAutoSize(Control control, bool autoSize) { control.AutoSize = autoSize; }
        internal static FlowLayoutPanel CreateFlowLayoutPanel() { return new FlowLayoutPanel(); }
        internal static void SetFlowDirection(FlowLayoutPanel panel, FlowDirection direction) { panel.FlowDirection = direction; }
        internal static void SetWrapContents(FlowLayoutPanel panel, bool wrap) { panel.WrapContents = wrap; }
        /// <summary>
        /// Blocks until the form closes and returns how it was closed.
        /// </summary>
        internal static DialogResult ShowFormDialog(Form form, IWin32Window owner) { return form.ShowDialog(owner); }
        internal static DialogResult ShowMessageBox(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) { return MessageBox.Show(owner, text, caption, buttons, icon); }
        internal static void DisposeObject(IDisposable disposable) { disposable.Dispose(); }
        internal static TableLayoutPanel CreateTableLayoutPanel() { return new TableLayoutPanel(); }
    }
}
