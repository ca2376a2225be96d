/*
 * Grasshopper component that writes text to a file in one of three modes and can preview the
 * result first. Two button actions, preview and execute, come from the attributes, and the context
 * menu offers the same actions. The menu also has file pickers and a mode choice. The mode is kept
 * both on input 4 and in _pendingMode. Execute only raises _writeTriggered and expires the
 * solution, so any writing happens during the solve that follows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace WildBoar
{
    public partial class TextWriter : WB_Component
    {
        public TextWriter()
            : base("写入文本", "WriteText", "写入文本文件：覆盖、追加或前插", "WildBoar", "Text") { }

        private string _pendingFullPath;
        private string _pendingMode;
        private string _lastPreview;
        private bool _writeTriggered = false;

        public override void CreateAttributes()
        {
            // First button runs DoPreview, second runs DoWrite.
            m_attributes = new ComponentButtonAttr(
                this,
                "预览",
                new Action(this.DoPreview),
                "执行",
                new Action(this.DoWrite)
            );
        }

        /// <summary>
        /// Flattens every branch in order, one line per item, joined with CRLF; a null item or null
        /// value becomes an empty line. When no tree is read, it falls back to the last preview or
        /// empty.
        /// </summary>
        private string BuildPreviewText()
        {
            var tree = this.TryReadDataTree();
            if (tree != null)
            {
                var lines = new List<string>();
                for (int i = 0; i < tree.Branches.Count; i++)
                {
                    var list = tree.Branches[i];
                    for (int j = 0; j < list.Count; j++)
                    {
                        var gs = list[j];
                        lines.Add(gs == null ? "" : (gs.Value ?? ""));
                    }
                }
                return string.Join("\r\n", lines);
            }
            return _lastPreview ?? "";
        }

        private void RefreshPendingState()
        {
            // Inputs are read by index: folder 1, name 2, mode 4; missing values become empty
            // strings.
            var folder = this.ReadParamItem(1) ?? "";
            var rawName = this.ReadParamItem(2) ?? "";
            var modeStr = this.ReadParamItem(4) ?? "";
            var (sanitized, _) = 写入Excel文件.ValidateAndSanitizeFileName(
                rawName, DateTime.Now.ToString("yyyyMMdd_HHmmss")
            );
            _pendingFullPath = 写入Excel文件.ResolveFullPath(folder, sanitized, false);
            // A blank mode means overwrite, matching the menu default.
            _pendingMode = string.IsNullOrWhiteSpace(modeStr)
                ? "覆盖写入"
                : modeStr;
        }

        /// <summary>
        /// Predicts file content after writing. Example: with existing "a" and incoming "b", append
        /// gives "a\r\nb", prepend gives "b\r\na", and any other mode gives "b".
        /// </summary>
        private string BuildWritePreview(
            string fileName, string folderPath, string newContent, string mode)
        {
            var fullPath = Path.Combine(folderPath ?? "", fileName ?? "");
            var incoming = newContent ?? "";
            var existingText = File.Exists(fullPath) ? TryReadFileText(fullPath) : "";
            // Empty input leaves existing text unchanged in every mode; an absent or empty file
            // yields just the input.
            if (incoming.Length <= 0)
                return existingText;
            if (existingText.Length <= 0)
                return incoming;
            if (mode == "追加模式")
                return existingText + "\r\n" + incoming;
            if (mode == "前插模式")
                return incoming + "\r\n" + existingText;
            return incoming;
        }

        /// <summary>
        /// Any read failure yields "", so an unreadable file previews like a missing one.
        /// </summary>
        private static string TryReadFileText(string filePath)
        {
            try
            {
                var enc = DetectWriteEncoding(filePath);
                return File.ReadAllText(filePath, enc);
            }
            catch { return ""; }
        }

        private void DoWrite()
        {
            // Set before expiring so the resulting solve can see it.
            _writeTriggered = true;
            ExpireSolution(true);
        }

        public override Guid ComponentGuid
            => new Guid("7F0FA95D-0CFD-5EE1-0000-900000000011");

        protected override Bitmap Icon => Properties.Resources.写入文本;

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "▶️  预览", new EventHandler(OnPreviewClicked));
            Menu_AppendItem(menu, "📄  选择文件...", new EventHandler(OnPickFileClicked));
            Menu_AppendItem(menu, "📂  新建文件...", new EventHandler(OnPickFolderClicked));
            Menu_AppendSeparator(menu);

            // Checks the current mode's item, defaulting to overwrite when none is pending.
            string currentMode = _pendingMode ?? "覆盖写入";
            string[] options = { "追加模式", "覆盖写入", "前插模式" };
            for (int i = 0; i < options.Length; i++)
            {
                // Loop-local copy so each handler keeps its own mode.
                string m = options[i];
                Menu_AppendItem(menu, "🔄 \u6a21\u5f0f: " + m, (s, e) =>
                {
                    // The choice is stored on the mode input, which the solve reads.
                    SetParamDisplay(4, m);
                    // Cached too, so the next menu shows the new checkmark.
                    _pendingMode = m;
                    ExpireSolution(true);
                }, true, m == currentMode);
            }

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "💾  执行", (s, e) => DoWrite());
        }
    }
}
