/*
 * Reads an Excel worksheet into a DataTable with letter-named columns, and persists and offers the
 * component's row-or-column reading mode. ReadWorksheetFull walks the sheet's used range, capped
 * at 1000 rows and 100 columns, naming each column with ColumnIndexToName. Write and Read store
 * the _asRows flag under one key before handing over to the shared component state. The context
 * menu offers preview and path actions plus two reading-mode entries whose check marks follow
 * _asRows and its negation.
 */
using System;
using System.Data;
using System.Drawing;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using OfficeOpenXml;
using static WildBoar.ExcelUtils;

namespace WildBoar
{
    /// <summary>
    /// GH 电子表格（Excel）读取组件。
    /// </summary>
    public partial class 读取Excel文件 : WB_Component
    {
        #region 工作表读取

        /// <summary>
        /// Converts a zero-based index to spreadsheet letters in bijective base 26; the minus one
        /// after each division accounts for there being no zero digit. Example: 27 gives B, then
        /// 27/26-1=0 gives A, so "AB"; 25 gives "Z" and 26 gives "AA". A negative index returns "".
        /// </summary>
        private static string ColumnIndexToName(int index)
        {
            string name = "";
            int remaining = index;
            while (remaining >= 0)
            {
                char letter = (char)('A' + remaining % 26);
                name = letter.ToString() + name;
                remaining = remaining / 26 - 1;
            }
            return name;
        }

        private static DataTable ReadWorksheetFull(ExcelWorksheet ws, bool fromA1 = false)
        {
            ExcelAddressBase dimension = ws != null ? GetWorksheetDimension(ws) : null;
            // A missing sheet or dimension yields an eight-column table headed A to H with no
            // rows, instead of null.
            if (dimension == null)
            {
                string title = ws != null ? GetWorksheetTitle(ws) : null;
                DataTable emptyTable = CreateDataTable(title ?? "");
                for (int col = 0; col < 8; col++)
                {
                    AddDataColumn(GetDataColumns(emptyTable), ColumnIndexToName(col));
                }
                return emptyTable;
            }

            // The preview starts at A1, so a cell picked there names the same cell of the sheet.
            int startRow = fromA1 ? 1 : GetCellRow(GetRangeStart(GetDimensionOfSheet(ws)));
            int startCol = fromA1 ? 1 : GetCellColumn(GetRangeStart(GetDimensionOfSheet(ws)));
            int endRow = GetCellRow(GetRangeEnd(GetDimensionOfSheet(ws)));
            int endCol = GetCellColumn(GetRangeEnd(GetDimensionOfSheet(ws)));
            // Caps the read at 1000 rows and 100 columns from the start cell; for example, start
            // row 5 allows rows up to 1004.
            endRow = MinInt(endRow, startRow + 999);
            endCol = MinInt(endCol, startCol + 99);
            // A range ending before its start returns null, unlike the missing-dimension case
            // above, which returns an empty eight-column table.
            if (endRow < startRow || endCol < startCol)
            {
                return null;
            }

            DataTable table = CreateDataTable(GetWorksheetName(ws));
            for (int col = startCol; col <= endCol; col++)
            {
                // Headers count from the first column read, not from the sheet's own letters, so a
                // whole read of a range starting at column D still gets headers A, B, C.
                AddDataColumn(GetDataColumns(table), ColumnIndexToName(col - startCol));
            }

            for (int row = startRow; row <= endRow; row++)
            {
                DataRow dataRow = NewDataRow(table);
                for (int col = startCol; col <= endCol; col++)
                {
                    object value = GetRangeValue(GetCellRange(GetWorksheetCells(ws), row, col));
                    // Cells without a value become empty strings, so every row holds one string
                    // per column.
                    string text = value != null ? value.ToString() : null;
                    SetRowValue(dataRow, col - startCol, text ?? "");
                }
                AddDataRow(GetDataRows(table), dataRow);
            }
            return table;
        }

        #endregion

        public override Guid ComponentGuid => new Guid(Module1.GetLabelTooltip("6ef7978924878b4786fa641c791d28a9"));

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ExcelRead;

        #region 持久化读写 / 菜单

        public override bool Write(GH_IWriter writer)
        {
            // Read passes the same key, which must stay identical for a saved document to restore
            // the reading mode.
            WriteBoolean(writer, Module1.njo("4f60697dd09160566a5548caca78847d"), _asRows);
            return WriteComponentState(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            TryReadBoolean(reader, Module1.njo("4f60697dd09160566a5548caca78847d"), ref _asRows);
            return ReadComponentState(reader);
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            AppendMenuItem(menu, Module1.njs("4c7b0fbfee56d0c498564b204df40cbf"), OnPreviewClicked);
            AppendMenuSeparator(menu);
            // The rows entry is checked when _asRows is true and the columns entry at the end when
            // it is false, so the two act as one choice.
            AppendMenuItemWithFlags(menu, Module1.GetUnexpectedCharMessage("b4d0586dcbe7a53b501bed730b92c9f6"), SetReadAsRows, true, _asRows);
            AppendMenuItem(menu, Module1.niv("3181628a902daf933cfe1f1a82ec77ff"), OnClearPathClicked);
            AppendMenuItem(menu, Module1.njs("ac0a789a2fe4c928406edab6e4c03c7b"), OnPickFolderClicked);
            AppendMenuItem(menu, Module1.ResolveLabel("c9b37c0fd1e537f2a5f1aefdb3de926f"), OnPickFileClicked);
            AppendMenuSeparator(menu);
            AppendMenuItemWithFlags(menu, Module1.ResolveSnippetText("3e85461f1093473877003045d8b7c3fc"), SetReadAsColumns, true, !_asRows);
        }

        #endregion
    }
}
