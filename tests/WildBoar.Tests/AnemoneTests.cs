/*
 * Solves Anemone's loop, buffer and culling components inside fresh Grasshopper documents and
 * compares their outputs as text. Place puts one component into a new document. Wire joins
 * parameter pairs with AddSource and adds each parameter's owner, or the parameter itself, to one
 * document. Number, Set, Tree and Items fill persistent data and print volatile data. AddOne is
 * the loop body: with 4 on the start's first input and a seed of 0 the end gives 5, and recording
 * shows five passes, 11 to 15, from a seed of 10. Menu options are switched by clicking items of a
 * ContextMenuStrip that the component fills, and RunLoop's private members are reached by
 * reflection.
 */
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

    /// <summary>
    /// Prints each path, then a colon, then that branch's items joined by commas, with branches
    /// separated by spaces, for example "{0}:a {2}:c".
    /// </summary>
    private static string Tree(IGH_Param p) => string.Join(" ", p.VolatileData.Paths.Select(path =>
        path + ":" + string.Join(",", p.VolatileData.get_Branch(path).Cast<object>())));

    [Fact]
    public void TimeBufferPassesItsInputOnAfterTheDelayOnEverySolution()
    {
        var c = new TimeBuffer();
        ((GH_PersistentParam<IGH_Goo>)c.Params.Input[0]).SetPersistentData("a", "b");
        ((GH_PersistentParam<GH_Integer>)c.Params.Input[1]).SetPersistentData(250);
        GH_Document doc = Place(c);
        // Each of three solutions must wait out the 250 ms delay; the range allows 20 ms below it
        // and up to a second above it.
        for (int i = 0; i < 3; i++)
        {
            var watch = Stopwatch.StartNew();
            doc.NewSolution(true);
            Assert.InRange(watch.ElapsedMilliseconds, 230, 1000);
        }
        Assert.Equal("{0}:a,b", Tree(c.Params.Output[0]));
    }

    [Fact]
    public void TimeBufferInThreadModeWithNoDelayPassesItsInputOn()
    {
        // The expiry comes back on the editor's thread, as in the host.
        var editor = new Grasshopper.GUI.GH_DocumentEditor();
        // The editor is shown so it has a handle; the stub's InvokeOnUiThread marshals the expiry
        // to the editor only when a handle exists and the caller is on another thread, and
        // otherwise runs it at once.
        editor.Show();
        var c = new TimeBuffer();
        var menu = new ContextMenuStrip();
        c.AppendMenuItems(menu);
        // Single throws unless exactly one item carries this text.
        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Invoke Buffer Thread").PerformClick();
        ((GH_PersistentParam<IGH_Goo>)c.Params.Input[0]).SetPersistentData("a");
        ((GH_PersistentParam<GH_Integer>)c.Params.Input[1]).SetPersistentData(0);
        Place(c).NewSolution(false);
        var watch = Stopwatch.StartNew();
        while (c.Params.Output[0].VolatileData.DataCount == 0 && watch.Elapsed.TotalSeconds < 10) Canvas.Pump(20);
        editor.Close();
        Assert.Equal("{0}:a", Tree(c.Params.Output[0]));
    }

    [Fact]
    public void LoopGenCullsTheBranchesOfTheLoopNumber()
    {
        var c = new LoopGen();
        ((GH_PersistentParam<GH_Integer>)c.Params.Input[0]).SetPersistentData(1);
        var data = ((GH_PersistentParam<IGH_Goo>)c.Params.Input[1]).PersistentData;
        // Clearing first leaves only the three appended branches, {0}, {1} and {2}.
        data.Clear();
        foreach (var (index, text) in new[] { (0, "a"), (1, "b"), (2, "c") })
            data.Append(new GH_String(text), new GH_Path(index));
        Place(c).NewSolution(false);
        // With loop number 1, branch {1} ("b") is culled, so {0}:a and {2}:c remain.
        Assert.Equal("{0}:a {2}:c", Tree(c.Params.Output[0]));
    }

    [Fact]
    public void TheLoadClassSetsAliasesOnlyWhereNoneIsSetAndTheInfoReadsBack()
    {
        // The ids sit in an internal class of the plug-in.
        System.Type ids = typeof(descript).Assembly.GetType("Anemone.GuidsBase.Anemone04");
        System.Guid Id(string name) => (System.Guid)ids.GetProperty(name).GetValue(null);
        var server = Grasshopper.Instances.ComponentServer;
        // A user alias is set before the priority load, which must add an alias only where none
        // exists: ClassicLoopStart gets one, and ClassicLoopEnd keeps "mine".
        server.SetAlias("mine", Id("ClassicLoopEnd"));
        Assert.Equal(GH_LoadingInstruction.Proceed, new Anemone.AssemblyPriority().PriorityLoad());
        Assert.NotEqual("", server.GetAlias(Id("ClassicLoopStart")));
        Assert.Equal("mine", server.GetAlias(Id("ClassicLoopEnd")));

        var info = new descript();
        Assert.NotEqual(System.Guid.Empty, info.Id);
        Assert.NotNull(info.Icon);
    }

    /// <summary>A loop body: adds one to each number it is given.</summary>
    public class AddOne : GH_Component
    {
        public AddOne() : base("Add One", "+1", "Adds one", "Test", "Test") { }
        public override System.Guid ComponentGuid => new System.Guid("a1d0e5a2-7b43-4c1e-9f0a-3c5b2d7e8f10");
        protected override void RegisterInputParams(GH_InputParamManager p) => p.AddIntegerParameter("X", "X", "", GH_ParamAccess.item);
        protected override void RegisterOutputParams(GH_OutputParamManager p) => p.AddIntegerParameter("Y", "Y", "", GH_ParamAccess.item);
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int x = 0;
            // When the input gives no value, nothing is set, so the output stays empty for that
            // item.
            if (DA.GetData(0, ref x)) DA.SetData(0, x + 1);
        }
    }

    /// <summary>
    /// A free-standing integer parameter whose persistent value serves as a loop's seed.
    /// </summary>
    private static Grasshopper.Kernel.Parameters.Param_Integer Number(int value)
    {
        var p = new Grasshopper.Kernel.Parameters.Param_Integer();
        p.SetPersistentData(value);
        return p;
    }

    /// <summary>
    /// The call goes through dynamic because the parameters' persistent types differ, so the
    /// SetPersistentData overload is chosen at run time.
    /// </summary>
    private static void Set(IGH_Param p, object value) => ((dynamic)p).SetPersistentData(new[] { value });

    /// <summary>
    /// Flattens every branch and prints null items as "null".
    /// </summary>
    private static string Items(IGH_Param p) => string.Join(",", p.VolatileData.AllData(false).Select(g => g?.ToString() ?? "null"));

    private static GH_Document Wire(params (IGH_Param from, IGH_Param to)[] wires)
    {
        var doc = new GH_Document();
        foreach (var (from, to) in wires)
        {
            to.AddSource(from);
            foreach (IGH_Param p in new[] { from, to })
                doc.AddObject((IGH_DocumentObject)((dynamic)p).Owner ?? p, false);
        }
        return doc;
    }

    [Fact]
    public void ClassicLoopRunsItsBodyAndStartsOverWhenItsDataChanges()
    {
        var seed = Number(0);
        var start = new ClassicLoopStart();
        var body = new AddOne();
        var end = new ClassicLoopEnd();
        Set(start.Params.Input[0], 4);
        // The seed feeds start input 2 and start output 2 feeds the body. Start output 0 links to
        // end input 0, and the body's result returns on end input 2.
        var doc = Wire((seed, start.Params.Input[2]), (start.Params.Output[2], body.Params.Input[0]),
            (start.Params.Output[0], end.Params.Input[0]), (body.Params.Output[0], end.Params.Input[2]));
        doc.NewSolution(false);
        Assert.Equal("5", Items(end.Params.Output[0]));

        seed.SetPersistentData(10);
        seed.ExpireSolution(true);
        // A seed of 10 gives 15, not 5 + 5, so changed data starts the loop over from the new
        // seed.
        Assert.Equal("15", Items(end.Params.Output[0]));

        // Recording gives one branch per pass.
        var menu = new ContextMenuStrip();
        end.AppendMenuItems(menu);
        string before = end.Message;
        // The second menu item turns recording on, and the changed Message confirms the switch.
        menu.Items.OfType<ToolStripMenuItem>().ElementAt(1).PerformClick();
        Assert.NotEqual(before, end.Message);
        seed.ExpireSolution(true);
        Assert.Equal("11,12,13,14,15", Items(end.Params.Output[0]));
        // Each of the five passes becomes its own branch.
        Assert.Equal(5, end.Params.Output[0].VolatileData.PathCount);
    }

    [Fact]
    public void AnUnwiredClassicLoopStartSaysSo()
    {
        var start = new ClassicLoopStart();
        Place(start).NewSolution(false);
        // A start with no wires reports an error rather than solving.
        Assert.Equal(GH_RuntimeMessageLevel.Error, start.RuntimeMessageLevel);
    }

    [Fact]
    public void SpeedyLoopRunsItsBodyOnACopyOfTheDocument()
    {
        var seed = Number(0);
        var start = new LoopStart();
        var body = new AddOne();
        var end = new LoopEnd();
        Set(start.Params.Input[0], 4);
        var doc = Wire((seed, start.Params.Input[1]), (start.Params.Output[2], body.Params.Input[0]),
            (start.Params.Output[0], end.Params.Input[0]), (body.Params.Output[0], end.Params.Input[2]));
        doc.NewSolution(false);
        Assert.Equal("5", Items(end.Params.Output[0]));
        // Only seed, start, body and end are in the document, so the copy the loop runs on is not
        // added to it.
        Assert.Equal(4, doc.ObjectCount);
    }

    [Fact]
    public void OutOfCoreLoopRunsTheBodyFileAndKeepsItInTheHostDocument()
    {
        // The editor is created so that Grasshopper.Instances.ActiveCanvas, read further down,
        // exists.
        new Grasshopper.GUI.GH_DocumentEditor();
        var li = new LoopInput();
        var add = new AddOne();
        var lo = new LoopOutput();
        // The body holds three objects, LoopInput, AddOne and LoopOutput, which is why the canvas
        // later counts 3.
        var body = Wire((li.Params.Output[2], add.Params.Input[0]), (li.Params.Output[0], lo.Params.Input[0]),
            (add.Params.Output[0], lo.Params.Input[2]));
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "body-" + System.Guid.NewGuid() + ".gh");
        var archive = new GH_IO.Serialization.GH_Archive();
        archive.AppendObject(body, "document");
        // The body is written as a "document" chunk so that OpenFromFilepath can read it back.
        archive.WriteToFile(file, true, false);

        var run = new RunLoop();
        var host = Place(run);
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        typeof(RunLoop).GetField("filepath", flags).SetValue(run, file);
        typeof(RunLoop).GetMethod("OpenFromFilepath", flags).Invoke(run, null); // what the file dialog hands on to
        // Loading the body builds two inputs and one output on RunLoop.
        Assert.Equal(2, run.Params.Input.Count);
        Assert.Single(run.Params.Output);
        Set(run.Params.Input[0], 4);
        Set(run.Params.Input[1], 0);
        run.ExpireSolution(true);
        // Four passes from 0 give 5.
        Assert.Equal("5", Items(run.Params.Output[0]));

        // The duplicate stands in for reopening the file: it must still solve to 5 from the body
        // kept inside the host document.
        var reopened = GH_Document.DuplicateDocument(host);
        reopened.NewSolution(false);
        Assert.Equal("5", Items(((RunLoop)reopened.Objects[0]).Params.Output[0]));

        // With no password component in the body, its copy opens on the canvas at once.
        var menu = new ContextMenuStrip();
        run.AppendMenuItems(menu);
        menu.Items[0].PerformClick();
        Assert.Equal(3, Grasshopper.Instances.ActiveCanvas.Document.ObjectCount);

        // Timer mode: one pass per solution.
        menu.Items.OfType<ToolStripMenuItem>().Last().PerformClick();
        run.ExpireSolution(true);
        Assert.Equal("1", Items(run.Params.Output[0]));
        run.ExpireSolution(true);
        Assert.Equal("2", Items(run.Params.Output[0]));

        // An unreadable file leaves the body loaded before.
        System.IO.File.WriteAllText(file, "not a document");
        typeof(RunLoop).GetMethod("OpenFromFilepath", flags).Invoke(run, null);
        menu.Items[0].PerformClick();
        // The unreadable file is rejected, and the canvas copy still shows the earlier
        // three-object body.
        Assert.Equal(3, Grasshopper.Instances.ActiveCanvas.Document.ObjectCount);

        // A file without the loop's ends is refused with a warning.
        archive = new GH_IO.Serialization.GH_Archive();
        archive.AppendObject(new GH_Document(), "document");
        archive.WriteToFile(file, true, false);
        typeof(RunLoop).GetMethod("OpenFromFilepath", flags).Invoke(run, null);
        // An empty document has neither LoopInput nor LoopOutput, so it is refused with a warning.
        Assert.Equal(GH_RuntimeMessageLevel.Warning, run.RuntimeMessageLevel);
        System.IO.File.Delete(file);
    }
}
