using System;
using System.Linq;
using System.Windows.Forms;
using AlneVia;
using Anemone;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using WildBoar;
using Xunit;
using static Canvas;
using static Solver;

/// <summary>Packs made from the canvas selection, as the plug-in's start joins them to the editor.</summary>
public class PackTests : IDisposable
{
    private readonly WbPackMenuPriority _priority = new WbPackMenuPriority();
    private readonly GH_DocumentEditor _editor;

    public PackTests()
    {
        _priority.PriorityLoad();
        _editor = new GH_DocumentEditor();
        _editor.Show();
        Pump(300);
    }

    public void Dispose()
    {
        _editor.Close();
        Instances.CanvasCreated -= (Instances.CanvasCreatedEventHandler)Delegate.CreateDelegate(typeof(Instances.CanvasCreatedEventHandler), _priority, "Instances_CanvasCreated");
        Instances.CanvasDestroyed -= (Instances.CanvasDestroyedEventHandler)Delegate.CreateDelegate(typeof(Instances.CanvasDestroyedEventHandler), _priority, "Instances_CanvasDestroyed");
    }

    private GH_Document Doc => _editor.Canvas.Document;

    /// <summary>Presses the button of that text on every dialog that opens while the action runs.</summary>
    private static void Press(string button, Action action)
    {
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                All(f).OfType<Button>().FirstOrDefault(b => b.Text == button)?.PerformClick();
        };
        timer.Start();
        try { action(); } finally { timer.Stop(); }
    }

    /// <summary>A buffer feeding a loop generator, wired to three parameters outside; the two components are selected.</summary>
    private (Param_GenericObject data, Param_Integer loop, Param_GenericObject sink) Wired()
    {
        var data = new Param_GenericObject();
        foreach (var (index, text) in new[] { (0, "a"), (1, "b"), (2, "c") })
            data.PersistentData.Append(new GH_String(text), new GH_Path(index));
        var loop = new Param_Integer();
        loop.SetPersistentData(1);
        var buffer = new TimeBuffer();
        ((GH_PersistentParam<GH_Integer>)buffer.Params.Input[1]).SetPersistentData(0);
        var gen = new LoopGen();
        var sink = new Param_GenericObject();
        foreach (IGH_DocumentObject o in new IGH_DocumentObject[] { data, loop, buffer, gen, sink }) Doc.AddObject(o, false);
        buffer.Params.Input[0].AddSource(data);
        gen.Params.Input[0].AddSource(loop);
        gen.Params.Input[1].AddSource(buffer.Params.Output[0]);
        sink.AddSource(gen.Params.Output[0]);
        buffer.Attributes.Selected = gen.Attributes.Selected = true;
        return (data, loop, sink);
    }

    [Fact]
    public void APlainPackReplacesTheSelectionSolvesAsItDidAndReadsBackFromASavedDocument()
    {
        var (data, loop, sink) = Wired();
        Doc.NewSolution(false);
        Assert.Equal("{0}:a {2}:c", string.Join(" ", sink.VolatileData.Paths.Select(p => p + ":" + string.Join(",", sink.VolatileData.get_Branch(p).Cast<object>()))));

        // The Extensions menu's item asks for the login, which is refused: nothing is packed.
        ToolStripMenuItem extensions = (ToolStripMenuItem)_editor.MainMenuStrip.Items["extensionsToolStripMenuItem"];
        Assert.True(Closing<LoginForm>(() => extensions.DropDownItems[0].PerformClick()));
        Assert.Empty(Doc.Objects.OfType<UnlockableComponent>());

        // Behind the gate: the dialog left empty, then the selection is packed.
        string compute = "x", edit = "x";
        Press("确定", () => Assert.True(PasswordDialogs.ShowEditDialog(out compute, out edit)));
        Assert.Null(compute);
        Assert.Null(edit);
        int records = Doc.UndoServer.UndoCount;
        UnlockableComponent pack = ClusterFactory.CreateCluster(Doc, compute, edit);
        pack.RunUnlockStateMachine();
        Assert.True(PackUnlocker.TryReadPackInfo(pack.Data, out PackUnlocker.PackInfo info));
        Assert.False(info.IsEncrypted);
        Assert.Equal(records + 1, Doc.UndoServer.UndoCount);
        Assert.Equal(4, Doc.Objects.Count);
        Assert.Equal(new IGH_Param[] { data, loop }, pack.Params.Input.SelectMany(p => p.Sources));
        Assert.Same(pack.Params.Output.Single(), sink.Sources.Single());

        // Behind the licence check the pack solves its inner definition with the outer inputs.
        Assert.Equal("{0}:a {2}:c", Solve(pack).Tree(0));

        // Saved with the document and read back, it is wired and solves the same.
        var archive = new GH_Archive();
        archive.AppendObject(Doc, "document");
        var saved = new GH_Archive();
        Assert.True(saved.Deserialize_Binary(archive.Serialize_Binary()));
        var read = new GH_Document();
        Assert.True(saved.ExtractObject(read, "document"));
        UnlockableComponent back = read.Objects.OfType<UnlockableComponent>().Single();
        Assert.Equal(pack.Data, back.Data);
        Assert.Equal(new[] { data.InstanceGuid, loop.InstanceGuid }, back.Params.Input.SelectMany(p => p.Sources).Select(p => p.InstanceGuid));
        Assert.Equal("{0}:a {2}:c", Solve(back).Tree(0));
    }
}
