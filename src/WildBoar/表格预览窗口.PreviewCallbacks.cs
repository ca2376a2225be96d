/*
 * Connects the preview window's file selector, sheet selector and grid to the loader and
 * notification delegates held by PreviewCallbacks. Picking a file calls loadFile, binds the
 * returned table to the owner's grid and refills the sheet list. Picking a sheet first reports its
 * name through onSheetSelected, then loads and binds that sheet. When the start-cell checkbox is
 * ticked, a grid click turns the clicked position into a cell name, which is stored on the owner,
 * shown in its label and passed to onStartCellChanged. Load errors are shown in a message box and
 * are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace WildBoar
{
    public partial class 表格预览窗口 : Form
    {
        private sealed partial class PreviewCallbacks
        {
            /// <summary>
            /// Rebuilds the sheet list from names. It selects sel when names contains it, otherwise
            /// the first entry; with an empty list nothing is selected.
            /// </summary>
            internal void FillSheetSelector(IReadOnlyList<string> names, string sel)
            {
                ClearItems(GetItems(Owner._sheetSelector));
                IEnumerator<string> enumerator = names.GetEnumerator();
                try
                {
                    // The finally block disposes the enumerator even if adding an item throws.
                    while (AdvanceEnumerator(enumerator))
                    {
                        string item = enumerator.Current;
                        AddItem(GetItems(Owner._sheetSelector), item);
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        DisposeItem(enumerator);
                    }
                }
                // The test is against names, not against the items now in the control.
                if (Enumerable.Contains(names, sel))
                {
                    SetSelectedItem(Owner._sheetSelector, sel);
                }
                else if (GetItemCount(GetItems(Owner._sheetSelector)) > 0)
                {
                    SetSelectedIndex(Owner._sheetSelector, 0);
                }
            }

            internal void OnFileSelected(object s, EventArgs e)
            {
                object selected = GetSelectedItem(Owner._fileSelector);
                string fileName = (selected == null) ? null : selected.ToString();
                // Having no file selected yields null, and the handler then does nothing.
                if (fileName == null)
                {
                    return;
                }
                try
                {
                    (DataTable table, List<string> sheets) = loadFile(fileName);
                    // A null table leaves the current grid binding as it is, but the sheet list is
                    // still refilled.
                    if (table != null)
                    {
                        Owner.BindTable(table);
                    }
                    // For a file with no sheets, "" is passed; the list is empty, so no selection
                    // is made.
                    FillSheetSelector(sheets, (sheets.Count > 0) ? sheets[0] : "");
                }
                catch (Exception ex)
                {
                    ShowMessageBox(Module1.GetInputTooltip<string>(3776934904u ^ 3319936883u ^ 2158538039u ^ 3964371856u ^ 3964371856u) + ex.Message, Module1.ResolveLabel<string>(unchecked(3758600816u + 3728920898u + 1191802430u)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            internal void OnSheetSelected(object s, EventArgs e)
            {
                object selected = GetSelectedItem(Owner._sheetSelector);
                string sheetName = (selected == null) ? null : selected.ToString();
                if (sheetName == null)
                {
                    return;
                }
                // The listener is told of the sheet before loading, so it hears of the change even
                // if the load below fails.
                onSheetSelected(sheetName);
                try
                {
                    DataTable item = loadSheet(sheetName);
                    if (item != null)
                    {
                        Owner.BindTable(item);
                    }
                }
                catch (Exception ex)
                {
                    ShowMessageBox(Module1.GetIdentifierText<string>(2883688770u ^ 2065260538u) + ex.Message, Module1.ResolveLogPrefix<string>(unchecked((3194772670u + 3918204347u ^ 2169875165u) + 2474544838u)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            internal void OnGridCellMouseClick(object s, DataGridViewCellMouseEventArgs e)
            {
                if (!IsChecked(Owner._chkSetStart))
                {
                    return;
                }
                // Only indexes of 1 or more pass, so the first grid column and the first row never
                // set a start cell.
                if (GetColumnIndex(e) <= 0 || GetRowIndex(e) <= 0)
                {
                    return;
                }
                // The grid place is counted from the table's first cell; for a table starting at
                // C3, column 2 and row 2 give "D4".
                Owner._startCell = 表格预览窗口.ColumnIndexToName(Owner._firstCol + GetColumnIndex(e) - 2) + (Owner._firstRow + GetRowIndex(e) - 1).ToString();
                Owner._lblStart.Text = Module1.nir<string>(unchecked(1178680945u - 508004791u) ^ 2562550163u ^ 1803400933u ^ 3513432164u ^ 3513432164u) + Owner._startCell;
                // The delegate is copied to a local and tested, so the call happens only when a
                // listener is attached.
                Action<string> obj = onStartCellChanged;
                if (obj != null)
                {
                    obj(Owner._startCell);
                }
            }
        }
    }
}
