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

    /// <summary>Presses a button of one of those texts on every dialog that opens while the action runs; a file dialog gets the path first.</summary>
    private static void Press(string buttons, Action action, string path = null)
    {
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (path != null && f.GetType().Name == "DialogForm") All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                All(f).OfType<Button>().FirstOrDefault(b => buttons.Split('|').Contains(b.Text.Replace("&", "")))?.PerformClick();
            }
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
        buffer.Attributes.Pivot = new System.Drawing.PointF(320, 120);
        gen.Attributes.Pivot = new System.Drawing.PointF(450, 120);
        buffer.Params.Input[0].AddSource(data);
        gen.Params.Input[0].AddSource(loop);
        gen.Params.Input[1].AddSource(buffer.Params.Output[0]);
        sink.AddSource(gen.Params.Output[0]);
        buffer.Attributes.Selected = gen.Attributes.Selected = true;
        return (data, loop, sink);
    }

    /// <summary>Drops the files on the canvas at the control point.</summary>
    private void Drop(int x, int y, params string[] files)
    {
        var data = new DataObject(DataFormats.FileDrop, files);
        System.Drawing.Point at = _editor.Canvas.PointToScreen(new System.Drawing.Point(x, y));
        typeof(Control).GetMethod("OnDragDrop", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(_editor.Canvas, new object[] { new DragEventArgs(data, 0, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.Copy) });
    }

    /// <summary>The pack's bytes in a new file of that extension.</summary>
    private static string File(byte[] bytes, string extension)
    {
        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pack-" + Guid.NewGuid().ToString("N").Substring(0, 8) + extension);
        System.IO.File.WriteAllBytes(path, bytes);
        return path;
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
        System.Drawing.RectangleF was = Bounds(Doc.SelectedObjects());
        UnlockableComponent pack = ClusterFactory.CreateCluster(Doc, compute, edit);
        pack.RunUnlockStateMachine();
        System.Drawing.RectangleF stands = Bounds(new[] { pack }); // centred where the selection was
        Assert.Equal(was.X + was.Width / 2, stands.X + stands.Width / 2, 1);
        Assert.Equal(was.Y + was.Height / 2, stands.Y + stands.Height / 2, 1);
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
        Assert.Equal(pack.Attributes.Pivot, back.Attributes.Pivot);
        Assert.Equal(new[] { data.InstanceGuid, loop.InstanceGuid }, back.Params.Input.SelectMany(p => p.Sources).Select(p => p.InstanceGuid));
        Assert.Equal("{0}:a {2}:c", Solve(back).Tree(0));
    }

    /// <summary>The union of the objects' laid-out boxes.</summary>
    private static System.Drawing.RectangleF Bounds(System.Collections.Generic.IEnumerable<IGH_DocumentObject> objects) =>
        objects.Select(o => { o.Attributes.PerformLayout(); return o.Attributes.Bounds; }).Aggregate(System.Drawing.RectangleF.Union);

    /// <summary>Mouse messages at a canvas point, as the window system hands them to the canvas's window.</summary>
    private void Send(int x, int y, params int[] messages)
    {
        Type xplat = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
        Type msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
        var send = xplat.GetMethod("SendMessage", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
        foreach (int m in messages)
            send.Invoke(null, new object[] { _editor.Canvas.Handle, Enum.ToObject(msg, m), (IntPtr)(m == 0x0201 || m == 0x0203 ? 1 : 0), (IntPtr)((y << 16) | x) }); // a left press holds the left button
    }

    private void RightClick(int x, int y) => Send(x, y, 0x0204, 0x0205);

    [Fact]
    public void TheCanvasMenuHasThePackItemAndTheAliasItemSetsAnAlias()
    {
        var gen = new TimeBuffer();
        Doc.AddObject(gen, false);
        gen.Attributes.Pivot = new System.Drawing.PointF(300, 300);
        gen.Attributes.Selected = true;
        RightClick(20, 20);
        ContextMenuStrip menu = OpenMenu();
        Assert.NotNull(menu);
        var texts = menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList();
        int cluster = texts.IndexOf("Cluster");
        Assert.Equal("打包成WB电池包…", texts[cluster + 1]);
        Assert.True(menu.Items[cluster + 1].Enabled);
        Assert.Equal("组件重命名", texts[cluster + 2]);
        Assert.Equal(SnippetManager.CreateCanvasMenuItem(Doc).Text, texts[cluster + 3]);

        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            EntryDialog dialog = Application.OpenForms.OfType<EntryDialog>().FirstOrDefault();
            if (dialog == null) return;
            All(dialog).OfType<TextBox>().Single().Text = "lgpack";
            All(dialog).OfType<Button>().Single(b => b.DialogResult == DialogResult.OK).PerformClick();
        };
        timer.Start();
        try { menu.Items[cluster + 2].PerformClick(); } finally { timer.Stop(); }
        Assert.True(Closing<LoginForm>(() => menu.Items[cluster + 1].PerformClick())); // packing asks for the login here too
        menu.Close();
        Assert.Equal("lgpack", Instances.ComponentServer.GetAlias(gen.ComponentGuid));
        Assert.Equal(gen.ComponentGuid, AliasManager.ResolveAliasGuid("lgpack"));
        AliasManager.RemoveAlias("lgpack");

        // Every component has an id of its own, so the advanced partition can be renamed too.
        gen.Attributes.Selected = false;
        var partition = new PartitionListAdvComponent();
        Doc.AddObject(partition, false);
        partition.Attributes.Pivot = gen.Attributes.Pivot;
        partition.Attributes.Selected = true;
        RightClick(20, 20);
        menu = OpenMenu();
        Assert.True(menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "组件重命名").Enabled);
        menu.Close();
    }

    [Fact]
    public void PackingWithAPasswordAndOpeningAnEncryptedPackEndInTheMissingLibrarysRefusal()
    {
        Wired();
        // The selection is packed as the code does, then the encryption is refused: no pack bytes.
        Assert.Null(ClusterFactory.CreateCluster(Doc, "secret", null));
        UnlockableComponent pack = Doc.Objects.OfType<UnlockableComponent>().Single();
        Assert.Null(pack.Data);
        Assert.Equal(PackUnlocker.UnlockResult.Corrupt, pack.ApplyLicenseKey("secret"));

        // A pack marked encrypted is not opened when dropped, nor with a password.
        byte[] bytes = PackUnlocker.BuildPack(new byte[] { 1, 2, 3 }, null, null);
        bytes[4] = 1;
        Press("OK", () => Drop(50, 50, File(bytes, ".wbpack")));
        Assert.Single(Doc.Objects.OfType<UnlockableComponent>());
        var locked = new UnlockableComponent();
        Assert.False(locked.TryLoadPack(bytes));
        Assert.Equal(PackUnlocker.UnlockResult.Corrupt, locked.ApplyLicenseKey("secret"));
        Assert.False(locked.HasData);
    }

    [Fact]
    public void APlainPackFileIsImportedFromTheMenuAndDroppedOnTheCanvasAndSolves()
    {
        var (data, loop, sink) = Wired();
        byte[] bytes = ClusterFactory.CreateCluster(Doc, null, null).Data;
        Doc.DeselectAll();

        // Imported: placed at the centre of what the canvas shows, opened (a plain pack takes an empty password) and solving.
        _editor.Canvas.Viewport.MidPoint = new System.Drawing.PointF(500, 400);
        ToolStripMenuItem extensions = (ToolStripMenuItem)_editor.MainMenuStrip.Items["extensionsToolStripMenuItem"];
        Press("Open|确定|OK", () => extensions.DropDownItems[1].PerformClick(), File(bytes, ".gh"));
        UnlockableComponent imported = Doc.Objects.OfType<UnlockableComponent>().Last();
        Assert.True(imported.HasData);
        Assert.True(imported.Attributes.Selected);
        Assert.Equal(new System.Drawing.PointF(500, 400), imported.Attributes.Pivot);

        // Dropped: one component each, at the drop point.
        string file = File(bytes, ".wbpack");
        Press("确定|OK", () => Drop(60, 40, file, file));
        var dropped = Doc.Objects.OfType<UnlockableComponent>().Skip(2).ToList();
        Assert.Equal(2, dropped.Count);
        Assert.Equal(_editor.Canvas.Viewport.UnprojectPoint(new System.Drawing.PointF(60, 40)), dropped[0].Attributes.Pivot);
        Assert.Equal(System.IO.Path.GetFileNameWithoutExtension(file), dropped[0].NickName);

        // Other drops go on to the handlers the canvas had before the plug-in took its drop over.
        int host = 0;
        WbPackDragDropTakeover.Detach(_editor.Canvas);
        _editor.Canvas.DragDrop += (s, e) => host++;
        WbPackDragDropTakeover.Attach(_editor.Canvas);
        Drop(10, 10, File(bytes, ".txt"));
        Assert.Equal(1, host);
        Assert.Equal(4, Doc.Objects.OfType<UnlockableComponent>().Count());

        foreach (UnlockableComponent c in new[] { imported, dropped[1] })
        {
            c.Params.Input[0].AddSource(data);
            c.Params.Input[1].AddSource(loop);
            Assert.Equal("{0}:a {2}:c", Solve(c).Tree(0));
        }
    }

    /// <summary>Where the object's middle shows on the canvas control.</summary>
    private System.Drawing.Point At(IGH_DocumentObject obj)
    {
        obj.Attributes.PerformLayout();
        System.Drawing.RectangleF b = obj.Attributes.Bounds;
        return System.Drawing.Point.Round(_editor.Canvas.Viewport.ProjectPoint(new System.Drawing.PointF(b.X + b.Width / 2, b.Y + b.Height / 2)));
    }

    [Fact]
    public void ADoubleClickOpensAPlainPackForEditingAndTheChangesFlowBack()
    {
        var (data, loop, sink) = Wired();
        GH_Document outer = Doc;
        UnlockableComponent pack = ClusterFactory.CreateCluster(outer, null, null);
        Assert.Equal("{0}:a {2}:c", Solve(pack).Tree(0));

        System.Drawing.Point at = At(pack);
        Mouse(_editor.Canvas, "Down", MouseButtons.Left, at.X, at.Y); // a press still starts the host's drag
        Assert.IsType<Grasshopper.GUI.Canvas.Interaction.GH_DragInteraction>(_editor.Canvas.ActiveInteraction);
        Mouse(_editor.Canvas, "Up", MouseButtons.Left, at.X, at.Y);
        // A double click (press, release, second press, release) with the snapping hooked, as the host example starts it: each press starts a snapping drag.
        norneVik.Rhino.SnappingGecko.SnappingGeckoMain.ToggleSnappingGecko(true);
        Send(at.X, at.Y, 0x0201, 0x0202, 0x0203, 0x0202);
        norneVik.Rhino.SnappingGecko.SnappingGeckoMain.ToggleSnappingGecko(false);
        GH_Document inner = Doc;
        Assert.NotSame(outer, inner);
        Assert.Same(pack, inner.Owner);
        LoopGen gen = inner.Objects.OfType<LoopGen>().Single();
        // Each object stands where it stood, the hooks beside their parameters, and the view shows them all.
        Assert.Equal(new System.Drawing.PointF(320, 120), inner.Objects.OfType<TimeBuffer>().Single().Attributes.Pivot);
        Assert.Equal(new System.Drawing.PointF(450, 120), gen.Attributes.Pivot);
        Assert.Equal(5, inner.Objects.Select(o => o.Attributes.Pivot).Distinct().Count());
        Assert.True(_editor.Canvas.Viewport.VisibleRegion.Contains(Bounds(inner.Objects)));
        Assert.Equal(3, gen.Params.Input[1].VolatileData.DataCount); // the outer inputs reach the open copy

        // The wire into the generator is taken off; the host tells the owner the document changed.
        int records = outer.UndoServer.UndoCount;
        gen.Params.Input[1].RemoveAllSources();
        inner.Modified();
        Assert.Equal(records + 1, outer.UndoServer.UndoCount);
        Assert.Equal("", Solve(pack).Tree(0));
        _editor.Canvas.Document = outer;
    }

    [Fact]
    public void ThePacksOwnMenuPutsItsObjectsBackOnTheCanvasWired()
    {
        var (data, loop, sink) = Wired();
        UnlockableComponent pack = ClusterFactory.CreateCluster(Doc, null, null);
        float left = pack.Attributes.Bounds.Left;
        System.Drawing.Point at = At(pack);
        RightClick(at.X, at.Y);
        ContextMenuStrip menu = OpenMenu();
        Assert.Equal("打包成WB电池包…", menu.Items[menu.Items.Count - 1].Text);
        menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "解包到画布").PerformClick();
        menu.Close();

        Assert.Empty(Doc.Objects.OfType<UnlockableComponent>());
        Assert.Equal(left, Doc.Objects.OfType<TimeBuffer>().Single().Attributes.Bounds.Left); // from the pack's left edge
        Doc.NewSolution(true); // as the host's recompute
        Assert.Equal("{0}:a {2}:c", string.Join(" ", sink.VolatileData.Paths.Select(p => p + ":" + string.Join(",", sink.VolatileData.get_Branch(p).Cast<object>()))));
    }
}
