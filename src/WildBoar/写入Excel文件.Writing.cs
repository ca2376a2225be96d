/*
 * Writes a DataTable into an EPPlus worksheet cell by cell, and turns user folder and file-name
 * inputs into a full workbook path. ResolveFullPath falls back to the desktop when the folder is
 * empty or relative, and to a date-formatted prefix when no name is given. It can also create the
 * target folder. Both name helpers strip invalid file-name characters; ValidateAndSanitizeFileName
 * also checks the extension and can reject a name with a warning.
 */
using System; using System.Collections.Generic; using System.Data; using System.Diagnostics; using System.Drawing; using System.IO; using Grasshopper.Kernel; using OfficeOpenXml; using OfficeOpenXml.Style; using WildBoar; using static Module1;
namespace WildBoar
{
    public partial class 写入Excel文件 : WB_Component
    {
        /// <summary>
        /// Any exception inside returns false instead of propagating, so callers see a failed write
        /// only through the return value.
        /// </summary>
        private static bool WritePositional(ExcelWorksheet ws, DataTable dt, List<string> headers, bool clear, int startRow, int startCol, bool writeHeaders)
        {
            try
            {
                // Clearing covers only the used range; a null Dimension means the sheet is empty,
                // so there is nothing to clear.
                if (clear && ws.Dimension != null) ws.Cells[ws.Dimension.Address].Clear();
                // Data starts one row lower when headers are written: startRow 3 puts headers in
                // row 3 and the first data row in row 4.
                int srcStart = writeHeaders ? startRow + 1 : startRow; int rows = dt.Rows.Count, cols = dt.Columns.Count;
                // Only as many headers as there are table columns are written; extra headers are
                // dropped and a null header becomes an empty cell.
                if (writeHeaders && headers != null) { int count = Math.Min(headers.Count, cols); for (int i = 0; i < count; i++) ws.Cells[startRow, startCol + i].Value = headers[i] ?? ""; }
                // Every value is stored as its string form, so numbers reach the sheet as text.
                for (int r = 0; r < rows; r++) for (int c = 0; c < cols; c++) ws.Cells[srcStart + r, startCol + c].Value = dt.Rows[r][c]?.ToString() ?? "";
                if (ws.Dimension != null) ws.Cells[ws.Dimension.Address].AutoFitColumns();
                // A failure setting the header height is swallowed so the write still reports
                // success.
                if (writeHeaders) { try { ws.Row(startRow).Height = 40d; } catch { } }
                return true;
            }
            catch { return false; }
        }
        internal static string ResolveFullPath(string path, string fileName, bool ensureDir = true)
        {
            string datePrefix = DateTime.Now.ToString(Module1.GetLabelTooltip<string>(1630318914u ^ 657925132u ^ 3964276952u));
            if (string.IsNullOrWhiteSpace(path) && string.IsNullOrWhiteSpace(fileName)) return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), datePrefix + Module1.GetInputTooltip<string>(336983312u ^ 1552138124u));
            if (string.IsNullOrWhiteSpace(path)) return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), SanitizeFileName(fileName, datePrefix) + Module1.ResolveSwitchKey<string>(unchecked((231733573u ^ 747618448u) + 2204153966u)));
            // A dot after the last slash or backslash is treated as the start of a file extension.
            string raw = path.Trim(); int dot = raw.LastIndexOf('.'), sep = Math.Max(raw.LastIndexOf('\\'), raw.LastIndexOf('/'));
            // A path that looks like a file and is not an existing folder is used as the file
            // itself, and fileName is ignored. The extension is replaced unless it already
            // matches, and the parent folder is always created here.
            if (dot > 0 && dot > sep && !Directory.Exists(raw))
            { if (!raw.EndsWith(Module1.GetCopyCheckText<string>(unchecked(4106281453u - 4018948674u - 3368099005u + 959710021u)), StringComparison.OrdinalIgnoreCase)) raw = raw.Substring(0, dot) + Module1.GetParseErrorMessage<string>(unchecked(3326582599u - 1489331904u) ^ 2599879763u ^ 2599879763u); EnsureDirectoryExists(Path.GetDirectoryName(raw)); return raw; }
            // A bare drive such as "D:" gets a suffix appended; a relative folder name is
            // sanitized and placed under the desktop.
            string dir = raw.TrimEnd('\\', '/'); if (dir.Length == 2 && dir[1] == ':') dir += Module1.GetUnexpectedCharMessage<string>(unchecked(1963453657u - 3969322233u) ^ 1716500104u ^ 1716500104u); if (!Path.IsPathRooted(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), SanitizeFileName(dir, datePrefix));
            // Passing ensureDir as false resolves the path without creating the folder.
            string fileOnly = !string.IsNullOrWhiteSpace(fileName) ? SanitizeFileName(fileName, datePrefix) : datePrefix; if (ensureDir) EnsureDirectoryExists(dir);
            return Path.Combine(dir, fileOnly + Module1.GetUnknownTokenMessage<string>(unchecked(2243640776u + 2406642464u + 1788617647u)));
        }
        private static string SanitizeFileName(string raw, string fallback)
        {
            // Null, blank, or all-invalid input returns the fallback.
            char[] invalid = Path.GetInvalidFileNameChars(); string b = raw == null ? null : raw.Trim(); if (string.IsNullOrEmpty(b)) return fallback;
            foreach (char ch in invalid) b = b.Replace(ch.ToString(), ""); return string.IsNullOrWhiteSpace(b) ? fallback : b;
        }
        internal static (string Name, string Warning) ValidateAndSanitizeFileName(string raw, string fallback)
        {
            // Returns either a usable name with a null warning, or a null name with warning text.
            if (string.IsNullOrWhiteSpace(raw)) return (fallback, null); string clean = raw.Trim();
            char[] a = Path.GetInvalidFileNameChars(); int j = 0; char ch; for (; j < a.Length; j++) { ch = a[j]; clean = clean.Replace(ch.ToString(), ""); }
            if (string.IsNullOrWhiteSpace(clean)) return (fallback, null);
            // Names without an extension pass through unchanged; the extension is compared in
            // lower case.
            string ext = Path.GetExtension(clean); if (string.IsNullOrEmpty(ext)) return (clean, null); string lower = ext.ToLower();
            if (lower == Module1.GetLabelText<string>(unchecked((3166335102u ^ 3723251487u ^ 2303641320u) - 293274459u)) || lower == Module1.ResolveStateKey<string>(unchecked(1895920032u - 1272983572u - 1390758589u)) || lower == Module1.GetIdentifierText<string>(3224845700u ^ 1376247754u ^ 3800773297u))
                clean = clean.Substring(0, clean.Length - ext.Length).TrimEnd();
            else if (lower == Module1.GetExtensionText<string>(3553746143u ^ 4275591774u) || lower == Module1.GetFormatText<string>(unchecked((36472760u + 3215756526u ^ 1099215127u) + 4277781071u)) || lower == Module1.ResolveStateKey<string>(unchecked(1590166656u + 3771038228u) ^ 1026071646u ^ 3077824913u ^ 3077824913u))
                return (null, Module1.GetWarningPrefix<string>(unchecked((1860653661u - 3451074407u ^ 440341071u) - 2336873768u)) + ext + Module1.GetWarningSuffix<string>(1206891081u + 950698482u + 1960631341u));
            // Any other extension is kept as part of the name.
            return (clean, null);
        }
    }
}
