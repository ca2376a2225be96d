/*
 * Writes a Grasshopper text tree into an Excel worksheet, but only on a solve where the run input
 * is true or `_writeTriggered` has been set. The method reads the inputs and validates the file
 * name and folder. It then sizes a header list to the data's column count and converts the tree to
 * a `DataTable` through `GrasshopperDatasetUtils`. Settings from the solve are kept in the
 * `_pending*` fields, the workbook is opened or created through `ExcelUtils`, and the table is
 * written from the parsed start cell and saved. A status message goes to output 0 and, on success,
 * the file path goes to output 1.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using OfficeOpenXml;
using static WildBoar.ExcelUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace WildBoar
{
    public partial class 写入Excel文件 : WB_Component
    {
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            bool run = false;
            DA.GetData(0, ref run);

            bool shouldWrite = run || _writeTriggered;
            // The trigger flag is cleared before any early return, so one trigger leads to at most
            // one write attempt.
            _writeTriggered = false;

            if (!shouldWrite)
            {
                return;
            }

            string folder = null;
            DA.GetData(1, ref folder);

            string fileName = null;
            DA.GetData(2, ref fileName);

            string sheetName = null;
            DA.GetData(3, ref sheetName);

            List<string> headers = new List<string>();
            // The inputs at indices 4, 5 and 7 are read only when something is connected, and 5
            // also once a start cell was picked in the preview. Otherwise the defaults are kept.
            if (GetSourceCount(GetInputParams(GetParamServer())[4]) != 0)
            {
                DA.GetDataList(4, headers);
                _userProvidedHeaders = headers != null && headers.Count > 0;
            }
            else
            {
                _userProvidedHeaders = false;
            }

            // An empty start cell is passed on to `ParseCellAddress`, which keeps (1, 1) if
            // parsing it throws.
            string startCell = "";
            if (GetSourceCount(GetInputParams(GetParamServer())[5]) != 0 || _startCellSetFromPreview)
            {
                DA.GetData(5, ref startCell);
            }

            GH_Structure<GH_String> tree = new GH_Structure<GH_String>();
            DA.GetDataTree(6, out tree);

            bool clear = false;
            if (GetSourceCount(GetInputParams(GetParamServer())[7]) != 0)
            {
                DA.GetData(7, ref clear);
            }

            // The current time, formatted as `HHmmss`, is passed along with the name. A non-null
            // second item is an error message, which is shown on output 0 and ends the solve.
            var sanitized = ValidateAndSanitizeFileName(fileName, DateTime.Now.ToString("HHmmss"));
            string cleanFileName = sanitized.Item1;
            string fileNameError = sanitized.Item2;

            if (fileNameError != null)
            {
                DA.SetData(0, fileNameError);
                return;
            }

            string fullPath = ResolveFullPath(folder, cleanFileName, true);

            if (String.IsNullOrEmpty(fullPath))
            {
                DA.SetData(0, "错误: 请输入输出文件路径");
                return;
            }

            if (IsBlankText(sheetName))
            {
                sheetName = "Sheet1";
            }

            // For example, with `_asRows` true and branches of 3 and 5 items this gives 5. With
            // `_asRows` false it gives 2, the branch count.
            int dataColumnCount = CalcDataColumnCount(tree, _asRows);

            // The flag is reset only after input 5 has been read, so later solves read the start
            // cell only while something is connected to that input.
            if (_startCellSetFromPreview)
            {
                _startCellSetFromPreview = false;
            }

            int dataStartRow, dataStartCol;
            ParseCellAddress(startCell, out dataStartRow, out dataStartCol);

            // User headers are fitted to the column count. With 3 columns, `["A"]` becomes `["A",
            // "", ""]`, and a list of 4 headers against 2 columns keeps its first 2.
            if (_userProvidedHeaders)
            {
                while (headers.Count < dataColumnCount)
                {
                    headers.Add("");
                }

                if (headers.Count > dataColumnCount)
                {
                    headers = headers.GetRange(0, dataColumnCount);
                }
            }
            else
            {
                // Without user headers, one blank entry per column still gives the table builder a
                // header list of the right length.
                headers = new List<string>();
                for (int r = 0; r < dataColumnCount; r++)
                {
                    headers.Add("");
                }
            }

            var buf = new GrasshopperDatasetUtils();
            // All four arguments are passed by `ref`, so `sheetName` and `headers` are stored in
            // the pending fields only after this call has run.
            DataTable dataTable = buf.GhTreeToTable(ref sheetName, ref headers, ref tree, ref _asRows);

            // The table is kept in the field even when it is null.
            _datatable = dataTable;

            if (dataTable == null)
            {
                DA.SetData(0, "警告: 未提供数据表");
                return;
            }

            _pendingFullPath = fullPath;
            _pendingStartCell = startCell;
            _pendingClear = clear;
            _pendingHeaders = new List<string>(headers);
            _pendingTitle = sheetName;

            try
            {
                bool fileExists = File.Exists(fullPath);
                var excelUtils = new ExcelUtils();

                using (ExcelPackage pkg = excelUtils.OpenExcelWorkbook(fullPath, fileExists))
                {
                    if (pkg == null)
                    {
                        DA.SetData(0, "错误: 无法打开Excel文件");
                        return;
                    }

                    ExcelWorksheet ws = excelUtils.GetExcelWorksheetByName(pkg, sheetName, true);

                    if (ws == null)
                    {
                        DA.SetData(0, "错误: 无法获取工作表 \"" + sheetName + "\"");
                        return;
                    }

                    // Padded blank headers do not count here; only headers supplied on input 4 set
                    // this flag.
                    bool hasHeaders = _userProvidedHeaders;

                    bool ok = WritePositional(ws, dataTable, headers, clear, dataStartRow, dataStartCol, hasHeaders);

                    // The package is saved even when `WritePositional` returns false.
                    pkg.Save();

                    DA.SetData(0, ok ? "成功" : "警告: 未找到有效数据");
                    DA.SetData(1, fullPath);
                    return;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // These two messages end at the path label without appending the path.
                DA.SetData(0, "访问被拒绝. 路径: ");
                return;
            }
            catch (IOException)
            {
                DA.SetData(0, "文件被占用. 路径: ");
                return;
            }
            catch (Exception ex)
            {
                DA.SetData(0, "异常: " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Parses an Excel cell reference into 1-based row and column, raising values below 1 to 1.
        /// Any exception is swallowed, leaving (1, 1) unless a value was already assigned before
        /// the throw.
        /// </summary>
        private static void ParseCellAddress(string cell, out int row, out int col)
        {
            row = 1;
            col = 1;
            try
            {
                ExcelCellAddress addr = CreateCellAddress(cell);
                row = GetCellRow(addr);
                col = GetCellColumn(addr);
                if (row < 1) row = 1;
                if (col < 1) col = 1;
            }
            catch
            {
                // fallback to (1, 1)
            }
        }

        /// <summary>
        /// Returns the number of data columns: the longest branch when the tree is read as rows,
        /// otherwise one column per branch. An empty tree gives 0.
        /// </summary>
        private static int CalcDataColumnCount(GH_Structure<GH_String> tree, bool asRows)
        {
            int inner;

            if (asRows)
            {
                inner = 0;
                for (int b = 0; b < tree.Branches.Count; ++b)
                {
                    List<GH_String> branch = tree.get_DataList(b);
                    // Null branches are skipped, so they never raise the count.
                    if (branch != null && branch.Count > inner)
                    {
                        inner = branch.Count;
                    }
                }
                return inner;
            }
            else
            {
                return tree.Branches.Count;
            }
        }
    }
}
