/*
 * Builds a grid preview of an Excel worksheet showing how it would look after the pending write,
 * and handles the menu and button events that change the target folder or the row/column
 * orientation. The preview opens the pending file with EPPlus, or a blank package if there is no
 * file, and runs WritePositional on the worksheet in memory. It then returns a DataTable whose
 * columns carry Excel letter names and whose FirstRow and FirstColumn properties record where the
 * grid starts on the sheet. The two-argument overload works by swapping the shared
 * _pendingFullPath field for the duration of the call.
 */
using Grasshopper.Kernel;
using System;
using System.Data;
using System.Windows.Forms;
using GH_IO.Serialization;
using OfficeOpenXml;
using System.IO;

namespace WildBoar
{
    /// <summary>
    /// 写入Excel文件——将Grasshopper的DataTable数据写入本地Excel文件的指定工作表，支持新建文件
    /// </summary>
    public partial class 写入Excel文件 : WB_Component
    {
        /// <summary>
        /// Returns one of three things: the sheet after a simulated write when rows are pending,
        /// the sheet's existing content when none are, or an empty table when the sheet is missing.
        /// If the sheet exists but has no Dimension, result stays null.
        /// </summary>
        private DataTable BuildSheetPreview(string sheetName)
        {
            // The package is disposed at the end of this using block, and no Save call appears in
            // this method.
            using (var pkg = !string.IsNullOrEmpty(_pendingFullPath) && File.Exists(_pendingFullPath) ? new ExcelPackage(new FileInfo(_pendingFullPath)) : new ExcelPackage())
            {
                // 空工作簿时先补一个默认工作表
                if (pkg.Workbook.Worksheets.Count == 0)
                    pkg.Workbook.Worksheets.Add("DefaultSheet");

                // Lookup by name may yield null; each branch below handles that case.
                var ws = pkg.Workbook.Worksheets[sheetName];
                DataTable result = null;

                if (_datatable != null && _datatable.Rows.Count > 0)
                {
                    // 工作表不存在时在内存中新建，仅用于预览
                    if (ws == null)
                        ws = pkg.Workbook.Worksheets.Add(sheetName);

                    // 确定写入起始行列
                    int startRow = 1, startCol = 1;
                    if (!string.IsNullOrWhiteSpace(_pendingStartCell))
                        ParseCellAddress(_pendingStartCell, out startRow, out startCol);

                    // 工作表现有内容的范围
                    int usedEndRow = ws.Dimension?.End.Row ?? 0;
                    int usedEndCol = ws.Dimension?.End.Column ?? 0;
                    int usedStartRow = ws.Dimension?.Start.Row ?? 1;
                    int usedStartCol = ws.Dimension?.Start.Column ?? 1;
                    bool hasExisting = usedEndRow > 0;

                    // 在内存中模拟写入（不保存文件）
                    WritePositional(ws, _datatable, _pendingHeaders, _pendingClear, startRow, startCol, _userProvidedHeaders);

                    // The last data row counts one extra row when headers are written, e.g. start
                    // row 3 with headers and 10 rows gives 3+1+10-1 = 13.
                    int dataEndRow = startRow + (_userProvidedHeaders ? 1 : 0) + _datatable.Rows.Count - 1;
                    int dataEndCol = startCol + _datatable.Columns.Count - 1;

                    // 未清空时，预览范围同时覆盖现有内容
                    int top = (hasExisting && !_pendingClear) ? Math.Min(startRow, usedStartRow) : startRow;
                    int left = (hasExisting && !_pendingClear) ? Math.Min(startCol, usedStartCol) : startCol;
                    int bottom = (hasExisting && !_pendingClear) ? Math.Max(usedEndRow, dataEndRow) : dataEndRow;
                    int right = (hasExisting && !_pendingClear) ? Math.Max(usedEndCol, dataEndCol) : dataEndCol;

                    // 限制最大预览范围，避免内存爆炸
                    int lastRow;
                    // Past 200 rows the height is capped at 200 from top, e.g. top 1 and bottom
                    // 350 give 200. Otherwise at least sheet row 16 is reached, e.g. bottom 5
                    // gives 16.
                    if (bottom > 200)
                    {
                        lastRow = Math.Max(bottom, top + 16 - 1);
                        lastRow = Math.Min(lastRow, top + 200 - 1);
                    }
                    else
                        lastRow = Math.Max(bottom, 16);

                    int lastCol;
                    // Same rule for columns with a cap of 50 and a minimum of 8, e.g. left 1 and
                    // right 60 give 50.
                    if (right > 50)
                    {
                        lastCol = Math.Max(right, left + 8 - 1);
                        lastCol = Math.Min(lastCol, left + 50 - 1);
                    }
                    else
                        lastCol = Math.Max(right, 8);

                    int colCount = lastCol - left + 1;

                    var dt = new DataTable(sheetName);
                    // These properties let the viewer map grid cells back to sheet coordinates,
                    // because the table itself starts at index 0.
                    dt.ExtendedProperties["FirstRow"] = top;
                    dt.ExtendedProperties["FirstColumn"] = left;

                    // 添加列（列名以 Excel 风格命名：A, B, C...）
                    for (int c = 0; c < colCount; c++)
                        dt.Columns.Add(ColumnIndexToName(left - 1 + c));

                    // 填充模拟写入后的单元格内容
                    for (int r = top; r <= lastRow; r++)
                    {
                        var dr = dt.NewRow();
                        for (int c = 0; c < colCount; c++)
                            dr[c] = ws.Cells[r, left + c].Text ?? "";
                        dt.Rows.Add(dr);
                    }

                    result = dt;
                }
                else if (ws != null)
                {
                    // 无待写入数据时，仅预览工作表现有内容
                    var dim = ws.Dimension;
                    if (dim != null && dim.End.Row > 0)
                    {
                        int firstRow = dim.Start.Row;
                        int lastRow = dim.End.Row;
                        int firstCol = dim.Start.Column;
                        int lastCol = dim.End.Column;

                        // 至少显示 16 行，最多 200 行
                        if (lastRow - firstRow + 1 >= 16)
                            lastRow = Math.Min(lastRow, firstRow + 200 - 1);
                        else
                            lastRow = firstRow + 16 - 1;

                        // 至少显示 8 列，最多 50 列
                        if (lastCol - firstCol + 1 >= 8)
                            lastCol = Math.Min(lastCol, firstCol + 50 - 1);
                        else
                            lastCol = firstCol + 8 - 1;

                        var dt = new DataTable(sheetName);
                        dt.ExtendedProperties["FirstRow"] = firstRow;
                        dt.ExtendedProperties["FirstColumn"] = firstCol;

                        for (int c = firstCol; c <= lastCol; c++)
                            dt.Columns.Add(ColumnIndexToName(c - 1));

                        for (int r = firstRow; r <= lastRow; r++)
                        {
                            var dr = dt.NewRow();
                            for (int c = firstCol; c <= lastCol; c++)
                                dr[c - firstCol] = ws.Cells[r, c].Text ?? "";
                            dt.Rows.Add(dr);
                        }

                        result = dt;
                    }
                }
                else
                {
                    result = CreateEmptyPreviewTable(sheetName);
                }

                return result;
            }
        }
        private DataTable BuildSheetPreview(string filePath, string sheetName)
        {
            // 保存旧的 _pendingFullPath，临时设为传入的文件路径
            string oldPending = _pendingFullPath;
            // The one-argument overload reads only this field, so it is replaced here and restored
            // in finally even if the preview throws.
            _pendingFullPath = filePath;
            try
            {
                // 调用单参数版本（内部会使用 _pendingFullPath）
                return BuildSheetPreview(sheetName);
            }
            finally
            {
                // 恢复，不影响其他预览
                _pendingFullPath = oldPending;
            }
        }
        #region 事件处理

        /// <summary>
        /// 点击“写入路径”按钮，弹出文件夹选择对话框确定目标目录
        /// </summary>
        private void PickFolder(object sender, EventArgs e)
        {
            // Only an OK result changes anything; cancelling leaves the component untouched.
            using (var dlg = new FolderBrowserDialog())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Shows the picked directory on input 1 and disconnects that input's wires,
                    // then records undo and refreshes pending state.
                    SetParamDisplay(1, dlg.SelectedPath);
                    RefreshPortDisplay(1); // 显示完整名称
                    Params.Input[1].RemoveAllSources();
                    RecordUndoEvent("选择保存目录");
                    RefreshPendingState();
                    ExpireSolution(false);
                    // An open preview form is refreshed in place; otherwise a new one is created.
                    if (_excelPreviewForm != null && !_excelPreviewForm.IsDisposed)
                        _excelPreviewForm.UpdateTable(BuildSheetPreview(_excelPreviewForm.SelectedSheet));
                    else
                        CreateAndShowExcelPreview();
                }
            }
        }

       
        /// <summary>选择按列优先</summary>
        private void SetAsColumns(object sender, EventArgs e)
        {
            // Clears the row-first flag and expires the solution so the component recomputes.
            _asRows = false;
            ExpireSolution(true);
        }

     

        /// <summary>选择按行优先</summary>
        private void SetAsRows(object sender, EventArgs e)
        {
            // Sets the row-first flag and expires the solution so the component recomputes.
            _asRows = true;
            ExpireSolution(true);
        }
        #endregion
    }
}
