/*
 * Loads an Excel workbook to get its sheet names and a preview table, and rebuilds the preview
 * when a start cell is chosen. LoadWorkbookPreview stores the path on Owner, reports the first
 * sheet through onSheetSelected, then has Owner build that sheet's preview.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using OfficeOpenXml;

namespace WildBoar
{
    public partial class 写入Excel文件 : WB_Component
    {
        private sealed partial class PreviewState
        {
            internal (DataTable, List<string>) LoadWorkbookPreview(string fn)
            {
                string fullPath = Path.Combine(currentDir, fn);
                try
                {
                    using (ExcelPackage package = new ExcelPackage(new FileInfo(fullPath)))
                    {
                        List<string> sheetNames = new List<string>();
                        foreach (ExcelWorksheet sheet in package.Workbook.Worksheets)
                            sheetNames.Add(sheet.Name);

                        // With no worksheets, one name is added so sheetNames[0] below still
                        // exists.
                        if (sheetNames.Count == 0)
                            sheetNames.Add(Module1.nki<string>(unchecked(3868079793u + 3015105139u - 2014533935u + 2097737169u)));

                        string firstSheet = sheetNames[0];
                        // Set before onSheetSelected so that callback sees the new path.
                        Owner._pendingFullPath = fullPath;
                        onSheetSelected(firstSheet);
                        // A null preview becomes an empty table, so a null table comes back only
                        // from the catch.
                        return (Owner.BuildSheetPreview(fullPath, firstSheet) ?? new DataTable(), sheetNames);
                    }
                }
                catch
                {
                    // Any failure opening or reading the file gives a null table and a one-entry
                    // name list.
                    return (null, new List<string> { Module1.nin<string>(unchecked(2195395507u - 3761771366u + 1431226354u) ^ 2589165001u ^ 2589165001u) });
                }
            }

            internal void ShowCellPreview(string addr)
            {
                // Stored even when no window is open.
                Owner._pendingStartCell = addr;
                if (win != null)
                {
                    DataTable table = Owner.BuildSheetPreview(Owner._pendingTitle ?? Module1.nif<string>(1282782669u ^ 3044708537u ^ 1543112135u ^ 471486964u));
                    if (table != null)
                        win.UpdateTable(table);
                }
            }
        }
    }
}
