/*
 * Builds the table preview form: a top bar holding a file drop-down, a sheet drop-down and a range
 * checkbox, above a read-only grid that fills the rest of the window. Choosing a file calls
 * loadFile, binds its table if it has one and fills the sheet list. Filling that list selects a
 * sheet, which calls loadSheet and rebinds the grid. Checking the read-range box takes the current
 * grid selection from ComputeSelectedRange and stores it in _confirmedRange, and the read-all box
 * and the read-range box clear each other. When the form's visibility changes, the caller's
 * initial table is bound again and any requested range is highlighted.
 */
#nullable disable

using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Geometry.Morphs;
using Rhino.Input;
using Rhino.Render;
using System.Collections.Generic;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace WildBoar
{
    /// <summary>
    /// 表格预览窗口：选文件 → 选工作表 → 勾选"只读此范围" → 读取选中区域。
    /// </summary>
    public partial class 表格预览窗口 : Form
    {
        /// <summary>
        /// 构造时可传入已读取的表和文件路径，跳过文件选择直接显示
        /// </summary>
        public 表格预览窗口(DataTable initialTable, string filePath,
            Func<string, (DataTable Table, List<string> SheetNames)> loadFile,
            Func<string, DataTable> loadSheet,
            bool hasPort4Value = false, string highlightRange = null)
        {
            Text = "预览读取的表";
            Width = 800; Height = 600;
            StartPosition = FormStartPosition.CenterScreen;

            // 顶部工具栏
            var topBar = new Panel { Height = 34, Dock = DockStyle.Top, Padding = new Padding(4, 4, 4, 0) };

            var lblFile = new Label { Text = "文件:", AutoSize = true, Location = new System.Drawing.Point(8, 8) };
            _fileSelector = new ComboBox { Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };

            var lblSheet = new Label { Text = "工作表:", AutoSize = true };
            _sheetSelector = new ComboBox { Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };

            _chkSetStart = new CheckBox { Text = "只读此范围", AutoSize = true };
            _lblStart    = new Label    { Text = "(未选择)", AutoSize = true, ForeColor = System.Drawing.Color.Gray };

            // Lays out the top bar from left to right on every resize, each control placed after
            // the right edge of the one before it, so widening one control shifts every control
            // after it. For example, with a 34-pixel bar and a 21-pixel combo box, y is (34 - 21)
            // / 2 = 6, and the labels sit at 9.
            topBar.SizeChanged += (s, e) =>
            {
                int y = (topBar.Height - _fileSelector.Height) / 2;
                lblFile.Location = new System.Drawing.Point(8, y + 3);
                _fileSelector.SetBounds(lblFile.Right, y, _fileSelector.Width, _fileSelector.Height);
                lblSheet.Location = new System.Drawing.Point(_fileSelector.Right + 10, y + 3);
                _sheetSelector.SetBounds(lblSheet.Right, y, _sheetSelector.Width, _sheetSelector.Height);
                _chkSetStart.Location = new System.Drawing.Point(_sheetSelector.Right + 10, y + 3);
                _lblStart.Location    = new System.Drawing.Point(_chkSetStart.Right + 6, y + 5);
            };

            topBar.Controls.AddRange(new System.Windows.Forms.Control[]
                { lblFile, _fileSelector, lblSheet, _sheetSelector, _chkSetStart, _lblStart });

            // DataGridView
            Grid = new DataGridView
            {
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                Dock = DockStyle.Fill
            };
            Grid.CellMouseDown += Dgv_CellMouseDown;
            Grid.CellMouseMove += Dgv_CellMouseMove;
            Grid.CellMouseUp   += Dgv_CellMouseUp;
            Grid.MouseDoubleClick += Dgv_MouseDoubleClick;

            Controls.Add(Grid);
            Controls.Add(topBar);
            // Sets the grid's bounds directly so it starts below the top bar. For example, a
            // 561-pixel client height with the bar ending at 34 leaves the grid 527 pixels tall.
            Layout += (s, e) => Grid.SetBounds(0, topBar.Bottom, ClientSize.Width, ClientSize.Height - topBar.Bottom);

            // 读取全部与只读范围互斥
            _chkReadAll.CheckedChanged += (s, e) =>
            {
                // Unchecking the range box here runs its handler's else branch, which clears
                // _confirmedRange and the range label.
                if (_chkReadAll.Checked)
                    _chkReadRange.Checked = false;
            };

            // 只读范围：确认当前选中区域
            _chkReadRange.CheckedChanged += (s, e) =>
            {
                if (_chkReadRange.Checked)
                {
                    var range = ComputeSelectedRange();
                    // With an empty selection, the box is unchecked after the message. That
                    // re-enters this handler through the else branch and clears the stored range
                    // before the return.
                    if (string.IsNullOrEmpty(range))
                    {
                        MessageBox.Show(
                            Module1.ResolveSeparatorTip<string>(unchecked(2223990164u + 2121136467u ^ 48455983u)),
                            Module1.ResolveLaunchText<string>(unchecked(70206075u - 146954297u - 2083953097u + 4087809831u)));
                        _chkReadRange.Checked = false;
                        return;
                    }
                    // Only a non-empty range is kept. The label shows a prefix from Module1
                    // followed by the range text.
                    _confirmedRange = range;
                    _lblRange.Text = Module1.niz<string>(unchecked((214579018u ^ 2719851418u) + 3188307914u - 3841802104u)) + range;
                    // Unchecking read-all does nothing in that box's own handler, so this does not
                    // loop back.
                    _chkReadAll.Checked = false;
                }
                else
                {
                    _confirmedRange = null;
                    _lblRange.Text = "";
                }
            };

            // 填充文件列表
            _fileSelector.Items.Clear();
            // The list holds only the path passed in, so index 0 below always selects it.
            _fileSelector.Items.Add(filePath);

            // 填 Sheet 列表并选中指定项
            void PopulateSheets(IReadOnlyList<string> names, string sel)
            {
                _sheetSelector.Items.Clear();
                foreach (var n in names)
                    _sheetSelector.Items.Add(n);
                // Setting SelectedItem or SelectedIndex raises the sheet handler, so filling the
                // list also loads and binds that sheet. If sel is not found, the first sheet is
                // chosen. An empty list leaves no sheet selected and loads nothing.
                if (names.Contains(sel))
                    _sheetSelector.SelectedItem = sel;
                else if (_sheetSelector.Items.Count > 0)
                    _sheetSelector.SelectedIndex = 0;
            }

            // 文件切换：读文件 + 填 Sheet 列表
            _fileSelector.SelectedIndexChanged += (s, e) =>
            {
                var fp = _fileSelector.SelectedItem?.ToString();
                if (fp == null) return;
                try
                {
                    // A null Table leaves the grid unchanged. A null SheetNames throws inside the
                    // try, and the catch reports it.
                    var result = loadFile(fp);
                    if (result.Table != null)
                        BindTable(result.Table);
                    PopulateSheets(result.SheetNames, result.SheetNames.Count > 0 ? result.SheetNames[0] : "");
                }
                catch (Exception ex)
                {
                    // On failure, the message box uses the form title as its caption, and the grid
                    // keeps whatever it showed before.
                    MessageBox.Show("读取文件失败: " + ex.Message, Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            // Sheet 切换：换 DataSource 刷新表格
            _sheetSelector.SelectedIndexChanged += (s, e) =>
            {
                var sheet = _sheetSelector.SelectedItem?.ToString();
                if (sheet == null) return;
                try
                {
                    // The table comes from loadSheet with the selected sheet name as its only
                    // argument.
                    var table = loadSheet(sheet);
                    BindTable(table);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("读取 Sheet 失败: " + ex.Message, Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            // The index is set once both handlers are subscribed, so selecting the file calls
            // loadFile and fills the sheet list; the initial table is shown through VisibleChanged.
            _fileSelector.SelectedIndex = 0;

            // 直接展示已有数据
            VisibleChanged += (s, e) =>
            {
                // This runs on every visibility change, when the form is shown and when it is
                // hidden. A non-blank highlightRange becomes _startCell and is shown in the start
                // label.
                if (!string.IsNullOrWhiteSpace(highlightRange))
                {
                    _startCell = highlightRange;
                    _lblStart.Text = $"起始: {highlightRange}";
                    HighlightRange(highlightRange);
                }
                // Bound last, so the caller's initial table replaces whatever the file and sheet
                // handlers bound during construction.
                BindTable(initialTable);
            };
        }
    }
}
