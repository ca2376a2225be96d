/*
 * Opens an Excel workbook with EPPlus, picks a worksheet by name or falls back to the first one,
 * reads it in full and pads the result into a grid of at least 8 columns and 16 rows for preview.
 * ReadFilePreview also returns every sheet name in workbook order, while ReadSheetPreview returns
 * only the table. OffsetRangeRows shifts the row numbers of a cell-address list.
 */
using Grasshopper;
using Grasshopper.Kernel;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WildBoar
{
	public partial class 读取Excel文件 : WB_Component
	{
		private static (DataTable, List<string>) ReadFilePreview(string filePath, string worksheetName)
		{
			using ExcelPackage excelPackage = new ExcelPackage(new FileInfo(filePath));
			if (excelPackage.Workbook.Worksheets.Count == 0)
			{
				// An empty workbook yields no table and no names, whereas the later null return
				// still carries the sheet names.
				return (null, new List<string>());
			}
			List<string> list = new List<string>();
			foreach (ExcelWorksheet worksheet in excelPackage.Workbook.Worksheets)
			{
				list.Add(worksheet.Name);
			}
			ExcelWorksheet excelWorksheet = null;
			if (!string.IsNullOrEmpty(worksheetName))
			{
				excelWorksheet = excelPackage.Workbook.Worksheets[worksheetName];
			}
			// An empty name, or a name that matches no sheet, falls back to the first sheet.
			if (excelWorksheet == null)
			{
				foreach (ExcelWorksheet worksheet2 in excelPackage.Workbook.Worksheets)
				{
					excelWorksheet = worksheet2;
					break;
				}
			}
			if (excelWorksheet == null)
			{
				return (null, list);
			}
			return (PadPreviewTable(ReadWorksheetFull(excelWorksheet, true)), list);
		}

		private static DataTable ReadSheetPreview(string filePath, string worksheetName)
		{
			using ExcelPackage excelPackage = new ExcelPackage(new FileInfo(filePath));
			if (excelPackage.Workbook.Worksheets.Count == 0)
			{
				return null;
			}
			ExcelWorksheet excelWorksheet = null;
			if (!string.IsNullOrEmpty(worksheetName))
			{
				excelWorksheet = excelPackage.Workbook.Worksheets[worksheetName];
			}
			if (excelWorksheet == null)
			{
				foreach (ExcelWorksheet worksheet in excelPackage.Workbook.Worksheets)
				{
					excelWorksheet = worksheet;
					break;
				}
			}
			if (excelWorksheet == null)
			{
				return null;
			}
			return PadPreviewTable(ReadWorksheetFull(excelWorksheet, true));
		}

		private static DataTable PadPreviewTable(DataTable dt)
		{
			if (dt == null)
			{
				return null;
			}
			if (dt.Columns.Count < 8)
			{
				// Each new column is named from the current column count, so a 5-column table
				// gains the columns at indexes 5, 6 and 7.
				int num = 8 - dt.Columns.Count;
				for (int j = 0; j < num; j++)
				{
					dt.Columns.Add(ColumnIndexToName(dt.Columns.Count));
				}
			}
			// Larger tables are never trimmed; only shorter ones gain blank rows, so 10 rows
			// become 16.
			if (dt.Rows.Count >= 16)
			{
				return dt;
			}
			int num2 = 16 - dt.Rows.Count;
			for (int i = 0; i < num2; i++)
			{
				dt.Rows.Add(dt.NewRow());
			}
			return dt;
		}

		private static string OffsetRangeRows(string range, int offset)
		{
			// Each comma-separated part may be a single cell or a colon range; with offset 2, rows
			// 1 and 3 in "A1:B3" become 3 and 5.
			if (!string.IsNullOrEmpty(range) && offset != 0)
			{
				string[] array = range.Split(new char[1] { ',' });
				for (int i = 0; i < array.Length; i++)
				{
					string[] array2 = array[i].Trim().Split(new char[1] { ':' });
					for (int j = 0; j < array2.Length; j++)
					{
						ExcelCellAddress excelCellAddress = new ExcelCellAddress(array2[j]);
						// ExcelCellAddress gives a one-based column, so one is subtracted before
						// passing it to ColumnIndexToName.
						array2[j] = $"{ColumnIndexToName(excelCellAddress.Column - 1)}{excelCellAddress.Row + offset}";
					}
					array[i] = string.Join(":", array2);
				}
				return string.Join(",", array);
			}
			return range;
		}
	}
}
