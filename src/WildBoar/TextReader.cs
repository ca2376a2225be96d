/*
 * Reads a text file named by the folder-path and file-name inputs, and outputs a status message,
 * the text, and a list that holds either every line, only the lines in a 1-based range, or the
 * whole text as one item. A read only happens when input 0 is true or when a one-shot flag is
 * pending. The read button and the two mode menu items set that flag, and each solve clears it.
 * The preview button and the context menu open dialogs that list a folder's files and write the
 * chosen folder, file stem and line range back into inputs 1 to 3, by disconnecting their wires
 * and overwriting their volatile data. Names pass through ValidateAndSanitizeFileName and
 * ResolveReadPath, and each file is decoded with the encoding DetectReadEncoding picks from a byte
 * order mark or a strict UTF-8 check of its first 4096 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Microsoft.CSharp.RuntimeBinder;
using WildBoar.Properties;

namespace WildBoar
{
    /// <summary>
    /// Grasshopper component that overrides SolveInstanceCore of WB_Component for its solve and
    /// keeps its file and mode state in the fields below.
    /// </summary>
    public class TextReader : WB_Component
    {
        /// <summary>
        /// Arguments are name, nickname, description, category "WildBoar" and subcategory "Text".
        /// </summary>
        public TextReader()
            : base("读取文本", "ReadText", "读取文本文件：全文或按行，可选行范围", "WildBoar", "Text") { }

        // ---- 状态与成员变量 ----
        private string _pendingFullPath;    // 缓存路径（预览用）
        /// <summary>
        /// Set after each successful read and after an empty file. DoPreview shows it when no files
        /// can be listed, and uses it when the initial file can't be read.
        /// </summary>
        private string _lastPreview;        // 上次读取的文本（预览用）
        /// <summary>
        /// One-shot request from DoRead or the mode menu items. SolveInstanceCore reads when this
        /// or input 0 is true, then resets it to false.
        /// </summary>
        private bool _readTriggered;        // 手动触发读取标记
        /// <summary>
        /// Saved by Write and restored by Read. It only matters when no line range is given: true
        /// gives one list item per line, false gives the whole text as one item.
        /// </summary>
        private bool _asLines;              // 按行读取开关

        // ---- 核心方法 ----
        public override void CreateAttributes()
        {
            // Pairs the label 预览 with DoPreview and the label 读取 with DoRead.
            m_attributes = new ComponentButtonAttr(this, "预览", DoPreview, "读取", DoRead);
        }

        private void DoRead()
        {
            // Set before expiring, so the forced recompute passes the trigger check in
            // SolveInstanceCore even while input 0 is false.
            _readTriggered = true;
            ExpireSolution(true);
        }

        private void DoPreview()
        {
            // Recomputes _pendingFullPath from inputs 1 and 2, so the dialog opens on the same
            // file a read would resolve to.
            RefreshPendingState();

            // 步骤1：确定目录并收集文件列表
            string folderPath;
            List<string> files = new List<string>();

            // A resolved file wins over the raw path input; its directory supplies the file list.
            if (!string.IsNullOrEmpty(_pendingFullPath))
            {
                // 已有待读取文件 → 使用其所在目录
                folderPath = Path.GetDirectoryName(_pendingFullPath) ?? "";
                if (Directory.Exists(folderPath))
                {
                    // Only bare file names are kept, so every later lookup recombines them with
                    // folderPath.
                    foreach (var file in Directory.GetFiles(folderPath, "*.*"))
                    {
                        files.Add(Path.GetFileName(file));
                    }
                    files.Sort();
                }
                // Keeps the pending file selectable when its directory listing comes back empty.
                if (files.Count == 0 && File.Exists(_pendingFullPath))
                {
                    files.Add(Path.GetFileName(_pendingFullPath));
                }
            }
            else
            {
                // 否则 → 使用输入路径（须为绝对路径），无效时默认桌面
                string inputPath = ReadParamItem(1) ?? "";
                string desktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                // An empty or relative path falls back to the desktop; for example "data" is not
                // rooted, so the desktop is listed instead.
                folderPath = !string.IsNullOrEmpty(inputPath) && Path.IsPathRooted(inputPath.Trim()) ? inputPath.Trim() : desktop;
                if (Directory.Exists(folderPath))
                {
                    foreach (var file in Directory.GetFiles(folderPath, "*.*"))
                    {
                        files.Add(Path.GetFileName(file));
                    }
                    files.Sort();
                }
            }

            // 步骤2：无可选文件 → 仅显示上次读取的文本
            if (files.Count == 0)
            {
                // With nothing to pick, a read-only text box shows the last read text, or nothing
                // if no read has happened.
                using (var form = new Form())
                {
                    form.Text = "文本预览";
                    form.Size = new System.Drawing.Size(600, 400);
                    form.StartPosition = FormStartPosition.CenterParent;
                    form.Icon = ToolbarController.ToolbarIcon;
                    var textBox = new TextBox
                    {
                        Multiline = true,
                        ReadOnly = true,
                        ScrollBars = ScrollBars.Both,
                        Dock = DockStyle.Fill,
                        Font = new System.Drawing.Font("Consolas", 10f),
                        Text = _lastPreview ?? ""
                    };
                    form.Controls.Add(textBox);
                    form.ShowDialog();
                }
                return;
            }

            // 步骤3：确定初始选中的文件
            string initialFileName = _pendingFullPath != null && File.Exists(_pendingFullPath)
                ? Path.GetFileName(_pendingFullPath)
                : files[0];

            // 文件不在列表中 → 列表插入
            if (!files.Contains(initialFileName))
            {
                // Sorting again after the insert keeps the list in the same order as the directory
                // listing.
                files.Insert(0, initialFileName);
                files.Sort();
            }

            // 步骤4：构建预览委托
            System.Func<string, string> preview = (file) =>
                TryReadFileContent(file, folderPath) ?? "(无法读取该文件)";

            // 步骤5：调用预览窗口
            string initialContent = TryReadFileContent(initialFileName, folderPath) ?? _lastPreview ?? "";
            // The delegate lets the window load other files from the same folder on demand. Its
            // initial line text comes from input 3.
            var wb = new 文本预览窗口(
                initialContent,
                files,
                initialFileName,
                folderPath,
                preview,
                showLineSelector: true,
                initialLines: ReadParamItem(3) ?? "");

            // Modal; SelectedFile and SelectedLines are read only after the window closes.
            wb.ShowDialog();

            // 更新端口数据和显示
            if (wb.SelectedFile != null && wb.SelectedFile != initialFileName)
            {
                // Wires are removed before the value is overwritten; otherwise the next solve
                // would refill the input from its source.
                Params.Input[1].RemoveAllSources();
                ((dynamic)Params.Input[1]).VolatileData.ClearData();
                SetParamDisplay(1, folderPath);
                Params.Input[2].RemoveAllSources();
                ((dynamic)Params.Input[2]).VolatileData.ClearData();
                // Only the stem is written; ResolveReadPath later tries the bare stem and then
                // stem plus ".txt".
                SetParamDisplay(2, Path.GetFileNameWithoutExtension(wb.SelectedFile));
            }

            // A null selection counts as an empty range, so closing with no lines chosen can clear
            // input 3.
            string newLines = wb.SelectedLines ?? "";
            string selectedLines = ReadParamItem(3) ?? "";

            if (newLines != selectedLines)
            {
                // Only a wired line input is disconnected; an unwired one just has its stored
                // value replaced.
                if (Params.Input[3].SourceCount > 0)
                {
                    Params.Input[3].RemoveAllSources();
                    ((dynamic)Params.Input[3]).VolatileData.ClearData();
                }
                SetParamDisplay(3, newLines);
            }

            // Runs after the inputs are rewritten, so _pendingFullPath follows the new folder and
            // file.
            RefreshPendingState();
            RefreshPortDisplay(1, 2);
            ExpireSolution(false);
        }

        /// <summary>
        /// Returns the decoded text, capped for preview, or null when the file is missing or any
        /// step throws.
        /// </summary>
        private static string TryReadFileContent(string fileName, string folderPath)
        {
            try
            {
                string filePath = Path.Combine(folderPath ?? "", fileName ?? "");
                // Runs before the existence check; a missing file makes DetectReadEncoding fall
                // back to UTF-8.
                Encoding encoding = DetectReadEncoding(filePath);
                if (File.Exists(filePath))
                {
                    using (var stream = new StreamReader(filePath, encoding))
                    {
                        string content = stream.ReadToEnd();
                        // Caps the preview at 500,000 characters and appends a note line when the
                        // text is longer.
                        return content.Length > 500000
                            ? content.Substring(0, 500000) + "\n" + "...(剩余" + 500000 + "字)"
                            : content;
                    }
                }
                return null;
            }
            catch
            {
                // Swallows every exception; callers substitute a placeholder or _lastPreview.
                return null;
            }
        }

        private void RefreshPendingState()
        {
            string folderPath = ReadParamItem(1) ?? "";
            // Item1 is the cleaned name without extension, or "" when the input is blank. For
            // example, "桌.txt" gives "桌". An unsupported extension gives null, which makes
            // ResolveReadPath take the folder's first file.
            string fileName = ValidateAndSanitizeFileName(ReadParamItem(2) ?? "", "").Item1;
            _pendingFullPath = ResolveReadPath(folderPath, fileName);
        }

        /// <summary>
        /// Grasshopper matches saved components by this id, so it must stay fixed.
        /// </summary>
        public override System.Guid ComponentGuid
            => new System.Guid("8A04F2F4-7BCB-4DEF-8CE8-1FDCA23BDCC8");

        protected override System.Drawing.Bitmap Icon
            => WildBoar.Properties.Resources.读取文本;

        public override bool Write(GH_IWriter writer)
        {
            // The base Write runs after the mode flag is stored, so both end up in the same chunk.
            writer.SetBoolean("按行读取", _asLines);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            reader.TryGetBoolean("按行读取", ref _asLines);
            return base.Read(reader);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // Same as the 预览 button on the component.
            Menu_AppendItem(menu, "预览", (s, e) => DoPreview());
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "选择文件来源", (s, e) => PickFile());
            Menu_AppendItem(menu, "选择文件夹来源", (s, e) => PickFolder());
            Menu_AppendItem(menu, "清除路径", (s, e) => ClearPathSelection());
            Menu_AppendSeparator(menu);
            // Each mode item also requests a read, so switching mode re-reads at once. The last
            // two arguments enable the item and tick it when it matches _asLines.
            Menu_AppendItem(menu, "按行读取", (s, e) => { _asLines = true; _readTriggered = true; ExpireSolution(true); }, true, _asLines);
            Menu_AppendItem(menu, "全量读取", (s, e) => { _asLines = false; _readTriggered = true; ExpireSolution(true); }, true, !_asLines);
        }

        private void PickFile()
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Filter = "所有文件(*.*)|*.*";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The folder goes to input 1 and the stem without extension to input 2,
                    // matching what DoPreview writes.
                    var fullPath = ofd.FileName;
                    Params.Input[1].RemoveAllSources();
                    ((dynamic)Params.Input[1]).VolatileData.ClearData();
                    SetParamDisplay(1, Path.GetDirectoryName(fullPath));
                    Params.Input[2].RemoveAllSources();
                    ((dynamic)Params.Input[2]).VolatileData.ClearData();
                    SetParamDisplay(2, Path.GetFileNameWithoutExtension(fullPath));
                    // Expires without recomputing; RefreshPortDisplay then runs one document
                    // solution while this component is locked.
                    ExpireSolution(false);
                    RefreshPortDisplay(1, 2);
                    RefreshPendingState();
                }
            }
        }

        private void PickFolder()
        {
            using (var fbd = new FolderBrowserDialog())
            {
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    Params.Input[1].RemoveAllSources();
                    ((dynamic)Params.Input[1]).VolatileData.ClearData();
                    // Only the folder input changes; input 2 keeps its name, and an empty name
                    // later resolves to the folder's first file.
                    SetParamDisplay(1, fbd.SelectedPath);
                    ExpireSolution(false);
                    RefreshPortDisplay(1);
                    RefreshPendingState();
                }
            }
        }

        private void ClearPathSelection()
        {
            // Cleared at once, but RefreshPendingState at the end rebuilds it from the now-empty
            // inputs, which resolves to null.
            _pendingFullPath = null;
            SetParamDisplay(1, "");
            SetParamDisplay(2, "");
            ExpireSolution(false);
            RefreshPortDisplay(1, 2);
            RefreshPendingState();
        }

        /// <summary>
        /// 安全读取 IGH_Param 第一个值
        /// </summary>
        private string ReadParamItem(int index)
        {
            // Reads the parameter itself rather than the solve's data access, so it works from
            // button and menu handlers outside a solve.
            var param = Params.Input[index];
            object v = TryGetFirstGoo(param);
            // Returns the goo's ToString text, or null when the parameter has no item.
            return v?.ToString();
        }

        /// <summary>
        /// 提取 IGH_Param 第一个 Goo（CSharp 版）
        /// </summary>
        private static IGH_Goo TryGetFirstGoo(object param)
        {
            try
            {
                // Dynamic access lets one helper read the data of any parameter type without
                // casting to a concrete class.
                dynamic p = param;
                var volatileData = p.VolatileData;
                var persistentData = p.PersistentData;
                // Volatile data is used first, when it has items; otherwise the persistent value
                // set in the parameter itself is used.
                if ((int)p.VolatileDataCount > 0)
                {
                    if (volatileData != null && !volatileData.IsEmpty)
                        return (IGH_Goo)volatileData.get_FirstItem(true);
                }
                if (persistentData != null && !persistentData.IsEmpty)
                    return (IGH_Goo)persistentData.get_FirstItem(true);
            }
            catch { }
            // Reached when both stores are empty or any dynamic member lookup throws.
            return null;
        }

        /// <summary>
        /// 在指定输入端口设置显示文本（CSharp 版）
        /// </summary>
        private void SetParamDisplay(int index, string value)
        {
            var iParam = Params.Input[index];
            // Writes straight into the volatile data, so the value is visible before the next
            // solve; a connected source would replace it, which is why callers remove wires first.
            var data = ((dynamic)iParam).VolatileData;
            data.ClearData();
            // One GH_String on branch {0}, which is the first item TryGetFirstGoo returns
            // afterwards.
            data.Append(new GH_String(value), new GH_Path(0));
        }

        /// <summary>
        /// 强制刷新接线端口显示（CSharp 版）
        /// </summary>
        private void RefreshPortDisplay(params int[] indices)
        {
            // While locked, this component is skipped by the new solution, so refreshing the other
            // displays does not start a read.
            Locked = true;
            var doc = OnPingDocument();
            if (doc == null)
                return;
            // If the component has no document, nothing is re-solved.
            doc.NewSolution(false);
            Locked = false;
        }

        // ---- 端口注册 ----
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input 0 defaults to false, so by default a read needs the button or a menu item.
            pManager.AddBooleanParameter("执行", "读取", "条件为真执行", GH_ParamAccess.item, false);
            pManager[pManager.AddTextParameter("路径", "路径", "文件(夹)路径。留空时默认使用桌面", GH_ParamAccess.item, "")].Optional = true;
            pManager[pManager.AddTextParameter("文件名", "文件名", "待读取的文件名（含后缀）。留空时默认使用输出端口的所有文件路径", GH_ParamAccess.item, "")].Optional = true;
            pManager[pManager.AddTextParameter("选中行", "选中行", "可选输入，格式：行号 或 起始行号-结束行号（如\"8\"、\"8-10\"、\"8-288\"）", GH_ParamAccess.item, "")].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs are addressed by these names in SolveInstanceCore, so renaming one here
            // breaks the SetData calls.
            pManager.AddTextParameter("状态", "状态", "返回运行状态", GH_ParamAccess.item);
            pManager.AddTextParameter("全文", "全文", "输出文件全文", GH_ParamAccess.item);
            pManager.AddTextParameter("列表", "列表", "返回文件列表", GH_ParamAccess.list);
        }

        // ---- 主 Solve ----
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            bool trigger = false;
            string folderPath = null, fileName = null, rawRange = null;

            DA.GetData(0, ref trigger);
            DA.GetData(1, ref folderPath);
            DA.GetData(2, ref fileName);
            DA.GetData(3, ref rawRange);

            // Neither trigger is set, so all outputs are left unset for this solve.
            if (!trigger && !_readTriggered) return;
            // Cleared before any early return below, so a failed read does not repeat on the next
            // solve.
            _readTriggered = false;

            // An unwired path input falls back to the value stored on input 1 itself, such as one
            // written by SetParamDisplay.
            string folder = string.IsNullOrEmpty(folderPath) ? ReadParamItem(1) ?? "" : folderPath;
            string combined = ResolveReadPath(folder, fileName);

            // Parsed before path checks; null means no usable range, which selects the whole-file
            // modes below.
            var lineRanges = ParseLineRange(rawRange);

            if (string.IsNullOrEmpty(combined))
            {
                DA.SetData("状态", "❌ 未找到可读取的文件（请检查路径）");
                return;
            }
            // Catches a file that ResolveReadPath found but that was removed before this point.
            if (!File.Exists(combined))
            {
                DA.SetData("状态", "❌ 文件不存在：" + combined);
                return;
            }

            try
            {
                Encoding encoding = DetectReadEncoding(combined);
                // Byte length, not a character count; it is only reported in status messages and
                // tested for zero.
                long totalChar = new FileInfo(combined).Length;
                List<string> lines = new List<string>();

                // An empty file returns early, before the StreamReader opens, with an empty list
                // and an empty text.
                if (totalChar == 0)
                {
                    DA.SetData("状态", "❌ 文件为空（空文件，大小为0）");
                    _lastPreview = "";
                    DA.SetData("全文", "");
                    DA.SetDataList("列表", lines);
                    _pendingFullPath = combined;
                    return;
                }

                using (var reader = new StreamReader(combined, encoding))
                {
                    if (lineRanges == null)
                    {
                        if (_asLines)
                        {
                            // Peek returns -1 at end of stream. Line endings are stripped, and a
                            // final newline adds no empty item.
                            while (reader.Peek() >= 0)
                            {
                                lines.Add(reader.ReadLine());
                            }
                        }
                        else
                        {
                            // 10,000,000 characters.
                            const int maxChars = 1000 * 10000; // 1000万字

                            // Reads in 65,536-character chunks, so an oversized file is never
                            // loaded whole.
                            var buffer = new char[65536];
                            var sb = new StringBuilder();
                            int totalChars = 0;
                            int readChars;
                            bool truncated = false;

                            while ((readChars = reader.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Only the remainder up to the cap is appended; for example, with
                                // 9,990,000 characters read and a chunk of 65,536, exactly 10,000
                                // are taken.
                                if (totalChars + readChars > maxChars)
                                {
                                    sb.Append(buffer, 0, maxChars - totalChars);
                                    truncated = true;
                                    break;
                                }
                                sb.Append(buffer, 0, readChars);
                                totalChars += readChars;
                            }
                            // The whole text is one list item, and a second notice item follows
                            // only when truncated.
                            lines.Add(sb.ToString());
                            if (truncated)
                            {
                                lines.Add(string.Format("...(内容过长，仅读取前 {0} 字，文件大小 {1} 字节)", maxChars, totalChar));
                            }
                        }
                    }
                    else
                    {
                        // Range mode ignores _asLines and always yields one item per selected
                        // line.
                        int lineNo = 1;
                        while (reader.Peek() >= 0)
                        {
                            string outputLine = reader.ReadLine();
                            // lineNo counts from 1, as the ranges ParseLineRange accepts do.
                            if (InLineRange(lineNo, lineRanges))
                            {
                                lines.Add(outputLine);
                            }
                            lineNo++;
                        }
                    }
                }

                // Joins with the platform newline, so in line modes the 全文 output uses that
                // separator rather than the file's own.
                _lastPreview = string.Join(System.Environment.NewLine, lines);
                string rangeInfo = lineRanges != null ? "，选中行：" + NormalizeRangeText(rawRange) : "";

                // The count is list items, so full-text mode reports 1, or 2 when truncated.
                DA.SetData("状态", string.Format("✅ 读取成功，共 {0} 行，文件大小 {1} 字节{2}", lines.Count, totalChar, rangeInfo));
                DA.SetData("全文", _lastPreview);
                DA.SetDataList("列表", lines);
                _pendingFullPath = combined;
            }
            catch (System.Text.EncoderFallbackException)
            {
                // Caught before the general handler, which would otherwise take this exception
                // too.
                DA.SetData("状态", "❌ 文件内容包含无法识别中文/Unicode字符");
            }
            catch (System.Exception ex)
            {
                DA.SetData("状态", $"❌ 读取失败：{ex.Message}");
            }
        }

        // ---- 行范围解析 ----
        private static List<(int start, int end)> ParseLineRange(string raw)
        {
            // Null, not an empty list, is how SolveInstanceCore tells that no range was given.
            if (string.IsNullOrWhiteSpace(raw)) return null;
            var result = new List<(int start, int end)>();
            var parts = raw.Split(',');
            foreach (var p in parts)
            {
                string t = p.Trim();
                if (t.Length == 0) continue;
                // A tilde is tried before a dash, so "3~5" and "3-5" parse the same.
                int dash = t.IndexOf('~');
                if (dash < 0)
                {
                    dash = t.IndexOf('-');
                }
                // A separator at index 0, as in "-5", is not a range; the part then goes to the
                // single-number branch, parses as -5, and is dropped for being below 1.
                if (dash > 0)
                {
                    if (int.TryParse(t.Substring(0, dash).Trim(), out int start)
                        && int.TryParse(t.Substring(dash + 1).Trim(), out int end)
                        && start >= 1 && end >= 1)
                    {
                        // Reversed bounds are swapped, so "10-8" becomes (8, 10). Parts with a
                        // value below 1 or text that is not a number are skipped.
                        result.Add((Math.Min(start, end), Math.Max(start, end)));
                    }
                }
                else if (int.TryParse(t, out int single) && single >= 1)
                {
                    result.Add((single, single));
                }
            }
            // When every part was rejected, the result is null, and the whole file is read as if
            // no range was given.
            return result.Count > 0 ? result : null;
        }
        /// <summary>
        /// 判断行号是否包含在任意闭区间内（兼容单值/多区间）
        /// </summary>
        /// <param name="lineNo">当前行号（从1开始）</param>
        /// <param name="ranges">行范围列表</param>
        /// <returns>true=输出当前行，false=跳过</returns>
        private static bool InLineRange(int lineNo, List<(int start, int end)> ranges)
        {
            // 遍历所有闭区间，只要行号在任意一个区间内即可
            foreach (var (start, end) in ranges)
            {
                // 逻辑：行号 >= 区间起始 且 行号 <= 区间结束 → 包含
                if (lineNo >= start && lineNo <= end)
                {
                    return true;
                }
            }
            return false; // 所有区间都不匹配 → 跳过
        }

        // ---- 工具 ----
        private static string NormalizeRangeText(string raw)
            => raw?.Trim() ?? "";
        // 输入"文件名"字段可能是带后缀的名字（如"桌.txt"）或纯文件名（如"桌"），需兼容
        private static string ResolveReadPath(string path, string fileName)
        {
            // A blank path yields null, which SolveInstanceCore reports as no file found.
            if (string.IsNullOrWhiteSpace(path))
                return null;
            // A path to an existing file is returned as it is, and the file name input is then
            // ignored.
            string folder = path.Trim();

            // 1. 路径是文件 → 直接返回文件路径
            if (File.Exists(folder))
                return folder;

            // 2. 路径既不是文件也不是文件夹 → 无法解析
            if (!Directory.Exists(folder))
                return null;

            // 3. 指定了文件名 → 先按原名查找，再补 .txt 后缀查找
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                // Trailing separators are trimmed before combining.
                string filePath = Path.Combine(folder.TrimEnd('\\', '/'), fileName);
                if (File.Exists(filePath))
                    return filePath;
                // Lets a stem such as "桌" find "桌.txt".
                if (File.Exists(filePath + ".txt"))
                    return filePath + ".txt";
            }

            // 4. 文件名为空或未找到 → 返回目录下第一个文件
            string[] files = Directory.GetFiles(folder, "*.*");
            if (files.Length == 0)
                return null;
            // Takes the first entry in Directory.GetFiles order, which is not sorted here, unlike
            // the list DoPreview shows.
            return files[0];
        }

        /// <summary>
        /// Returns (name, error). Only the name is used by RefreshPendingState; the error text goes
        /// unread.
        /// </summary>
        private static (string, string) ValidateAndSanitizeFileName(string raw, string fallback)
        {
            // A blank input returns the fallback, which is "" at its only call site.
            if (string.IsNullOrWhiteSpace(raw))
                return (fallback, null);

            // 步骤1：清理非法字符（剔除Windows文件名非法字符）
            // 包括：\ / : * ? " < > | + 控制字符（ASCII 0-31）
            string cleaned = raw.Trim();
            // Characters that are invalid in file names are removed; a path typed here therefore
            // loses its separators.
            char[] invalidChars = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidChars.Length; i++)
            {
                char c = invalidChars[i];
                cleaned = cleaned.Replace(c.ToString(), "");
            }
            if (string.IsNullOrWhiteSpace(cleaned))
                return (fallback, null);

            // 分离文件名和后缀（无后缀时原样返回）
            string ext = Path.GetExtension(cleaned);
            // A name with no extension is kept as it is, for example "notes".
            if (string.IsNullOrEmpty(ext))
                return (cleaned, null);

            string lowerExt = ext.ToLowerInvariant();
            // Only .txt, .csv and .log pass, compared case-insensitively; any other extension
            // returns a null name.
            if (lowerExt != ".txt" && lowerExt != ".csv" && lowerExt != ".log")
                return (null, "❌ 不支持的文件类型：" + ext + "（仅支持 .txt 文件）");

            // Removes the extension, so ".csv" and ".log" names are later searched as the bare
            // stem and then as stem plus ".txt".
            string namePart = cleaned.Substring(0, cleaned.Length - ext.Length).TrimEnd();
            return (namePart, null);
        }

        /// <summary>
        /// 自动检测文件最可能的读取编码（BOM → UTF-8 校验 → GB2312 兜底）
        /// </summary>
        private static Encoding DetectReadEncoding(string filePath)
        {
            // Assigned on every path below, or the method returns early.
            Encoding encoding;

            try
            {
                // FileShare.ReadWrite lets the sample be read while another program has the file
                // open for writing.
                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] buffer = new byte[4];
                    int written = fs.Read(buffer, 0, 4);

                    // 优先：BOM检测
                    if (written >= 3 && buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
                    {
                        return new UTF8Encoding(true); // UTF-8 with BOM
                    }
                    // Checked after the three-byte UTF-8 mark; the two UTF-16 marks are tested by
                    // their first two bytes.
                    if (written >= 2 && buffer[0] == 0xFF && buffer[1] == 0xFE)
                    {
                        return Encoding.Unicode; // UTF-16 LE
                    }
                    if (written >= 2 && buffer[0] == 0xFE && buffer[1] == 0xFF)
                    {
                        return Encoding.BigEndianUnicode; // UTF-16 BE
                    }

                    // Rewinds because the first read already used up to 4 bytes.
                    fs.Seek(0, SeekOrigin.Begin);
                    long totalSize = fs.Length;
                    if (totalSize == 0)
                    {
                        // An empty file gets UTF-8; SolveInstanceCore returns before decoding such
                        // a file anyway.
                        return new UTF8Encoding(true);
                    }
                    // Samples at most 4096 bytes, so a file whose only non-UTF-8 bytes come later
                    // is still judged UTF-8.
                    int sampleSize = (int)Math.Min(4096, totalSize);
                    byte[] data = new byte[sampleSize];
                    int count = fs.Read(data, 0, sampleSize);

                    try
                    {
                        // 严格 UTF-8 解码（截取到完整字符边界），失败则按 GB2312 读取
                        int valid = TrimToCharBoundary(data, count);
                        // The throwing decoder rejects invalid sequences. Trimming first keeps a
                        // character split at the sample's end from being counted as invalid.
                        new UTF8Encoding(false, true).GetString(data, 0, valid);
                        encoding = new UTF8Encoding(false);
                    }
                    catch
                    {
                        try
                        {
                            // Chosen when the strict decode throws; if the GB2312 lookup itself
                            // throws, UTF-8 is used instead.
                            encoding = Encoding.GetEncoding("GB2312");
                        }
                        catch
                        {
                            encoding = new UTF8Encoding(false);
                        }
                    }
                }
            }
            catch
            {
                // Reached when the file can't be opened or read. StreamReader still honours any
                // byte order mark it finds when decoding.
                encoding = new UTF8Encoding(true); // 默认兜底
            }

            return encoding;
        }
        /// <summary>
        /// 截取到完整 UTF-8 字符边界
        /// </summary>
        private static int TrimToCharBoundary(byte[] data, int count)
        {
            // Returns how many leading bytes end on a whole UTF-8 character.
            if (count <= 0) return count;
            int i = count - 1;
            int continuation = 0;

            // 跳过末尾的 UTF-8 后续字节（10xxxxxx）
            while (i >= 0 && (data[i] & 0xC0) == 0x80)
            {
                continuation++;
                i--;
            }
            // All bytes are continuation bytes, so no complete character is kept.
            if (i < 0) return 0;

            byte c = data[i];
            // An ASCII last lead byte means nothing is cut.
            if ((c & 0x80) == 0) return count;      // ASCII 字符
            // Example: the sample ends with E4 B8, a three-byte lead plus one continuation. Then
            // continuation is 1, need is 3, 1 + 1 < 3, and i is returned, dropping both bytes.
            int need = 1;
            if ((c & 0xE0) == 0xC0) need = 2;       // 110xxxxx
            else if ((c & 0xF0) == 0xE0) need = 3;  // 1110xxxx
            else if ((c & 0xF8) == 0xF0) need = 4;  // 11110xxx

            // 末尾字符完整 → 保留全部；否则截掉不完整的字符
            return 1 + continuation >= need ? count : i;
        }
    }
}
