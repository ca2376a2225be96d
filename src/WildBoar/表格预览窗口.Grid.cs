/*
 * Builds the read-only, headerless preview grid and maps the mouse position to a resize cursor. It
 * does this by walking visible column widths and row heights from the first scrolled-in column or
 * row. BuildDgv attaches the cursor logic and a ColumnResizeContext to the same MouseMove,
 * MouseDown and MouseUp events, keeps the first row bold, and keeps that row first when sorting.
 * Each Find method picks the column or row under the pointer, and the matching edge method sums
 * sizes up to it, so the caller can test whether the pointer lies within 6 pixels of that border.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WildBoar
{
    public partial class 表格预览窗口 : Form
    {
        private DataGridView BuildDgv()
        {
            // Built-in resizing, editing and headers are all turned off, so the pixel sums below
            // start at the grid's left and top edges.
            var dgv = new DataGridView
            {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeColumns = false,
                AllowUserToResizeRows = false,
                ReadOnly = true,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.None,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None,
                AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None,
                RowTemplate = { Height = 30 },
                ColumnHeadersVisible = false,
                RowHeadersVisible = false,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
                RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing
            };

            dgv.MouseMove += new MouseEventHandler((s, e) =>
            {
                // In single-select mode hovering wipes any selection, so cells never appear
                // highlighted.
                if (!dgv.MultiSelect) dgv.ClearSelection();
                int mouseX = e.X;
                int mouseY = e.Y;

                int targetColEdge = GetColumnRightEdge(dgv, mouseX);
                int targetRowEdge = GetRowBottomEdge(dgv, mouseY);

                // Near both a column border and a row border the diagonal cursor wins; otherwise
                // the split cursor for whichever edge was hit is shown.
                if (targetColEdge != -1 && targetRowEdge != -1)
                    dgv.Cursor = Cursors.SizeNWSE;
                else if (targetColEdge != -1)
                    dgv.Cursor = Cursors.VSplit;
                else if (targetRowEdge != -1)
                    dgv.Cursor = Cursors.HSplit;
                else
                    dgv.Cursor = Cursors.Default;
            });
            // The resize context shares this grid and form and receives the same mouse events
            // after the cursor handler.
            var resize = new ColumnResizeContext { Owner = this, Grid = dgv };
            dgv.MouseMove += resize.HandleResizeMouseMove;
            dgv.MouseDown += new MouseEventHandler((s, e) => resize.OnGridMouseDown(dgv, e));
            dgv.MouseUp += new MouseEventHandler((s, e) => resize.OnGridMouseUp(dgv, e));
            dgv.RowsAdded += new DataGridViewRowsAddedEventHandler((s, e) =>
            {
                // Row 0 is restyled after each batch of added rows, so it stays bold as rows
                // arrive.
                if (dgv.RowCount > 0)
                    dgv.Rows[0].DefaultCellStyle.Font = new Font(dgv.Font, FontStyle.Bold);
            });
            // Programmatic mode lets code sort columns while clicks on a header never do.
            dgv.ColumnAdded += new DataGridViewColumnEventHandler((s, e) => { e.Column.SortMode = DataGridViewColumnSortMode.Programmatic; });
            dgv.SortCompare += new DataGridViewSortCompareEventHandler((s, e) =>
            {
                // Whenever either compared row is row 0, it is ranked first; all other pairs fall
                // through to the default comparison.
                if (e.RowIndex1 == 0) { e.SortResult = -1; e.Handled = true; return; }
                if (e.RowIndex2 == 0) { e.SortResult = 1; e.Handled = true; return; }
            });

            return dgv;
        }

        private static int GetColumnRightEdge(DataGridView dgv, int mouseX)
        {
            int colIdx = FindColumnAtX(dgv, mouseX);
            // Index 0 or -1 yields no edge, so the first column's border never shows a resize
            // cursor.
            if (colIdx <= 0) return -1;
            int rightEdge = GetColumnRightEdgeX(dgv, colIdx);
            return Math.Abs(mouseX - rightEdge) <= 6 ? rightEdge : -1;
        }

        /// <summary>
        /// 获取列边线X坐标
        /// </summary>
        private static int GetColumnRightEdgeX(DataGridView dgv, int colIndex)
        {
            // Widths of visible columns from the first scrolled-in column through colIndex are
            // summed, e.g. widths 80 and 100 with colIndex 1 give 180.
            int x = 0;
            int start = dgv.FirstDisplayedScrollingColumnIndex;
            if (start < 0) start = 0;
            for (int i = start; i < dgv.Columns.Count; i++)
            {
                if (!dgv.Columns[i].Visible) continue;
                if (i > colIndex) break;
                x += dgv.Columns[i].Width;
            }
            return x;
        }

        /// <summary>
        /// 查找鼠标位置所在的列索引
        /// </summary>
        private static int FindColumnAtX(DataGridView dgv, int mouseX)
        {
            int leftX = 0;
            int start = dgv.FirstDisplayedScrollingColumnIndex;
            if (start < 0) start = 0;
            for (int colIdx = start; colIdx < dgv.Columns.Count; colIdx++)
            {
                if (!dgv.Columns[colIdx].Visible) continue;
                leftX += dgv.Columns[colIdx].Width;
                // The 3-pixel slack assigns a point just past a border to the left column: with
                // widths 80 and 100, x 83 gives column 0 but x 84 gives column 1.
                if (mouseX <= leftX + 3) return colIdx;
            }
            return -1;
        }

        private static int GetRowBottomEdge(DataGridView dgv, int mouseY)
        {
            int rowIdx = FindRowAtY(dgv, mouseY);
            // Row 0 is never returned by FindRowAtY, so only borders below row 1 and later rows
            // can match.
            if (rowIdx <= 0) return -1;
            int bottomEdge = GetRowBottomEdgeY(dgv, rowIdx);
            return Math.Abs(mouseY - bottomEdge) <= 6 ? bottomEdge : -1;
        }

        /// <summary>
        /// 获取行底边线Y坐标
        /// </summary>
        private static int GetRowBottomEdgeY(DataGridView dgv, int rowIndex)
        {
            // Row 0's height is always counted first, then rows from the first scrolled-in row
            // (never below 1) through rowIndex; three 30-pixel rows and rowIndex 2 give 90.
            int y = dgv.Rows[0].Height;
            int start = dgv.FirstDisplayedScrollingRowIndex;
            if (start < 1) start = 1;
            for (int r = start; r < dgv.Rows.Count; r++)
            {
                if (!dgv.Rows[r].Visible) continue;
                if (r > rowIndex) break;
                y += dgv.Rows[r].Height;
            }
            return y;
        }

        /// <summary>
        /// 查找鼠标位置所在的行索引
        /// </summary>
        private static int FindRowAtY(DataGridView dgv, int mouseY)
        {
            // An empty grid has no first row to measure from.
            if (dgv.Rows.Count == 0) return -1;
            // Because the search starts at row 1, a pointer inside row 0 (y 10 with 30-pixel rows)
            // returns row 1, whose bottom at 60 is too far away to count as an edge.
            int topY = dgv.Rows[0].Height;
            int start = dgv.FirstDisplayedScrollingRowIndex;
            if (start < 1) start = 1;
            for (int r = start; r < dgv.Rows.Count; r++)
            {
                if (!dgv.Rows[r].Visible) continue;
                topY += dgv.Rows[r].Height;
                if (mouseY <= topY + 3) return r;
            }
            return -1;
        }
    }
}
