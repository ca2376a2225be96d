/*
 * Supports sheet previews by turning zero-based column indexes into spreadsheet letter names,
 * building a blank 16-column by 8-row table, and storing the requested sheet name in _pendingTitle
 * before calling BuildSheetPreview.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Microsoft.CSharp.RuntimeBinder;
using OfficeOpenXml;

namespace WildBoar
{
    public partial class 写入Excel文件 : WB_Component
    {
        private static void EnsureDirectoryExists(string dir)
        {
            // Null or empty input returns early instead of reaching Directory.CreateDirectory.
            if (string.IsNullOrEmpty(dir))
            {
                return;
            }

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        private static string ColumnIndexToName(int index)
        {
            var name = string.Empty;
            var current = index;

            // Bijective base 26: 0 gives A and 25 gives Z, while 26 first adds A and then
            // 26/26-1=0 adds another A, giving AA; a negative index yields an empty string.
            while (current >= 0)
            {
                var c = (char)('A' + current % 26);
                name = c + name;
                current = current / 26 - 1;
            }

            return name;
        }

        private static DataTable CreateEmptyPreviewTable(string sheetName)
        {
            var table = new DataTable(sheetName);

            for (var col = 0; col < 16; col++)
            {
                table.Columns.Add(ColumnIndexToName(col));
            }

            for (var row = 0; row < 8; row++)
            {
                table.Rows.Add(table.NewRow());
            }

            return table;
        }

        private void OnPreviewRequested(object s, EventArgs e)
        {
            DoPreview();
        }

        private void SetPendingTitle(string name)
        {
            _pendingTitle = name;
        }

        private DataTable GetSheetPreview(string name)
        {
            // The name is recorded before BuildSheetPreview is called, so it is set even if
            // building throws.
            _pendingTitle = name;
            return BuildSheetPreview(name);
        }
    }
}
