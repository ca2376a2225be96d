/*
 * Event handlers and thin WinForms helpers for a preview window that shows sheet data in a grid.
 * Choosing a sheet loads a table through the loadSheet delegate and rebinds the grid. Range
 * selection updates the range label and, when allowed, the owner's confirmed range, and a restore
 * handler puts back the initial table and checkbox states. Toolbar layout places the selectors,
 * checkboxes and range label left to right in the top bar, and the grid fills the client area
 * below it. Mouse moves read the owner's resize fields to show split cursors near cell edges or to
 * apply a drag to a column width or row height.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Microsoft.VisualBasic;
using OfficeOpenXml;
using OfficeOpenXml.Table;
using OfficeOpenXml.DataValidation;

using Rhino;
using Rhino.Geometry;
using Rhino.UI;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Windows.Media;


namespace WildBoar
{
    public partial class 表格预览窗口 : Form
    {
        private sealed partial class RangeCallbacks
        {
            internal void OnSheetSelectionChanged(object s, System.EventArgs e)
            {
                // An empty selection gives null, so the handler returns without loading or
                // rebinding anything.
                object selectedSheet = GetSelectedItem(Owner._sheetSelector);
                string currentSheet = selectedSheet != null ? selectedSheet.ToString() : null;
                if (currentSheet == null)
                {
                    return;
                }
                try
                {
                    // A null table is treated as nothing to show, so the current grid contents
                    // stay bound; any exception the loader throws is reported in an error box
                    // instead of reaching the event source.
                    System.Data.DataTable table = loadSheet.Invoke(currentSheet);
                    if (table != null)
                    {
                        Owner.BindTable(table);
                    }
                }
                catch (System.Exception ex)
                {
                    ShowMessageBox("加载全部数据失败：\n" + ex.Message, "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
            }

            internal void ApplyRangeSelection(object s, System.EventArgs e)
            {
                // The label is refreshed even when the range is empty, so the user still sees the
                // current selection state.
                var range = Owner.ComputeSelectedRange();
                SetText(Owner._lblRange, "当前选区: " + range);
                if (!IsEmpty(range))
                {
                    SetEnabled(Owner._chkReadRange, true);
                    // The range is stored only while the range checkbox is already checked; a
                    // non-empty range just enables the box, leaving the choice to the user.
                    if (IsChecked(Owner._chkReadRange))
                    {
                        Owner._confirmedRange = range;
                    }
                }
            }

            internal void RestoreInitialState(object s, System.EventArgs e)
            {
                // Rebinds the table captured at construction, then sets the checkboxes to match
                // whether a starting range was supplied.
                Owner.BindTable(initialTable);
                if (hasPort4Value)
                {
                    // With a supplied range, that range is highlighted and read-all is cleared;
                    // otherwise read-all is checked. The range checkbox is cleared in both cases.
                    Owner.HighlightRange(highlightRange);
                    SetChecked(Owner._chkReadAll, false);
                }
                else
                {
                    SetChecked(Owner._chkReadAll, true);
                }
                SetChecked(Owner._chkReadRange, false);
            }

        }
			internal static bool IsChecked(System.Windows.Forms.CheckBox a)
			{
				return a.Checked;
			}
			internal static void SetChecked(System.Windows.Forms.CheckBox a, bool b)
			{
				a.Checked = b;
			}
			/// <summary>
			/// Both null and "" count as empty, so a range that could not be computed does not
			/// enable the range checkbox.
			/// </summary>
			internal static bool IsEmpty(string a)
			{
				return string.IsNullOrEmpty(a);
			}
			internal static System.Windows.Forms.DialogResult ShowMessage(string a, string b)
			{
				return System.Windows.Forms.MessageBox.Show(a, b);
			}
			internal static void SetText(System.Windows.Forms.Control a, string b)
			{
				a.Text = b;
			}
			internal static System.Windows.Forms.ComboBox.ObjectCollection GetItems(System.Windows.Forms.ComboBox a)
			{
				return a.Items;
			}
			internal static void ClearItems(System.Windows.Forms.ComboBox.ObjectCollection a)
			{
				a.Clear();
			}
			internal static int AddItem(System.Windows.Forms.ComboBox.ObjectCollection a, object b)
			{
				return a.Add(b);
			}
			internal static bool AdvanceEnumerator(System.Collections.IEnumerator a)
			{
				return a.MoveNext();
			}
			internal static void DisposeItem(System.IDisposable a)
			{
				a.Dispose();
			}
			internal static void SetSelectedItem(System.Windows.Forms.ComboBox a, object b)
			{
				a.SelectedItem = b;
			}
			internal static int GetItemCount(System.Windows.Forms.ComboBox.ObjectCollection a)
			{
				return a.Count;
			}
			internal static void SetSelectedIndex(System.Windows.Forms.ListControl a, int b)
			{
				a.SelectedIndex = b;
			}
			internal static System.Windows.Forms.DialogResult ShowMessageBox(string a, string b, System.Windows.Forms.MessageBoxButtons c, System.Windows.Forms.MessageBoxIcon d)
			{
				return System.Windows.Forms.MessageBox.Show(a, b, c, d);
			}
			internal static void SetEnabled(System.Windows.Forms.Control a, bool b)
			{
				a.Enabled = b;
			}
        private sealed class RangeToolbarState
        {
            public System.Windows.Forms.Panel topBar;
            public System.Windows.Forms.Label lblFile;
            public System.Windows.Forms.Label lblSheet;
            /// <summary>
            /// Gives access to the owning form, whose selectors, checkboxes and range label are
            /// positioned here.
            /// </summary>
            public 表格预览窗口.RangeCallbacks SheetContext;
			internal void PositionToolbarControls(object s, System.EventArgs e)
			{
				// Vertical offset that centers the file selector in the top bar, using integer
				// division: a 40 px bar and a 21 px selector give (40 - 21) / 2 = 9.
				int a = (GetHeight(topBar) - GetHeight(SheetContext.Owner._fileSelector)) / 2;
				// Labels and checkboxes sit 3 px lower than the selectors, and the range label 5
				// px lower, to line up with the selectors' text.
				lblFile.Location = new System.Drawing.Point(8, a + 3);
				SheetContext.Owner._fileSelector.SetBounds(lblFile.Right, a, SheetContext.Owner._fileSelector.Width, SheetContext.Owner._fileSelector.Height);
				// Each control is placed from the Right of the one before it, so the statements
				// must keep this order or later controls would use stale positions.
				lblSheet.Location = new System.Drawing.Point(SheetContext.Owner._fileSelector.Right + 10, a + 3);
				SheetContext.Owner._sheetSelector.SetBounds(lblSheet.Right, a, SheetContext.Owner._sheetSelector.Width, SheetContext.Owner._sheetSelector.Height);
				SheetContext.Owner._chkReadAll.Location = new System.Drawing.Point(SheetContext.Owner._sheetSelector.Right + 10, a + 3);
				SheetContext.Owner._chkReadRange.Location = new System.Drawing.Point(SheetContext.Owner._chkReadAll.Right + 6, a + 3);
				SheetContext.Owner._lblRange.Location = new System.Drawing.Point(SheetContext.Owner._chkReadRange.Right + 6, a + 5);
			}
            internal void ResizeGrid(object s, System.Windows.Forms.LayoutEventArgs e)
            {
                // The grid spans the full client width and starts at the bar's bottom edge, so a
                // 600 px client area with the bar ending at 40 gets a 560 px tall grid.
                SheetContext.Owner.Grid.SetBounds(0, GetBottom(topBar), GetClientSize(SheetContext.Owner).Width, SheetContext.Owner.ClientSize.Height - topBar.Bottom);
            }
			internal static int GetHeight(System.Windows.Forms.Control a)
			{
				return a.Height;
			}
			internal static int GetBottom(System.Windows.Forms.Control a)
			{
				return a.Bottom;
			}
			internal static System.Drawing.Size GetClientSize(System.Windows.Forms.Form a)
			{
				return a.ClientSize;
			}
		}
        private sealed partial class ColumnResizeContext {
            public 表格预览窗口 Owner;
            public System.Windows.Forms.DataGridView Grid;
            internal void HandleResizeMouseMove(object s, System.Windows.Forms.MouseEventArgs e)
            {
                // With no drag in progress, the move only chooses a cursor, based on where the
                // pointer is.
                if (Owner._resizeMode == 表格预览窗口.ResizeMode.None)
                {
                    // Pointer within the height of row 0: a non-negative result from the column
                    // edge test means a column border is under the pointer, so the vertical split
                    // cursor is shown.
                    if (GetMouseY(e) < GetRowHeight(GetRowAt(GetRows(Grid), 0)))
                    {
                        if (表格预览窗口.GetColumnRightEdge(Grid, GetMouseX(e)) >= 0)
                        {
                            SetCursor(Grid, GetVSplitCursor());
                            return;
                        }
                    }
                    else if (GetMouseX(e) >= 0 && GetMouseX(e) < GetColumnWidth(GetColumnAt(GetColumns(Grid), 0)))
                    {
                        if (表格预览窗口.GetRowBottomEdge(Grid, GetMouseY(e)) >= 0)
                        {
                            SetCursor(Grid, GetHSplitCursor());
                            return;
                        }
                    }
                    // Anywhere else, or when no edge is hit, the default cursor is restored.
                    SetCursor(Grid, GetDefaultCursor());
                    return;
                }

                if (Owner._resizeMode == 表格预览窗口.ResizeMode.ColumnWidth)
                {
                    // New width is the size at drag start plus the horizontal travel: start 100,
                    // pressed at x 50, now at x 30 gives 80. Results under 20 are ignored, so a
                    // drag never makes a column narrower than that.
                    var width = Owner._resizeStartSize + GetMouseX(e) - Owner._resizeStartX;
                    if (width >= 20)
                    {
                        SetColumnWidth(GetColumnAt(GetColumns(Grid), Owner._resizeIdx), width);
                    }
                    return;
                }

                // Any mode other than None or ColumnWidth is handled as a row-height drag, using
                // vertical travel, and heights under 10 are ignored.
                var height = Owner._resizeStartSize + GetMouseY(e) - Owner._resizeStartY;
                if (height >= 10)
                {
                    SetRowHeight(GetRowAt(GetRows(Grid), Owner._resizeIdx), height);
                }
            }
		}
    }
}
