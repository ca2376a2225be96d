/*
 * Supplies the preview window with spreadsheet-style column lettering, a long run of one-line
 * wrappers over WinForms grid, control, DataTable, enumerator and string members, and two nested
 * helper types. The lettering methods turn a zero-based or one-based column number into letters by
 * repeated division by 26. HandlerCache has a single shared instance whose methods handle a grid's
 * SortCompare and ColumnAdded events. Their delegate types match AddSortCompareHandler and
 * AddColumnAddedHandler, so those wrappers can attach them. PreviewCallbacks keeps the owning
 * window, four delegates and the current start cell and table together in one mutable object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace WildBoar 
{
    public partial class 表格预览窗口 : Form
    {
        // 静态方法：将列索引转换为Excel列名（如0→A，25→Z，26→AA）
        private static string ColumnIndexToName(int index)
    {
        // Letters are built from the right: each pass takes the remainder as the next letter and
        // prepends it, so the string grows leftward until the quotient runs out.
        string name = "";
        int tempIndex = index;
        while (true)
        {
            char currentChar = (char)('A' + tempIndex % 26);
            name = currentChar + name;
            // Subtracting 1 after dividing gives a numbering with no zero digit. Index 26 gives
            // remainder 0 ('A'), then 26/26-1 = 0 gives another 'A', then 0/26-1 = -1 stops,
            // yielding "AA". Index 27 gives 'B' then 'A', yielding "AB". Index 25 gives 'Z' and
            // stops at 25/26-1 = -1.
            tempIndex = tempIndex / 26 - 1;
            // The loop body runs at least once, so index 0 returns "A" rather than an empty
            // string. Input is expected to be 0 or more, because the C# remainder keeps the sign
            // and a negative index would produce a character below 'A'.
            if (tempIndex < 0)
            {
                break;
            }
        }
        return name;
    }

        // 假表头的灰色背景色，用于区分真实表头与自动生成的表头
        private static readonly Color FakeHeaderBg = Color.FromArgb(210, 210, 210);

        // 静态方法：将从1开始的列序号转换为Excel列名（如1→A，26→Z，27→AA）
        internal static string OneBasedIndexToName(int idx)
    {
        // Shifting to zero-based first makes this return the same as ColumnIndexToName(idx - 1).
        // For example, idx 1 becomes 0 and yields "A", and idx 27 becomes 26 and yields "AA". idx
        // must be 1 or more, for the same reason the zero-based version needs a non-negative
        // index.
        int tempIndex = idx - 1;
        string name = "";
        while (true)
        {
            char currentChar = (char)('A' + tempIndex % 26);
            name = currentChar + name;
            tempIndex = tempIndex / 26 - 1;
            if (tempIndex < 0)
            {
                break;
            }
        }
        return name;
    }

        /// <summary>
        /// Returns null when the combo box has no selection, so a caller has to check before
        /// casting.
        /// </summary>
        internal static object GetSelectedItem(ComboBox comboBox)
        {
            return comboBox.SelectedItem;
        }

        internal static bool IsCheckBoxChecked(CheckBox checkBox)
        {
            return checkBox.Checked;
        }

        internal static void SetFormIcon(Form form, Icon icon)
        {
            form.Icon = icon;
        }

        internal static void SetControlText(Control control, string text)
        {
            control.Text = text;
        }

        /// <summary>
        /// This and the wrappers that follow each forward to exactly one WinForms, ADO.NET or
        /// string member without adding checks, so their exceptions and null behaviour are those of
        /// the wrapped member.
        /// </summary>
        internal static DataGridView CreateDataGridView()
        {
            return new DataGridView();
        }

        internal static void SetAllowUserToAddRows(DataGridView grid, bool value)
        {
            grid.AllowUserToAddRows = value;
        }

        internal static void SetAllowUserToDeleteRows(DataGridView grid, bool value)
        {
            grid.AllowUserToDeleteRows = value;
        }

        internal static void SetAllowUserToResizeColumns(DataGridView grid, bool value)
        {
            grid.AllowUserToResizeColumns = value;
        }

        internal static void SetAllowUserToResizeRows(DataGridView grid, bool value)
        {
            grid.AllowUserToResizeRows = value;
        }

        internal static void SetGridReadOnly(DataGridView grid, bool value)
        {
            grid.ReadOnly = value;
        }

        internal static Color GetWindowColor()
        {
            return SystemColors.Window;
        }

        internal static void SetBackgroundColor(DataGridView grid, Color color)
        {
            grid.BackgroundColor = color;
        }

        internal static void SetBorderStyle(DataGridView grid, BorderStyle style)
        {
            grid.BorderStyle = style;
        }

        internal static void SetAutoSizeColumnsMode(DataGridView grid, DataGridViewAutoSizeColumnsMode mode)
        {
            grid.AutoSizeColumnsMode = mode;
        }

        internal static void SetAutoSizeRowsMode(DataGridView grid, DataGridViewAutoSizeRowsMode mode)
        {
            grid.AutoSizeRowsMode = mode;
        }

        /// <summary>
        /// RowTemplate is the row that new rows copy their settings from. SetRowHeight on it
        /// affects rows added afterwards, not rows already in the grid.
        /// </summary>
        internal static DataGridViewRow GetRowTemplate(DataGridView grid)
        {
            return grid.RowTemplate;
        }

        internal static void SetRowHeight(DataGridViewRow row, int height)
        {
            row.Height = height;
        }

        internal static void SetColumnHeadersVisible(DataGridView grid, bool value)
        {
            grid.ColumnHeadersVisible = value;
        }

        internal static void SetRowHeadersVisible(DataGridView grid, bool value)
        {
            grid.RowHeadersVisible = value;
        }

        internal static void SetColumnHeadersHeightSizeMode(DataGridView grid, DataGridViewColumnHeadersHeightSizeMode mode)
        {
            grid.ColumnHeadersHeightSizeMode = mode;
        }

        internal static void SetRowHeadersWidthSizeMode(DataGridView grid, DataGridViewRowHeadersWidthSizeMode mode)
        {
            grid.RowHeadersWidthSizeMode = mode;
        }

        /// <summary>
        /// Event subscriptions accumulate: calling any of these Add...Handler wrappers twice with
        /// the same delegate makes it run twice per event, and none of them unsubscribes.
        /// </summary>
        internal static void AddSortCompareHandler(DataGridView grid, DataGridViewSortCompareEventHandler handler)
        {
            grid.SortCompare += handler;
        }

        internal static void AddMouseMoveHandler(Control control, MouseEventHandler handler)
        {
            control.MouseMove += handler;
        }

        internal static void AddMouseDownHandler(Control control, MouseEventHandler handler)
        {
            control.MouseDown += handler;
        }

        internal static void AddMouseUpHandler(Control control, MouseEventHandler handler)
        {
            control.MouseUp += handler;
        }

        /// <summary>
        /// The handler only sees columns added after it is attached, including columns created by a
        /// later SetDataSource.
        /// </summary>
        internal static void AddColumnAddedHandler(DataGridView grid, DataGridViewColumnEventHandler handler)
        {
            grid.ColumnAdded += handler;
        }

        internal static void AddRowsAddedHandler(DataGridView grid, DataGridViewRowsAddedEventHandler handler)
        {
            grid.RowsAdded += handler;
        }

        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue, because its positive value does not
        /// fit in an int.
        /// </summary>
        internal static int GetAbsoluteValue(int value)
        {
            return Math.Abs(value);
        }

        internal static int GetFirstDisplayedScrollingColumnIndex(DataGridView grid)
        {
            return grid.FirstDisplayedScrollingColumnIndex;
        }

        internal static DataGridViewColumnCollection GetColumns(DataGridView grid)
        {
            return grid.Columns;
        }

        internal static DataGridViewColumn GetColumnAt(DataGridViewColumnCollection columns, int index)
        {
            return columns[index];
        }

        internal static bool IsBandVisible(DataGridViewBand band)
        {
            return band.Visible;
        }

        internal static int GetColumnWidth(DataGridViewColumn column)
        {
            return column.Width;
        }

        /// <summary>
        /// BaseCollection is the base of the grid's column, cell and selected-cell collections, so
        /// this one wrapper counts all three; row counts go through GetRowCount instead.
        /// </summary>
        internal static int GetCollectionCount(BaseCollection collection)
        {
            return collection.Count;
        }

        internal static DataGridViewRowCollection GetRows(DataGridView grid)
        {
            return grid.Rows;
        }

        internal static DataGridViewRow GetRowAt(DataGridViewRowCollection rows, int index)
        {
            return rows[index];
        }

        internal static int GetRowHeight(DataGridViewRow row)
        {
            return row.Height;
        }

        internal static int GetFirstDisplayedScrollingRowIndex(DataGridView grid)
        {
            return grid.FirstDisplayedScrollingRowIndex;
        }

        internal static int GetRowCount(DataGridViewRowCollection rows)
        {
            return rows.Count;
        }

        internal static void SetDataSource(DataGridView grid, object dataSource)
        {
            grid.DataSource = dataSource;
        }

        internal static void ClearColumns(DataGridViewColumnCollection columns)
        {
            columns.Clear();
        }

        internal static void ClearRows(DataGridViewRowCollection rows)
        {
            rows.Clear();
        }

        internal static DataColumnCollection GetDataTableColumns(DataTable table)
        {
            return table.Columns;
        }

        /// <summary>
        /// InternalDataCollectionBase is the base of both DataColumnCollection and
        /// DataRowCollection, so this one wrapper counts a table's columns as well as its rows.
        /// </summary>
        internal static int GetDataCollectionCount(InternalDataCollectionBase collection)
        {
            return collection.Count;
        }

        internal static DataGridViewTextBoxColumn CreateTextBoxColumn()
        {
            return new DataGridViewTextBoxColumn();
        }

        internal static void SetColumnName(DataGridViewColumn column, string name)
        {
            column.Name = name;
        }

        internal static void SetColumnWidth(DataGridViewColumn column, int width)
        {
            column.Width = width;
        }

        internal static void SetColumnSortMode(DataGridViewTextBoxColumn column, DataGridViewColumnSortMode mode)
        {
            column.SortMode = mode;
        }

        internal static DataGridViewCellStyle GetDefaultCellStyle(DataGridViewBand band)
        {
            return band.DefaultCellStyle;
        }

        internal static void SetCellStyleBackColor(DataGridViewCellStyle style, Color color)
        {
            style.BackColor = color;
        }

        internal static void SetCellStyleAlignment(DataGridViewCellStyle style, DataGridViewContentAlignment alignment)
        {
            style.Alignment = alignment;
        }

        /// <summary>
        /// Returns the index the appended column received, which equals the column count before the
        /// call.
        /// </summary>
        internal static int AddColumn(DataGridViewColumnCollection columns, DataGridViewColumn column)
        {
            return columns.Add(column);
        }

        internal static DataColumn GetDataColumnAt(DataColumnCollection columns, int index)
        {
            return columns[index];
        }

        internal static string GetDataColumnName(DataColumn column)
        {
            return column.ColumnName;
        }

        internal static void SetCellStyleWrapMode(DataGridViewCellStyle style, DataGridViewTriState mode)
        {
            style.WrapMode = mode;
        }

        /// <summary>
        /// A row from CreateRow starts with no cells. Cells added through AddCell take positions in
        /// order, and AddCell returns each new cell's index.
        /// </summary>
        internal static DataGridViewRow CreateRow()
        {
            return new DataGridViewRow();
        }

        internal static DataGridViewTextBoxCell CreateTextBoxCell()
        {
            return new DataGridViewTextBoxCell();
        }

        internal static void SetCellValue(DataGridViewCell cell, object value)
        {
            cell.Value = value;
        }

        internal static DataGridViewCellStyle GetCellStyle(DataGridViewCell cell)
        {
            return cell.Style;
        }

        internal static DataGridViewCellCollection GetCells(DataGridViewRow row)
        {
            return row.Cells;
        }

        internal static int AddCell(DataGridViewCellCollection cells, DataGridViewCell cell)
        {
            return cells.Add(cell);
        }

        internal static int AddRow(DataGridViewRowCollection rows, DataGridViewRow row)
        {
            return rows.Add(row);
        }

        internal static DataRowCollection GetDataTableRows(DataTable table)
        {
            return table.Rows;
        }

        internal static DataRow GetDataRowAt(DataRowCollection rows, int index)
        {
            return rows[index];
        }

        /// <summary>
        /// Reads by column position, so the index must lie within the table's column count.
        /// </summary>
        internal static object GetDataRowValue(DataRow row, int index)
        {
            return row[index];
        }

        /// <summary>
        /// The returned Graphics belongs to the caller and holds drawing resources until it is
        /// disposed, for example through DisposeObject.
        /// </summary>
        internal static Graphics CreateControlGraphics(Control control)
        {
            return control.CreateGraphics();
        }

        internal static IEnumerator GetEnumeratorOf(IEnumerable enumerable)
        {
            return enumerable.GetEnumerator();
        }

        /// <summary>
        /// Current is only meaningful after MoveNextItem has returned true. Reading it before the
        /// first move or after a false may throw.
        /// </summary>
        internal static object GetEnumeratorCurrent(IEnumerator enumerator)
        {
            return enumerator.Current;
        }

        internal static DataGridViewCell GetCellAt(DataGridViewCellCollection cells, int index)
        {
            return cells[index];
        }

        internal static object GetCellValue(DataGridViewCell cell)
        {
            return cell.Value;
        }

        internal static Font GetControlFont(Control control)
        {
            return control.Font;
        }

        /// <summary>
        /// Returns a SizeF, whose width and height can be fractional.
        /// </summary>
        internal static SizeF MeasureTextSize(Graphics graphics, string text, Font font)
        {
            return graphics.MeasureString(text, font);
        }

        internal static DataGridViewSelectedCellCollection GetSelectedCells(DataGridView grid)
        {
            return grid.SelectedCells;
        }

        internal static IEnumerator GetCollectionEnumerator(BaseCollection collection)
        {
            return collection.GetEnumerator();
        }

        internal static int GetCellColumnIndex(DataGridViewCell cell)
        {
            return cell.ColumnIndex;
        }

        internal static int GetCellRowIndex(DataGridViewCell cell)
        {
            return cell.RowIndex;
        }

        internal static bool MoveNextItem(IEnumerator enumerator)
        {
            return enumerator.MoveNext();
        }

        internal static void DisposeObject(IDisposable disposable)
        {
            disposable.Dispose();
        }

        /// <summary>
        /// Throws FormatException when the format names a placeholder index that lies beyond the
        /// args array.
        /// </summary>
        internal static string FormatText(string format, object[] args)
        {
            return string.Format(format, args);
        }

        internal static string JoinStrings(string separator, IEnumerable<string> values)
        {
            return string.Join(separator, values);
        }

        /// <summary>
        /// Returns true for null, empty and whitespace-only text alike, so it doubles as a null
        /// check.
        /// </summary>
        internal static bool IsBlankText(string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        internal static void ClearGridSelection(DataGridView grid)
        {
            grid.ClearSelection();
        }

        /// <summary>
        /// Empty pieces are kept: splitting "a,,b" on ',' gives three parts, with the middle one
        /// empty.
        /// </summary>
        internal static string[] SplitText(string text, char[] separators)
        {
            return text.Split(separators);
        }

        internal static string TrimText(string text)
        {
            return text.Trim();
        }

        internal static void SetCellSelected(DataGridViewCell cell, bool selected)
        {
            cell.Selected = selected;
        }

        /// <summary>
        /// The index must be from 0 to length - 1, or IndexOutOfRangeException is thrown.
        /// </summary>
        internal static char GetCharAt(string text, int index)
        {
            return text[index];
        }

        internal static int GetTextLength(string text)
        {
            return text.Length;
        }

        /// <summary>
        /// A startIndex equal to the length returns an empty string, and a larger one throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static string SubstringFrom(string text, int startIndex)
        {
            return text.Substring(startIndex);
        }

        [Serializable]
        private sealed partial class HandlerCache
        {
            /// <summary>
            /// The two delegate fields and EventSink are static, so every window shares them.
            /// EventSink is the one HandlerCache instance whose methods match these delegate types.
            /// </summary>
            public static DataGridViewSortCompareEventHandler SortCompareHandlerCache;
            public static DataGridViewColumnEventHandler ColumnAddedHandlerCache;
            public static readonly HandlerCache EventSink = new HandlerCache();

            // 按自然顺序比较单元格文本（如 A2 排在 A10 之前）
            internal void OnSortCompare(object sender, DataGridViewSortCompareEventArgs e)
            {
                // Each cell value is turned into text. A null cell value and a null text both
                // become an empty string, so blank cells compare equal to each other and to empty
                // text.
                object firstValue = GetFirstCellValue(e);
                string firstText = firstValue == null ? null : ValueToText(firstValue);
                if (firstText == null)
                {
                    firstText = "";
                }
                object secondValue = GetSecondCellValue(e);
                string secondText = secondValue == null ? null : ValueToText(secondValue);
                if (secondText == null)
                {
                    secondText = "";
                }
                // Setting Handled makes the grid use SortResult instead of its own comparison;
                // without it the result computed here would be ignored.
                SetSortResult(e, 表格预览窗口.StrCmpLogicalW(firstText, secondText));
                SetHandled(e, true);
            }

            // 禁止调整新添加列的宽度
            internal void OnColumnAdded(object sender, DataGridViewColumnEventArgs e)
            {
                // ColumnAdded fires for each column entering the grid, including columns generated
                // from a data source, so each one gets Resizable set to False on its own.
                SetResizable(GetEventColumn(e), DataGridViewTriState.False);
            }

            internal static object GetFirstCellValue(DataGridViewSortCompareEventArgs e)
            {
                return e.CellValue1;
            }

            internal static object GetSecondCellValue(DataGridViewSortCompareEventArgs e)
            {
                return e.CellValue2;
            }

            internal static void SetSortResult(DataGridViewSortCompareEventArgs e, int result)
            {
                e.SortResult = result;
            }

            /// <summary>
            /// Takes HandledEventArgs, the base class of DataGridViewSortCompareEventArgs, so the
            /// same wrapper can set Handled on any argument type derived from it.
            /// </summary>
            internal static void SetHandled(HandledEventArgs e, bool handled)
            {
                e.Handled = handled;
            }

            internal static DataGridViewColumn GetEventColumn(DataGridViewColumnEventArgs e)
            {
                return e.Column;
            }

            internal static void SetResizable(DataGridViewBand band, DataGridViewTriState resizable)
            {
                band.Resizable = resizable;
            }
        }

        private sealed partial class PreviewCallbacks
        {
            /// <summary>
            /// The fields are public and mutable on one object, so anything holding a reference to
            /// it reads the latest startCell and dataTable rather than values fixed at creation.
            /// </summary>
            public 表格预览窗口 Owner;
            /// <summary>
            /// loadFile maps a string to a DataTable paired with a list of strings, while loadSheet
            /// maps a string to a DataTable alone.
            /// </summary>
            public Func<string, ValueTuple<DataTable, List<string>>> loadFile;
            public Action<string> onSheetSelected;
            public Func<string, DataTable> loadSheet;
            public Action<string> onStartCellChanged;
            public string startCell;
            public DataTable dataTable;
        }
    }
}
