using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WildBoar
{
    public partial class 文本预览窗口 : Form
    {
        private ComboBox _fileCombo;
        private ComboBox _modeCombo;
        private TextBox _linesTextBox;
        private CheckBox _selectCheckBox;
        private SyncTextBox _textBox;
        private LineNumberGutter _gutter;
        /// <summary>
        /// The three write-mode strings offered in the mode combo; the first one is the default
        /// when no writeMode is passed.
        /// </summary>
        private static readonly string[] _writeModes = { "附加", "覆盖", "追加" };
        private readonly string _folderPath;
        /// <summary>
        /// Maps a file name to the text to preview. A null result is shown as empty text, and with
        /// no loader, switching file or mode only changes the title.
        /// </summary>
        private readonly Func<string, string> _loadContent;
        public string SelectedFile { get; private set; }
        /// <summary>
        /// Returns null when the mode selector was not built, since _modeCombo then stays null.
        /// </summary>
        public string SelectedMode => _modeCombo?.SelectedItem == null ? null : GetItemText(_modeCombo.SelectedItem);
        /// <summary>
        /// Trimmed text of the line field, or null when the line selector was not built.
        /// </summary>
        public string SelectedLines => _linesTextBox?.Text.Trim();

        public 文本预览窗口(string initialContent, List<string> fileNames,
            string currentFile, string folderPath, Func<string, string> loadContent,
            bool showModeSelector = false, string writeMode = null,
            Action<string> onModeChanged = null,
            bool showLineSelector = false, string initialLines = null, Action<string> onLinesChanged = null)
        {
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(680, 520);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = true;
            Font = new Font("Microsoft YaHei", 9f);
            Icon = ToolbarController.ToolbarIcon;

            _folderPath = folderPath ?? "";
            _loadContent = loadContent;
            // Falls back to the first listed name, then to the empty string, so SelectedFile is
            // never null after construction.
            SelectedFile = currentFile ?? (fileNames != null && fileNames.Count > 0 ? fileNames[0] : null) ?? "";
            Text = FormatTitle("文本预览", SelectedFile);

            // With no list given, the combo holds only the current file.
            var files = fileNames ?? new List<string> { SelectedFile };
            BuildUI(files, initialContent, showModeSelector, writeMode ?? _writeModes[0], onModeChanged, showLineSelector, initialLines ?? "", onLinesChanged);

            // Focus and the first highlight wait for Shown, because selecting and scrolling to the
            // caret need the text box to be created and laid out.
            Shown += (s, e) =>
            {
                _textBox.Focus();
                HighlightLines(initialLines ?? "");
            };
        }

        /// <summary>
        /// Builds a top bar with the file combo and the optional mode and line controls, a bottom
        /// bar with the close button, and the text area with its gutter, then loads initialContent.
        /// </summary>
        private void BuildUI(List<string> fileNames, string initialContent,
            bool showModeSelector, string writeMode, Action<string> onModeChanged,
            bool showLineSelector, string initialLines, Action<string> onLinesChanged)
        {
            var topPanel = new Panel { Dock = DockStyle.Top, Height = 46, Padding = new Padding(10, 8, 10, 0) };

            // x is the left edge for the next group of controls; each optional group advances it
            // by its own width, so later groups sit after it.
            int x = 0;
            var fileLabel = new Label { Text = "文件:", Location = new Point(x, 14), Size = new Size(45, 23), TextAlign = ContentAlignment.MiddleRight };
            topPanel.Controls.Add(fileLabel);

            _fileCombo = new ComboBox
            {
                Location = new Point(x + 45, 11),
                Size = new Size(160, 23),
                DropDownStyle = ComboBoxStyle.DropDownList,
                FlatStyle = FlatStyle.System
            };

            foreach (var f in fileNames)
                _fileCombo.Items.Add(f);

            // IndexOf gives -1 when SelectedFile is not in the list, and Math.Max turns that into
            // the first item. The handler is attached only afterwards, so this first selection
            // does not trigger a reload.
            if (_fileCombo.Items.Count > 0)
                _fileCombo.SelectedIndex = Math.Max(0, fileNames.IndexOf(SelectedFile));
            _fileCombo.SelectedIndexChanged += OnFileChanged;

            topPanel.Controls.Add(_fileCombo);

            x += 205;

            if (showModeSelector)
            {
                var modeLabel = new Label { Text = "模式:", Location = new Point(x - 2, 14), Size = new Size(90, 23), TextAlign = ContentAlignment.MiddleRight };
                topPanel.Controls.Add(modeLabel);

                _modeCombo = new ComboBox
                {
                    Location = new Point(x + 90, 11),
                    Size = new Size(110, 23),
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    FlatStyle = FlatStyle.System
                };

                foreach (var m in _writeModes)
                    _modeCombo.Items.Add(m);

                _modeCombo.SelectedItem = writeMode ?? "附加";

                // Reports the new mode to the caller first, then re-runs the loader for the
                // current file, so the preview is rebuilt after the callback has seen the change.
                _modeCombo.SelectedIndexChanged += (s, e) =>
                {
                    if (_modeCombo.SelectedItem != null && onModeChanged != null)
                        onModeChanged(GetItemText(_modeCombo.SelectedItem));
                    if (!string.IsNullOrEmpty(SelectedFile) && _loadContent != null)
                        SetPreviewText(_loadContent(SelectedFile) ?? "");
                };

                topPanel.Controls.Add(_modeCombo);

                x += 200;
            }

            if (showLineSelector)
            {
                var linesLabel = new Label
                {
                    Text = "指定行:",
                    Location = new Point(x + 5, 14),
                    Size = new Size(45, 23),
                    TextAlign = ContentAlignment.MiddleRight
                };
                topPanel.Controls.Add(linesLabel);

                _linesTextBox = new TextBox
                {
                    Location = new Point(x + 50, 11),
                    Size = new Size(110, 23),
                    Text = initialLines ?? "",
                    Font = new Font("Consolas", 9f)
                };
                // Every edit, including text written by OnTextSelectionCommitted, is passed to the
                // caller trimmed.
                _linesTextBox.TextChanged += (s, e) => onLinesChanged?.Invoke(_linesTextBox.Text.Trim());
                topPanel.Controls.Add(_linesTextBox);

                // When checked, finishing a mouse selection in the preview writes its line range
                // into the line field.
                _selectCheckBox = new CheckBox
                {
                    Text = "点击选取指定行",
                    Location = new Point(x + 168, 17),
                    Size = new Size(110, 20),
                    CheckAlign = ContentAlignment.MiddleLeft,
                    Font = new Font("Microsoft YaHei", 9f)
                };
                topPanel.Controls.Add(_selectCheckBox);

                x += 278;
            }

            var btnPanel = new Panel { Dock = DockStyle.Bottom, Height = 46, Padding = new Padding(0, 0, 10, 0) };

            var closeBtn = new Button
            {
                Text = "关闭",
                Size = new Size(80, 30),
                Location = new Point(0, 8),
                TextAlign = ContentAlignment.MiddleCenter
            };
            // Centres the 80-pixel button on the 680-pixel form width, shifted 10 to the left:
            // (680 - 80) / 2 - 10 = 290.
            closeBtn.Left = (680 - closeBtn.Width) / 2 - 10;
            closeBtn.Click += (s, e) =>
            {
                // Takes the file shown in the combo at close time, and keeps the previous value if
                // nothing is selected.
                SelectedFile = (_fileCombo.SelectedItem == null ? null : GetItemText(_fileCombo.SelectedItem)) ?? SelectedFile;
                Close();
            };
            btnPanel.Controls.Add(closeBtn);

            _textBox = new SyncTextBox();

            var textPanel = new Panel { Dock = DockStyle.Fill };
            _gutter = new LineNumberGutter(_textBox);
            textPanel.Controls.Add(_gutter);
            textPanel.Controls.Add(_textBox);

            // The gutter is refreshed on resize, on text change and after scroll-related messages,
            // so its numbers follow the visible text.
            textPanel.Resize += (s, e) => _gutter.RefreshGutter();

            _textBox.TextChanged += (s, e) => _gutter.RefreshGutter();
            _textBox.Scrolled += _gutter.RefreshGutter;

            // The selection hook is wired only when the line selector exists, because its handler
            // writes into _linesTextBox.
            if (_selectCheckBox != null)
                _textBox.SelectionCommitted += OnTextSelectionCommitted;

            // The Fill panel is added first, so it sits at the front of the z-order. WinForms
            // docks from the back, which lets the top and bottom panels take their strips before
            // the text panel fills the rest.
            this.Controls.AddRange(new Control[] { textPanel, topPanel, btnPanel });

            SetPreviewText(initialContent);
        }

        /// <summary>
        /// The text box and the gutter get the same normalized string, so offsets in the gutter's
        /// line-start table match SelectionStart in the box.
        /// </summary>
        private void SetPreviewText(string content)
        {
            var normalized = NormalizeNewlines(content ?? "");
            _textBox.Text = normalized;
            _gutter.SetText(normalized);
            _gutter.RefreshGutter();
        }

        /// <summary>
        /// Turns every line break into CRLF. CRLF and lone CR first become LF, then each LF becomes
        /// CRLF, so "a\rb\nc" becomes "a\r\nb\r\nc". Null and empty input are returned unchanged.
        /// </summary>
        private static string NormalizeNewlines(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            return text
                .Replace("\r\n", "\n")
                .Replace('\r', '\n')
                .Replace("\n", "\r\n");
        }

        private void OnFileChanged(object sender, EventArgs e)
        {
            if (_fileCombo?.SelectedItem == null)
                return;

            var newFile = GetItemText(_fileCombo.SelectedItem);
            // Picking the file that is already shown does nothing, which avoids a needless reload.
            if (newFile == SelectedFile)
                return;

            SelectedFile = newFile;
            Text = FormatTitle("文本预览", SelectedFile);

            if (_loadContent == null)
                return;

            var content = _loadContent(SelectedFile) ?? "";
            SetPreviewText(content);
        }

        private void OnTextSelectionCommitted()
        {
            if (_selectCheckBox == null || !_selectCheckBox.Checked)
                return;

            var selStart = _textBox.SelectionStart;
            var selLength = _textBox.SelectionLength;
            if (selLength == 0)
                return;

            var selEnd = selStart + selLength - 1;
            var firstLine = _gutter.FindLineIndex(selStart) + 1;
            var lastLine = _gutter.FindLineIndex(selEnd) + 1;
            if (firstLine > lastLine)
            {
                var tmp = firstLine;
                firstLine = lastLine;
                lastLine = tmp;
            }

            var lineStr = lastLine == firstLine ? firstLine.ToString() : $"{firstLine}~{lastLine}";
            _linesTextBox.Text = lineStr;
            // Writing the field fires its TextChanged, so the caller's onLinesChanged sees the new
            // range.
            _linesTextBox.SelectAll();
        }

        private void HighlightLines(string range)
        {
            if (string.IsNullOrWhiteSpace(range))
                return;

            var parts = range.Split(',');
            var firstPart = parts[0].Trim();
            if (firstPart.Length == 0)
                return;

            int startLine, endLine;
            var idx = firstPart.IndexOf('-');
            if (idx < 0)
                idx = firstPart.IndexOf('~');

            if (idx > 0)
            {
                if (!int.TryParse(firstPart.Substring(0, idx).Trim(), out startLine))
                    return;
                // An end that cannot be parsed, as in "3~", highlights only the start line.
                if (!int.TryParse(firstPart.Substring(idx + 1).Trim(), out endLine))
                    endLine = startLine;
            }
            else
            {
                if (!int.TryParse(firstPart, out startLine))
                    return;
                endLine = startLine;
            }

            if (startLine < 1) startLine = 1;
            if (endLine < startLine) endLine = startLine;

            if (_gutter == null || _textBox == null)
                return;

            // A start line past the last line gives -1, and nothing is selected. An end line past
            // the last line also gives -1, which the check below raises to start, leaving an empty
            // selection.
            var start = _gutter.FindLineStart(startLine - 1);
            if (start < 0)
                return;

            var end = _gutter.FindLineEnd(endLine - 1);
            if (end < start) end = start;

            _textBox.SelectionStart = start;
            _textBox.SelectionLength = end - start;
            _textBox.ScrollToCaret();
        }

        /// <summary>
        /// Read-only multiline box that raises Scrolled after messages that can move the view, and
        /// SelectionCommitted after a mouse release that leaves text selected.
        /// </summary>
        private class SyncTextBox : TextBox
        {
            public event Action Scrolled;
            public event Action SelectionCommitted;

            public SyncTextBox()
            {
                Multiline = true;
                ReadOnly = true;
                ScrollBars = ScrollBars.Vertical;
                Dock = DockStyle.Fill;
                WordWrap = true;
                Font = new Font("Consolas", 10f);
                // Keeps the highlighted lines visible while focus is in the line field or a combo.
                HideSelection = false;
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == 0x202) // WM_LBUTTONUP
                {
                    base.WndProc(ref m);
                    // BeginInvoke runs the check after the mouse-up message has been fully
                    // handled, so SelectionStart and SelectionLength reflect the finished drag.
                    BeginInvoke((Action)NotifySelectionCommitted);
                    return;
                }

                // For these messages the base handler runs first, so the view has already moved
                // when Scrolled makes the gutter repaint.
                if (m.Msg == 0x20A || m.Msg == 0x114 || m.Msg == 0x115 || m.Msg == 0x100 || m.Msg == 0x20E)
                {
                    base.WndProc(ref m);
                    Scrolled?.Invoke();
                    return;
                }

                base.WndProc(ref m);
            }

            private void NotifySelectionCommitted()
            {
                if (SelectionLength > 0)
                    SelectionCommitted?.Invoke();
            }
        }

        /// <summary>
        /// Panel docked to the left of the text box. It keeps the offset where each logical line
        /// starts, paints 1-based numbers beside the visible lines, and maps between character
        /// offsets and line indexes for selection and highlighting.
        /// </summary>
        private class LineNumberGutter : Panel
        {
            /// <summary>
            /// Offsets in ascending order where each logical line begins. The list starts with 0,
            /// so even empty text counts as one line.
            /// </summary>
            private List<int> _lineStarts = new List<int> { 0 };
            private readonly SyncTextBox _box;

            public int LineCount => _lineStarts.Count;

            public LineNumberGutter(SyncTextBox box)
            {
                _box = box;
                Dock = DockStyle.Left;
                Padding = new Padding(2, 1, 2, 1);
                BackColor = SystemColors.Control;
                DoubleBuffered = true;
                UpdateWidth();
            }

            /// <summary>
            /// A CRLF pair counts as one break and the next line starts after the LF; a lone CR or
            /// LF also ends a line. For "a\r\nb" the starts are [0, 3], and text that ends in a
            /// break gets a final empty line.
            /// </summary>
            public void SetText(string text)
            {
                var starts = new List<int> { 0 };
                if (!string.IsNullOrEmpty(text))
                {
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (text[i] == '\r')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '\n')
                                i++;
                            starts.Add(i + 1);
                        }
                        else if (text[i] == '\n')
                        {
                            starts.Add(i + 1);
                        }
                    }
                }
                _lineStarts = starts;
                UpdateWidth();
            }

            /// <summary>
            /// Returns the 0-based line that holds charIndex. On a miss, BinarySearch gives the
            /// complement of the insertion point, and one less is the line whose start comes before
            /// the offset. With starts [0, 4], offset 2 gives ~1, so the result is 0, while offset
            /// 4 matches exactly and gives 1.
            /// </summary>
            public int FindLineIndex(int charIndex)
            {
                if (_lineStarts.Count == 0)
                    return 0;

                var ix = _lineStarts.BinarySearch(charIndex);
                if (ix < 0)
                    ix = ~ix - 1;

                if (ix < 0)
                    return 0;

                return Math.Max(0, ix);
            }

            public int FindLineStart(int lineIndex)
            {
                if (lineIndex < 0 || lineIndex >= _lineStarts.Count)
                    return -1;
                return _lineStarts[lineIndex];
            }

            public int FindLineEnd(int lineIndex)
            {
                if (lineIndex < 0 || lineIndex >= _lineStarts.Count)
                    return -1;

                var end = lineIndex + 1 >= _lineStarts.Count ? _box.TextLength : _lineStarts[lineIndex + 1] - 1;
                // Reads _box.Text, relying on it holding the same string that was passed to
                // SetText.
                if (end > 0 && _box.Text[end - 1] == '\n') end--;
                if (end > 0 && _box.Text[end - 1] == '\r') end--;
                if (end < _lineStarts[lineIndex]) end = _lineStarts[lineIndex];
                return end;
            }

            public void UpdateWidth()
            {
                // The width fits the digit count of the line total, at least three digits, at 8
                // pixels each plus 18. Up to 999 lines it is 42 pixels, and 1234 lines give 4 * 8
                // + 18 = 50.
                var w = Math.Max(3, _lineStarts.Count.ToString().Length) * 8 + 18;
                if (this.Width != w)
                    this.Width = w;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                if (_box == null || _lineStarts.Count == 0 || _box.TextLength == 0)
                    return;

                var g = e.Graphics;

                // Finds the logical line holding the character at the box's top-left, with the
                // same complement step as FindLineIndex.
                int topChar = _box.GetCharIndexFromPosition(new Point(0, 0));
                int topLineIdx = _lineStarts.BinarySearch(topChar);
                if (topLineIdx < 0) topLineIdx = ~topLineIdx - 1;
                if (topLineIdx < 0) topLineIdx = 0;

                var font = _box.Font;
                var brush = Color.FromArgb(120, 120, 120);
                var lineH = Math.Max(1, font.Height - 1);
                int rightMargin = this.ClientSize.Width - 6;
                // Half the gap between the box's outer height and client height. It shifts
                // positions from box client coordinates into gutter coordinates.
                int yOffset = (_box.Height - _box.ClientSize.Height) / 2;

                // Also draws the previous line's number when that line's start is not above the
                // top of the gutter.
                if (topLineIdx > 0)
                {
                    var prevPos = _box.GetPositionFromCharIndex(_lineStarts[topLineIdx - 1]);
                    if (prevPos.Y + yOffset >= 0)
                        topLineIdx--;
                }

                // Draws numbers downward until a line start lies below the gutter's client area.
                // With word wrap, only the first visual row of each logical line gets a number.
                for (int i = topLineIdx; i < _lineStarts.Count; i++)
                {
                    var charIdx = _lineStarts[i];
                    var pos = _box.GetPositionFromCharIndex(charIdx);
                    if (pos.Y + yOffset > this.ClientSize.Height)
                        break;
                    var y = pos.Y + yOffset + lineH / 2;

                    var text = (i + 1).ToString();
                    var sz = TextRenderer.MeasureText(text, font);
                    // Each number is right-aligned 6 pixels from the gutter's right edge and
                    // centred vertically on half a line height below its line's start.
                    Rectangle r = new Rectangle(rightMargin - sz.Width, y - sz.Height / 2, sz.Width, sz.Height);
                    TextRenderer.DrawText(g, text, font, r, brush, TextFormatFlags.NoPadding);
                }
            }

            public void RefreshGutter()
            {
                if (IsDisposed)
                    return;
                // The width is updated before the repaint, so a larger line count widens the
                // gutter first.
                UpdateWidth();
                Invalidate();
            }
        }
    }
}
