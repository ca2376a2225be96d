/*
 * Reads one worksheet from each of one or more Excel files when triggered and outputs them as a
 * single Grasshopper string tree. A run goes ahead if input 0 is true or the _readTriggered flag
 * is set, and the flag is cleared on every solve. The path and file patterns are resolved to a
 * file list. Each file is opened with EPPlus, one sheet is read into a DataTable, and the tables
 * are stored in _tables. Each table's tree paths get that table's index prepended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using OfficeOpenXml;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace WildBoar
{
    public partial class 读取Excel文件 : WB_Component
    {
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            var readNow = false;
            DA.GetData(0, ref readNow);
            bool triggered = readNow || _readTriggered;
            // Clearing the flag before any early return means a pending trigger starts only one
            // read.
            _readTriggered = false;
            if (!triggered) return;

            string pathPattern = ReadParamItem(1) ?? "";
            string filePattern = ReadParamItem(2) ?? "";
            // At least one of the two patterns must be non-blank; the other may be empty.
            if (string.IsNullOrWhiteSpace(pathPattern) && string.IsNullOrWhiteSpace(filePattern))
            {
                SetParamData(DA, 0, "未指定 Excel 文件路径。");
                return;
            }
            string sheetName = ReadParamItem(3);
            string dataRange = ReadParamItem(4);

            var files = ResolveFiles(pathPattern, filePattern);
            if (files == null || files.Count == 0)
            {
                SetParamData(DA, 0, "未找到匹配的 Excel 文件。");
                return;
            }

            var all = new List<DataTable>();
            string firstFilePath = null;
            foreach (var path in files)
            {
                try
                {
                    using (var pkg = new ExcelPackage(new FileInfo(path)))
                    {
                        if (pkg.Workbook.Worksheets.Count == 0) continue;
                        ExcelWorksheet sheet = null;
                        if (!string.IsNullOrWhiteSpace(sheetName))
                            sheet = pkg.Workbook.Worksheets[sheetName];
                        // The first sheet is used when no sheet name is given or the named sheet
                        // is not found.
                        if (sheet == null)
                            foreach (var w in pkg.Workbook.Worksheets) { sheet = w; break; }
                        if (sheet == null) continue;

                        DataTable dt;
                        // A blank range reads the whole sheet; otherwise only the given range is
                        // read.
                        if (string.IsNullOrWhiteSpace(dataRange)) dt = ReadWorksheetFull(sheet); else dt = ReadWorksheetRange(sheet, dataRange);
                        if (dt != null)
                        {
                            dt.TableName = GetFileNameOnly(path);
                            all.Add(dt);
                            // This records the first file that produced a table, which may not be
                            // the first matched file.
                            if (firstFilePath == null) firstFilePath = path;
                        }
                    }
                }
                catch { }
            }
            // _tables is replaced even when nothing was read.
            _tables = all.ToArray();

            if (all.Count == 0) { SetParamData(DA, 0, "未读取到数据。"); return; }
            var gti = new GrasshopperDatasetUtils();
            var dtTree = new GH_Structure<GH_String>();
            for (int ti = 0; ti < all.Count; ti++)
            {
                var gh = gti.DataTableToGhTree(all[ti], _asRows);
                for (int bi = 0; bi < gh.Branches.Count; bi++)
                {
                    var path = gh.Paths[bi].Indices;
                    // For example, branch {0;3} of table 2 becomes {2;0;3}, so branches from
                    // different files never merge.
                    int[] np = new int[path.Length + 1];
                    np[0] = ti;
                    Array.Copy(gh.Paths[bi].Indices, 0, np, 1, gh.Paths[bi].Length);
                    foreach (var item in gh.Branches[bi])
                    {
                        dtTree.Append(item, new GH_Path(np));
                    }
                }
            }
            // The count in this message is the number of tables read, not the number of rows.
            DA.SetData(0, $"读取成功，共读取{all.Count}条数据。");
            DA.SetData(1, firstFilePath ?? "");
            DA.SetDataTree(2, dtTree);
        }
    }
}
