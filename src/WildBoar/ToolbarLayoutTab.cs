/*
 * Builds a management tab that shows toolbar items and Grasshopper component-tab widgets in one
 * checked ListView. A row's check box sets its visibility and its place in the list sets its
 * position. Each row keeps its state object in Tag. Checking a row writes Visible straight into
 * that object, and the arrow buttons reorder rows, so the list itself is the working copy. Apply,
 * Save and Reset gather the tagged states in list order and pass them to ToolbarManager and
 * WidgetLayoutManager. A master checkbox switches management through ToolbarManager and enables or
 * disables everything except itself and Close.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Grasshopper.GUI.Widgets;

namespace WildBoar
{
    /// <summary>
    /// 管理ウィンドウの「ツールバー」タブ。
    ///   ・per-item チェックボックス = Visible（表示/非表示）
    ///   ・▲▼ ボタン = 順序
    ///   ・上部の「WildBoar を使う」チェック = 真のマスタースイッチ
    ///   ・ツールバー行用と GH Widget (コンポーネントタブ) 行用の2系統を並列表示
    /// </summary>
    public class ToolbarLayoutTab : UserControl, IManagerTab
    {
        private readonly ListView _list;
        private readonly ImageList _images;
        /// <summary>
        /// Set while RebuildRows adds rows and while MoveSelected reinserts one, so any ItemChecked
        /// events they raise are not written back into the state objects.
        /// </summary>
        private bool _loading = false;

        // 操作系
        private FlowLayoutPanel _topPanel;
        private Button _btnApply;
        private Button _btnSave;
        private Button _btnReset;

        public string Title => "ツールバー";

        public Control CreateContent() => this;
        public void OnTabShown() { }

        public ToolbarLayoutTab()
        {
            // ---- master switch (top of tab) ----
            var masterPanel = BuildMasterSwitchPanel();
            Controls.Add(masterPanel);

            // ---- sub toolbar (position up/down) ----
            var topPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 36,
                FlowDirection = FlowDirection.LeftToRight,
                Padding = new Padding(6, 4, 6, 4),
                WrapContents = false
            };
            // MoveSelected takes -1 for one row up and +1 for one row down.
            topPanel.Controls.Add(MakeButton("▲ 上へ", (s, e) => MoveSelected(-1)));
            topPanel.Controls.Add(MakeButton("▼ 下へ", (s, e) => MoveSelected(+1)));
            var hint = new Label
            {
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 8, 0, 0),
                ForeColor = SystemColors.GrayText,
                Text = "項目を選択 → ↑↓ ボタンで位置を変更（チェックボックス=表示）"
            };
            topPanel.Controls.Add(hint);
            Controls.Add(topPanel);
            _topPanel = topPanel;

            // ---- images ----
            _images = new ImageList
            {
                ImageSize = new Size(16, 16),
                ColorDepth = ColorDepth.Depth32Bit
            };

            // ---- list ----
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
            _list.Columns.Add("名前", 240);
            _list.Columns.Add("種類", 130);
            _list.Columns.Add("バックエンド", 170);
            // Check changes go straight into the row's Tag state; nothing reaches the managers
            // until Apply or Save.
            _list.ItemChecked += OnItemChecked;
            Controls.Add(_list);

            // ---- 操作ボタン行 ----
            var btnPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 40,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(6, 6, 6, 6),
                WrapContents = false
            };

            _btnApply = MakeButton("適用", OnApplyClicked);
            _btnSave  = MakeButton("保存して Rhino に反映", OnSaveClicked);
            _btnReset = MakeButton("既定に戻す", OnResetClicked);
            var btnClose = MakeButton("閉じる", OnCloseClicked);

            // FlowLayoutPanel は末尾→先頭の順に並ぶので Controls.Add 順を逆にする
            btnPanel.Controls.Add(btnClose);
            btnPanel.Controls.Add(_btnReset);
            btnPanel.Controls.Add(_btnSave);
            btnPanel.Controls.Add(_btnApply);
            Controls.Add(btnPanel);
            // The Fill list goes to the front of the order, so it is docked last and takes only
            // the room the bars leave.
            _list.BringToFront();

            // Rows are built first, then the content is enabled or disabled to match the same
            // BarManagerSwitches value the master checkbox was initialised from.
            RebuildRows();
            SetContentEnabled(BarManagerSwitches.IsEnabled(Module1.ResolveStateKey<string>(unchecked(2997407655u - 1785808958u - 4240615541u))));
        }

        /// <summary>
        /// タブ内上部の強調スイッチ。「WildBoar を使う」= マスタースイッチ。
        /// OFFにすると `WildBoar.Toolbar` も無効化される（＝自身も Rhino から隠れる＝このタブに戻れない）ので注意書きを添える。
        /// </summary>
        private Panel BuildMasterSwitchPanel()
        {
            var panel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 44,
                Padding = new Padding(8, 5, 6, 2),
            };

            var warn = new Label
            {
                Dock = DockStyle.Fill,
                AutoSize = false,
                ForeColor = SystemColors.GrayText,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(6, 0, 0, 0),
                Text = "※ OFF にすると下記も含めて WildBoar が Rhino から隠れ、(再起動まで) 戻せません"
            };
            panel.Controls.Add(warn);

            // The initial Checked value is set before the CheckedChanged handler is attached, so
            // building the panel does not call SetManagementEnabled.
            var chk = new CheckBox
            {
                AutoSize = true,
                Dock = DockStyle.Left,
                Text = "WildBoar を使う",
                Checked = BarManagerSwitches.IsEnabled(Module1.ResolveStateKey<string>(unchecked(2997407655u - 1785808958u - 4240615541u)))
            };
            panel.Controls.Add(chk);

            // Turning the switch off calls SetManagementEnabled(false) and then greys out the
            // content. An exception from either call is swallowed, and the checkbox keeps its new
            // state.
            chk.CheckedChanged += (s, e) =>
            {
                try
                {
                    ToolbarManager.SetManagementEnabled(chk.Checked);
                    SetContentEnabled(chk.Checked);
                }
                catch { }
            };

            return panel;
        }

        /// <summary>
        /// マスタースイッチで「WildBoar を使う」が外れているとき、本体 UI を操作不可にする共通処理。
        /// </summary>
        private void SetContentEnabled(bool enabled)
        {
            try
            {
                // The null checks let this run even if some fields have not been created yet; the
                // handler above is attached before the list and buttons exist.
                if (_list != null) _list.Enabled = enabled;
                if (_topPanel != null) _topPanel.Enabled = enabled;
                // Close and the master checkbox are never disabled here, so the tab can still be
                // closed or switched back on.
                if (_btnApply != null) _btnApply.Enabled = enabled;
                if (_btnSave != null) _btnSave.Enabled = enabled;
                if (_btnReset != null) _btnReset.Enabled = enabled;
            }
            catch { }
        }

        private static Button MakeButton(string text, EventHandler onClick)
        {
            // サイズは呼出時の TextRenderer で計測して横に確保する
            var b = new Button
            {
                Text = text,
                Height = 28,
                Margin = new Padding(4, 0, 4, 0),
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter
            };
            // Width is the measured text width plus 28 pixels of padding, with a floor of 64. Text
            // measuring 50 px gives 78; text measuring 20 px gives 64.
            var measured = TextRenderer.MeasureText(text, b.Font);
            int w = measured.Width;
            b.Width = Math.Max(64, w + 28);
            b.Click += onClick;
            return b;
        }

        // -------------------------- list building --------------------------

        private void RebuildRows()
        {
            _loading = true;
            try
            {
                // Images are cleared together with the items because ImageIndex is a position in
                // _images; rebuilding both from empty keeps them aligned.
                _list.Items.Clear();
                _images.Images.Clear();

                // ====================================================
                // セクション1: ツールバー
                // ====================================================
                var states = ToolbarManager.GetCurrentStates();
                foreach (var s in states)
                {
                    // Null entries are skipped. Separators still get a row, grey text and a check
                    // box tied to their Visible flag.
                    if (s == null) continue;

                    var item = new ListViewItem(s.IsSeparator ? "――― ツールバー ―――" : ToolbarItemIdentity.GetDisplayName(s.Item));
                    item.Checked = s.Visible;
                    item.Tag = s;
                    item.ForeColor = s.IsSeparator ? SystemColors.GrayText : SystemColors.ControlText;

                    if (s.Item?.Image != null)
                    {
                        _images.Images.Add(s.Item.Image);
                        // The new image is the last one in the list, so its index is Count - 1.
                        // Rows without an image keep no ImageIndex.
                        item.ImageIndex = _images.Images.Count - 1;
                    }

                    // ---- 列: 種類 ----
                    item.SubItems.Add(ToolbarItemIdentity.GetSourceName(s.Item));
                    // The third column shows the runtime type name of the item, or an empty string
                    // when Item is null.
                    item.SubItems.Add(s.Item?.GetType().Name ?? "");

                    _list.Items.Add(item);
                }

                // ====================================================
                // セクション2: Grasshopper GH Widget (コンポーネント タブ)
                // ====================================================
                var widgetStates = WidgetLayoutManager.GetCurrentStates();

                // This header has a null Tag. MoveSelected refuses to move it, and neither
                // collector picks it up, so its check mark is for display only.
                ListViewItem widgetHeader = new ListViewItem("――― コンポーネント タブ ―――");
                widgetHeader.Checked = true;
                widgetHeader.Tag = null;
                widgetHeader.ForeColor = SystemColors.GrayText;
                widgetHeader.SubItems.Add("");
                widgetHeader.SubItems.Add("");
                _list.Items.Add(widgetHeader);

                foreach (var ws in widgetStates)
                {
                    if (ws == null) continue;

                    var wItem = new ListViewItem(ws.Name);
                    wItem.Checked = ws.Visible;
                    wItem.Tag = ws;
                    wItem.ForeColor = SystemColors.ControlText;

                    // 種類
                    wItem.SubItems.Add(ws.Widget != null ? "GH Widget" : "不明");

                    // 元は？
                    wItem.SubItems.Add(ws.TypeName);

                    // If reading one widget's icon fails, only that row is left without an image;
                    // the rebuild carries on.
                    try
                    {
                        if (ws.Widget != null)
                        {
                            Bitmap icon = ws.Widget.Icon_24x24;
                            if (icon != null)
                            {
                                _images.Images.Add(icon);
                                wItem.ImageIndex = _images.Images.Count - 1;
                            }
                        }
                    }
                    catch { }

                    _list.Items.Add(wItem);
                }
            }
            catch { }
            finally { _loading = false; }
        }

        private void OnItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (_loading) return;
            try
            {
                // --- ツールバー行 ---
                if (e.Item.Tag is ToolbarItemState s)
                {
                    // The tab's own toolbar item is always kept Visible = true, whatever the check
                    // box shows.
                    if (!ToolbarManager.IsSelf(s.Item))
                        s.Visible = e.Item.Checked;
                    else
                        s.Visible = true;
                    return;
                }

                // --- ウィジェット行 ---
                if (e.Item.Tag is WidgetItemState ws)
                {
                    ws.Visible = e.Item.Checked;
                    return;
                }
            }
            catch { }
        }

        private void MoveSelected(int direction)
        {
            try
            {
                // Only the first selected row counts; MultiSelect is off, so there is at most one.
                if (_list.SelectedItems.Count == 0) return;

                int idx = _list.SelectedItems[0].Index;

                // 見出し行は移動しない
                if (_list.Items[idx].Tag == null) return;

                // Movable rows are widget rows and non-separator toolbar rows; headers, separators
                // and unknown tags return early.
                var selItem = _list.Items[idx].Tag as ToolbarItemState;
                if (selItem == null && !(_list.Items[idx].Tag is WidgetItemState)) return;
                if (selItem != null && selItem.IsSeparator) return;

                // セパレーター行は飛ばして移動先を決める
                int target = idx + direction;
                // The target steps past toolbar separator rows in the chosen direction. It stops
                // at the first header, widget row or ordinary toolbar row.
                while (target >= 0 && target < _list.Items.Count)
                {
                    var tgtItem = _list.Items[target].Tag as ToolbarItemState;
                    if (tgtItem == null || !tgtItem.IsSeparator) break;
                    target += direction;
                }

                // 範囲検査（範囲外は無言で無視）
                if (target < 0) return;
                if (target >= _list.Items.Count) return;

                // _loading stays set through the finally block, so reinserting the checked row
                // cannot write its check state back.
                _loading = true;
                var item = _list.Items[idx];
                // Remove-then-insert at the target index swaps neighbours. With A,B,C and A
                // selected moving down: target 1, removal leaves B,C, insert at 1 gives B,A,C.
                _list.Items.RemoveAt(idx);
                _list.Items.Insert(target, item);
                // 移動後の項目が新しい位置で選択・表示されるようにする
                item.Selected = true;
                item.Focused = true;
                item.EnsureVisible();
            }
            catch { }
            finally { _loading = false; }
        }

        /// <summary>
        /// The list order becomes the toolbar order handed to the manager. Separators are included,
        /// because they are ToolbarItemState rows; the header and widget rows are skipped.
        /// </summary>
        private List<ToolbarItemState> CollectStates()
        {
            var list = new List<ToolbarItemState>();
            foreach (ListViewItem li in _list.Items)
            {
                // --- ツールバー行 ---
                if (li.Tag is ToolbarItemState s)
                    list.Add(s);
            }
            return list;
        }

        /// <summary>
        /// リスト上のウィジェット行のみを収集する
        /// </summary>
        private List<WidgetItemState> CollectWidgetStates()
        {
            var list = new List<WidgetItemState>();
            // Widget rows are collected in their current list order, which carries any reordering
            // done with the arrow buttons.
            foreach (ListViewItem li in _list.Items)
            { if (li.Tag is WidgetItemState ws) list.Add(ws); }
            return list;
        }

        /// <summary>
        /// The two calls sit in separate try blocks, so the widget layout is still applied if the
        /// toolbar apply throws.
        /// </summary>
        private void OnApplyClicked(object sender, EventArgs e)
        {
            // ツールバー分
            try { ToolbarManager.ApplyStates(CollectStates()); } catch { }
            // ウィジェット分
            try { WidgetLayoutManager.ApplyStates(CollectWidgetStates()); } catch { }
        }

        /// <summary>
        /// Both saves share one try block. If the toolbar save throws, the widget save and the
        /// confirmation message are skipped.
        /// </summary>
        private void OnSaveClicked(object sender, EventArgs e)
        {
            try
            {
                // ツールバー分
                ToolbarManager.SaveStates(CollectStates());
                // ウィジェット分
                WidgetLayoutManager.SaveStates(CollectWidgetStates());

                MessageBox.Show(this, "ツールバーを保存しました。", "保存完了", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch { }
        }

        private void OnResetClicked(object sender, EventArgs e)
        {
            try
            {
                // Nothing is reset unless the user presses OK in the confirmation dialog.
                if (MessageBox.Show(this, "ツールバー & コンポーネントタブの設定を既定（すべて textRhino.Visible = true）に戻しますか？",
                        "初期化", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;

                // ツールバー分
                ToolbarManager.RestoreDefaults();
                // ウィジェット分
                WidgetLayoutManager.RestoreDefaults();

                // The rows are rebuilt from the managers' current states, so the list shows the
                // restored defaults instead of the edited objects.
                RebuildRows();
            }
            catch { }
        }

        private void OnCloseClicked(object sender, EventArgs e)
        {
            // FindForm returns null when the tab is not hosted in a form; in that case Close does
            // nothing.
            var form = FindForm();
            if (form != null) form.Close();
        }
    }
}
