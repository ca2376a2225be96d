/*
 * Switches the account tab between its login panel and its account panel depending on whether the
 * cached session is valid. It fills the shared account labels either from the cached session or
 * from a server response, and whichever fill runs last sets what is shown. It also builds the
 * two-column key/value and password rows, and runs cache clearing through a confirmation dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WildBoar
{
    /// <summary>
    /// 「我的帳戶」分頁：未登入時顯示登入按鈕，已登入時顯示帳戶資訊
    /// </summary>
    public partial class MyAccountTab : UserControl, IManagerTab
    {
        // -------------------- 清除快取 --------------------
        private void ClearCache()
        {
            // Any exception from the dialog or from Execute is swallowed, so a failed clear shows
            // no message at all.
            try
            {
                using (var dlg = new ClearCacheDialog())
                {
                    // Execute runs only when the user confirms with OK, and the string it returns
                    // becomes the result message.
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        string message = dlg.Execute();
                        MessageBox.Show(this, message, "清除快取", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch { }
        }

        // -------------------- 共用 UI 工廠 --------------------
        private static TableLayoutPanel MakeTwoColTable()
        {
            // Dock Top with AutoSize lets the table grow in height as rows are added beneath it.
            var t = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                ColumnCount = 2,
                AutoSize = true,
            };
            // The key column is fixed at 86 pixels, and the value column takes all the remaining
            // width.
            t.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 86f));
            t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            return t;
        }

        /// <summary>
        /// Key labels use the same font and 4-pixel vertical padding as the value labels, so both
        /// cells of a row line up.
        /// </summary>
        private static Label MakeKeyLabel(string text)
        {
            return new Label
            {
                Text = text,
                Font = _font,
                ForeColor = Color.Gray,
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(0, 4, 0, 4),
            };
        }

        /// <summary>
        /// Puts the key label in column 0 and an empty value label in column 1 of the caller's row,
        /// and returns the value label so FillFromCache or FillFromMe can set its text later.
        /// </summary>
        private static Label AddInfoRow(TableLayoutPanel info, int row, string key)
        {
            info.Controls.Add(MakeKeyLabel(key), 0, row);
            var lbl = new Label
            {
                Font = _font,
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(0, 4, 0, 4),
            };
            info.Controls.Add(lbl, 1, row);
            return lbl;
        }

        /// <summary>
        /// Uses the same layout as AddInfoRow, but the value cell is a masked text box that fills
        /// the cell.
        /// </summary>
        private static TextBox AddPwdRow(TableLayoutPanel pwd, int row, string key)
        {
            pwd.Controls.Add(MakeKeyLabel(key), 0, row);
            var tb = new TextBox
            {
                Dock = DockStyle.Fill,
                Font = _font,
                UseSystemPasswordChar = true,
            };
            pwd.Controls.Add(tb, 1, row);
            return tb;
        }

        // -------------------- 狀態判斷 --------------------
        private static bool IsLoggedIn(AuthSessionData cache)
        {
            // Validity is decided entirely by NativeAuthBridge.IsSessionValid, and the cache is
            // passed to it unchanged, even when null.
            return NativeAuthBridge.IsSessionValid(cache);
        }

        // -------------------- 重新整理啟動狀態 --------------------
        /// <summary>
        /// 呼叫 TryLoadCachedSession()；有本機快取 → 顯示帳戶資訊。
        /// 無快取 → 顯示登入按鈕。
        /// </summary>
        private void RefreshState()
        {
            // Failures are only written to the diagnostic log, and panel visibility is left as it
            // was if loading throws.
            try
            {
                var cache = Logger.TryLoadCachedSession();
                bool loggedIn = IsLoggedIn(cache);

                // Exactly one of the two panels is visible after this step.
                _loginPanel.Visible = !loggedIn;
                _accountPanel.Visible = loggedIn;

                if (loggedIn)
                    FillFromCache(cache, false);
            }
            catch (Exception ex)
            {
                Logger.LogDiagnostic(
                    @"MyAccountTab.RefreshState 失敗（快取）：" + ex.Message);
            }
        }

        /// <summary>
        /// 快取有效時填入帳戶欄位。
        /// </summary>
        private void FillFromCache(AuthSessionData cache, bool offlineTag)
        {
            try
            {
                // A null cache leaves every label unchanged.
                if (cache == null)
                    return;

                _lblUsername.Text = cache.Username ?? "—";
                // The cached path has no creation time or machine list to show, so these labels
                // get a dash.
                _lblCreated.Text = "—";
                // The UTC expiry is shown as a local date only, and a missing value means
                // unlimited.
                _lblExpires.Text = cache.AccountExpiresAtUtc.HasValue
                    ? cache.AccountExpiresAtUtc.Value.ToLocalTime().ToString("yyyy/MM/dd")
                    : "無限制";
                _lblMachineId.Text = TruncateMachineId(Logger.GetCachedMachineId());
                _lblMachines.Text = "—";
                // A true offlineTag marks the data as possibly stale with orange text, and false
                // shows the gray server wording.
                _lblSource.Text = offlineTag ? "從[本機快取]取得 (尚未確認是否有變動)" : "從[伺服器]取得 (已為最新)";
                _lblSource.ForeColor = offlineTag ? Color.DarkOrange : Color.Gray;
            }
            catch { }
        }

        /// <summary>
        /// 以伺服器回應填入帳戶欄位。
        /// </summary>
        private void FillFromMe(AuthResult me)
        {
            try
            {
                // A null or empty name shows "(未知)", whereas the cache path uses ?? and so only
                // replaces null.
                _lblUsername.Text = string.IsNullOrEmpty(me.Username) ? "(未知)" : me.Username;
                // DateTime.MinValue or earlier is treated as unset.
                _lblCreated.Text = me.CreatedAtUtc > DateTime.MinValue
                    ? me.CreatedAtUtc.ToLocalTime().ToString("yyyy/MM/dd HH:mm")
                    : "—";
                _lblExpires.Text = me.AccountExpiresAtUtc.HasValue
                    ? me.AccountExpiresAtUtc.Value.ToLocalTime().ToString("yyyy/MM/dd")
                    : "無限制";
                _lblMachineId.Text = TruncateMachineId(Logger.GetCachedMachineId());

                // A MaxMachines of 0 or less shows a dash, and a null list counts as 0; for
                // example, 2 machines with a maximum of 3 gives "已連線電腦數 : 2 … 最大連線帳戶數 : 3".
                string maxMachines = me.MaxMachines > 0 ? me.MaxMachines.ToString() : "—";
                int connectedMachines = me.Machines != null ? me.Machines.Count : 0;
                _lblMachines.Text = "已連線電腦數 : " + connectedMachines + "         最大連線帳戶數 : " + maxMachines;

                // The timestamp is the local time when the labels were filled, not a time taken
                // from the server.
                _lblSource.Text = "更新時間 : " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " — 伺服器最新狀態";
                _lblSource.ForeColor = Color.Gray;
            }
            catch { }
        }

        /// <summary>
        /// 安全顯示機器 ID（前 8 碼 ...）
        /// </summary>
        private static string TruncateMachineId(string machineId)
        {
            // For example, a 16-character ID shows as its first 8 characters plus "...", while IDs
            // of 12 characters or fewer are shown in full.
            if (string.IsNullOrEmpty(machineId)) return "—";
            return machineId.Length > 12 ? machineId.Substring(0, 8) + "..." : machineId;
        }
    }
}
