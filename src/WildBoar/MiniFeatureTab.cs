/*
 * Builds a two-column settings panel of small features: each feature from GhMiniFeatures.All()
 * becomes either a one-click button or a check-box row that can carry an accessory control on its
 * right. The rows sit in a wrapping, scrolling flow panel; whenever it lays out, every row is
 * resized to one column or, when tagged "full", to both columns plus the gap. Check-box rows
 * re-wrap their titles to the width they get and centre their parts vertically. A user click on a
 * check box calls the feature's setter, then shows the state read back from its getter. A 500 ms
 * timer and each showing of the tab copy every getter's value back into its check box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace WildBoar
{
    /// <summary>
    /// "Mini 功能" 管理分頁：管理小型的開關/一鍵功能。
    ///
    /// 版面：兩欄排版；開關列的標題依欄寬自動換行，並可在右側附帶附屬元件（例如外觀色盤）；
    /// 一鍵功能以按鈕呈現。
    /// </summary>
    public class MiniFeatureTab : UserControl, IManagerTab
    {
        // 單行列高 30px；雙行列高 44px
        private const int SingleLineRowHeight = 30;
        private const int TwoLineRowHeight = 44;
        private const int ButtonRowHeight = 34;
        // 右側附屬元件（外觀色盤等）的預設欄寬
        private const int AccessoryWidth = 52;
        private const int InterColGap = 16; // 左右兩欄之間的間距
        private const int RowGap = 4;

        public string Title { get { return "Mini 功能"; } }
        public Control CreateContent() { return this; }
        /// <summary>
        /// Syncs at once, so a newly shown tab does not wait up to one timer tick before showing
        /// current states.
        /// </summary>
        public void OnTabShown() { SyncToggles(); }

        /// <summary>
        /// Every check box created by BuildRow, whether or not it has a setter; SyncToggles walks
        /// this list.
        /// </summary>
        private readonly List<CheckBox> _toggles =
            new List<CheckBox>();
        private System.Windows.Forms.Timer _syncTimer;
        private FlowLayoutPanel _flow;

        public MiniFeatureTab()
        {
            ToolTip tip = new ToolTip();

            // 兩欄：FlowLayoutPanel 由左至右排列並自動換行，內容過長時捲動
            _flow = new FlowLayoutPanel();
            _flow.Dock = DockStyle.Fill;
            _flow.FlowDirection = FlowDirection.LeftToRight;
            _flow.WrapContents = true;
            _flow.AutoScroll = true;
            _flow.Padding = new Padding(6, 10, 6, 10);
            // Rows are resized on every layout of the flow panel, for example after a resize or a
            // scroll-bar change, so the two columns follow the panel width.
            _flow.Layout += (s, e) => UpdateRowWidths();
            _flow.Paint += OnPaintDivider;
            this.Controls.Add(_flow);

            foreach (GhMiniFeature feature in GhMiniFeatures.All())
            {
                if (feature == null || string.IsNullOrEmpty(feature.Name)) { continue; }
                Control row = BuildRow(feature, tip);
                // A right margin equal to the column gap lets two rows of ColumnWidth fit on one
                // line before wrapping; the bottom margin of 8 spaces the rows.
                if (row != null) { row.Margin = new Padding(0, 0, InterColGap, 8); _flow.Controls.Add(row); }
            }

            // Runs once after all rows exist; the Layout handler takes over from here.
            UpdateRowWidths();

            _syncTimer = new System.Windows.Forms.Timer();
            _syncTimer.Interval = 500;
            // Exceptions are swallowed so that one failing getter or toolbar sync cannot stop
            // later ticks.
            _syncTimer.Tick += (s, e) =>
            {
                try
                {
                    SyncToggles();
                    ToolbarManager.SyncGridButton();
                }
                catch { }
            };
            _syncTimer.Start();

            // Stops and releases the timer with the control, so ticks no longer reach a disposed
            // tab.
            this.Disposed += (s, e) =>
            {
                try { _syncTimer.Stop(); _syncTimer.Dispose(); }
                catch { }
            };
        }

        /// <summary>單欄有效寬度（FlowLayoutPanel 寬 → 兩欄 − padding − 捲軸 − 欄距）。</summary>
        private int ColumnWidth
        {
            get
            {
                int sb = _flow.VerticalScroll.Visible ? SystemInformation.VerticalScrollBarWidth : 0;
                int clientWidth = _flow.ClientSize.Width;
                int pad = _flow.Padding.Horizontal;
                // With a client width of 700, padding of 6 + 6 and no scroll bar, this is (700 −
                // 12 − 0 − 32) / 2 = 328; results under 200 are raised to 200, so narrow panels
                // scroll sideways.
                int colWidth = (clientWidth - pad - sb - 32) / 2;
                return Math.Max(200, colWidth);
            }
        }

        /// <summary>更新各列寬度：一般列為單欄寬，全寬列為單欄寬 × 2 + 欄距。</summary>
        private void UpdateRowWidths()
        {
            try
            {
                int col = ColumnWidth;
                int rowWidth = col * 2 + InterColGap;
                foreach (Control row in _flow.Controls)
                {
                    string tag = row.Tag as string;
                    // Only check-box rows can carry the "full" tag; buttons have no tag and always
                    // get one column's width.
                    if (tag == "full") { row.Width = rowWidth; continue; }
                    row.Width = col;
                }
            }
            catch { }
        }

        private void OnPaintDivider(object sender, PaintEventArgs e)
        {
            try
            {
                Padding pad = _flow.Padding;
                // The line sits 8 px past the first column, inside the gap between the columns;
                // with padding 6 and a column of 328 it is drawn at x = 342.
                int dividerX = pad.Left + ColumnWidth + 8;
                using (Pen pen = new Pen(Color.FromArgb(210, 210, 210)))
                {
                    e.Graphics.DrawLine(pen, dividerX, pad.Top + 4, dividerX, _flow.DisplayRectangle.Height + _flow.VerticalScroll.Value);
                }
            }
            catch { }
        }

        /// <summary>標題含括號檔名且超出欄寬時，改以省略標記呈現括號部分；否則原樣返回。</summary>
        private string FormatTitle(string name, Font font)
        {
            // Only titles with a full-width opening parenthesis after at least one character are
            // reformatted; a parenthesis at index 0 or none at all leaves the title unchanged.
            if (string.IsNullOrEmpty(name)) { return name; }
            int paren = name.IndexOf('（');
            if (paren <= 0) { return name; }

            // 測量字串寬度，未超出欄寬則不裁短
            try
            {
                // The limit is the column width less 30, but never under 160; if measuring fails,
                // the title is reformatted as if it overflowed.
                int maxWidth = Math.Max(160, ColumnWidth - SingleLineRowHeight);
                Size ts = TextRenderer.MeasureText(name, font);
                if (ts.Width <= maxWidth) { return name; }
            }
            catch { }

            string fileName = name.Substring(paren + 1);
            if (fileName.EndsWith("）")) { fileName = fileName.Substring(0, fileName.Length - 1); }
            // The text inside the parentheses is kept whole, while the closing parenthesis is
            // dropped and an ellipsis is put after the opening one, so "Snap（a.gh）" becomes
            // "Snap（…a.gh".
            return name.Substring(0, paren) + "（…" + fileName;
        }

        private Control BuildRow(GhMiniFeature feature, ToolTip tooltip)
        {
            GhMiniFeature captured = feature;
            ToolTip tt = tooltip;
            // Each row gets its own bold copy of the tab font, shared by its button or check box
            // and used to measure the title.
            Font boldFont = new Font(Font, FontStyle.Bold);
            string title = FormatTitle(captured.Name, boldFont);

            if (!captured.IsToggle)
            {
                // A feature with no action, or a toggle with no getter, gives no row; the
                // constructor skips the null result.
                if (captured.Execute == null) { return null; }
                Button btn = new Button
                {
                    Font = boldFont,
                    Dock = DockStyle.Top,
                    Height = ButtonRowHeight,
                    TextAlign = ContentAlignment.MiddleLeft,
                    Padding = new Padding(8, 0, 0, 0),
                    Text = title
                };
                if (!string.IsNullOrEmpty(captured.Description))
                {
                    tt.SetToolTip(btn, captured.Description);
                }
                btn.Click += (s, e) => { try { captured.Execute(); } catch { } };
                return btn;
            }

            if (captured.GetChecked == null) { return null; }

            Panel row = new Panel
            {
                Margin = new Padding(0),
                Tag = captured.FullWidth ? "full" : null
            };
            Panel right = null;
            Control accessory = null;

            CheckBox chk = new CheckBox
            {
                Font = boldFont,
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleLeft,
                CheckAlign = ContentAlignment.MiddleLeft,
                Text = title,
                Tag = captured.GetChecked,
                Checked = ReadToggleState(captured)
            };

            if (!string.IsNullOrEmpty(captured.Description))
            {
                tt.SetToolTip(chk, captured.Description);
            }

            // With no setter no click handler is attached, so the box only mirrors the getter; a
            // manual tick lasts only until the next sync.
            if (captured.SetChecked != null)
            {
                chk.Click += (s, e) => OnToggleClicked(chk, captured, tt);
            }
            row.Controls.Add(chk);
            _toggles.Add(chk);

            // 右側附屬元件（色盤等）放在固定寬度的面板中
            if (captured.CreateAccessory != null)
            {
                try
                {
                    accessory = captured.CreateAccessory();
                    if (accessory != null)
                    {
                        // The feature's own accessory width wins when positive; otherwise it is
                        // 52. The accessory is 8 px narrower and 24 px high inside a 28 px panel.
                        int w = captured.AccessoryWidth > 0 ? captured.AccessoryWidth : AccessoryWidth;
                        right = new Panel { Width = w, Height = 28 };
                        accessory.Size = new Size(w - 8, 24);
                        if (!string.IsNullOrEmpty(captured.Description))
                        {
                            tt.SetToolTip(accessory, captured.Description);
                        }
                        right.Controls.Add(accessory);
                        row.Controls.Add(right);
                    }
                }
                catch { accessory = null; }
            }

            // The title is passed in unwrapped, so each layout wraps from the original text and
            // never re-wraps text that was already wrapped.
            row.Layout += (s, e) => LayoutRow(row, chk, right, accessory, title);
            return row;
        }

        /// <summary>依列寬重排：標題換行、調整列高，並將核取方塊與附屬元件垂直置中。</summary>
        private static void LayoutRow(Panel row, CheckBox chk, Panel right, Control accessory, string title)
        {
            try
            {
                int rightWidth = right != null ? right.Width : 0;
                // For a 328 px row with a 52 px accessory panel, the box may be at most 272 wide
                // and the text is wrapped to 248, keeping 24 more pixels aside next to the text.
                chk.MaximumSize = new Size(Math.Max(60, row.Width - rightWidth - 4), 0);
                int textWidth = Math.Max(60, row.Width - rightWidth - 4 - 24);
                string wrapped = WrapToWidth(title, chk.Font, textWidth);
                // Text and height are set only when they change, which avoids needless extra
                // layout passes on the auto-sized box and the row.
                if (chk.Text != wrapped) { chk.Text = wrapped; }

                int chkHeight = chk.PreferredSize.Height;
                // One line fits the 30 px minimum; the row grows by the box's preferred height
                // plus 6 when the title wraps, and stays at least 32 high when an accessory is
                // present.
                int height = Math.Max(SingleLineRowHeight, chkHeight + 6);
                if (accessory != null) { height = Math.Max(height, 32); }
                if (row.Height != height) { row.Height = height; }

                chk.Location = new Point(0, Math.Max(0, (row.Height - chkHeight) / 2));
                if (right != null)
                {
                    // The accessory follows the title 6 px after it but is clamped to end 2 px
                    // inside the row: with chk.Right = 150 in a 328 row and a 52 panel, x =
                    // min(156, 274) = 156.
                    int x = Math.Min(chk.Right + 6, Math.Max(0, row.Width - right.Width - 2));
                    right.Location = new Point(x, Math.Max(0, (row.Height - right.Height) / 2));
                    if (accessory != null)
                    {
                        accessory.Location = new Point(4, Math.Max(0, (right.Height - accessory.Height) / 2));
                    }
                }
            }
            catch { }
        }

        /// <summary>以顯示寬度為準換行（保留 \n）：磁碟路徑等長文於此換成多行。</summary>
        private static string WrapToWidth(string text, Font font, int maxWidth)
        {
            // Null or empty text, a null font or a non-positive width returns the text as given.
            if (string.IsNullOrEmpty(text) || font == null || maxWidth <= 0) { return text; }
            StringBuilder outLines = new StringBuilder();
            // 標準化換行序列（CRLF / \n / \r）為 \n 再逐段折行
            string normalized = text.Replace("\r\n", "\n").Replace("\r", "\n");
            string[] paragraphs = normalized.Split(new[] { '\n' });
            for (int p = 0; p < paragraphs.Length; p++)
            {
                string para = paragraphs[p];
                // 空段僅保留換行
                bool emptyPara = para.Length == 0;
                // Every paragraph after the first is preceded by a newline, so empty paragraphs
                // still keep their line breaks.
                if (p > 0) { outLines.Append("\n"); }
                if (emptyPara) { continue; }

                // 整段放得下（或無法測量）時直接輸出
                try
                {
                    if (TextRenderer.MeasureText(para, font).Width <= maxWidth) { outLines.Append(para); continue; }
                }
                catch
                {
                    outLines.Append(para);
                    continue;
                }

                StringBuilder line = new StringBuilder();
                for (int i = 0; i < para.Length; i++)
                {
                    char c = para[i];

                    // 路徑分隔字元與標點在換行時留在本行行尾
                    bool isBreakPoint = @"/\.,;:!?）)］]>’』'-".IndexOf(c) >= 0;

                    // Each character is measured together with the current line, so wrapping
                    // follows the rendered width rather than a count of characters.
                    string candidate = line.ToString() + c;
                    bool overflow;
                    try
                    {
                        overflow = TextRenderer.MeasureText(candidate, font).Width > maxWidth;
                    }
                    catch
                    {
                        // If measuring fails the character counts as fitting and stays on the
                        // current line.
                        overflow = false;
                    }

                    // A single character that overflows on an empty line is still kept on that
                    // line, so every character is output and the loop always advances.
                    if (overflow && line.Length > 0)
                    {
                        // Separators and closing punctuation end the current line even if that
                        // line then runs past the width; any other character moves to start the
                        // next line.
                        if (isBreakPoint)
                        {
                            line.Append(c);
                            outLines.Append(line.ToString());
                            outLines.Append("\n");
                            line.Length = 0;
                        }
                        else
                        {
                            outLines.Append(line.ToString());
                            outLines.Append("\n");
                            line.Length = 0;
                            line.Append(c);
                        }
                    }
                    else
                    {
                        line.Append(c);
                    }
                }
                if (line.Length > 0) { outLines.Append(line.ToString()); }
            }
            return outLines.ToString();
        }

        private static bool ReadToggleState(GhMiniFeature feature)
        {
            bool actual = false;
            // A getter that is missing or throws reads as unchecked.
            try { actual = feature.GetChecked != null && feature.GetChecked(); } catch { }
            return actual;
        }

        /// <summary>
        /// 使用者點擊切換：以點擊後 CheckBox.Checked 的新值呼叫 SetChecked，
        /// 再以實際狀態回寫 UI；套用失敗時於提示中告知，成功時視需要持久化。
        /// </summary>
        private static void OnToggleClicked(CheckBox chk, GhMiniFeature feature, ToolTip tooltip)
        {
            // WinForms has already flipped Checked before Click is raised, so this is the state
            // the user asked for.
            bool clicked = chk.Checked; // 使用者期望的新狀態
            bool applied = true;        // 套用是否成功
            try { feature.SetChecked(clicked); }
            catch { applied = false; }

            bool actual = ReadToggleState(feature);
            // The state read back from the getter is what is shown; when it differs from the
            // click, the box falls back to the opposite of the click.
            if (actual != clicked)
            {
                actual = !clicked;
            }
            chk.Checked = actual;
            // A failed apply replaces the tooltip with the description plus a failure note; with
            // no description the tooltip is left as it was.
            if (!applied && !string.IsNullOrEmpty(feature.Description))
            {
                tooltip.SetToolTip(chk, feature.Description + "（設定套用失敗：狀態已自動回復）");
            }
            // 記憶切換狀態，重開後自動恢復
            if (applied && feature.Persist) { MiniFeatureStateStore.Save(feature.Name, actual); }
        }

        private void SyncToggles()
        {
            foreach (CheckBox toggle in _toggles)
            {
                try
                {
                    Func<bool> getter = toggle.Tag as Func<bool>;
                    if (getter == null) { continue; }
                    // Setting Checked from code does not raise Click, so syncing never calls a
                    // setter or saves state; a failing getter skips only that box.
                    toggle.Checked = getter();
                }
                catch { }
            }
        }
    }
}
