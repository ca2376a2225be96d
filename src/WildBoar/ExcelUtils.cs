using System.Data;
using System.IO;
using OfficeOpenXml;

namespace WildBoar
{
    /// <summary>
    /// Opens workbooks and sheets for the spreadsheet components, and the plain EPPlus and table
    /// steps their code is written in.
    /// </summary>
    public class ExcelUtils
    {
        /// <summary>
        /// The workbook at the path; a new one, saved there later, when the file is not there yet
        /// (the caller's ResolveFullPath has made its folder).
        /// </summary>
        public ExcelPackage OpenExcelWorkbook(string path, bool exists)
        {
            return new ExcelPackage(new FileInfo(path));
        }

        /// <summary>The sheet of that name; with create, added when the workbook lacks it.</summary>
        public ExcelWorksheet GetExcelWorksheetByName(ExcelPackage package, string name, bool create)
        {
            ExcelWorksheet sheet = package.Workbook.Worksheets[name];
            if (sheet == null && create)
                sheet = package.Workbook.Worksheets.Add(name);
            return sheet;
        }

        internal static ExcelCellAddress CreateCellAddress(string address) => new ExcelCellAddress(address);
        internal static int GetCellRow(ExcelCellAddress address) => address.Row;
        internal static int GetCellColumn(ExcelCellAddress address) => address.Column;
        internal static ExcelAddressBase GetWorksheetDimension(ExcelWorksheet sheet) => sheet.Dimension;
        internal static ExcelAddressBase GetDimensionOfSheet(ExcelWorksheet sheet) => sheet.Dimension;
        internal static ExcelCellAddress GetRangeStart(ExcelAddressBase range) => range.Start;
        internal static ExcelCellAddress GetRangeEnd(ExcelAddressBase range) => range.End;
        internal static string GetWorksheetTitle(ExcelWorksheet sheet) => sheet.Name;
        internal static string GetWorksheetName(ExcelWorksheet sheet) => sheet.Name;
        internal static ExcelRange GetWorksheetCells(ExcelWorksheet sheet) => sheet.Cells;
        internal static ExcelRange GetCellRange(ExcelRange cells, int row, int column) => cells[row, column];
        internal static object GetRangeValue(ExcelRange range) => range.Value;
        internal static int MinInt(int a, int b) => System.Math.Min(a, b);
        internal static DataTable CreateDataTable(string name) => new DataTable(name);
        internal static DataColumnCollection GetDataColumns(DataTable table) => table.Columns;
        internal static DataColumn AddDataColumn(DataColumnCollection columns, string name) => columns.Add(name);
        internal static DataRowCollection GetDataRows(DataTable table) => table.Rows;
        internal static DataRow NewDataRow(DataTable table) => table.NewRow();
        internal static void SetRowValue(DataRow row, int column, string value) => row[column] = value;
        internal static void AddDataRow(DataRowCollection rows, DataRow row) => rows.Add(row);
    }
}
