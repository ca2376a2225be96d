/*
 * Converts between the grid's selected cells and comma-separated "A1:B2" style range text.
 * ComputeSelectedRange groups the selected cells into orthogonally connected groups with a
 * breadth-first search and writes each group's bounding rectangle, naming columns with
 * OneBasedIndexToName. HighlightRange reads such text through ParseCellAddr and selects the
 * matching grid cells, shifting sheet positions by _firstRow and _firstCol.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace WildBoar
{
    public partial class 表格预览窗口 : Form
    {
        // 计算所选区域
        private string ComputeSelectedRange()
        {
            if (Grid == null) return "";
            if (Grid.SelectedCells.Count == 0) return "";

            HashSet<(int C, int R)> selected = new HashSet<(int, int)>();
            foreach (DataGridViewCell cell in Grid.SelectedCells)
            {
                // Row index 0 and column index 0 are skipped, so header cells never enter a group.
                if (cell.ColumnIndex != 0 && cell.RowIndex != 0)
                    selected.Add((cell.ColumnIndex, cell.RowIndex));
            }

            // Empty when only header cells were selected.
            if (selected.Count == 0) return "";

            HashSet<(int C, int R)> visited = new HashSet<(int, int)>();
            List<string> addrs = new List<string>();
            foreach (var start in selected)
            {
                // A cell reached by an earlier search already belongs to a reported group.
                if (visited.Contains(start)) continue;

                // 简单矩形包围区域判断
                int minC = start.C, maxC = start.C, minR = start.R, maxR = start.R;

                // 判断为连通区域
                Queue<(int C, int R)> queue = new Queue<(int, int)>();
                queue.Enqueue(start);
                // Marking on enqueue rather than on dequeue keeps each cell from being queued
                // twice.
                visited.Add(start);

                while (queue.Count > 0)
                {
                    var (c, r) = queue.Dequeue();
                    if (c < minC) minC = c;
                    if (c > maxC) maxC = c;
                    if (r < minR) minR = r;
                    if (r > maxR) maxR = r;

                    (int C, int R)[] dirs = {
                        (c - 1, r), (c + 1, r),
                        (c, r - 1), (c, r + 1)
                    };
                    foreach (var d in dirs)
                    {
                        // Only the four orthogonal neighbours join a group, so cells touching at a
                        // corner end up in separate groups.
                        if (!selected.Contains(d)) continue;
                        if (visited.Contains(d)) continue;
                        visited.Add(d);
                        queue.Enqueue(d);
                    }
                }

                // 只记录矩形最小外包区域
                addrs.Add($"{OneBasedIndexToName(minC)}{minR}:{OneBasedIndexToName(maxC)}{maxR}");
            }

            // An L-shaped group yields its whole bounding rectangle, unselected corner included,
            // and group order follows HashSet enumeration.
            return string.Join(",", addrs);
        }

        // 高亮区域
        private void HighlightRange(string range)
        {
            if (string.IsNullOrWhiteSpace(range)) return;
            if (Grid == null) return;

            try
            {
                Grid.ClearSelection();

                string[] parts = range.Split(',');
                for (int i = 0; i < parts.Length; i++)
                {
                    // A part without a colon has one element, so it selects a single cell.
                    string[] addrs = parts[i].Trim().Split(':');

                    (int row1, int col1) = ParseCellAddr(addrs[0]);
                    int row2 = row1;
                    int col2 = col1;
                    if (addrs.Length > 1)
                        (row2, col2) = ParseCellAddr(addrs[1]);

                    // If the first corner is below or right of the second, nothing is selected for
                    // that part.
                    // Sheet cells are found at their grid places: past the header row and column,
                    // counted from the table's first cell.
                    for (int r = row1 - _firstRow + 1; r <= row2 - _firstRow + 1; r++)
                    {
                        if (r < 1 || r >= Grid.Rows.Count) continue;
                        for (int c = col1 - _firstCol + 1; c <= col2 - _firstCol + 1; c++)
                        {
                            if (c < 1 || c >= Grid.Columns.Count) continue;
                            DataGridViewCell cell = Grid.Rows[r].Cells[c];
                            cell.Selected = true;
                        }
                    }
                }
            }
            catch { }
        }

        // 解析单元格地址
        private static (int row, int col) ParseCellAddr(string addr)
        {
            int col = 0;
            int i = 0;
            while (i < addr.Length && char.IsLetter(addr[i]))
            {
                // Letters are read as base 26 with A as 1, so "AB" gives 1*26+2=28.
                col = col * 26 + (char.ToUpper(addr[i]) - 'A' + 1);
                i++;
            }
            // The rest must be the row number; with no digits, as in "A", int.Parse throws.
            return (int.Parse(addr.Substring(i)), col);
        }
    }
}
