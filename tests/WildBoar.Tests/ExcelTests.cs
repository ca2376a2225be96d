/*
 * Round-trips string tables through the spreadsheet writing and reading components, using
 * OfficeOpenXml files in a per-test temporary folder. It also drives the components' preview
 * windows and context menus as a user would. Write loads a tree into the writer's persistent table
 * input and wires strings into the clear, header and start-cell inputs, since those count only
 * when wired; it then solves with the folder, the book name and a sheet. Cell reopens a written
 * file and reads one cell's shown text from sheet S1. Some preview tests inspect the window once
 * Press returns; others use a timer that acts on the window and closes it while Press runs.
 */
using System;
using System.IO;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using OfficeOpenXml;
using WildBoar;
using Xunit;
using static Solver;

public class ExcelTests : IDisposable
{
    /// <summary>
    /// Unique to each test instance; the constructor creates it and Dispose deletes it along with
    /// every file written there.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "wb-excel-" + Guid.NewGuid().ToString("N"));

    public ExcelTests() { Directory.CreateDirectory(_folder); }

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Each string array becomes one branch at path {i}, so Table(a, b) gives branches {0} and {1}.
    /// </summary>
    private static GH_Structure<GH_String> Table(params string[][] branches)
    {
        var tree = new GH_Structure<GH_String>();
        for (int i = 0; i < branches.Length; i++)
            tree.AppendRange(branches[i].Select(s => new GH_String(s)), new GH_Path(i));
        return tree;
    }

    private 写入Excel文件 Write(GH_Structure<GH_String> data, string startCell = null, params string[] headers) =>
        Write(data, false, startCell, headers);

    private 写入Excel文件 Write(GH_Structure<GH_String> data, bool clear, string startCell, params string[] headers)
    {
        var c = new 写入Excel文件();
        // Input 7 is wired to true only when clearing is asked for; otherwise it stays unwired.
        if (clear) Wire(c, 7, true);
        // Input 6 takes the table. Its persistent data is cleared first so that only the given
        // branches are written, each at its own path.
        var tree = (Grasshopper.Kernel.GH_PersistentParam<GH_String>)c.Params.Input[6];
        tree.PersistentData.Clear();
        foreach (GH_Path p in data.Paths) tree.PersistentData.AppendRange(data.get_Branch(p), p);
        // Headers and the start cell count only when wired.
        if (headers.Length > 0) Wire(c, 4, headers);
        if (startCell != null) Wire(c, 5, startCell);
        // Solved with true, the test folder, the name book and sheet S1 as the first four inputs.
        return Solve(c, Items(true), Items(_folder), Items("book"), Items("S1"));
    }

    /// <summary>
    /// A standalone string parameter holding the values is collected and added as a source, which
    /// is what makes the input count as wired.
    /// </summary>
    private static void Wire(Grasshopper.Kernel.GH_Component c, int input, params object[] values)
    {
        var source = new Grasshopper.Kernel.Parameters.Param_String();
        source.SetPersistentData(values);
        source.CollectData();
        c.Params.Input[input].AddSource(source);
    }

    /// <summary>
    /// Opens the file anew on each call and returns the cell's formatted text, which is empty for
    /// an empty cell.
    /// </summary>
    private static string Cell(string path, string address)
    {
        using (var package = new ExcelPackage(new FileInfo(path)))
            return package.Workbook.Worksheets["S1"].Cells[address].Text;
    }

    [Fact]
    public void WriterPutsEachBranchInAColumnAtTheStartCell()
    {
        // Headers H1 and H2 fill row 3 from B3, and each branch becomes a column below them: B4
        // and B5 hold a and b, C4 and C5 hold c and d.
        var c = Write(Table(new[] { "a", "b" }, new[] { "c", "d" }), "B3", "H1", "H2");
        string path = c.Params.Output[1].VolatileData.AllData(true).Single().ToString();
        // If the file is missing, the first output tree becomes the failure message.
        Assert.True(File.Exists(path), c.Tree(0));
        Assert.Equal("H1|H2|a|c|b|d", string.Join("|", new[] { "B3", "C3", "B4", "C4", "B5", "C5" }.Select(a => Cell(path, a))));
    }

    [Fact]
    public void WriterClearsTheSheetFirstWhenAsked()
    {
        Write(Table(new[] { "a", "b", "c" }));
        // The second write, of one item with clearing wired, leaves A2 and A3 empty even though
        // the first write filled them.
        var c = Write(Table(new[] { "x" }), true, null);
        string path = c.Params.Output[1].VolatileData.AllData(true).Single().ToString();
        Assert.Equal("x||", Cell(path, "A1") + "|" + Cell(path, "A2") + "|" + Cell(path, "A3"));
    }

    [Fact]
    public void ReaderReadsTheUsedRangeOrTheListedRangesIntoATree()
    {
        string path = Path.Combine(_folder, "in.xlsx");
        using (var package = new ExcelPackage(new FileInfo(path)))
        {
            var sheet = package.Workbook.Worksheets.Add("S1");
            sheet.Cells["A1"].Value = "x"; sheet.Cells["B1"].Value = "y";
            sheet.Cells["A2"].Value = 1; sheet.Cells["B2"].Value = 2;
            // A10 stretches the used range far below the table, which is why only the start of the
            // tree is compared.
            sheet.Cells["A10"].Value = "far";
            package.Save();
        }
        var all = Solve(new 读取Excel文件(), Items(true), Items(_folder), Items("in"), Items("S1"));
        // Each sheet row becomes one branch {0;row} of cell texts.
        Assert.StartsWith("{0;0}:x,y {0;1}:1,2", all.Tree(2));
        var ranges = Solve(new 读取Excel文件(), Items(true), Items(_folder), Items("in"), Items("S1"), Items("A1:A1, B2:B2"));
        // The two single-cell ranges read into one grid: row 0 holds x and an empty cell, and row
        // 1 holds an empty cell and 2.
        Assert.Equal("{0;0}:x, {0;1}:,2", ranges.Tree(2));
    }

    [Fact]
    public void WrittenTableReadsBack()
    {
        var w = Write(Table(new[] { "a", "b" }, new[] { "c", "d" }));
        string path = w.Params.Output[1].VolatileData.AllData(true).Single().ToString();
        // A full path in the folder input, with no book name, reads the written file, and the
        // reader outputs that path. Branches were written as columns, so {0} a,b and {1} c,d read
        // back as rows a,c and b,d.
        var r = Solve(new 读取Excel文件(), Items(true), Items(path), null, Items("S1"));
        Assert.Equal(path, r.Params.Output[1].VolatileData.AllData(true).Single().ToString());
        Assert.Equal("{0;0}:a,c {0;1}:b,d", r.Tree(2));
    }

    private static T OpenForm<T>() where T : System.Windows.Forms.Form =>
        System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault();

    private static System.Windows.Forms.DataGridView GridOf(System.Windows.Forms.Form form) =>
        form.Controls.OfType<System.Windows.Forms.DataGridView>().Single();

    [Fact]
    public void ReaderPreviewShowsTheSheetAndHandsTheChosenSheetBack()
    {
        // Runs the round-trip test first so that book.xlsx is left in the folder.
        WrittenTableReadsBack();
        var c = new 读取Excel文件();
        // Solved with false and no sheet, so the sheet has to come from the preview.
        Solve(c, Items(false), Items(_folder), Items("book"));
        int rows = 0;
        var timer = new System.Windows.Forms.Timer { Interval = 200 };
        // The tick records the grid's row count and closes the preview; the assertions after Press
        // rely on it having run during Press.
        timer.Tick += (s, e) =>
        {
            var form = OpenForm<表格预览窗口>();
            if (form == null) return;
            timer.Stop();
            rows = GridOf(form).RowCount;
            form.Close();
        };
        timer.Start();
        Press(c, 0, 2);
        Assert.True(rows > 0);
        var sheet = (Grasshopper.Kernel.GH_PersistentParam<GH_String>)c.Params.Input[3];
        // Closing the preview writes the sheet it showed back into the sheet input's persistent
        // data.
        Assert.Equal("S1", sheet.PersistentData.AllData(true).Single().ToString());
    }

    [Fact]
    public void WriterPreviewShowsTheDataAtItsStartCell()
    {
        var c = Write(Table(new[] { "a", "b" }), "B2");
        Press(c, 0, 2);
        var form = OpenForm<表格预览窗口>();
        try
        {
            Assert.NotNull(form);
            // DoEvents lets the window finish loading its grid before the grid is read.
            System.Windows.Forms.Application.DoEvents();
            Assert.Contains(form.Text, "SolneTia-预览");
            var grid = GridOf(form);
            // Every grid value, row by row, with null for an empty cell.
            var cells = Enumerable.Range(0, grid.RowCount).SelectMany(r => Enumerable.Range(0, grid.ColumnCount).Select(k => grid[k, r].Value?.ToString()));
            Assert.Contains("a", cells);
        }
        finally { form?.Close(); }
    }

    [Fact]
    public void ARangePickedInTheReaderPreviewNamesTheSheetsCells()
    {
        string path = Path.Combine(_folder, "off.xlsx");
        using (var package = new ExcelPackage(new FileInfo(path)))
        {
            var sheet = package.Workbook.Worksheets.Add("S1");
            sheet.Cells["C5"].Value = "x"; sheet.Cells["D6"].Value = "y";
            package.Save();
        }
        var c = new 读取Excel文件();
        Solve(c, Items(false), Items(_folder), Items("off"), Items("S1"));
        var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            var form = OpenForm<表格预览窗口>();
            if (form == null || !form.Visible) return;
            timer.Stop();
            var grid = GridOf(form);
            grid.ClearSelection();
            // Grid cell (column 3, row 5) is sheet cell C5, since column 0 and row 0 carry the
            // labels. The panel check box is ticked before closing so that the pick is handed
            // back.
            grid[3, 5].Selected = true;
            form.Controls.OfType<System.Windows.Forms.Panel>().Single().Controls.OfType<System.Windows.Forms.CheckBox>()
                .Single(b => b.Text == "读取使用范围").Checked = true;
            form.Close();
        };
        timer.Start();
        Press(c, 0, 2);
        var range = (Grasshopper.Kernel.GH_PersistentParam<GH_String>)c.Params.Input[4];
        // The pick comes back in input 4 as the single-cell range C5:C5.
        Assert.Equal("C5:C5", range.PersistentData.AllData(true).Single().ToString());
    }

    /// <summary>Clicks the grid cell that shows the text, as the mouse does.</summary>
    private static void ClickCell(System.Windows.Forms.DataGridView grid, string text)
    {
        // Column 0 and row 0 are skipped because they hold labels; the first cell whose value
        // matches the text is the one clicked.
        var cell = grid.Rows.Cast<System.Windows.Forms.DataGridViewRow>().SelectMany(r => r.Cells.Cast<System.Windows.Forms.DataGridViewCell>())
            .First(k => k.ColumnIndex > 0 && k.RowIndex > 0 && (k.Value as string) == text);
        System.Drawing.Rectangle at = grid.GetCellDisplayRectangle(cell.ColumnIndex, cell.RowIndex, false);
        // Down, Up, then Click at the cell's centre: the order a real mouse click raises.
        foreach (string what in new[] { "Down", "Up", "Click" })
            Canvas.Mouse(grid, what, System.Windows.Forms.MouseButtons.Left, at.X + at.Width / 2, at.Y + at.Height / 2);
    }

    private static System.Windows.Forms.CheckBox Box(System.Windows.Forms.Form form, string text) =>
        Canvas.All(form).OfType<System.Windows.Forms.CheckBox>().Single(b => b.Text == text);

    [Fact]
    public void TheStartCellPickedInTheWriterPreviewIsWhereTheNextWriteStarts()
    {
        var c = Write(Table(new[] { "a", "b" }));
        Press(c, 0, 2);
        var form = OpenForm<表格预览窗口>();
        System.Windows.Forms.Application.DoEvents();
        // The enabling check box is ticked first so that the click below picks the start cell.
        Box(form, "启用").Checked = true;
        ClickCell(GridOf(form), "b");
        // b sits in the second data row of column A, so the click names A2.
        Assert.Equal("A2", form.StartCell);
        form.Close();
        // The next write, with the start cell left unwired.
        Solve(c, Items(true), Items(_folder), Items("book"), Items("S1"));
        string path = c.Params.Output[1].VolatileData.AllData(true).Single().ToString();
        // The unwired start cell falls back to the picked A2, so a lands in A2 and b in A3, while
        // A1 still holds a from the first write.
        Assert.Equal("a|a|b", Cell(path, "A1") + "|" + Cell(path, "A2") + "|" + Cell(path, "A3"));
    }

    [Fact]
    public void TheReaderPreviewPreselectsAndKeepsTheFileTheInputNames()
    {
        // There are two books, so the preselection has to follow the file input rather than the
        // first file found.
        foreach (string name in new[] { "a", "in" })
            using (var package = new ExcelPackage(new FileInfo(Path.Combine(_folder, name + ".xlsx"))))
            {
                package.Workbook.Worksheets.Add("S1").Cells["A1"].Value = name;
                package.Save();
            }
        var c = new 读取Excel文件();
        Solve(c, Items(false), Items(_folder), Items("in"));
        string preselected = null;
        var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            var form = OpenForm<表格预览窗口>();
            if (form == null || !form.Visible) return;
            timer.Stop();
            preselected = form.SelectedFile;
            form.Close();
        };
        timer.Start();
        Press(c, 0, 2);
        // The preview preselects the file with its extension, and after closing the input keeps
        // its bare name.
        Assert.Equal("in.xlsx", preselected);
        var file = (Grasshopper.Kernel.GH_PersistentParam<GH_String>)c.Params.Input[2];
        Assert.Equal("in", file.PersistentData.AllData(true).Single().ToString());
    }

    [Fact]
    public void TheWriterPreviewNamesTheSheetCellsOfATableThatStartsAtTheStartCell()
    {
        var c = new 写入Excel文件();
        var tree = (Grasshopper.Kernel.GH_PersistentParam<GH_String>)c.Params.Input[6];
        tree.PersistentData.Clear();
        tree.PersistentData.AppendRange(new[] { new GH_String("a"), new GH_String("b") }, new GH_Path(0));
        tree.PersistentData.AppendRange(new[] { new GH_String("c"), new GH_String("d") }, new GH_Path(1));
        // Only the start cell is wired, to C3, so the preview shows the table placed there.
        Wire(c, 5, "C3");
        Solve(c, Items(false), Items(_folder), Items("blank"), Items("S1"));
        Press(c, 0, 2);
        var form = OpenForm<表格预览窗口>();
        try
        {
            System.Windows.Forms.Application.DoEvents();
            var grid = GridOf(form);
            // The rows are labelled with the sheet rows they show, and the start cell is the one highlighted.
            var selected = grid.SelectedCells.Cast<System.Windows.Forms.DataGridViewCell>().Single();
            Assert.Equal("a", selected.Value);
            // The highlighted cell holds a, the first item, and its row label reads 3, the sheet
            // row of C3.
            Assert.Equal("3", grid[0, selected.RowIndex].Value.ToString());
            ClickCell(grid, "d");
            // d is the second item of the second branch: one column right of and one row below C3,
            // which gives D4.
            Assert.Equal("D4", form.StartCell);
        }
        finally { form?.Close(); }
    }

    /// <summary>
    /// A new menu is filled by the component, and only its clickable menu items are kept.
    /// </summary>
    private static System.Collections.Generic.List<System.Windows.Forms.ToolStripMenuItem> MenuOf(Grasshopper.Kernel.GH_Component c)
    {
        var menu = new System.Windows.Forms.ContextMenuStrip();
        c.AppendMenuItems(menu);
        return menu.Items.OfType<System.Windows.Forms.ToolStripMenuItem>().ToList();
    }

    [Fact]
    public void TheRowsMenuItemsTransposeTheWriteAndTheRead()
    {
        var w = new 写入Excel文件();
        // The item switches the writer to rows, so each branch fills a row: {0} gives A1 and B1,
        // {1} gives A2 and B2.
        MenuOf(w).Single(i => i.Text == "数据按行写入").PerformClick();
        var tree = (Grasshopper.Kernel.GH_PersistentParam<GH_String>)w.Params.Input[6];
        tree.PersistentData.Clear();
        tree.PersistentData.AppendRange(new[] { new GH_String("a"), new GH_String("b") }, new GH_Path(0));
        tree.PersistentData.AppendRange(new[] { new GH_String("c"), new GH_String("d") }, new GH_Path(1));
        Solve(w, Items(true), Items(_folder), Items("rows"), Items("S1"));
        string path = w.Params.Output[1].VolatileData.AllData(true).Single().ToString();
        Assert.Equal("a|b|c|d", string.Join("|", new[] { "A1", "B1", "A2", "B2" }.Select(a => Cell(path, a))));

        var r = new 读取Excel文件();
        // Read with the default settings first, to have a tree to compare against.
        string byDefault = Solve(r, Items(true), Items(path)).Tree(2);
        // The reader's labels are hidden tokens; its rows item is the second.
        MenuOf(r)[1].PerformClick();
        // With rows switched on, the same file reads into a different tree.
        Assert.NotEqual(byDefault, Solve(r, Items(true), Items(path)).Tree(2));
    }
}
