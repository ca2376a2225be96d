/*
 * Reads worksheet data and finds candidate files for the Excel-reading component.
 * ReadWorksheetRange turns one or more comma-separated A1-style ranges into a DataTable. Its
 * columns are the union of the ranges' columns, and its rows run from the lowest to the highest
 * row of any range. It returns null when no usable range is given or parsing throws. ResolveFiles
 * picks a folder (the desktop by default) and first asks TryResolveSingleFile for a direct match.
 * If that finds nothing, it falls back to every file in the folder, sorted.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Transforms;
using Microsoft.VisualBasic;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using OfficeOpenXml;

namespace WildBoar
{
    public partial class 读取Excel文件 : WB_Component
    {
        // ==================== 核心：解析数据 ====================
        static DataTable ReadWorksheetRange(ExcelWorksheet ws, string range)
        {
            // Any exception, such as an unparseable cell address, is caught below and gives null,
            // the same result as having no valid range.
            try
            {
                // 解析范围：支持 "A1:C5"，多个范围用逗号分隔（如 "A1:C5, A10:B15"）
                string[] ranges = range.Split(',');
                HashSet<int> allColumns = new HashSet<int>();
                int overallMinRow = int.MaxValue, overallMaxRow = int.MinValue;
                List<(int minRow, int minCol, int maxRow, int maxCol)> rangeInfos = new List<(int, int, int, int)>();

                foreach (string r in ranges)
                {
                    string[] addr = r.Trim().Split(':');
                    // Fragments without a colon, such as a lone "A1", are skipped rather than read
                    // as a single cell.
                    if (addr.Length < 2) continue;

                    ExcelCellAddress startCell = new ExcelCellAddress(addr[0]);
                    ExcelCellAddress endCell = new ExcelCellAddress(addr[1]);

                    int minCol = startCell.Column, minRow = startCell.Row;
                    int maxCol = endCell.Column, maxRow = endCell.Row;

                    // 确保 minCol <= maxCol, minRow <= maxRow
                    if (minCol > maxCol) maxCol = minCol;
                    // A reversed bound is collapsed, not swapped. For example, "C1:A4" keeps C as
                    // both minCol and maxCol, so only column C over rows 1 to 4 is read.
                    if (minRow > maxRow) maxRow = minRow;

                    rangeInfos.Add((minRow, minCol, maxRow, maxCol));

                    // 合并列
                    for (int c = minCol; c <= maxCol; c++)
                        allColumns.Add(c);

                    overallMinRow = Math.Min(overallMinRow, minRow);
                    overallMaxRow = Math.Max(overallMaxRow, maxRow);
                }

                if (rangeInfos.Count == 0)
                    return null;

                // 按列索引排序
                List<int> sortedCols = allColumns.OrderBy(c => c).ToList();

                // 构建 DataTable：列名用 Excel 列字母，方便引用
                DataTable dt = new DataTable(ws.Name);
                // Headers come from each column's offset from the leftmost selected column.
                // Selected columns 3, 4 and 7 pass 0, 1 and 4.
                foreach (int c in sortedCols)
                    dt.Columns.Add(ColumnIndexToName(c - sortedCols[0])); // 转为 A, B, C... 从0开始

                // 填充数据
                for (int r = overallMinRow; r <= overallMaxRow; r++)
                {
                    DataRow row = dt.NewRow();
                    int idx = 0;
                    foreach (int c in sortedCols)
                    {
                        bool inRange = false;
                        foreach (var info in rangeInfos)
                        {
                            if (c >= info.minCol && c <= info.maxCol && r >= info.minRow && r <= info.maxRow)
                            {
                                inRange = true;
                                break;
                            }
                        }
                        // With "A1:C5, A10:B15", rows 6 to 9, and column C in rows 10 to 15, lie
                        // outside every range. Those cells are never assigned and stay DBNull,
                        // while empty cells inside a range become "".
                        if (inRange)
                        {
                            object val = ws.Cells[r, c].Value;
                            row[idx] = val?.ToString() ?? "";
                        }
                        idx++;
                    }
                    dt.Rows.Add(row);
                }
                return dt;
            }
            catch
            {
                return null;
            }
        }

        static List<string> ResolveFiles(string path, string fileName)
        {
            // 1. 整理路径与文件名
            string fullPath = null, dir, file = SanitizeFileName(fileName);

            // 路径默认为桌面
            if (!string.IsNullOrWhiteSpace(path))
            {
                fullPath = path.Trim();
                // dir drops trailing slashes, and a relative path is replaced by the desktop
                // rather than resolved. fullPath still keeps the trimmed original text for the
                // single-file lookup.
                dir = fullPath.TrimEnd('\\', '/');
                if (!Path.IsPathRooted(dir))
                    dir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            else
            {
                dir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            // 2. 组合路径 + 文件名
            List<string> combinedFiles = TryResolveSingleFile(fullPath ?? "", file, dir);
            // A non-empty direct match wins; only otherwise is the whole folder listed.
            if (combinedFiles != null && combinedFiles.Count > 0)
                return combinedFiles;

            // 3. 列出目录中的文件
            List<string> results = new List<string>();
            if (Directory.Exists(dir))
                results.AddRange(Directory.GetFiles(dir, "*"));
            results.Sort();
            // Null, not an empty list, is returned when the folder is missing or holds no files.
            return results.Count > 0 ? results : null;
        }
    }
}
