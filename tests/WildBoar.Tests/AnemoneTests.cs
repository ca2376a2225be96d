using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Anemone;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Xunit;

/// <summary>Anemone's components, which sit behind no licence check, solved in a document.</summary>
public class AnemoneTests
{
    private static GH_Document Place(GH_Component c)
    {
        var doc = new GH_Document();
        doc.AddObject(c, false);
        return doc;
    }

    private static string Tree(IGH_Param p) => string.Join(" ", p.VolatileData.Paths.Select(path =>
        path + ":" + string.Join(",", p.VolatileData.get_Branch(path).Cast<object>())));

    [Fact]
    public void TimeBufferPassesItsInputOnAfterTheDelay()
    {
        var c = new TimeBuffer();
        ((GH_PersistentParam<IGH_Goo>)c.Params.Input[0]).SetPersistentData("a", "b");
        ((GH_PersistentParam<GH_Integer>)c.Params.Input[1]).SetPersistentData(50);
        var watch = Stopwatch.StartNew();
        Place(c).NewSolution(false);
        Assert.True(watch.ElapsedMilliseconds >= 40);
        Assert.Equal("{0}:a,b", Tree(c.Params.Output[0]));
    }

    [Fact]
    public void TimeBufferInThreadModeWithNoDelayPassesItsInputOn()
    {
        var c = new TimeBuffer();
        var menu = new ContextMenuStrip();
        c.AppendMenuItems(menu);
        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Invoke Buffer Thread").PerformClick();
        ((GH_PersistentParam<IGH_Goo>)c.Params.Input[0]).SetPersistentData("a");
        ((GH_PersistentParam<GH_Integer>)c.Params.Input[1]).SetPersistentData(0);
        Place(c).NewSolution(false);
        var watch = Stopwatch.StartNew();
        while (c.Params.Output[0].VolatileData.DataCount == 0 && watch.Elapsed.TotalSeconds < 10) Thread.Sleep(20);
        Assert.Equal("{0}:a", Tree(c.Params.Output[0]));
    }

    [Fact]
    public void LoopGenCullsTheBranchesOfTheLoopNumber()
    {
        var c = new LoopGen();
        ((GH_PersistentParam<GH_Integer>)c.Params.Input[0]).SetPersistentData(1);
        var data = ((GH_PersistentParam<IGH_Goo>)c.Params.Input[1]).PersistentData;
        data.Clear();
        foreach (var (index, text) in new[] { (0, "a"), (1, "b"), (2, "c") })
            data.Append(new GH_String(text), new GH_Path(index));
        Place(c).NewSolution(false);
        Assert.Equal("{0}:a {2}:c", Tree(c.Params.Output[0]));
    }

    [Fact]
    public void TheLoadClassSetsAliasesOnlyWhereNoneIsSetAndTheInfoReadsBack()
    {
        // The ids sit in an internal class of the plug-in.
        System.Type ids = typeof(descript).Assembly.GetType("Anemone.GuidsBase.Anemone04");
        System.Guid Id(string name) => (System.Guid)ids.GetProperty(name).GetValue(null);
        var server = Grasshopper.Instances.ComponentServer;
        server.SetAlias("mine", Id("ClassicLoopEnd"));
        Assert.Equal(GH_LoadingInstruction.Proceed, new Anemone.AssemblyPriority().PriorityLoad());
        Assert.NotEqual("", server.GetAlias(Id("ClassicLoopStart")));
        Assert.Equal("mine", server.GetAlias(Id("ClassicLoopEnd")));

        var info = new descript();
        Assert.NotEqual(System.Guid.Empty, info.Id);
        Assert.NotNull(info.Icon);
    }
}
