/*
 * Lets the user resize grid columns and rows by dragging their edges in a grid preview form. A
 * left-button press near a column's right edge inside the top strip, or near a row's bottom edge
 * inside the left strip, stores the resize mode, band index, starting mouse coordinate and
 * starting size on the owning form. Releasing any button clears that state and restores the
 * default cursor. Rows added to the grid have built-in resizing switched off. The static helpers
 * at the end wrap single reads and writes on the grid, its bands, cursors and event arguments.
 */
using System;
using System.Windows.Forms;

namespace WildBoar
{
    public partial class 表格预览窗口 : System.Windows.Forms.Form
    {
        /// <summary>
        /// None means no drag is in progress, and a new drag can only start from this state.
        /// </summary>
        private enum ResizeMode { None, ColumnWidth, RowHeight }

        private sealed partial class ColumnResizeContext
        {
            internal void OnGridMouseDown(object s, MouseEventArgs e)
            {
                if (e.Button != MouseButtons.Left)
                {
                    return;
                }
                // A press during an active resize is ignored, so the recorded start values cannot
                // be overwritten mid-drag.
                if (Owner._resizeMode != ResizeMode.None)
                {
                    return;
                }
                int num = FindColumnAtX(Grid, e.X);
                int num2 = FindRowAtY(Grid, e.Y);
                // The tolerance is 6 pixels on either side: with a right edge at x = 120, presses
                // from x = 114 to 126 qualify. Rows[0] is only read when a column was found,
                // because the && short-circuits. The top strip is as tall as the first row.
                if (num >= 0 && Math.Abs(e.X - GetColumnRightEdgeX(Grid, num)) <= 6 && e.Y < Grid.Rows[0].Height)
                {
                    Owner._resizeIdx = num;
                    Owner._resizeMode = ResizeMode.ColumnWidth;
                    Owner._resizeStartX = e.X;
                    Owner._resizeStartSize = Grid.Columns[num].Width;
                    return;
                }
                // The column test runs first, so a press near both kinds of edge in the top-left
                // corner starts a column resize. The left strip is as wide as the first column.
                if (num2 >= 0 && Math.Abs(e.Y - GetRowBottomEdgeY(Grid, num2)) <= 6 && e.X < Grid.Columns[0].Width)
                {
                    Owner._resizeIdx = num2;
                    Owner._resizeMode = ResizeMode.RowHeight;
                    Owner._resizeStartY = e.Y;
                    Owner._resizeStartSize = Grid.Rows[num2].Height;
                }
            }

            internal void OnGridMouseUp(object s, MouseEventArgs e)
            {
                // This runs for every button and also when no resize was active.
                Owner._resizeMode = ResizeMode.None;
                Grid.Cursor = Cursors.Default;
            }

            internal void OnRowsAdded(object s, DataGridViewRowsAddedEventArgs e)
            {
                // Only the newly added range is touched: RowIndex 3 with RowCount 2 updates rows 3
                // and 4.
                for (int i = e.RowIndex; i < e.RowIndex + e.RowCount; i++)
                {
                    Grid.Rows[i].Resizable = DataGridViewTriState.False;
                }
            }

            /// <summary>
            /// From here down, each helper performs exactly one property access or call on its
            /// argument and adds no checks.
            /// </summary>
            internal static int GetMouseX(MouseEventArgs e)
            {
                return e.X;
            }

            internal static DataGridViewColumnCollection GetColumns(DataGridView grid)
            {
                return grid.Columns;
            }

            internal static DataGridViewColumn GetColumnAt(DataGridViewColumnCollection columns, int index)
            {
                return columns[index];
            }

            internal static void SetColumnWidth(DataGridViewColumn column, int width)
            {
                column.Width = width;
            }

            internal static int GetMouseY(MouseEventArgs e)
            {
                return e.Y;
            }

            internal static DataGridViewRowCollection GetRows(DataGridView grid)
            {
                return grid.Rows;
            }

            internal static DataGridViewRow GetRowAt(DataGridViewRowCollection rows, int index)
            {
                return rows[index];
            }

            internal static void SetRowHeight(DataGridViewRow row, int height)
            {
                row.Height = height;
            }

            internal static int GetRowHeight(DataGridViewRow row)
            {
                return row.Height;
            }

            internal static Cursor GetVSplitCursor()
            {
                return Cursors.VSplit;
            }

            internal static void SetCursor(Control control, Cursor cursor)
            {
                control.Cursor = cursor;
            }

            internal static int GetColumnWidth(DataGridViewColumn column)
            {
                return column.Width;
            }

            internal static Cursor GetHSplitCursor()
            {
                return Cursors.HSplit;
            }

            internal static Cursor GetDefaultCursor()
            {
                return Cursors.Default;
            }

            internal static MouseButtons GetMouseButton(MouseEventArgs e)
            {
                return e.Button;
            }

            /// <summary>
            /// Applies Math.Abs to an int, which throws OverflowException for int.MinValue.
            /// </summary>
            internal static int GetAbsoluteValue(int value)
            {
                return Math.Abs(value);
            }

            internal static int GetRowIndex(DataGridViewRowsAddedEventArgs e)
            {
                return e.RowIndex;
            }

            internal static void SetResizable(DataGridViewBand band, DataGridViewTriState state)
            {
                band.Resizable = state;
            }

            internal static int GetRowCount(DataGridViewRowsAddedEventArgs e)
            {
                return e.RowCount;
            }
        }
    }
}
