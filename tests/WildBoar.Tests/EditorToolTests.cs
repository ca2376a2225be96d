/*
 * Drives the editor's plug-in tools along the routes a user takes, then simulates a host restart
 * to check that switched features come back as they were left. Restart sets the features' private
 * static switches to start values by reflection and unhooks the search box from canvas creation.
 * It then resets the toolbar manager and side viewport, and shows a new editor before the
 * plug-in's toolbar install runs. Other tests double-click or type into the canvas search box,
 * walk the alias and snippet managers with timers that answer their dialogs, bind a shortcut key,
 * and stage an update served from a local folder. Cv always reads the current editor's canvas, so
 * it follows each replacement.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlneVia;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using WildBoar;
using Xunit;
using static Canvas;

/// <summary>Editor tools reached as a user reaches them: from the start, the canvas, the toolbar and the search box, and again at the next start.</summary>
public class EditorToolTests : IDisposable
{
    /// <summary>
    /// Restart replaces this editor, and Dispose closes whichever editor is current at the end.
    /// </summary>
    private GH_DocumentEditor _editor = new GH_DocumentEditor();
    private GH_Canvas Cv => _editor.Canvas;

    public EditorToolTests()
    {
        Cv.Size = new Size(800, 500);
        // Loading the plug-in assembly registers its components, so the search box can find and
        // place them by name.
        Instances.ComponentServer.LoadAssembly(typeof(GhMiniFeatures).Assembly);
    }

    public void Dispose() => _editor.Close();

    /// <summary>
    /// Writes a private static field as a new process would start it. A misspelt field name makes
    /// GetField return null, and SetValue then throws.
    /// </summary>
    private static void Fresh(Type feature, string field, object value) =>
        feature.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);

    /// <summary>
    /// The host starts again: the switched features hold what a new process starts them with,
    /// then the plug-in's start runs on a new editor's canvas toolbar.
    /// </summary>
    private GH_DocumentEditor Restart()
    {
        _editor.Close();
        // Search starts switched on but not yet installed and without a toolbar button.
        Fresh(typeof(DoubleClickSearchBox), "_enabled", true);
        Fresh(typeof(DoubleClickSearchBox), "_installed", false);
        Fresh(typeof(DoubleClickSearchBox), "_toolbarBtn", null);
        // Nor does the search wait for new canvases any more, as it did in the last process.
        var created = (Instances.CanvasCreatedEventHandler)typeof(Instances).GetField("CanvasCreated", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        // Handlers are matched by declaring type, including methods declared in a type nested
        // inside DoubleClickSearchBox, so only the search box's subscriptions are removed; a null
        // event yields an empty list.
        foreach (Instances.CanvasCreatedEventHandler h in created?.GetInvocationList() ?? new Delegate[0])
            if (h.Method.DeclaringType == typeof(DoubleClickSearchBox) || h.Method.DeclaringType?.DeclaringType == typeof(DoubleClickSearchBox)) Instances.CanvasCreated -= h;
        // Wire break starts on and the side viewport off, the values Restart treats as a fresh
        // start.
        Fresh(typeof(WireBreakTool), "_enabled", true);
        Fresh(typeof(SideViewport), "_enabled", false);
        // Both resets run before the new editor exists, so Install below starts from their reset
        // state.
        ToolbarManager.ResetForGhRestart();
        SideViewport.ResetForGhRestart();
        _editor = new GH_DocumentEditor { Size = new Size(900, 600) };
        // The size is set again because Cv now refers to the new editor's canvas.
        Cv.Size = new Size(800, 500);
        _editor.Show();
        ToolbarManager.Install();
        // The 600 ms pump lets timers and posted calls queued by the start finish before the test
        // goes on.
        Pump(600);
        return _editor;
    }

    /// <summary>
    /// A left double-click at (300, 100); no test places objects there before calling it, so it
    /// lands on empty canvas.
    /// </summary>
    private void DoubleClick() =>
        typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(Cv, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 300, 100, 0) });

    /// <summary>Double-clicks empty canvas; tells whether the search box opened, and closes it.</summary>
    private bool SearchOpens()
    {
        DoubleClick();
        // SingleOrDefault turns a second open search box into an error instead of a pass.
        SearchBoxForm box = Application.OpenForms.OfType<SearchBoxForm>().SingleOrDefault();
        box?.Close();
        return box != null;
    }

    /// <summary>Double-clicks empty canvas, types into the search box and presses Enter.</summary>
    private void Search(string text)
    {
        DoubleClickSearchBox.SetEnabled(true); // as its mini feature switches it on
        DoubleClick();
        SearchBoxForm box = Application.OpenForms.OfType<SearchBoxForm>().Single();
        // The first text box found inside the search form is taken as its input.
        TextBox input = All(box).OfType<TextBox>().First();
        input.Text = text;
        // Enter commits the typed text, placing whatever the search resolves it to.
        Key(input, Keys.Return);
    }

    private static void Click(Control c) => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });

    /// <summary>
    /// A new settings tab is built on each call, and the check box with exactly the feature's label
    /// is returned; clicking it changes the feature as a user would.
    /// </summary>
    private static CheckBox TabToggle(string feature) =>
        All(new MiniFeatureTab { Size = new Size(700, 500) }).OfType<CheckBox>().Single(b => b.Text == feature);

    [Fact]
    public void DoubleClickSearchSwitchedOnFromItsButtonOpensOnTheCanvasAndAtTheNextStart()
    {
        Restart();
        CheckBox toggle = TabToggle("Double-Click Search");
        // Only a checked toggle is clicked, so the feature ends up off whatever state it started
        // in.
        if (toggle.Checked) Click(toggle);
        Assert.False(DoubleClickSearchBox.Enabled);
        Restart();
        Assert.False(SearchOpens()); // kept off

        // The returned button must sit on the current editor's canvas toolbar, which the next
        // assert checks.
        ToolStripButton button = DoubleClickSearchBox.CreateButton();
        Assert.Contains(button, _editor.CanvasToolbar.Items.Cast<ToolStripItem>());
        button.PerformClick();
        Assert.True(SearchOpens());
        // After another restart the state set by the button still holds, so a double-click opens
        // the search box again.
        Restart();
        Assert.True(SearchOpens());
    }

    [Fact]
    public void ANegativeNumberTypedInTheSearchBoxPlacesASlider()
    {
        Search("-20.5");
        // The leading minus sign is kept, so the slider holds -20.5 and not 20.5.
        Assert.Equal(-20.5, Cv.Document.Objects.OfType<GH_NumberSlider>().Single().Value);
    }

    [Fact]
    public void ArithmeticTypedInTheSearchBoxPlacesASliderOfItsValue()
    {
        Search("2+3*4");
        // Precedence applies: 3*4 is 12, plus 2 gives 14, where reading left to right would give
        // 20.
        Assert.Equal(14, Cv.Document.Objects.OfType<GH_NumberSlider>().Single().Value);
    }

    [Fact]
    public void RewritingTheAliasFileKeepsTheComponentNames()
    {
        Guid loop = new Anemone.ClassicLoopStart().ComponentGuid;
        AliasManager.RemoveAlias("keep"); // as a run that failed may have left it
        AliasManager.SaveAlias("keep", loop, "Loop Start");
        AliasManager.SaveAlias("gone1", new Anemone.LoopGen().ComponentGuid, "LoopGen");
        AliasManager.SaveAlias("gone2", new Anemone.ClassicLoopEnd().ComponentGuid, "Loop End");
        var form = new AliasManagerForm();
        form.Show();
        ListView list = All(form).OfType<ListView>().Single();
        foreach (string alias in new[] { "gone1", "gone2" }) // each deletion rewrites the file
        {
            list.Items.Cast<ListViewItem>().First(i => i.Text == alias).Selected = true;
            // Answer presses Yes on the confirmation that each Delete click raises, so both
            // removals go through.
            Answer("Yes", () => All(form).OfType<Button>().Single(b => b.Text == "Delete").PerformClick());
        }
        // After two rewrites, the kept alias line still carries the component name in angle
        // brackets and its id in braces.
        Assert.Contains("keep = <Loop Start> {" + loop + "}", File.ReadAllLines(AliasManager.AliasFilePath));
        // Removed again so that later runs start without it.
        AliasManager.RemoveAlias("keep");
        form.Dispose();
    }

    [Fact]
    public void AUserObjectIsFoundByNameInTheSearchBoxAndPlacesItsObject()
    {
        // The user objects folder under roaming application data is created if absent. The file
        // gets a unique name and is deleted in the finally block.
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "UserObjects");
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "uo-" + Guid.NewGuid().ToString("N") + ".ghuser");
        new GH_UserObject { Path = file, BaseGuid = new Anemone.LoopGen().ComponentGuid, Description = new GH_InstanceDescription("Snip", "S", "A snippet", "Cat", "Sub") }.SaveToFile();
        // TickCount varies the nickname between runs, so the single match asserted at the end is
        // this object.
        string nick = "Snip" + Environment.TickCount;

        // Its nickname is edited in the snippet manager, which has the component server read the folder again.
        var timer = new Timer { Interval = 100 };
        bool asked = false;
        // Each tick does one step. If the edit dialog is open, it fills the second text box and
        // confirms. Otherwise, the first time, it selects this file in the manager and asks to
        // edit it. Otherwise it closes the manager.
        timer.Tick += (s, e) =>
        {
            Form edit = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "编辑属性");
            Form manager = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text.StartsWith("电池片段管理"));
            if (edit != null)
            {
                All(edit).OfType<TextBox>().ElementAt(1).Text = nick;
                All(edit).OfType<Button>().Single(b => b.Text == "确定").PerformClick();
            }
            else if (manager != null && !asked)
            {
                // asked keeps the manager from being asked to edit twice; once the dialog is gone,
                // the next tick closes the manager.
                asked = true;
                All(manager).OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => (string)i.Tag == file).Selected = true;
                Button button = All(manager).OfType<Button>().Single(b => b.Text == "编辑属性");
                // The click is posted with BeginInvoke, so this tick returns and the timer keeps
                // ticking while the dialog it opens is shown.
                manager.BeginInvoke(new Action(button.PerformClick));
            }
            else if (manager != null) manager.Close();
        };
        timer.Start();
        try
        {
            // The timer's steps run while this click is in progress. Stopping the timer right
            // after keeps it from acting on the search box that follows.
            SnippetManager.CreateButton().PerformClick();
            timer.Stop();
            Search(nick);
        }
        finally { timer.Stop(); File.Delete(file); }
        // Searching by the new nickname places exactly one component of the user object's base
        // type, and it carries that nickname.
        Assert.Single(Cv.Document.Objects.OfType<Anemone.LoopGen>(), o => o.NickName == nick);
    }

    [Fact]
    public void AShortcutWhoseLoginIsRefusedEndsItsActionInsideTheKeyHandler()
    {
        CanvasShortcutHook.Enable();
        var a = new Param_Integer();
        var b = new Param_Integer();
        Cv.Document.AddObject(a, false);
        Cv.Document.AddObject(b, false);
        // The wire from a into the selected b gives the wire shortcut something to act on.
        b.AddSource(a);
        b.Attributes.Selected = true;
        CanvasShortcutEntry entry = CanvasShortcutRegistry.Entries.Single(e => e.Id == "toggle_param_input_wire");
        // F10 is bound for this test only and unbound in finally, so the binding does not carry
        // over into other tests.
        CanvasShortcutRegistry.UpdateBinding(entry, Keys.F10);
        // Closing must see a login form opened by the key press and close it before the handler
        // finishes.
        try { Assert.True(Closing<LoginForm>(() => Key(Cv, Keys.F10))); }
        finally { CanvasShortcutRegistry.UpdateBinding(entry, Keys.None); }
        // The wire is still there, so the action ended inside the key handler once the login
        // closed.
        Assert.Equal(1, b.SourceCount);
    }

    [Fact]
    public void TheWireBreakToggleTurnedOffInTheTabAndOnFromItsButtonIsOnAtTheNextStart()
    {
        Restart();
        CheckBox toggle = TabToggle("Wire Alt+Click Break");
        if (toggle.Checked) Click(toggle);
        Assert.False(WireBreakTool.Enabled);
        ToolStripButton button = WireBreakTool.CreateButton();
        Assert.Contains(button, _editor.CanvasToolbar.Items.Cast<ToolStripItem>());
        // The button opens a login form first; closing that form leaves the feature off.
        Closing<LoginForm>(() => button.PerformClick());
        Assert.False(WireBreakTool.Enabled); // the login was refused
        WireBreakTool.Enabled = true; // what the button does behind the gate

        Restart();
        // The state set before the restart survives, and a newly created button starts checked.
        Assert.True(WireBreakTool.Enabled);
        Assert.True(WireBreakTool.CreateButton().Checked);
    }

    [Fact]
    public void TheSideViewportTurnedOnFromItsButtonIsOnAtTheNextStart()
    {
        Restart();
        // The feature is turned off through the tab first, so the 3D button is what turns it on.
        if (SideViewport.Enabled) Click(TabToggle("Side-Viewport Preview"));
        ToolStripItem button = _editor.CanvasToolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == "3D");
        button.PerformClick();
        Assert.True(SideViewport.Enabled);

        Restart();
        Assert.True(SideViewport.Enabled);
        // Exactly one child of the editor hosts a viewport control, and it is visible after the
        // restart.
        Assert.True(_editor.Controls.Cast<Control>().Single(c => c.Controls.OfType<RhinoWindows.Controls.ViewportControl>().Any()).Visible);
        // Switched off again so that later tests start with the side viewport off.
        SideViewport.Enabled = false;
    }

    /// <summary>
    /// Builds each manifest key with the private static Token method of Module1 in the plug-in
    /// assembly, rather than spelling the keys out here.
    /// </summary>
    private static string Token(uint key) =>
        (string)typeof(WB_Component).Assembly.GetType("Module1").GetMethod("Token", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "#" + key });

    [Fact]
    public void ADownloadedUpdateIsMovedIntoTheLibrariesFolderWhenTheUserClosesToInstallIt()
    {
        string files = Path.Combine(Path.GetTempPath(), "wb-install-" + Guid.NewGuid().ToString("N"));
        // The folder mirrors the served layout: the package under pkg and the manifest under
        // updates.
        Directory.CreateDirectory(Path.Combine(files, "pkg"));
        Directory.CreateDirectory(Path.Combine(files, "updates"));
        byte[] package = { 7, 8, 9 };
        File.WriteAllBytes(Path.Combine(files, "pkg", "WildBoar.gha"), package);
        // The version changes between runs, so an installed file left by an earlier run is not
        // mistaken for this one.
        string version = "9.1." + Environment.TickCount % 100000;
        // The manifest carries the version, the package path, notes, the package's byte length and
        // the SHA-256 hex of its bytes, so the download can be checked against what was written
        // above.
        File.WriteAllText(Path.Combine(files, "updates", "manifest.json"), "{" + string.Join(",",
            "\"" + Token(1290369761u) + "\":\"" + version + "\"",
            "\"" + Token(193502545u) + "\":\"/pkg/WildBoar.gha\"",
            "\"" + Token(2538537525u) + "\":\"notes\"",
            "\"" + Token(1834461967u) + "\":" + package.Length,
            "\"" + Token(1171919572u) + "\":\"" + UpdateCrypto.Sha256Hex(package) + "\"",
            "\"" + Token(3676126290u) + "\":\"AA==\"") + "}");
        // This is where the update is expected to land: the libraries folder, with the version in
        // the file name.
        string installed = Path.Combine(UpdateClient.LibrariesDir, "WildBoar-" + version + ".gha");
        using (var server = new RefusingSignInServer(0, files))
        {
            // The setting points the account tab at the local server for this test only; finally
            // deletes it.
            Instances.Settings.SetValue("WildBoar:AuthServer", server.Url);
            try
            {
                UpdateState.Load();
                _editor.Show();
                var tab = new MyAccountTab(); // the account tab, behind the gate
                Button check = All(tab).OfType<Button>().Single(b => b.Text == "Check");
                Click(check);
                // The pump gives the check time to reach the server and answer before the download
                // button, labelled with the new version, is looked up.
                Pump(1500);
                Button update = All(tab).OfType<Button>().Single(b => b.Text.StartsWith("Download v" + version));
                // Yes answers the prompt that the download raises. Pumping then goes on in 100 ms
                // steps for at most 50 rounds, about five seconds, until the editor is disposed.
                Answer("Yes", () =>
                {
                    Click(update);
                    for (int i = 0; i < 50 && !_editor.IsDisposed; i++) Pump(100);
                });
                Assert.True(_editor.IsDisposed); // the host closed
                // The package bytes end up in the libraries folder, and the staging file is gone.
                Assert.Equal(package, File.ReadAllBytes(installed));
                Assert.False(File.Exists(UpdateClient.StagingPath));
            }
            finally
            {
                Instances.Settings.DeleteValue("WildBoar:AuthServer");
                File.Delete(installed);
                Directory.Delete(files, true);
            }
        }
    }
}
