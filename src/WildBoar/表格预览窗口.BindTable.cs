/*
 * Fills Grid from a DataTable cell by cell rather than through data binding. An extra leading
 * column carries row labels, grid row 0 repeats the column names as a styled pseudo-header, and
 * each table row follows, labelled with the sheet row it came from. The table's start position is
 * read from its ExtendedProperties into _firstRow and _firstCol. Data column widths are then
 * measured from their text and capped, and the view scrolls back to the top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Module1 = Ei3r869IwBhNz7za15RDEiBnrRcI8l2tLwIaR7aJHF0Y6;
using System.Data;

namespace WildBoar
{
    public partial class 表格预览窗口 : Form
    {
        /// <summary>
        /// 手动将 DataTable 绑定到 DataGridView（非 DataBinding 模式，完全控制单元格样式）
        /// </summary>
        private void BindTable(DataTable table)
        {
            // Detaching any earlier data source comes first, so the rows and columns can then be
            // cleared and rebuilt by hand.
            Grid.DataSource = null;
            // A table that does not start at A1 says where it starts.
            _firstRow = table.ExtendedProperties["FirstRow"] as int? ?? 1;
            // A missing key, or a value that is not a boxed int, gives null from the cast, so the
            // start falls back to 1.
            _firstCol = table.ExtendedProperties["FirstColumn"] as int? ?? 1;
            Grid.Rows.Clear();
            Grid.Columns.Clear();

            // 第1列：行号（伪左侧表头）
            DataGridViewTextBoxColumn rowHeaderCol = new DataGridViewTextBoxColumn
            {
                Name = Module1.nkk<string>(995223519u + 2245327369u ^ 3654643638u),
                Width = 45,
                SortMode = DataGridViewColumnSortMode.NotSortable
            };
            rowHeaderCol.DefaultCellStyle.BackColor = FakeHeaderBg;
            rowHeaderCol.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            // Adding this column before the data columns shifts table column c to grid column c +
            // 1, which every later loop relies on.
            Grid.Columns.Add(rowHeaderCol);

            // 其余列：DataTable 列名
            for (int c = 0; c < table.Columns.Count; c++)
            {
                DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn
                {
                    Name = table.Columns[c].ColumnName,
                    SortMode = DataGridViewColumnSortMode.Automatic
                };
                col.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                Grid.Columns.Add(col);
            }

            // 伪表头行：列名
            DataGridViewRow headerRow = new DataGridViewRow();
            headerRow.Height = 30;

            DataGridViewTextBoxCell cornerCell = new DataGridViewTextBoxCell();
            cornerCell.Value = Module1.niv<string>(2852199268u ^ 1276224091u ^ 251975020u ^ 251975020u);
            cornerCell.Style.BackColor = FakeHeaderBg;
            cornerCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            // The corner cell occupies column 0, so the header row's cells line up one for one
            // with the grid columns.
            headerRow.Cells.Add(cornerCell);

            for (int c = 0; c < table.Columns.Count; c++)
            {
                DataGridViewTextBoxCell headerCell = new DataGridViewTextBoxCell();
                headerCell.Value = table.Columns[c].ColumnName;
                headerCell.Style.BackColor = FakeHeaderBg;
                headerCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                headerRow.Cells.Add(headerCell);
            }

            Grid.Rows.Add(headerRow);

            // 逐行填充
            for (int r = 0; r < table.Rows.Count; r++)
            {
                DataGridViewRow dgvRow = new DataGridViewRow();

                // 第0列：行号
                DataGridViewTextBoxCell rowNumCell = new DataGridViewTextBoxCell();
                // Each row is labelled with the sheet row it shows.
                rowNumCell.Value = _firstRow + r;
                rowNumCell.Style.BackColor = FakeHeaderBg;
                rowNumCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                // With FirstRow = 5, table rows 0, 1 and 2 are labelled 5, 6 and 7.
                dgvRow.Cells.Add(rowNumCell);

                // 数据列
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
                    object v = table.Rows[r][c];
                    // DBNull.Value is not null, but its ToString gives an empty string, so
                    // database nulls also show as blank.
                    cell.Value = v == null ? "" : v.ToString();

                    dgvRow.Cells.Add(cell);
                }

                Grid.Rows.Add(dgvRow);
            }

            // The Graphics object is disposed by the using block once measuring ends.
            using (Graphics g = Grid.CreateGraphics())
            {
                // 列自动宽度计算
                for (int c = 1; c < Grid.Columns.Count; c++)
                {
                    DataGridViewColumn dgvCol = Grid.Columns[c];
                    // Each cell needs its text width plus 12 pixels of padding, with 50 as the
                    // minimum. Text 80 wide needs 92, so there is no wrap. Text 150 wide needs
                    // 162, which is capped to 120 with wrapping on.
                    float maxWidth = 50f;

                    // The header row is measured too, so a long column name can widen its column.
                    foreach (DataGridViewRow gRow in Grid.Rows)
                    {
                        object cv = gRow.Cells[c].Value;
                        string cellText = (cv == null ? "" : cv.ToString());
                        SizeF sz = g.MeasureString(cellText, Grid.Font);
                        float needed = sz.Width + 12;

                        if (needed > maxWidth)
                            maxWidth = needed;
                    }

                    dgvCol.Width = (int)Math.Min(maxWidth, 120);
                    dgvCol.DefaultCellStyle.WrapMode = maxWidth > 120 ? DataGridViewTriState.True : DataGridViewTriState.False;
                }
            }

            // The row-label column is not measured by the loop above and stays at 45.
            Grid.Columns[0].Width = 45;

            // The header row is always present, so this check passes after any bind.
            if (Grid.Rows.Count > 0)
                Grid.FirstDisplayedScrollingRowIndex = 0;
        }
    }
}
