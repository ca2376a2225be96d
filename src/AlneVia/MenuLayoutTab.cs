/*
 * Builds a settings tab for the toolbar menu, with one checkable, reorderable row for each item
 * state from MenuManager, plus a master on/off switch. RebuildRows loads the states into the list
 * and keeps each state object in its row's Tag. Ticking a row writes straight into that state, and
 * the move buttons change the row order. Apply and Save then gather the states in row order and
 * hand them to MenuManager. A shared _loading flag stops check events raised by the code itself
 * from writing back into the states.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WildBoar;

namespace AlneVia
{
    public class MenuLayoutTab : UserControl, IManagerTab
    {
        private readonly ListView _list;
        /// <summary>
        /// Backs the list's SmallImageList; it is cleared and refilled together with the rows so
        /// image indexes stay in step.
        /// </summary>
        private readonly ImageList _images;
        /// <summary>
        /// True while rows are being rebuilt or moved by code, so OnItemChecked ignores the check
        /// events those changes raise.
        /// </summary>
        private bool _loading;
        private FlowLayoutPanel _topPanel;
        private Button _btnApply;
        private Button _btnSave;
        private Button _btnReset;

        public string Title => "菜單佈置";
        public Control CreateContent() { return this; }   // <- ホストはUserControl自体をタブにする
        public void OnTabShown() { }

        public MenuLayoutTab()
        {
            FlowLayoutPanel bottom;
            Button btnClose;

            // 底部按鈕（流式佈局）
            bottom = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 40,
                FlowDirection = FlowDirection.RightToLeft,   // ← 右から左並び
                Padding = new Padding(6, 6, 6, 6),
                WrapContents = false
            };
            // The three buttons kept in fields are the ones SetContentEnabled greys out; Close
            // stays usable even when the feature is off.
            _btnApply = MakeButton("套用", OnApplyClicked);
            _btnSave = MakeButton("儲存", OnSaveClicked);
            _btnReset = MakeButton("還原預設", OnResetClicked);
            btnClose = MakeButton("關閉", OnCloseClicked);

            // RightToLeft なので「Controls.Add」は“左→右”ではなく“右から順に詰める”扱い。
            // つまり最後に追加したものが最左に並びます。左→右の順に見せたい順の逆で追加すること！
            bottom.Controls.Add(_btnReset);
            bottom.Controls.Add(_btnSave);
            bottom.Controls.Add(_btnApply);
            bottom.Controls.Add(btnClose);

            Controls.Add(bottom);

            var panelMaster = BuildMasterSwitchPanel();

            _topPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 36,
                FlowDirection = FlowDirection.LeftToRight,   // 左寄せ固定
                Padding = new Padding(6, 4, 6, 4),
                WrapContents = false
            };
            _topPanel.Controls.Add(MakeButton("▲ 上移", (s, e) => MoveSelected(-1)));
            _topPanel.Controls.Add(MakeButton("▼ 下移", (s, e) => MoveSelected(1)));

            var hint = new Label
            {
                AutoSize = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 8, 0, 0),
                ForeColor = System.Drawing.SystemColors.GrayText,
                Text = "勾選：在工具列顯示；拖曳項目可調整順序"
            };
            _topPanel.Controls.Add(hint);

            Controls.Add(panelMaster);

            var images = new ImageList();
            images.ImageSize = new Size(16, 16);
            images.ColorDepth = ColorDepth.Depth32Bit;
            _images = images;

            _list = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                CheckBoxes = true,
                FullRowSelect = true,
                HideSelection = false,
                MultiSelect = false,
                SmallImageList = _images
            };
            _list.Columns.Add("顯示名稱", 240);
            _list.Columns.Add("來源", 130);
            _list.Columns.Add("ID", 170);
            _list.ItemChecked += OnItemChecked;

            // Rows are loaded before the list is added to the controls, so the first layout
            // already has its content.
            RebuildRows();

            Controls.Add(_list);
            Controls.Add(_topPanel);
            // The Fill list goes to the front of the order, so it is docked last and takes only
            // the room the bars leave.
            _list.BringToFront();

            // By this point the top panel and all buttons exist, so the whole content area gets
            // the stored switch state.
            SetContentEnabled(BarManagerSwitches.IsEnabled("MenuLayout"));
        }

        private Panel BuildMasterSwitchPanel()
        {
            var panel = new Panel();
            panel.Dock = DockStyle.Top;
            panel.Height = 44;
            panel.Padding = new Padding(8, 5, 6, 2);

            var lab = new Label
            {
                Dock = DockStyle.Fill,
                AutoSize = false,
                ForeColor = System.Drawing.SystemColors.GrayText,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new Padding(6, 0, 0, 0),
                Text = "勾選代表生效；未勾選時此功能不啟用、不擷取、也不會改動工具列（設定會保留）。"
            };
            panel.Controls.Add(lab);

            // Checked is set in the initializer before CheckedChanged is attached, so building the
            // panel does not call MenuManager.SetEnabled.
            var chk = new CheckBox
            {
                AutoSize = true,
                Dock = DockStyle.Left,
                Text = "啟用「菜單佈置」",
                Checked = BarManagerSwitches.IsEnabled("MenuLayout")
            };
            panel.Controls.Add(chk);

            chk.CheckedChanged += (s, e) =>
            {
                try
                {
                    // The manager is switched first; if it throws, the content area keeps its
                    // current enabled state.
                    MenuManager.SetEnabled(chk.Checked);
                    SetContentEnabled(chk.Checked);
                }
                catch { }
            };
            return panel;
        }

        /// <summary>
        /// Leaves the master checkbox and the Close button untouched, so the user can still turn
        /// the feature back on. The null checks let this run before the buttons are created.
        /// </summary>
        private void SetContentEnabled(bool enabled)
        {
            try
            {
                _list.Enabled = enabled;
                if (_topPanel != null) _topPanel.Enabled = enabled;
                if (_btnReset != null) _btnReset.Enabled = enabled;
                if (_btnApply != null) _btnApply.Enabled = enabled;
                if (_btnSave != null) _btnSave.Enabled = enabled;
            }
            catch { }
        }

        private static Button MakeButton(string text, EventHandler onClick)
        {
            var btn = new Button
            {
                Text = text,
                Height = 28,
                Margin = new Padding(4, 0, 4, 0),
                AutoSize = false,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            // Width is the measured text width plus 28 px of padding, but never less than 64. For
            // example, text measuring 50 px gives 78, and text measuring 20 px gives 64.
            var min = 64;
            var textSize = TextRenderer.MeasureText(text, btn.Font);
            var want = textSize.Width + 28;
            btn.Width = Math.Max(min, want);
            btn.Click += onClick;
            return btn;
        }

        private void RebuildRows()
        {
            // Setting row.Checked below would otherwise reach OnItemChecked and write the value
            // back into the state it came from.
            _loading = true;
            try
            {
                _list.Items.Clear();

                // Images are cleared together with the rows, so Count - 1 right after an Add is
                // the index of that row's icon. Rows whose item has no image get no ImageIndex.
                _images.Images.Clear();
                foreach (var st in MenuManager.GetCurrentStates())
                {
                    // Null states, and states with no item, produce no row, so they are also left
                    // out of what Apply and Save send.
                    if (st == null || st.Item == null) continue;

                    var row = new ListViewItem(MenuManager.GetDisplayName(st.Item));
                    row.Checked = st.Visible;        // 可視＝checked
                    // The row holds the state object itself, so check changes and reordering act
                    // on the same instances that CollectStates returns.
                    row.Tag = st;

                    // アイコン設定
                    if (st.Item.Image != null)
                    {
                        _images.Images.Add(st.Item.Image);
                        row.ImageIndex = _images.Images.Count - 1;
                    }

                    // 來源
                    row.SubItems.Add(ToolbarItemIdentity.GetSourceName(st.Item));

                    // ID（型名）
                    var id = st.Item.GetType().Name;
                    row.SubItems.Add(id);

                    _list.Items.Add(row);
                }
            }
            catch
            {
                // no-op
            }
            finally
            {
                _loading = false;
            }
        }

        private void OnItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (_loading) return;
            try
            {
                // Rows without a MenuItemState in Tag are ignored.
                var st = e.Item.Tag as MenuItemState;
                if (st != null)
                    st.Visible = e.Item.Checked;
            }
            catch { }
        }

        // ▲▼ ボタンから呼ぶ共通の並び替え関数
        private void MoveSelected(int direction)
        {
            try
            {
                if (_list.SelectedItems.Count == 0) return;
                var idx = _list.SelectedItems[0].Index;
                var newIdx = idx + direction;
                if (newIdx < 0 || newIdx >= _list.Items.Count) return;

                var item = _list.Items[idx];
                // Removing and re-inserting a checked item can raise check events, so the flag is
                // raised before the list changes.
                _loading = true;
                _list.Items.RemoveAt(idx);
                _list.Items.Insert(newIdx, item);
                // Selection and focus are set again on the moved row, so repeated clicks keep
                // moving the same item.
                item.Selected = true;
                item.Focused = true;
                item.EnsureVisible();
            }
            catch { }
            finally { _loading = false; }
        }

        /// <summary>
        /// The result follows the current top-to-bottom row order, and this is the order Apply and
        /// Save pass on.
        /// </summary>
        private List<MenuItemState> CollectStates()
        {
            var result = new List<MenuItemState>();
            foreach (System.Windows.Forms.ListViewItem row in _list.Items)
            {
                var st = row.Tag as MenuItemState;
                if (st != null) result.Add(st);
            }
            return result;
        }

        private void OnApplyClicked(object sender, EventArgs e)
        {
            // Apply only passes the states to the manager; it shows no confirmation.
            try { MenuManager.ApplyStates(CollectStates()); }
            catch { }
        }

        private void OnSaveClicked(object sender, EventArgs e)
        {
            try
            {
                MenuManager.SaveStates(CollectStates());
                // The confirmation appears only if SaveStates returned without throwing.
                MessageBox.Show(this, "設定已儲存", "AlneViaEx",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch { }
        }

        private void OnResetClicked(object sender, EventArgs e)
        {
            try
            {
                // Anything other than OK cancels, leaving both the states and the rows unchanged.
                if (MessageBox.Show(this, "要回復到魔犀智造的原始排序與顯示狀態嗎？",
                    "AlneViaEx", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                    return;

                MenuManager.RestoreDefaults();   // ← これで事前保存の復元も走る
                // The rows are reloaded from GetCurrentStates, so the list shows whatever the
                // manager holds after the restore, and earlier unsaved edits in the list are
                // dropped.
                RebuildRows();                   // 表示も更新
            }
            catch { }
        }

        private void OnCloseClicked(object sender, EventArgs e)
        {
            // FindForm returns null when the tab is not hosted in a form, and then nothing is
            // closed.
            var form = FindForm();
            if (form != null) form.Close();
        }
    }
}
