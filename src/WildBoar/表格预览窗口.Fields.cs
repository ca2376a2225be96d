/*
 * Holds the fields, result properties and constructors of a preview window that shows a DataTable
 * in a grid below a top bar of file and sheet drop-downs. The first full constructor adds a
 * start-cell checkbox and passes its events to a PreviewCallbacks object, with LayoutHandler
 * placing the controls. The second adds read-whole-sheet and read-range checkboxes, wired to
 * RangeCallbacks and RangeToolbarState. The ref constructor shows only the grid. Callers read the
 * user's choices back through null-tolerant properties, which give null or false for controls the
 * chosen constructor never created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WildBoar
{
	public partial class 表格预览窗口 : Form
	{
		private readonly DataGridView Grid;
		private readonly ComboBox _sheetSelector;
		private readonly ComboBox _fileSelector;
		private readonly CheckBox _chkReadAll;
		private readonly CheckBox _chkReadRange;
		private readonly Label _lblRange;
		private string _confirmedRange;
		private ResizeMode _resizeMode;
		/// <summary>
		/// Working values for a resize drag, kept in fields so they carry over from one grid mouse
		/// event to the next.
		/// </summary>
		private int _resizeIdx, _resizeStartX, _resizeStartY, _resizeStartSize;
		
		private readonly CheckBox _chkSetStart;
		private readonly Label _lblStart;
		private string _startCell; // 当前起点单元格，null 表示 A1
		/// <summary>
		/// Both start at 1, so the table's first cell maps to sheet cell A1 until something sets
		/// them.
		/// </summary>
		private int _firstRow = 1, _firstCol = 1; // the sheet row and column of the table's first cell

		// Windows 自然排序比较
		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		private static extern int StrCmpLogicalW(string x, string y);

		/// <summary>
		/// The null checks matter because the ref constructor never creates the selectors. In that
		/// case the result is null, and it is also null when no item is selected.
		/// </summary>
		public string SelectedSheet => (_sheetSelector?.SelectedItem) as string;
		public string SelectedFile => (_fileSelector?.SelectedItem) as string;
		public bool ReadAll => _chkReadAll != null && _chkReadAll.Checked;
		public bool ReadRange => _chkReadRange != null && _chkReadRange.Checked;

		/// <summary>
		/// Resolves to one of three results. Null means the whole table from A1. An empty string
		/// means the whole sheet, or range mode with nothing confirmed yet. Otherwise it is the
		/// range last confirmed. In the start-cell constructor both checkboxes stay null, so this
		/// always returns null there.
		/// </summary>
		public string SelectedRange
		{
			get
			{
				if (!ReadRange)
				{
					if (ReadAll) return "";
					return null; // null = A1 全表
				}
				// 仅在「确认选取」时更新
				return _confirmedRange ?? "";
			}
		}

		/// <summary>
		/// Returns the start cell only while the checkbox is ticked, so a stored cell is ignored
		/// once the user unticks it.
		/// </summary>
		public string StartCell => (_chkSetStart != null && _chkSetStart.Checked) ? _startCell : null;
		public bool SetStartChecked => _chkSetStart != null && _chkSetStart.Checked;

		public void UpdateTable(DataTable table)
		{
			// A null table is ignored and the current grid contents stay as they are.
			if (table != null)
			{
				BindTable(table);
				// The start-cell highlight is applied again after each rebind, using whatever
				// _startCell currently holds.
				HighlightRange(_startCell);
			}
		}

		// 表格面板构造：支持 Port4 下拉选择、设置起始位置
		public 表格预览窗口(DataTable dataTable,
			IReadOnlyList<string> fileNames, string currentFile,
			IReadOnlyList<string> sheetNames, string currentSheet,
			Func<string, (DataTable table, List<string> sheetNames)> loadFile,
			Func<string, DataTable> loadSheet,
			Action<string> onSheetSelected, string startCell, Action<string> onStartCellChanged)
		{
			var callbacks = new PreviewCallbacks
			{
				Owner = this,
				loadFile = loadFile,
				onSheetSelected = onSheetSelected,
				loadSheet = loadSheet,
				onStartCellChanged = onStartCellChanged,
				startCell = startCell,
				dataTable = dataTable
			};
			var layout = new LayoutHandler { Context = callbacks };

			// 设置起始位置容器
			layout.topBar = new Panel { Dock = DockStyle.Top, Height = 36 };
			layout.lblFile = new Label { Text = "文件:", TextAlign = ContentAlignment.MiddleLeft, AutoSize = true };
			_fileSelector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 185 };
			layout.lblSheet = new Label
			{
				Text = "表:",
				TextAlign = ContentAlignment.MiddleLeft,
				AutoSize = false,
				Size = new Size(55, 21)
			};
			_sheetSelector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
			_chkSetStart = new CheckBox { Text = "启用", AutoSize = true };
			_lblStart = new Label { Text = "", AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };

			layout.topBar.Controls.Add(_chkSetStart);
			layout.topBar.Controls.Add(_lblStart);
			layout.topBar.Controls.Add(layout.lblFile);
			layout.topBar.Controls.Add(_fileSelector);
			layout.topBar.Controls.Add(layout.lblSheet);
			layout.topBar.Controls.Add(_sheetSelector);
			layout.topBar.Resize += layout.ArrangeControls;
			this.Size = new Size(800, 500);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Icon = ToolbarController.ToolbarIcon;
			this.Text = "SolneTia-预览";

			// 初始化 Port4 下拉
			foreach (var f in fileNames) _fileSelector.Items.Add(f);
			// If currentFile is not in the list, no item becomes selected and SelectedFile returns
			// null.
			_fileSelector.SelectedItem = currentFile;
			callbacks.FillSheetSelector(sheetNames, currentSheet);

			// The handlers are attached only after the initial selections are set, so filling the
			// drop-downs does not trigger a file or sheet reload.
			_fileSelector.SelectedIndexChanged += callbacks.OnFileSelected;
			_sheetSelector.SelectedIndexChanged += callbacks.OnSheetSelected;

			this.Controls.Add(layout.topBar);
			Grid = BuildDgv();
			Grid.CellMouseClick += callbacks.OnGridCellMouseClick;

			this.Controls.Add(Grid);
			// The grid is not docked here; the layout handler sizes it on every form Layout event
			// to fit beneath the top bar.
			this.Layout += layout.ResizeGrid;
			// Runs once, when the form first loads, so the initial start cell is applied only
			// after the grid and its data exist.
			this.Load += callbacks.ApplyStartCell;
		}

		public 表格预览窗口(DataTable initialTable,
			IReadOnlyList<string> fileNames, string currentFile,
			IReadOnlyList<string> sheetNames, string currentSheet,
			Func<string, (DataTable table, List<string> sheetNames)> loadFile,
			Func<string, DataTable> loadSheet, bool hasPort4Value = false,
			string highlightRange = null)
		{
			var callbacks = new RangeCallbacks
			{
				Owner = this,
				loadFile = loadFile,
				loadSheet = loadSheet,
				hasPort4Value = hasPort4Value,
				initialTable = initialTable,
				highlightRange = highlightRange
			};
			var toolbar = new RangeToolbarState { SheetContext = callbacks };

			// 顶部控制条
			toolbar.topBar = new Panel { Dock = DockStyle.Top, Height = 36 };
			toolbar.lblFile = new Label
			{
				Text = "文件:",
				TextAlign = ContentAlignment.MiddleLeft,
				AutoSize = false,
				Size = new Size(38, 21)
			};
			_fileSelector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 195 };
			toolbar.lblSheet = new Label
			{
				Text = "表:",
				TextAlign = ContentAlignment.MiddleLeft,
				AutoSize = false,
				Size = new Size(55, 21)
			};
			_sheetSelector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
			_chkReadAll = new CheckBox { Text = "读取整表", AutoSize = true };
			
			// 读取固定范围复选框
			_chkReadRange = new CheckBox { Text = "读取使用范围", AutoSize = true, Enabled = false };
			_lblRange = new Label { Text = "", AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };

			toolbar.topBar.Controls.Add(_chkReadAll);
			toolbar.topBar.Controls.Add(_chkReadRange);
			toolbar.topBar.Controls.Add(_lblRange);
			toolbar.topBar.Controls.Add(toolbar.lblFile);
			toolbar.topBar.Controls.Add(_fileSelector);
			toolbar.topBar.Controls.Add(toolbar.lblSheet);
			toolbar.topBar.Controls.Add(_sheetSelector);
			toolbar.topBar.Resize += toolbar.PositionToolbarControls;
			_chkReadAll.CheckedChanged += callbacks.OnReadAllChanged;
			_chkReadRange.CheckedChanged += callbacks.ApplySelectedRange;
			this.Size = new Size(800, 500);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Icon = ToolbarController.ToolbarIcon;
			this.Text = "SolneTia-预览";

			foreach (var f in fileNames) _fileSelector.Items.Add(f);
			_fileSelector.SelectedItem = currentFile;
			callbacks.PopulateSheets(sheetNames, currentSheet);

			_fileSelector.SelectedIndexChanged += callbacks.OnFileSelected;
			_sheetSelector.SelectedIndexChanged += callbacks.OnSheetSelectionChanged;

			this.Controls.Add(toolbar.topBar);
			Grid = BuildDgv();
			// Every change in the grid selection goes to the callbacks. SelectedRange reports only
			// the range they have confirmed, not the live selection.
			Grid.SelectionChanged += callbacks.ApplyRangeSelection;
			this.Controls.Add(Grid);
			this.Layout += toolbar.ResizeGrid;
			this.Load += callbacks.RestoreInitialState;
		}

		// 简易构造（后兼容）
		public 表格预览窗口(ref DataTable table)
		{
			Grid = BuildDgv();
			StartPosition = FormStartPosition.CenterScreen;
			this.Controls.Add(Grid);
			this.Size = new Size(800, 500);
			this.Icon = ToolbarController.ToolbarIcon;
			this.Text = "SolneTia-预览";
			BindTable(table);
			Grid.Dock = DockStyle.Fill;
		}
	}
}
