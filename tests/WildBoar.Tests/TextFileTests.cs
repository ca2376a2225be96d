/*
 * Tests TextReader against files written into a temporary folder that each test gets to itself and
 * that Dispose deletes with its contents. The inputs are, in order, a trigger, the folder, the
 * file name and an optional line range. Output 0 is a status line, output 1 the text and output 2
 * the list of lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Grasshopper.Kernel.Types;
using Xunit;
using static Solver;
using TextReader = WildBoar.TextReader;

public class TextFileTests : IDisposable
{
    /// <summary>
    /// The GUID keeps each test's folder apart, since xUnit makes one instance per test.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "wb-text-" + Guid.NewGuid().ToString("N"));

    public TextFileTests() { Directory.CreateDirectory(_folder); }

    public void Dispose() => Directory.Delete(_folder, true);

    private string Write(string name, string text, Encoding encoding)
    {
        File.WriteAllText(Path.Combine(_folder, name), text, encoding);
        return name;
    }

    /// <summary>
    /// Single throws unless the output holds exactly one item, so it also checks that just one came
    /// out.
    /// </summary>
    private static string Item(TextReader c, int output) =>
        c.Params.Output[output].VolatileData.AllData(false).Single()?.ToString();

    private static string[] List(TextReader c) =>
        c.Params.Output[2].VolatileData.AllData(false).Select(g => g.ToString()).ToArray();

    [Fact]
    public void ReadsTheWholeFileOnItsTrigger()
    {
        Write("a.txt", "one\r\ntwo\r\nthree", new UTF8Encoding(false));
        // The name is given without its extension and still finds a.txt.
        var c = Solve(new TextReader(), Items(true), Items(_folder), Items("a"));
        Assert.StartsWith("✅", Item(c, 0));
        Assert.Equal("one\r\ntwo\r\nthree", Item(c, 1));
        // Read whole, the file comes out as one list item with its line breaks kept.
        Assert.Single(List(c));
    }

    [Fact]
    public void NothingIsReadWithoutTheTrigger()
    {
        Write("a.txt", "one", Encoding.UTF8);
        var c = Solve(new TextReader(), Items(false), Items(_folder), Items("a"));
        Assert.Equal("", c.Tree(0));
    }

    [Fact]
    public void LineRangesAreOneBasedAndMayBeListed()
    {
        Write("a.txt", "l1\nl2\nl3\nl4", Encoding.UTF8);
        Assert.Equal(new[] { "l2", "l3" }, List(Solve(new TextReader(), Items(true), Items(_folder), Items("a.txt"), Items("3-2"))));
        // In a listed range the entry "x" is passed over, and the lines come in file order, not in
        // the order given.
        Assert.Equal(new[] { "l1", "l4" }, List(Solve(new TextReader(), Items(true), Items(_folder), Items("a"), Items("4, 1, x"))));
    }

    [Fact]
    public void TheMenuReadsByLines()
    {
        Write("a.txt", "l1\nl2", Encoding.UTF8);
        var c = new TextReader();
        var menu = new ContextMenuStrip();
        c.AppendMenuItems(menu);
        // After this choice the lines come back even though the trigger input is false.
        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "按行读取").PerformClick();
        Assert.Equal(new[] { "l1", "l2" }, List(Solve(c, Items(false), Items(_folder), Items("a"))));
    }

    [Fact]
    public void DetectsTheEncodingFromTheBomOrTheBytes()
    {
        const string text = "中文行";
        // The same text in UTF-16 with a byte order mark, in GB2312 and in UTF-8 without one must
        // all read back unchanged.
        Write("bom.txt", text, Encoding.Unicode);
        Write("gb.txt", text, Encoding.GetEncoding("GB2312"));
        Write("u8.txt", text, new UTF8Encoding(false));
        foreach (string name in new[] { "bom", "gb", "u8" })
            Assert.Equal(text, Item(Solve(new TextReader(), Items(true), Items(_folder), Items(name)), 1));
    }

    [Fact]
    public void ReportsAPathThatHoldsNoFile()
    {
        // The folder does not exist, so the status starts with the cross and the text output stays
        // empty.
        var c = Solve(new TextReader(), Items(true), Items(Path.Combine(_folder, "missing")), Items("a"));
        Assert.StartsWith("❌", Item(c, 0));
        Assert.Equal("", c.Tree(1));
    }

    [Fact]
    public void PreviewOpensTheDialogOnTheFileToRead()
    {
        Write("a.txt", "one", Encoding.UTF8);
        var c = new TextReader();
        // Solved with the trigger off, so nothing is read and only the folder and name are taken
        // in.
        Solve(c, Items(false), Items(_folder), Items("a"));
        string title = null;
        // The click does not return while the dialog is open, so a WinForms timer on the same
        // thread polls every 200 ms for the preview form, records its title and closes it.
        var timer = new Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            Form dialog = Application.OpenForms.OfType<WildBoar.文本预览窗口>().FirstOrDefault();
            if (dialog == null) return;
            timer.Stop();
            title = dialog.Text;
            dialog.Close();
        };
        timer.Start();
        var menu = new ContextMenuStrip();
        c.AppendMenuItems(menu);
        menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "预览").PerformClick();
        // The title carries the file's name with its extension.
        Assert.Equal("文本预览 - a.txt", title);
    }
}
