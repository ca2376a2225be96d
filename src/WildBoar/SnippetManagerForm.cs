/*
 * Lists Grasshopper user-object files (*.ghuser) under the roaming AppData Grasshopper\UserObjects
 * folder so they can be edited, renamed or deleted, and adds a switchable double-click search
 * popup to Grasshopper canvases. SnippetManagerForm tags each list row with its file path and
 * passes that path to EditSnippetDialog. The dialog reads the same file, writes the edited
 * description back and may rename the file. After a delete or save, Grasshopper's component server
 * is asked to clear stale user objects and update the ribbon. DoubleClickSearchBox keeps all its
 * state in static fields: the on/off flag, the hooked canvases, the single open popup and the
 * toolbar button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Image = System.Drawing.Image;

namespace WildBoar
{
    /// <summary>
    /// Fixed-size modal-style window with a button bar over a details list. Each row is one .ghuser
    /// file found anywhere below the user-object folder.
    /// </summary>
    internal class SnippetManagerForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Each item's Tag holds the full file path; EditSelected and DeleteSelected read it from
        /// the single selected row.
        /// </summary>
        private System.Windows.Forms.ListView _listView;

        /// <summary>
        /// Rebuilt on every access from the roaming AppData folder, so RefreshList always scans the
        /// current location.
        /// </summary>
        static string UoFolder { get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "UserObjects"); } }

        public SnippetManagerForm()
        {
            this.Text = "电池片段管理（双击编辑属性）";
            this.Size = new Size(680, 460);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            try { this.Icon = ToolbarController.ToolbarIcon; } catch { }

            var bar = new System.Windows.Forms.FlowLayoutPanel { Dock = System.Windows.Forms.DockStyle.Top, Height = 42, Padding = new Padding(10, 4, 10, 0) };
            bar.Controls.Add(Btn("刷新", 65, (s, e) => RefreshList()));
            bar.Controls.Add(Btn("编辑属性", 75, (s, e) => EditSelected()));
            bar.Controls.Add(Btn("删除", 55, (s, e) => DeleteSelected()));

            var container = new System.Windows.Forms.Panel { Dock = System.Windows.Forms.DockStyle.Fill, Padding = new Padding(10, 0, 10, 10) };
            _listView = new System.Windows.Forms.ListView { Dock = System.Windows.Forms.DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true, GridLines = true, MultiSelect = false };
            _listView.Columns.Add("名称", 150); _listView.Columns.Add("昵称", 110);
            _listView.Columns.Add("类别", 130); _listView.Columns.Add("子类", 110); _listView.Columns.Add("文件夹", 100);
            _listView.DoubleClick += (s, e) => EditSelected();
            container.Controls.Add(_listView);

            // WinForms docks the most recently added control first, so the bar, added next, takes
            // the top strip and the container fills what remains below it.
            this.Controls.Add(container);
            this.Controls.Add(bar);
            RefreshList();
        }

        static System.Windows.Forms.Button Btn(string t, int w, EventHandler h)
        {
            var b = new System.Windows.Forms.Button { Text = t, Width = w, Height = 35, TextAlign = ContentAlignment.MiddleCenter, Margin = new Padding(2, 2, 2, 2) };
            b.Click += h; return b;
        }

        /// <summary>
        /// Clears the list before scanning, so a failure leaves it empty or partly filled rather
        /// than stale. A missing folder gives an empty list. Each file is parsed by
        /// GH_UserObject.ReadFromFile; a file that throws is skipped by the inner catch, and the
        /// outer catch ends the scan on enumeration errors. The name column comes from the file
        /// name, not from the stored description.
        /// </summary>
        void RefreshList()
        {
            _listView.Items.Clear();
            try
            {
                if (!Directory.Exists(UoFolder)) return;
                foreach (var f in Directory.GetFiles(UoFolder, "*.ghuser", SearchOption.AllDirectories))
                {
                    try
                    {
                        var ou = new GH_UserObject();
                        ou.Path = f;
                        ou.ReadFromFile();
                        // Items are added in the order Directory.GetFiles returns them; the list
                        // is not sorted.
                        var item = new ListViewItem(System.IO.Path.GetFileNameWithoutExtension(f));
                        item.SubItems.Add(ou.Description?.NickName ?? "");
                        item.SubItems.Add(ou.Description?.Category ?? "");
                        item.SubItems.Add(ou.Description?.SubCategory ?? "");
                        // This column shows the full directory path, which tells apart files with
                        // the same name in different subfolders.
                        item.SubItems.Add(System.IO.Path.GetDirectoryName(f));
                        item.Tag = f;
                        _listView.Items.Add(item);
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// If the stored path no longer exists, the list is rebuilt instead of opening the dialog.
        /// After the dialog closes, the list is rebuilt only when it returns OK.
        /// </summary>
        void EditSelected()
        {
            if (_listView.SelectedItems.Count == 0) return;
            string f = _listView.SelectedItems[0].Tag as string;
            if (string.IsNullOrEmpty(f) || !File.Exists(f)) { RefreshList(); return; }
            using (var d = new EditSnippetDialog(f))
                if (d.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) RefreshList();
        }

        /// <summary>
        /// Asks for confirmation with the file name. It deletes the file and then refreshes both
        /// this list and Grasshopper's cached user objects. Any exception, such as a locked file,
        /// is shown as a message and leaves the list unchanged.
        /// </summary>
        void DeleteSelected()
        {
            if (_listView.SelectedItems.Count == 0) return;
            string f = _listView.SelectedItems[0].Tag as string;
            if (string.IsNullOrEmpty(f)) return;
            if (MessageBox.Show(this, "确定删除 \"" + System.IO.Path.GetFileNameWithoutExtension(f) + "\"？", "删除", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.Yes) return;
            try { File.Delete(f); RefreshList(); RefreshCS(); }
            catch (Exception ex) { MessageBox.Show(this, ex.Message); }
        }

        /// <summary>
        /// Grasshopper failures here are swallowed, so a delete that succeeded is never reported as
        /// failed.
        /// </summary>
        static void RefreshCS()
        {
            try { Grasshopper.Instances.ComponentServer.ClearStaleUserObjects(); GH_ComponentServer.UpdateRibbonUI(); } catch { }
        }
    }

    /// <summary>
    /// Editor for one .ghuser file path. The constructor gathers known categories, builds a
    /// five-row form with OK/Cancel, then loads the file's current values. OK saves, then sets
    /// DialogResult, which closes the dialog.
    /// </summary>
    internal class EditSnippetDialog : System.Windows.Forms.Form
    {
        System.Windows.Forms.TextBox _txtName;
        System.Windows.Forms.TextBox _txtNick;
        System.Windows.Forms.TextBox _txtDesc;
        System.Windows.Forms.ComboBox _cmbCat;
        System.Windows.Forms.ComboBox _cmbSub;
        string _file;
        /// <summary>
        /// Distinct, non-empty, sorted names offered in the category and subcategory combo boxes.
        /// </summary>
        List<string> _allCats;
        List<string> _allSubs;

        public EditSnippetDialog(string f)
        {
            _file = f;
            this.Text = "编辑属性";
            this.Size = new Size(320, 300);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            try { this.Icon = ToolbarController.ToolbarIcon; } catch { }

            // Must run before the combo boxes are built, because their item lists are copied from
            // _allCats and _allSubs.
            CollectCategories();

            var layout = new System.Windows.Forms.TableLayoutPanel { Dock = System.Windows.Forms.DockStyle.Fill, Padding = new Padding(10, 12, 10, 10), ColumnCount = 2, RowCount = 7 };
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(SizeType.Absolute, 55));
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(SizeType.Percent, 100));

            R(layout, 0, "名称", out _txtName);
            R(layout, 1, "昵称", out _txtNick);
            R(layout, 2, "描述", out _txtDesc, true);

            // 类别 row 3 — editable ComboBox
            layout.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(new System.Windows.Forms.Label { Text = "类别", TextAlign = ContentAlignment.MiddleRight, Dock = System.Windows.Forms.DockStyle.Fill }, 0, 3);
            // DropDown style lets the user type a category that is not yet in the list;
            // autocomplete suggests existing items while typing.
            _cmbCat = new System.Windows.Forms.ComboBox { Dock = System.Windows.Forms.DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDown, AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend, AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems };
            _cmbCat.Items.AddRange(_allCats.ToArray());
            layout.Controls.Add(_cmbCat, 1, 3);

            // 子类 row 4 — editable ComboBox
            layout.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(new System.Windows.Forms.Label { Text = "子类", TextAlign = ContentAlignment.MiddleRight, Dock = System.Windows.Forms.DockStyle.Fill }, 0, 4);
            _cmbSub = new System.Windows.Forms.ComboBox { Dock = System.Windows.Forms.DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDown, AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend, AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems };
            _cmbSub.Items.AddRange(_allSubs.ToArray());
            layout.Controls.Add(_cmbSub, 1, 4);

            var btnPanel = new System.Windows.Forms.Panel { Dock = System.Windows.Forms.DockStyle.Bottom, Height = 46 };
            var ok = new System.Windows.Forms.Button { Text = "确定", Width = 70, Height = 26, Top = 0, TextAlign = ContentAlignment.MiddleCenter };
            var cancel = new System.Windows.Forms.Button { Text = "取消", Width = 70, Height = 26, Top = 0, TextAlign = ContentAlignment.MiddleCenter };
            // Save runs before DialogResult is set, so the owner's RefreshList sees the written
            // file.
            ok.Click += (s, e) => { Save(); DialogResult = System.Windows.Forms.DialogResult.OK; };
            cancel.Click += (s, e) => { DialogResult = System.Windows.Forms.DialogResult.Cancel; };
            btnPanel.Controls.Add(ok); btnPanel.Controls.Add(cancel);
            // Centres the two buttons with a 10-pixel gap. Example: a 300-pixel-wide panel gives
            // total 150, ok.Left = 75 and cancel.Left = 155. Math.Max pins OK at 0 when the panel
            // is narrower than 150.
            btnPanel.Resize += (s, e) => {
                int total = ok.Width + cancel.Width + 10;
                ok.Left = Math.Max(0, (btnPanel.ClientSize.Width - total) / 2);
                cancel.Left = ok.Right + 10;
            };

            // btnPanel is added last, so it is docked first at the bottom and the table fills the
            // rest.
            this.Controls.Add(layout);
            this.Controls.Add(btnPanel);
            // Runs after all controls exist, because it writes into the text boxes and combo
            // boxes.
            LoadProps();
        }

        /// <summary>
        /// Merges category names from every component proxy with those stored in every user-object
        /// file. List.Contains gives case-sensitive de-duplication, so "Mesh" and "mesh" both stay.
        /// A proxy or file that throws is skipped. If the whole scan fails, whatever was gathered
        /// so far is still sorted and used.
        /// </summary>
        void CollectCategories()
        {
            _allCats = new List<string>();
            _allSubs = new List<string>();
            try
            {
                foreach (IGH_ObjectProxy proxy in AliasManager.GetProxies())
                {
                    try
                    {
                        var cat = proxy.Desc.Category ?? "";
                        var sub = proxy.Desc.SubCategory ?? "";
                        if (!string.IsNullOrEmpty(cat) && !_allCats.Contains(cat)) _allCats.Add(cat);
                        if (!string.IsNullOrEmpty(sub) && !_allSubs.Contains(sub)) _allSubs.Add(sub);
                    }
                    catch { }
                }
                // Same folder that SnippetManagerForm.UoFolder computes; the path is rebuilt here
                // independently.
                string uoFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "UserObjects");
                if (Directory.Exists(uoFolder))
                    foreach (var f in Directory.GetFiles(uoFolder, "*.ghuser", SearchOption.AllDirectories))
                        try
                        {
                            var ou = new GH_UserObject();
                            ou.Path = f;
                            ou.ReadFromFile();
                            var cat = ou.Description?.Category ?? "";
                            var sub = ou.Description?.SubCategory ?? "";
                            if (!string.IsNullOrEmpty(cat) && !_allCats.Contains(cat)) _allCats.Add(cat);
                            if (!string.IsNullOrEmpty(sub) && !_allSubs.Contains(sub)) _allSubs.Add(sub);
                        }
                        catch { }
            }
            catch { }
            _allCats.Sort();
            _allSubs.Sort();
        }

        /// <summary>
        /// Adds one label/text-box row at the given row index and hands the new box back through
        /// the out parameter. multi gives a 60-pixel multiline row with a vertical scroll bar;
        /// otherwise the row is 28 pixels.
        /// </summary>
        static void R(System.Windows.Forms.TableLayoutPanel t, int row, string label, out System.Windows.Forms.TextBox tb, bool multi = false)
        {
            t.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.Absolute, multi ? 60 : 28));
            t.Controls.Add(new System.Windows.Forms.Label { Text = label, TextAlign = ContentAlignment.MiddleRight, Dock = System.Windows.Forms.DockStyle.Fill }, 0, row);
            if (!multi) tb = new System.Windows.Forms.TextBox { Dock = System.Windows.Forms.DockStyle.Fill };
            else tb = new System.Windows.Forms.TextBox { Dock = System.Windows.Forms.DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
            t.Controls.Add(tb, 1, row);
        }

        /// <summary>
        /// The name box shows the file name without extension. If reading the file fails, every
        /// field stays blank and the dialog still opens.
        /// </summary>
        void LoadProps()
        {
            try
            {
                var ou = new GH_UserObject();
                ou.Path = _file;
                ou.ReadFromFile();
                _txtName.Text = System.IO.Path.GetFileNameWithoutExtension(_file);
                _txtNick.Text = ou.Description?.NickName ?? "";
                _txtDesc.Text = ou.Description?.Description ?? "";
                _cmbCat.Text = ou.Description?.Category ?? "";
                _cmbSub.Text = ou.Description?.SubCategory ?? "";
            }
            catch { }
        }

        /// <summary>
        /// Re-reads the file so that everything except the four edited fields is kept, writes the
        /// trimmed values, and saves to the same path before any rename. A null Description still
        /// causes the file to be rewritten unchanged.
        /// </summary>
        void Save()
        {
            try
            {
                var ou = new GH_UserObject();
                ou.Path = _file;
                ou.ReadFromFile();
                if (ou.Description != null)
                {
                    ou.Description.NickName = _txtNick.Text.Trim();
                    ou.Description.Description = _txtDesc.Text.Trim();
                    ou.Description.Category = _cmbCat.Text.Trim();
                    ou.Description.SubCategory = _cmbSub.Text.Trim();
                }
                ou.SaveToFile();
                string nn = _txtName.Text.Trim();
                // Renames only when the trimmed name is non-empty and differs by ordinal
                // comparison, so a case-only change such as "box" to "Box" counts. The new file
                // stays in the same folder with a .ghuser extension. File.Move throws if that name
                // already exists, and the catch below reports it.
                if (!string.IsNullOrEmpty(nn) && !nn.Equals(System.IO.Path.GetFileNameWithoutExtension(_file), StringComparison.Ordinal))
                    File.Move(_file, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_file), nn + ".ghuser"));
                // Same component-server refresh as SnippetManagerForm.RefreshCS, so the ribbon
                // reflects the new category or name.
                try { Grasshopper.Instances.ComponentServer.ClearStaleUserObjects(); GH_ComponentServer.UpdateRibbonUI(); } catch { }
            }
            catch (Exception ex) { MessageBox.Show(this, "保存失败：" + ex.Message); }
        }
    }

    /// <summary>
    /// Static feature switch, on by default. Install hooks canvases once per process; disabling
    /// never unhooks them, and the handlers and validator instead read _enabled each time.
    /// </summary>
    public static class DoubleClickSearchBox
    {
        /// <summary>
        /// Set before hooking and never reset, so Install runs at most once even if hooking fails.
        /// </summary>
        static bool _installed;
        static bool _enabled = true;
        /// <summary>
        /// Prevents a canvas from being subscribed twice; an entry is removed when its canvas is
        /// disposed.
        /// </summary>
        static readonly System.Collections.Generic.HashSet<Grasshopper.GUI.Canvas.GH_Canvas> _hooked = new System.Collections.Generic.HashSet<Grasshopper.GUI.Canvas.GH_Canvas>();
        /// <summary>
        /// At most one popup exists at a time; a new double-click closes the previous one.
        /// </summary>
        static SearchBoxForm _activeForm;
        static System.Windows.Forms.ToolStripButton _toolbarBtn;
        // validator：抑制 Grasshopper 原生拖线/双击弹出搜索框，仅走自定义弹窗
        sealed class SearchBoxValidator : Grasshopper.GUI.Canvas.GH_CanvasValidator
        {
            /// <summary>
            /// Reads the flag at call time, so toggling takes effect without re-registering:
            /// enabled refuses the built-in box, disabled allows it again.
            /// </summary>
            public override bool CanShowComponentSearchBox(System.Drawing.PointF pt)
            {
                return !_enabled;
            }
        }
        public static bool Enabled => _enabled;
        public static void SetEnabled(bool enabled)
        {
            // Switched on, the search is installed on the canvas (once); an unchanged value then
            // returns early, so the state store is written only on a real toggle.
            if (enabled) Install();
            if (_enabled == enabled) return;
            _enabled = enabled;
            MiniFeatureStateStore.Save("Double-Click Search", enabled);
            // Keeps the toolbar button in step when SetEnabled is called from somewhere other than
            // the button.
            try { if (_toolbarBtn != null && !_toolbarBtn.IsDisposed) _toolbarBtn.Checked = enabled; } catch { }
        }

        /// <summary>
        /// Returns the same button on every call unless it has been disposed. If the image resource
        /// cannot be loaded, text is set instead; the display style stays image-only.
        /// </summary>
        public static System.Windows.Forms.ToolStripButton CreateButton()
        {
            if (_toolbarBtn != null && !_toolbarBtn.IsDisposed) return _toolbarBtn;
            _toolbarBtn = new System.Windows.Forms.ToolStripButton();
            try { _toolbarBtn.Image = (Image)WildBoar.Properties.Resources.加强版搜索框; }
            catch { _toolbarBtn.Text = "搜索"; }
            _toolbarBtn.ImageScaling = ToolStripItemImageScaling.SizeToFit;
            _toolbarBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            _toolbarBtn.CheckOnClick = true;
            _toolbarBtn.Checked = _enabled;
            _toolbarBtn.ToolTipText = "加强版搜索框（双击画布空白弹出搜索框；开关）";
            // With CheckOnClick, Checked has already flipped when Click fires, so the new state is
            // passed on.
            _toolbarBtn.Click += (s, e) => SetEnabled(_toolbarBtn.Checked);
            return _toolbarBtn;
        }
        /// <summary>
        /// Hooks the canvas that exists now and then every canvas created later through
        /// CanvasCreated.
        /// </summary>
        public static void Install()
        {
            if (_installed) return;
            _installed = true;
            try
            {
                if (Grasshopper.Instances.ActiveCanvas != null) Hook(Grasshopper.Instances.ActiveCanvas);
            }
            catch { }
            Grasshopper.Instances.CanvasCreated += c =>
            {
                try { Hook(c); } catch { }
            };
        }

        static void Hook(Grasshopper.GUI.Canvas.GH_Canvas canvas)
        {
            // Skips null canvases and canvases already in _hooked, since HashSet.Add returns false
            // for a duplicate.
            if (canvas == null || !_hooked.Add(canvas)) return;
            canvas.MouseDoubleClick += OnDoubleClick;
            canvas.Disposed += (s, e) => { try { _hooked.Remove(canvas); } catch { } };
            // 注册 validator：抑制 Grasshopper 默认 "拖线/双击 -> 弹原生搜索框"
            try { canvas.AddValidator(new SearchBoxValidator()); } catch { }
        }

        /// <summary>
        /// Acts only when enabled and only for a left double-click on a canvas that has a document.
        /// UnprojectPoint turns the control pixel into canvas coordinates. A hit on any object's
        /// attributes, or an exception during the lookup, leaves the click to Grasshopper.
        /// Otherwise a new SearchBoxForm opens at the screen point, owned by the canvas's form.
        /// </summary>
        static void OnDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!_enabled) return;
            var canvas = sender as Grasshopper.GUI.Canvas.GH_Canvas;
            if (canvas == null || canvas.Document == null) return;
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return; // 只响应左键双击
            var pPt = canvas.Viewport.UnprojectPoint(e.Location);
            try { if (canvas.Document.FindAttribute(pPt, false) != null) return; }
            catch { return; }
            // Closing the old popup raises its FormClosed handler, which clears _activeForm while
            // it still points to that popup. The next line clears it anyway.
            try { if (_activeForm != null && !_activeForm.IsDisposed) _activeForm.Close(); } catch { }
            _activeForm = null;
            try
            {
                _activeForm = new SearchBoxForm(canvas, canvas.PointToScreen(e.Location));
                // Clears the field only if it still refers to this form, so a late close of an
                // older popup cannot drop the reference to a newer one.
                _activeForm.FormClosed += (s, ev) => { if (ReferenceEquals(_activeForm, s)) _activeForm = null; };
                _activeForm.Show(canvas.FindForm());
            }
            catch { }
        }
    }
}
