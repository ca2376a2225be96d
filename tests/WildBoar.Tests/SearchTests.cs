/*
 * Drives the plug-in's search features through a real document editor and its canvas, then checks
 * the document and the host's alias table. The tests cover the double-click search box, the
 * command-line popup, alias storage, the alias entry dialog, the snippet manager and zoom to
 * selected. Buttons that open modal dialogs block until those dialogs close. So the tests start a
 * WinForms timer that finds the open dialogs, fills them in, clicks them or closes them, and
 * records what it saw for the asserts. Aliases and options live in shared static state, so each
 * test removes what it adds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using WildBoar;
using Xunit;
using static Canvas;

/// <summary>Search, the command-line popup, aliases, snippets and zoom to selected on a stand-in editor.</summary>
public class SearchTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh editor and an empty
    /// document.
    /// </summary>
    private readonly GH_DocumentEditor _editor = new GH_DocumentEditor();
    private GH_Canvas Cv => _editor.Canvas;

    public SearchTests()
    {
        // At 800 by 500, the x of 300 and the y values 100 to 400 used by the first test's four
        // searches all fall inside the canvas.
        Cv.Size = new Size(800, 500);
        // Loads the plug-in's components into the host so that search can find and place them.
        Instances.ComponentServer.LoadAssembly(typeof(GhMiniFeatures).Assembly);
    }

    /// <summary>Double-clicks empty canvas, types into the search box that opens and presses Enter.</summary>
    private int _clickY = 0;

    private void Search(string text)
    {
        // The first call clicks at y 100, the next at 200, and so on, so each search opens on
        // empty canvas.
        _clickY += 100; // each search on fresh canvas, below what the last one placed
        DoubleClickSearchBox.SetEnabled(true); // as its mini feature switches it on
        // OnMouseDoubleClick is protected, so it is called through reflection with a left button,
        // a click count of two and the point (300, _clickY).
        typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(Cv, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 300, _clickY, 0) });
        // Single throws unless exactly one search box is open.
        SearchBoxForm box = Application.OpenForms.OfType<SearchBoxForm>().Single();
        TextBox input = All(box).OfType<TextBox>().First();
        input.Text = text;
        Key(input, Keys.Return);
    }

    [Fact]
    public void DoubleClickSearchPlacesWhatIsTypedAtTheClick()
    {
        Search("5");
        var slider = Cv.Document.Objects.OfType<GH_NumberSlider>().Single();
        Assert.Equal(5, slider.Value);
        // The pivot is the click point, because this is the first Search call on this instance's
        // editor.
        Assert.Equal(new PointF(300, 100), slider.Attributes.Pivot);

        Search("1,2,3");
        // Three comma-separated numbers make a point parameter whose first persistent item is that
        // point.
        Assert.Equal(new Rhino.Geometry.Point3d(1, 2, 3), ((Grasshopper.Kernel.Types.GH_Point)Cv.Document.Objects.OfType<Param_Point>().Single().PersistentData.get_FirstItem(true)).Value);
        // A leading quote makes a panel holding the text after it.
        Search("\"hello");
        Assert.Equal("hello", Cv.Document.Objects.OfType<GH_Panel>().Single().UserText);
        Search("Loop Generator");
        Assert.Single(Cv.Document.Objects.OfType<Anemone.LoopGen>());
    }

    [Fact]
    public void TheCommandLineToggleAsksForTheLoginAndThePopupPlacesAnAliasedComponent()
    {
        ToolStripButton toggle = ToolbarController.CreateToolbarButton();
        // With the switch off and the login closed unanswered, the click must leave the command
        // line off.
        ToolbarController.CommandLineEnabled = false;
        Closing<AlneVia.LoginForm>(() => toggle.PerformClick());
        Assert.False(ToolbarController.CommandLineEnabled);

        // Behind the gate: the strip shows, an alias and Enter start placing its component.
        AliasManager.SaveAlias("lgen", typeof(Anemone.LoopGen).GetConstructor(Type.EmptyTypes).Invoke(null) is Anemone.LoopGen g ? g.ComponentGuid : Guid.Empty, "LoopGen");
        ToolbarController.AttachToCanvas();
        SearchPopup popup = Application.OpenForms.OfType<SearchPopup>().Single();
        TextBox input = All(popup).OfType<TextBox>().First();
        input.Text = "lgen";
        Key(input, Keys.Return);
        // Enter does not drop the component at once; it starts a drag, and the mouse-up below
        // places it.
        Assert.IsType<GH_DumpInteraction>(Cv.ActiveInteraction);
        Mouse(Cv, "Up", MouseButtons.Left, 120, 80);
        Assert.Single(Cv.Document.Objects.OfType<Anemone.LoopGen>());
        // The popup's list keeps an entry ending in the alias just used.
        Assert.Contains(All(popup).OfType<ListBox>().First().Items.Cast<object>(), i => i.ToString().EndsWith("lgen"));
        // Hiding the window and removing the alias keep this shared state out of later tests.
        ToolbarController.HideCommandWindow();
        AliasManager.RemoveAlias("lgen");
    }

    [Fact]
    public void AliasesAreKeptRestoredExportedAndImported()
    {
        Guid loop = new Anemone.ClassicLoopStart().ComponentGuid;
        AliasManager.SaveAlias("cls", loop, "Loop Start");
        Guid speedy = new Anemone.LoopStart().ComponentGuid; // its nickname is "Loop Start" too
        AliasManager.SaveAlias("sls", speedy, "Loop Start");
        // Clearing both host aliases means only RestoreAliases can bring them back. Both
        // components share one nickname, so the restore must match them by Guid.
        Instances.ComponentServer.SetAlias("", loop);
        Instances.ComponentServer.SetAlias("", speedy);
        AliasManager.RestoreAliases(); // as at load
        Assert.Equal("cls", Instances.ComponentServer.GetAlias(loop));
        Assert.Equal("sls", Instances.ComponentServer.GetAlias(speedy));
        AliasManager.RemoveAlias("sls");

        // A Guid in the name keeps each run's export file apart.
        string file = Path.Combine(Path.GetTempPath(), "aliases-" + Guid.NewGuid() + ".cfg");
        AliasManager.ExportAliases(file);
        AliasManager.RemoveAlias("cls");
        Assert.Null(AliasManager.ResolveAliasGuid("cls"));
        AliasManager.SaveAlias("cls", new Anemone.LoopGen().ComponentGuid, "LoopGen"); // the import gives it back to the loop start
        var form = new AliasManagerForm();
        string said = null;
        // Every 150 ms, a message box has its text recorded and is closed. Otherwise an open file
        // dialog is given the export path and its Open button is clicked.
        var timer = new Timer { Interval = 150 };
        timer.Tick += (s, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName.Contains("CommonDialog"));
            Form message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
            if (message != null) { said = string.Join(" ", All(message).Select(c => c.Text)); message.Close(); }
            else if (dialog != null)
            {
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            }
        };
        timer.Start();
        form.Show();
        // The Import click blocks while its dialogs are modal, and the timer ticks run inside
        // their message loops. The finally block stops the timer even if the click throws.
        try { All(form).OfType<Button>().Single(b => b.Text == "Import").PerformClick(); }
        finally { timer.Stop(); }
        Assert.NotNull(said); // the import's count was shown
        // The import gave cls back to the loop start's Guid, replacing the LoopGen binding made
        // just before it.
        Assert.Equal(loop, AliasManager.ResolveAliasGuid("cls"));
        Assert.Contains(All(form).OfType<ListView>().Single().Items.Cast<ListViewItem>(), i => i.Text == "cls");
        AliasManager.RemoveAlias("cls");
        File.Delete(file);
        form.Dispose();
    }

    [Fact]
    public void TheEntryDialogWarnsOfAnAliasAnotherComponentHas()
    {
        Guid loop = new Anemone.ClassicLoopStart().ComponentGuid;
        AliasManager.SaveAlias("taken", loop, "Loop Start");
        var dialog = new EntryDialog(new Anemone.LoopGen().ComponentGuid, "LoopGen");
        TextBox box = All(dialog).OfType<TextBox>().Single();
        box.Text = "taken";
        // OK stays disabled while the typed alias belongs to another component.
        Assert.False(All(dialog).OfType<Button>().Single(b => b.DialogResult == DialogResult.OK).Enabled);
        box.Text = "free";
        Assert.True(All(dialog).OfType<Button>().Single(b => b.DialogResult == DialogResult.OK).Enabled);
        AliasManager.RemoveAlias("taken");
    }

    [Fact]
    public void TheSnippetFormListsUserObjectsAndEditsThem()
    {
        // The test user object is written to the roaming Grasshopper UserObjects folder, which the
        // snippet manager lists.
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "UserObjects");
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "test-" + Guid.NewGuid().ToString("N") + ".ghuser");
        new GH_UserObject { Path = file, Description = new GH_InstanceDescription("Snip", "S", "A snippet", "Cat", "Sub") }.SaveToFile();
        string renamed = Path.Combine(folder, "renamed-" + Guid.NewGuid().ToString("N"));
        int listed = 0;
        Exception failure = null;
        // A 100 ms timer drives the modal windows. A message box is turned into a failure. The
        // edit form gets a new file name and nickname and is confirmed. The manager, on its first
        // sight, has the test row selected and edited. Once listed is set, the manager is closed
        // so the blocking click returns.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
          try
          {
            Form message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
            if (message != null) { failure = new Exception(message.Text + ": " + string.Join(" ", All(message).Select(c => c.Text))); message.Close(); return; }
            Form edit = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "编辑属性");
            Form manager = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text.StartsWith("电池片段管理"));
            if (edit != null)
            {
                List<TextBox> boxes = All(edit).OfType<TextBox>().ToList();
                boxes[0].Text = Path.GetFileName(renamed);
                boxes[1].Text = "New";
                All(edit).OfType<Button>().Single(b => b.Text == "确定").PerformClick();
            }
            else if (manager != null && listed == 0)
            {
                ListView list = All(manager).OfType<ListView>().Single();
                // Rows carry their file path in Tag, so the test row is found by the path it was
                // saved to.
                ListViewItem item = list.Items.Cast<ListViewItem>().Single(i => (string)i.Tag == file);
                listed = list.Items.Count;
                item.Selected = true;
                // As a double-click on the row does; posted, so this tick ends before the dialog opens.
                MethodInfo editSelected = manager.GetType().GetMethod("EditSelected", BindingFlags.Instance | BindingFlags.NonPublic);
                manager.BeginInvoke(new Action(() => editSelected.Invoke(manager, null)));
            }
            else if (manager != null) manager.Close();
          }
          catch (Exception ex) { failure = ex; foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) if (f.Modal) f.Close(); }
        };
        timer.Start();
        try { SnippetManager.CreateButton().PerformClick(); }
        finally { timer.Stop(); }
        // A captured exception or a message box text fails the test here, not inside the timer.
        Assert.Null(failure);
        Assert.True(listed > 0);
        // The edit form was given a name with no extension, and the file is read back with
        // ".ghuser" added.
        var read = new GH_UserObject { Path = renamed + ".ghuser" };
        Assert.True(read.ReadFromFile());
        Assert.Equal("New", read.Description.NickName);
        File.Delete(renamed + ".ghuser");
    }

    /// <summary>A component with something to preview.</summary>
    public class Boxed : GH_Component
    {
        public Boxed() : base("Boxed", "Boxed", "", "Test", "Test") { }
        public override Guid ComponentGuid => new Guid("b5f1e2c3-4d5e-4f60-8a7b-9c0d1e2f3a4b");
        protected override void RegisterInputParams(GH_InputParamManager p) { }
        protected override void RegisterOutputParams(GH_OutputParamManager p) { }
        protected override void SolveInstance(IGH_DataAccess DA) { }
        /// <summary>
        /// The preview box spans 0 to 10 in x, 0 to 5 in y and 0 to 2 in z.
        /// </summary>
        public override Rhino.Geometry.BoundingBox ClippingBox => new Rhino.Geometry.BoundingBox(new Rhino.Geometry.Point3d(0, 0, 0), new Rhino.Geometry.Point3d(10, 5, 2));
    }

    [Fact]
    public void ZoomToSelectedZoomsTheViewToTheSelection()
    {
        var boxed = new Boxed();
        Cv.Document.AddObject(boxed, false);
        boxed.Attributes.Selected = true;
        ToolStripButton button = ZoomSelectedBtn.CreateButton();
        Assert.True(button.Enabled);
        button.PerformClick();
        // A max x of 10 is the selected component's box edge, so the viewport was fitted to the
        // selection.
        Assert.Equal(10, Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Extents.Max.X);
    }
}
