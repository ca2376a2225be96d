/*
 * Builds a scrollable two-column list of canvas shortcut rows, one per registry entry that has
 * display text, each pairing a read-only bold key box with a bold label. Rows go into a wrapping
 * flow panel in the constructor. Each flow layout pass resizes every row to the computed column
 * width so two rows sit side by side when space allows, and the paint handler draws a grey divider
 * between the columns. Showing the tab asks each key box to refresh its display.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WildBoar
{
    /// <summary>
    /// Shortcuts manager tab for the Preferences pane. Shows every canvas
    /// shortcut as a row (key box plus description), laid out in two
    /// columns separated by a divider line.
    /// </summary>
    public class CanvasShortcutsTab : UserControl, IManagerTab
    {
        /// <summary>
        /// Space to the right of each row; ColumnWidth subtracts it twice and the divider sits in
        /// its middle.
        /// </summary>
        private const int InterColGap = 16;
        private const int RowGap = 4;

        private FlowLayoutPanel _flow;

        public string Title => "Shortcuts";

        public System.Windows.Forms.Control CreateContent() => this;

        public void OnTabShown()
        {
            try
            {
                // Walks two levels because each key box sits inside its row panel; any exception
                // is swallowed so showing the tab still succeeds.
                foreach (System.Windows.Forms.Control row in _flow.Controls)
                    foreach (System.Windows.Forms.Control c in row.Controls)
                        if (c is KeyCaptureTextBox ktb)
                            ktb.RefreshDisplay();
            }
            catch { }
        }

        public CanvasShortcutsTab()
        {
            _flow = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = true,
                AutoScroll = true,
                Padding = new Padding(6, 10, 6, 10)
            };

            var tooltip = new ToolTip();

            // Row widths are recomputed on every flow layout, such as after a resize.
            _flow.Layout += (s, e) => UpdateRowWidths();
            _flow.Paint += OnPaintDivider;
            // Clicking empty space focuses the tab itself rather than a key box.
            _flow.MouseDown += (s, e) => Focus();

            Controls.Add(_flow);

            foreach (CanvasShortcutEntry entry in CanvasShortcutRegistry.Entries)
            {
                // Null entries and entries without display text get no row.
                if (entry == null || string.IsNullOrEmpty(entry.DisplayText))
                    continue;

                var row = BuildRow(entry, tooltip);
                if (row == null)
                    continue;

                row.Margin = new Padding(0, 0, InterColGap, RowGap * 2);
                _flow.Controls.Add(row);
            }

            UpdateRowWidths();
        }

        private int ColumnWidth
        {
            get
            {
                int vScrollWidth = _flow.VerticalScroll.Visible ? SystemInformation.VerticalScrollBarWidth : 0;
                // Example: client width 600, padding 6+6, no scroll bar, gaps 32 gives raw 556 and
                // a column of 278; below raw 400 the 200 floor applies and rows may wrap one per
                // line.
                int raw = _flow.ClientSize.Width - _flow.Padding.Horizontal - vScrollWidth - InterColGap * 2;
                return Math.Max(200, raw / 2);
            }
        }

        private void UpdateRowWidths()
        {
            try
            {
                int w = ColumnWidth;
                foreach (System.Windows.Forms.Control c in _flow.Controls)
                    c.Width = w;
            }
            catch { }
        }

        private void OnPaintDivider(object sender, PaintEventArgs e)
        {
            try
            {
                var pad = _flow.Padding;
                // Places the divider halfway into the gap after the first column.
                int x = pad.Left + ColumnWidth + InterColGap / 2;
                using (var p = new Pen(Color.FromArgb(210, 210, 210)))
                    e.Graphics.DrawLine(p, x, pad.Top + RowGap, x, _flow.DisplayRectangle.Height + _flow.VerticalScroll.Value);
            }
            catch { }
        }

        private System.Windows.Forms.Control BuildRow(CanvasShortcutEntry entry, ToolTip tooltip)
        {
            var row = new Panel { Margin = new Padding(0) };

            var keyBox = new KeyCaptureTextBox
            {
                Entry = entry,
                ReadOnly = true,
                Width = 56,
                Font = new Font(Font, FontStyle.Bold),
                Cursor = Cursors.Default
            };

            var label = new Label
            {
                Text = entry.DisplayText ?? "",
                AutoSize = true,
                AutoEllipsis = true,
                Font = new Font(Font, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft
            };

            // The key box always gets a tooltip, possibly empty, while the row panel gets one only
            // for non-empty text.
            tooltip.SetToolTip(keyBox, entry.TooltipText ?? "");
            if (!string.IsNullOrEmpty(entry.TooltipText))
                tooltip.SetToolTip(row, entry.TooltipText);
            // Only entries that are not fixed hand the tooltip to the key box.
            if (!entry.IsFixed)
                keyBox.SetToolTip(tooltip);

            row.Layout += (s, e) =>
            {
                // Row height follows the taller child plus 6 pixels; the check avoids assigning an
                // unchanged height.
                int h = Math.Max(keyBox.Height, label.Height) + 6;
                if (row.Height != h) row.Height = h;

                keyBox.Location = new Point(4, (h - keyBox.Height) / 2);

                int labelX = keyBox.Right + 8;
                // The label may use the rest of the row minus 4 pixels, never under 20, and its
                // height is capped at the key box so long text is cut with an ellipsis.
                int labelMax = Math.Max(20, row.Width - labelX - 4);
                label.MaximumSize = new Size(labelMax, keyBox.Height);
                label.Location = new Point(labelX, Math.Max(0, (h - label.PreferredHeight) / 2));
            };

            row.Controls.Add(keyBox);
            row.Controls.Add(label);

            return row;
        }
    }
}
