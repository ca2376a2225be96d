/*
 * Resolves a typed path to a single .xlsx file, cleans a user-supplied file name, and routes menu
 * and button events to the component's actions. The row and column handlers set the read
 * orientation and a read flag, then expire the solution so it recomputes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WildBoar
{
    public partial class 读取Excel文件 : WB_Component
    {
        private static List<string> TryResolveSingleFile(string trimmed, string cleanFileName, string dir)
        {
            // Index of the last slash of either kind, or -1 if there is none; the extension dot
            // must come after it, so "C:\a.b\data" is not treated as having an extension, while
            // "C:\a.b\data.csv" tries "C:\a.b\data.xlsx".
            int sep = Math.Max(trimmed.LastIndexOf('\\'), trimmed.LastIndexOf('/'));
            if (!trimmed.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                int dot = trimmed.LastIndexOf('.');
                if (dot > 0 && dot > sep)
                {
                    string basePath = trimmed.Substring(0, dot) + ".xlsx";
                    if (File.Exists(basePath)) return new List<string> { basePath };
                }
            }
            if (File.Exists(trimmed)) return new List<string> { trimmed };
            // A folder with no file name gives null rather than a file list.
            if (Directory.Exists(trimmed) && string.IsNullOrWhiteSpace(cleanFileName)) return null;
            if (!string.IsNullOrWhiteSpace(cleanFileName))
            {
                if (!Directory.Exists(dir)) return null;
                string filePath = Path.Combine(dir, cleanFileName);
                if (!filePath.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                    filePath = filePath + ".xlsx";
                if (File.Exists(filePath)) return new List<string> { filePath };
                return null;
            }
            return null;
        }

        private static string SanitizeFileName(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            string result = raw.Trim();
            // Invalid characters are removed, not replaced, so "a/b" becomes "ab".
            char[] invalidChars = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidChars.Length; i++)
                result = result.Replace(invalidChars[i].ToString(), "");
            if (string.IsNullOrWhiteSpace(result)) return null;
            // Five is the length of ".xlsx", so "report.xlsx" becomes "report".
            if (result.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                result = result.Substring(0, result.Length - 5).TrimEnd(Array.Empty<char>());
            if (string.IsNullOrWhiteSpace(result)) return null;
            return result;
        }

        #region UI事件

        private void OnPreviewClicked(object sender, EventArgs e) => DoPreview();
        private void OnPickFileClicked(object sender, EventArgs e) => PickFile();
        private void OnPickFolderClicked(object sender, EventArgs e) => PickFolder();
        private void OnClearPathClicked(object sender, EventArgs e) => ClearPath();

        private void SetReadAsColumns(object sender, EventArgs e)
        {
            // Reading as columns: clear the row flag, mark a read as requested, then recompute.
            _asRows = false;
            _readTriggered = true;
            ExpireSolution(true);
        }

        private void SetReadAsRows(object sender, EventArgs e)
        {
            _asRows = true;
            _readTriggered = true;
            ExpireSolution(true);
        }

        #endregion
    }
}
