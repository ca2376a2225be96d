/*
 * Nested helper classes hold the preview form's event handlers, and each reaches the form's
 * controls and fields through an owner reference. RangeCallbacks carries the load delegates. A
 * file choice runs loadFile, binds any returned table and rebuilds the sheet list. The read-all
 * and read-range boxes are kept exclusive, and the current selection is stored as the confirmed
 * range. PreviewCallbacks shows the opening table and start cell. LayoutHandler places the top-bar
 * controls in a row and fits the grid below the bar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace WildBoar
{
    public partial class 表格预览窗口
    {
        /// <summary>Range mode: what the reader's preview hands the form, and its file and check-box handlers.</summary>
        private sealed partial class RangeCallbacks
        {
            /// <summary>
            /// Every handler goes through Owner, so it has to be set before any handler runs.
            /// </summary>
            public 表格预览窗口 Owner;
            public Func<string, (DataTable table, List<string> sheetNames)> loadFile;
            public Func<string, DataTable> loadSheet;
            public bool hasPort4Value;
            public DataTable initialTable;
            public string highlightRange;

            /// <summary>
            /// Selects sel when it is listed, otherwise the first sheet, and an empty list leaves
            /// nothing selected. For names "A","B" and sel "C", index 0 ("A") is selected.
            /// </summary>
            internal void PopulateSheets(IReadOnlyList<string> names, string sel)
            {
                ClearItems(GetItems(Owner._sheetSelector));
                foreach (string name in names)
                    AddItem(GetItems(Owner._sheetSelector), name);
                if (((ICollection<string>)names).Contains(sel))
                    SetSelectedItem(Owner._sheetSelector, sel);
                else if (GetItemCount(GetItems(Owner._sheetSelector)) > 0)
                    SetSelectedIndex(Owner._sheetSelector, 0);
            }

            internal void OnFileSelected(object s, EventArgs e)
            {
                // With no selected file there is nothing to load, so the handler returns.
                string fileName = GetSelectedItem(Owner._fileSelector)?.ToString();
                if (fileName == null)
                    return;
                try
                {
                    var (table, sheets) = loadFile(fileName);
                    // A null table leaves the grid as it is, but the sheet list is still rebuilt.
                    // With no sheets the empty name passed matches nothing.
                    if (table != null)
                        Owner.BindTable(table);
                    PopulateSheets(sheets, sheets.Count > 0 ? sheets[0] : "");
                }
                catch (Exception ex)
                {
                    // A failure in loading, binding or filling the list is reported here instead
                    // of propagating out of the handler.
                    ShowMessageBox("读取文件失败：\n" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            /// <summary>"Read all" and "read range" exclude each other.</summary>
            internal void OnReadAllChanged(object s, EventArgs e)
            {
                // Only the checked state acts, so when ApplySelectedRange unchecks read-all this
                // does nothing further.
                if (IsChecked(Owner._chkReadAll))
                    SetChecked(Owner._chkReadRange, false);
            }

            internal void ApplySelectedRange(object s, EventArgs e)
            {
                // Unchecking clears the confirmed range but leaves the range label's text as it
                // was.
                if (!IsChecked(Owner._chkReadRange))
                {
                    Owner._confirmedRange = null;
                    return;
                }
                // Read-all is turned off first. The result of ComputeSelectedRange is then stored
                // as returned and shown after the label prefix.
                SetChecked(Owner._chkReadAll, false);
                Owner._confirmedRange = Owner.ComputeSelectedRange();
                SetText(Owner._lblRange, "当前选区: " + Owner._confirmedRange);
            }
        }

        /// <summary>Start-cell mode: its helpers and the start cell shown when the form loads.</summary>
        private sealed partial class PreviewCallbacks
        {
            private static int GetColumnIndex(DataGridViewCellMouseEventArgs e) => e.ColumnIndex;

            private static int GetRowIndex(DataGridViewCellMouseEventArgs e) => e.RowIndex;

            /// <summary>Shows the table the form opened with, from its start cell when one is set.</summary>
            internal void ApplyStartCell(object s, EventArgs e)
            {
                // Binding comes before the start-cell check, so the table is shown even when no
                // start cell is given.
                Owner.BindTable(dataTable);
                if (string.IsNullOrWhiteSpace(startCell))
                    return;
                // A start cell also ticks the set-start box, fills its label and is highlighted in
                // the grid.
                Owner._startCell = startCell;
                SetChecked(Owner._chkSetStart, true);
                SetText(Owner._lblStart, startCell);
                Owner.HighlightRange(startCell);
            }
        }

        /// <summary>Lays out the start-cell mode's top bar and the grid under it.</summary>
        private sealed class LayoutHandler
        {
            public PreviewCallbacks Context;
            public Panel topBar;
            public Label lblFile;
            public Label lblSheet;

            internal void ArrangeControls(object s, EventArgs e)
            {
                表格预览窗口 owner = Context.Owner;
                // y centres the file combo in the bar. Each control then starts from the previous
                // one's Right edge, so a wider label or combo pushes the rest along.
                int y = (topBar.Height - owner._fileSelector.Height) / 2;
                lblFile.Location = new System.Drawing.Point(8, y + 3);
                owner._fileSelector.SetBounds(lblFile.Right, y, owner._fileSelector.Width, owner._fileSelector.Height);
                lblSheet.Location = new System.Drawing.Point(owner._fileSelector.Right + 10, y + 3);
                owner._sheetSelector.SetBounds(lblSheet.Right, y, owner._sheetSelector.Width, owner._sheetSelector.Height);
                owner._chkSetStart.Location = new System.Drawing.Point(owner._sheetSelector.Right + 10, y + 3);
                owner._lblStart.Location = new System.Drawing.Point(owner._chkSetStart.Right + 6, y + 5);
            }

            internal void ResizeGrid(object s, LayoutEventArgs e)
            {
                表格预览窗口 owner = Context.Owner;
                // The grid takes the client area below the bar. A client height of 561 with the
                // bar ending at 34 gives a grid 527 high.
                owner.Grid.SetBounds(0, topBar.Bottom, owner.ClientSize.Width, owner.ClientSize.Height - topBar.Bottom);
            }
        }

        private sealed partial class HandlerCache
        {
            /// <summary>
            /// A null value throws here, since ToString is called on it directly.
            /// </summary>
            private static string ValueToText(object value) => value.ToString();
        }
    }
}
