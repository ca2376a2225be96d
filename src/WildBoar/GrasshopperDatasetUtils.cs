using System;
using System.Collections.Generic;
using System.Data;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace WildBoar
{
    /// <summary>
    /// Converts between Grasshopper string trees and DataTable objects, and reads column names.
    /// Each method returns null instead of throwing when any exception occurs inside it.
    /// </summary>
    public class GrasshopperDatasetUtils
    {
        /// <summary>
        /// Builds a table named by title, with one text column per header. With asRows true, each
        /// branch becomes one row. Otherwise, each branch fills one column, with branch index j
        /// going to column j.
        /// </summary>
        public DataTable GhTreeToTable(ref string title, ref List<string> headers, ref GH_Structure<GH_String> values,ref bool asRows)
        {
            try
            {
                DataTable dt = new DataTable(title);

                foreach (string header in headers)
                {
                    dt.Columns.Add(header);
                }

                if (asRows)
                {
                    // Row order follows the branch index, not the value of each branch's path.
                    for (int i = 0; i < values.Branches.Count; i++)
                    {
                        List<GH_String> items = values.get_DataList(i);
                        if (items == null)
                        {
                            continue;
                        }
                        DataRow row = dt.NewRow();
                        // Items past the last column are dropped, and a short branch leaves its
                        // trailing cells unset. For example, with 3 headers, a branch of 5 items
                        // yields one row holding only the first 3.
                        for (int j = 0; j < items.Count && j < dt.Columns.Count; ++j)
                        {
                            GH_String value = values.get_DataList(i)[j];
                            // Null or invalid strings are stored as empty text.
                            row[j] = (value != null && value.IsValid) ? value.ToString() : "";
                        }
                        dt.Rows.Add(row);
                    }
                }
                else
                {
                    // The row count is the length of the longest branch, so shorter branches get
                    // padded.
                    int rowCount = 0;
                    for (int k = 0; k < values.Branches.Count; k++)
                    {
                        if (values.get_DataList(k) != null && values.get_DataList(k).Count > rowCount)
                        {
                            rowCount = values.get_DataList(k).Count;
                        }
                    }

                    for (int i = 0; i < rowCount; i++)
                    {
                        DataRow row = dt.NewRow();
                        for (int j = 0; j < dt.Columns.Count; ++j)
                        {
                            // A cell with no matching branch or item is set to empty text. For
                            // example, branches of 2 and 4 items give 4 rows, with column 0 blank
                            // in rows 2 and 3.
                            if (j < values.Branches.Count && i < values.get_DataList(j).Count)
                            {
                                GH_String value = values.get_DataList(j)[i];
                                row[j] = (value != null && value.IsValid) ? value.ToString() : "";
                            }
                            else
                            {
                                row[j] = "";
                            }
                        }
                        dt.Rows.Add(row);
                    }
                }
                return dt;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Turns every cell into a GH_String using Convert.ToString, and starts each branch path at
        /// index 0.
        /// </summary>
        public GH_Structure<GH_String> DataTableToGhTree(DataTable _dt, bool _asRows)
        {
            try
            {
                GH_Structure<GH_String> tree = new GH_Structure<GH_String>();
                // With _asRows true, branch {y} gathers column y's cells from top to bottom.
                // Otherwise, branch {y} holds row y's cells from left to right.
                if (_asRows)
                {
                    for (int y = 0; y < _dt.Columns.Count; ++y)
                    {
                        foreach (DataRow row in _dt.Rows)
                        {
                            tree.Append(new GH_String(Convert.ToString(row[y])),new GH_Path(y));
                        }
                    }
                }
                else
                {
                    for (int y = 0; y < _dt.Rows.Count; ++y)
                    {
                        for (int x = 0; x < _dt.Columns.Count; ++x)
                        {
                            tree.Append(new GH_String(Convert.ToString(_dt.Rows[y][x])),new GH_Path(y));

                        }
                    }
                }
                return tree;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the column names in the table's column order. A null table is caught and yields
        /// null.
        /// </summary>
        public List<string> GetColumnTitles(DataTable _dt)
        {
            try
            {
                List<string> headers = new List<string>();
                foreach (DataColumn column in _dt.Columns)
                {
                    headers.Add(column.ColumnName);
                }
                return headers;
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}
