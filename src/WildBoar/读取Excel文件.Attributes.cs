/*
 * Adds a two-button face to the Excel-reading component, along with the preview flow behind the
 * first button. The preview button reads inputs 1 to 4, resolves the matching files and loads a
 * preview of the first match. It then shows that preview in a modal window, which can load other
 * files and sheets through two callbacks. When the window closes, the chosen file, sheet and range
 * are written back into inputs 2 to 4. The confirm button only raises _readTriggered and requests
 * a new solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Grasshopper.Kernel;
using GH_IO.Serialization;

namespace WildBoar
{
    public partial class 读取Excel文件 : WB_Component
    {
        private DataTable[] _tables;
        private bool _asRows = false;
        private bool _readTriggered = false;

        public override void CreateAttributes()
        {
            // The first label and action pair is the preview button; the second pair is the
            // confirm button that reads.
            m_attributes = new ComponentButtonAttr(
                this,
                "选择并预览Excel表格",
                new Action(DoPreview),
                "确定",
                new Action(DoRead));
        }

        private void DoRead()
        {
            // The flag is set before the new solution is requested, so it is already in place when
            // the recompute starts.
            _readTriggered = true;
            ExpireSolution(true);
        }

        private void DoPreview()
        {
            try
            {
                // Unset inputs become empty strings, so the blank checks below treat null and
                // whitespace alike.
                string folderPath = ReadParamItem(1) ?? "";
                string filePattern = ReadParamItem(2) ?? "";
                string sheetName = ReadParamItem(3) ?? "";

                if (string.IsNullOrWhiteSpace(folderPath))
                {
                    MessageBox.Show("请先输入Excel文件路径", "提示");
                    return;
                }

                if (string.IsNullOrWhiteSpace(filePattern))
                {
                    MessageBox.Show("请先输入文件名或通配符", "提示");
                    return;
                }

                var filePaths = ResolveFiles(folderPath, filePattern);

                if (filePaths == null || filePaths.Count == 0)
                {
                    MessageBox.Show("未找到匹配的文件，请先确认路径和通配符", "提示");
                    return;
                }

                // Only the first resolved path is previewed, and its folder supplies the file list
                // shown in the window.
                string dir = Path.GetDirectoryName(filePaths[0]) ?? "";
                List<string> allFileNames;
                if (Directory.Exists(dir))
                {
                    // The pattern matches any extension that starts with .xls, such as .xls or
                    // .xlsx, and the names are sorted with the default string comparison.
                    allFileNames = Directory.GetFiles(dir, "*.xls*")
                                    .Select(Path.GetFileName)
                                    .OrderBy(n => n)
                                    .ToList();
                }
                else
                {
                    // If the folder cannot be found, the list holds just the resolved names in
                    // their given order.
                    allFileNames = filePaths
                        .Select(Path.GetFileName)
                        .ToList();
                }

                // The file that input 2 resolved to, the one shown, is preselected. Otherwise the
                // first listed file is.
                string shownFile = Path.GetFileName(filePaths[0]);
                // When no file is listed at all, the selection becomes an empty string.
                string selectedFile = allFileNames.FirstOrDefault(n =>
                                          string.Equals(n, shownFile, StringComparison.OrdinalIgnoreCase))
                                   ?? allFileNames.FirstOrDefault() ?? "";

                var (firstDt, sheets) = ReadFilePreview(filePaths[0], sheetName);
                // A null table ends the preview here without showing any message.
                if (firstDt == null) return;

                // The scan stops at the first cell whose text is not blank. A table with no rows,
                // or with only null, DBNull or whitespace cells, counts as empty.
                bool isEmpty = true;
                foreach (DataRow row in firstDt.Rows)
                {
                    foreach (var value in row.ItemArray)
                    {
                        if (value != null && value != DBNull.Value && !string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            isEmpty = false;
                            break;
                        }
                    }
                    if (!isEmpty) break;
                }

                if (isEmpty)
                {
                    MessageBox.Show("表格中没有数据", "提示",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                string currentFullPath = filePaths[0];
                string range = ReadParamItem(4) ?? "";
                bool hasRange = !string.IsNullOrWhiteSpace(range);

                string currentFolder = dir;

                // Both callbacks share currentFullPath. For example, picking b.xlsx sets it to the
                // folder plus b.xlsx, so a later sheet choice reads that sheet from b.xlsx.
                Func<string, (DataTable, List<string>)> loadFile = fileName =>
                {
                    currentFullPath = Path.Combine(currentFolder, fileName);
                    return ReadFilePreview(currentFullPath, "");
                };
                Func<string, DataTable> loadSheet = sheet => ReadFilePreview(currentFullPath, sheet).Item1;

                // The starting sheet is the requested one if it exists, otherwise the first sheet,
                // otherwise "Sheet1".
                var form = new 表格预览窗口(
                    firstDt,
                    allFileNames,
                    selectedFile,
                    sheets,
                    sheets.Contains(sheetName) ? sheetName : sheets.Count > 0 ? sheets[0] : "Sheet1",
                    loadFile,
                    loadSheet,
                    hasRange,
                    range);

                form.ShowDialog();

                // If the window returns no file, the preselected name is used. The extension is
                // stripped, so data.xlsx becomes data.
                SetParamDisplay(2, Path.GetFileNameWithoutExtension(form.SelectedFile ?? selectedFile));
                SetParamDisplay(3, form.SelectedSheet ?? "");

                // A wired range input is disconnected and its stored data cleared before a new
                // value is written. If neither ReadAll nor ReadRange is set, input 4 is left as it
                // was.
                bool rangeWired = Params.Input[4].SourceCount > 0;
                if (form.ReadAll)
                {
                    if (rangeWired)
                    {
                        Params.Input[4].RemoveAllSources();
                        ((dynamic)Params.Input[4]).PersistentData.Clear();
                    }
                    SetParamDisplay(4, "");
                }
                else if (form.ReadRange)
                {
                    if (rangeWired)
                    {
                        Params.Input[4].RemoveAllSources();
                        ((dynamic)Params.Input[4]).PersistentData.Clear();
                    }
                    SetParamDisplay(4, form.SelectedRange ?? "");
                }

                RefreshDisplay();
            }
            catch (Exception ex)
            {
                // Any failure in the preview flow ends in this message box instead of leaving the
                // button handler.
                MessageBox.Show("预览失败：" + ex.Message, "错误");
            }
        }
    }
}
