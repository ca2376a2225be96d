/*
 * Tests the date and timer components. They are solved directly through Solver, saved and reloaded
 * through a GH_Chunk, refreshed inside a document while an editor is shown, and driven by clicks
 * on the timer's four buttons under the component. The timer is put in a GH_Document first so the
 * panel and undo record it makes have a document to go into.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using WildBoar;
using Xunit;
using static Solver;

public class TimeComponentTests
{
    private static object[] DateOnly => Items(true);
    private static object[] Off => Items(false);

    [Fact]
    public void CreateTimeGivesTheDateInTheFormatChosenFromTheMenuAndKeepsItInTheDocument()
    {
        // The inputs true, true, false, false give the date alone in its default yyyy-MM-dd form.
        var c = Solve(new CreateTimeComponent(), DateOnly, DateOnly, Off, Off);
        Assert.Equal("{0}:" + DateTime.Now.ToString("yyyy-MM-dd"), c.Tree(0));

        var menu = new ContextMenuStrip();
        c.AppendMenuItems(menu);
        // Picks the compact format. Writing to a chunk and reading it into a new component carries
        // the choice over, so the new component prints yyyyMMdd.
        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "紧凑格式").PerformClick();
        var chunk = new GH_Chunk("component");
        c.Write(chunk);

        var reopened = new CreateTimeComponent();
        reopened.Read(chunk);
        Assert.Equal("{0}:" + DateTime.Now.ToString("yyyyMMdd"), Solve(reopened, DateOnly, DateOnly, Off, Off).Tree(0));
    }

    [Fact]
    public void CreateTimeRefreshTimerSolvesTheDocumentAgain()
    {
        // The refresh comes back on the editor's thread, as in the host.
        var editor = new Grasshopper.GUI.GH_DocumentEditor();
        editor.Show();
        var doc = new GH_Document();
        var c = new CreateTimeComponent();
        doc.AddObject(c, false);
        // Null leaves the first four inputs as they are; the fifth input, 1, sets the refresh.
        Solve(c, null, null, null, null, Items(1));
        var watch = Stopwatch.StartNew();
        // Pumps messages 20 ms at a time, for at most 10 seconds, until the refreshed document
        // solve has left an error.
        while (c.RuntimeMessages(GH_RuntimeMessageLevel.Error).Count == 0 && watch.Elapsed.TotalSeconds < 10)
            Canvas.Pump(20);
        doc.RemoveObject(c, false);
        editor.Close();
        // The document's own solution runs the licence check, which refuses here.
        Assert.Contains(c.RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.Contains("API Key required"));
    }

    /// <summary>
    /// Button indices count from the top of the four buttons under the timer.
    /// </summary>
    private static void Click(TimerComponent timer, int button) => Press(timer, button, 4);

    [Fact]
    public void TimerButtonsStartStopOutputToAPanelAndReset()
    {
        var doc = new GH_Document();
        var timer = new TimerComponent();
        doc.AddObject(timer, false);
        timer.Attributes.Pivot = new PointF(100, 100);

        // Pressed on the canvas with snapping on, as it is by default.
        Click(timer, 0);
        Assert.NotEqual("{0}:--", Solve(timer).Tree(0));
        Assert.Equal("{0}:--", timer.Tree(1));
        Click(timer, 1);
        Assert.NotEqual("{0}:--", Solve(timer).Tree(1));
        Assert.Equal("{0}:0时0分0秒", timer.Tree(2));

        // The output button adds a panel 20 to the right of the timer, aligned with its top, as a
        // single undo step.
        Click(timer, 3);
        GH_Panel panel = doc.Objects.OfType<GH_Panel>().Single();
        Assert.StartsWith("计时器历史 —— ", panel.UserText);
        RectangleF b = timer.Attributes.Bounds;
        Assert.Equal(new PointF(b.Right + 20, b.Top), panel.Attributes.Pivot);
        Assert.Equal(new[] { "计时器" }, doc.UndoServer.UndoNames);

        // Reset returns both times to "--" and the elapsed time to zero.
        Click(timer, 2);
        Assert.Equal("{0}:-- {0}:-- {0}:0时0分0秒", Solve(timer).Tree(0) + " " + timer.Tree(1) + " " + timer.Tree(2));
        doc.RemoveObject(timer, false);
    }
}
