/*
 * Wires the component's context actions to its inputs. The preview opens a sheet window, or
 * refreshes the one already open, from the pending write state. The file picker and the clear
 * action overwrite the stored values of the folder and name inputs, and each then expires the
 * solution. When the window closes, a start cell picked in the preview is written into input 5. It
 * also flags the next solve to read that input even when nothing is connected, and the solve
 * clears the flag after one use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using OfficeOpenXml;

namespace WildBoar
{
    public partial class 写入Excel文件
    {
        /// <summary>The start-cell preview while it is open.</summary>
        private 表格预览窗口 _excelPreviewForm;

        public 写入Excel文件()
            : base("写入Excel文件", "WriteExcel", "将文本数据树写入工作簿的工作表", "WildBoar", "Excel") { }

        private static bool IsBlankText(string text) => string.IsNullOrWhiteSpace(text);

        private GH_ComponentParamServer GetParamServer() => Params;

        private static List<IGH_Param> GetInputParams(GH_ComponentParamServer server) => server.Input;

        private static int GetSourceCount(IGH_Param param) => param.SourceCount;

        /// <summary>The preview: the sheet as it would look after the write, at the chosen start cell.</summary>
        private void Menu_Datagrid(object sender, EventArgs e)
        {
            // This runs before either branch, so the reused window and a new one are built from
            // the same pending values.
            RefreshPendingState();
            // A disposed window counts as none. A live window is updated in place and keeps the
            // sheet chosen there, falling back to the pending title.
            if (_excelPreviewForm != null && !_excelPreviewForm.IsDisposed)
                _excelPreviewForm.UpdateTable(BuildSheetPreview(_excelPreviewForm.SelectedSheet ?? _pendingTitle));
            else
                CreateAndShowExcelPreview();
        }

        private void CreateAndShowExcelPreview()
        {
            string folder = Path.GetDirectoryName(_pendingFullPath ?? "");
            if (string.IsNullOrEmpty(folder))
                folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string current = _pendingFullPath == null ? "" : Path.GetFileName(_pendingFullPath);
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).ToList() : new List<string>();
            // The current file goes first when the folder listing lacks it, so a file not yet
            // written still appears. A null pending path gives an empty entry.
            if (!files.Contains(current))
                files.Insert(0, current);

            var sheets = new List<string>();
            // Sheets are read only from an existing file. The pending title is added if it is
            // missing, so a sheet that does not exist yet can still be chosen.
            if (File.Exists(_pendingFullPath))
                using (var package = new ExcelPackage(new FileInfo(_pendingFullPath)))
                    sheets.AddRange(package.Workbook.Worksheets.Select(w => w.Name));
            if (!sheets.Contains(_pendingTitle))
                sheets.Add(_pendingTitle);

            var state = new PreviewState { Owner = this, currentDir = folder, onSheetSelected = SetPendingTitle };
            var form = new 表格预览窗口(BuildSheetPreview(_pendingTitle), files, current, sheets, _pendingTitle,
                state.LoadWorkbookPreview, GetSheetPreview, SetPendingTitle, _pendingStartCell, state.ShowCellPreview);
            state.win = form;
            _excelPreviewForm = form;
            // The reference is dropped on every close, so the next menu call builds a new window.
            form.FormClosed += (s, e) =>
            {
                // The start cell picked in the preview goes back into its input.
                if (form.StartCell != null)
                {
                    SetParamDisplay(5, form.StartCell);
                    _startCellSetFromPreview = true;
                }
                _excelPreviewForm = null;
            };
            form.Show();
        }

        private void PickFile(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog { Filter = "Excel文件(*.xlsx)|*.xlsx", OverwritePrompt = false })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                // Sources are removed first, because a wired source would override the stored
                // values set next.
                Params.Input[1].RemoveAllSources();
                Params.Input[2].RemoveAllSources();
                SetParamDisplay(1, Path.GetDirectoryName(dialog.FileName));
                SetParamDisplay(2, Path.GetFileNameWithoutExtension(dialog.FileName));
                RecordUndoEvent("选择保存路径");
                RefreshPortDisplay(1, 2);
                RefreshPendingState();
                ExpireSolution(false);
            }
        }

        private void ClearPathSelection(object sender, EventArgs e)
        {
            // Unlike PickFile, wired sources are kept here, so the emptied stored values only take
            // effect when nothing is connected.
            SetParamDisplay(1, "");
            SetParamDisplay(2, "");
            RefreshPortDisplay(1, 2);
            RefreshPendingState();
            ExpireSolution(false);
        }

        private sealed partial class PreviewState
        {
            public 写入Excel文件 Owner;
            public string currentDir;
            public Action<string> onSheetSelected;
            public 表格预览窗口 win;
        }
    }
}
