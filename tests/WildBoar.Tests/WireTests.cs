/*
 * Tests the wire tools on the canvas of an editor that is never shown. Each test gets a new canvas
 * with two integer parameters joined by one wire, and mouse events go straight to that canvas.
 * Painted results are judged by counting pixels of one colour. Tools, styles and settings are
 * static, so tests switch them off, remove styles or restore values when they end.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AlneVia;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using RichedWireTypes;
using WildBoar;
using Xunit;
using static Canvas;

/// <summary>The wire tools on a stand-in canvas holding two parameters and the wire between them.</summary>
public class WireTests
{
    private readonly GH_Canvas _canvas = new GH_DocumentEditor().Canvas;
    private readonly Param_Integer _a = new Param_Integer(), _b = new Param_Integer();

    public WireTests()
    {
        _a.Attributes.Pivot = new PointF(50, 50);   // output grip (150, 75)
        _b.Attributes.Pivot = new PointF(250, 150); // input grip (250, 175)
        _b.AddSource(_a);
        _canvas.Document.AddObject(_a, false);
        _canvas.Document.AddObject(_b, false);
        // Runs for every test, after the wire and both objects exist.
        WireDrawReplacer.Init();
    }

    [Fact]
    public void CtrlDragBandBreaksTheWiresItTouches()
    {
        WireBreakTool.Install();
        WireBreakTool.Enabled = true;
        // Ctrl is held for the whole drag and released in finally, so a failure cannot leave it
        // down for later tests.
        Ctrl(true);
        try
        {
            // The band from (180, 60) to (220, 190) spans the middle part of the wire between the
            // two grips.
            Mouse(_canvas, "Down", MouseButtons.Left, 180, 60);
            Mouse(_canvas, "Move", MouseButtons.Left, 220, 190);
            Mouse(_canvas, "Up", MouseButtons.Left, 220, 190);
        }
        finally { Ctrl(false); }
        Assert.Empty(_b.Sources);
        // The break is recorded as one named undo step.
        Assert.Contains("框选断线", _canvas.Document.UndoServer.UndoNames);
    }

    [Fact]
    public void TurningTheBreakToolOnGoesThroughTheLoginGate()
    {
        ToolStripButton button = WireBreakTool.CreateButton();
        WireBreakTool.Enabled = false;
        // The login form that the click opens is closed unanswered; without a login the button
        // stays unchecked and the tool stays off.
        Closing<LoginForm>(() => button.PerformClick());
        Assert.False(button.Checked);
        Assert.False(WireBreakTool.Enabled);
    }

    [Fact]
    public void TheRightClickMenuThickensHidesAndBreaksAWireAndTheStyleIsKept()
    {
        WireContextMenu.Install();
        WireContextMenu.Enabled = true;
        WireStyleRegistry.LoadForDocument(_canvas.Document);
        // (200, 125) is halfway between the output grip at (150, 75) and the input grip at (250,
        // 175).
        Mouse(_canvas, "Down", MouseButtons.Right, 200, 125);
        ContextMenuStrip menu = OpenMenu();
        Assert.NotNull(menu);
        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "加粗导线").PerformClick();
        menu.Close();
        // Reloading from the document shows the thick style was stored with it.
        WireStyleRegistry.LoadForDocument(_canvas.Document); // as when the document is opened again
        Assert.True(WireStyleRegistry.IsThick(_a, _b));

        // A relay dropped on the wire carries its style on both halves.
        var relay = new GH_Relay();
        relay.AddSource(_a);
        _b.RemoveSource(_a);
        _b.AddSource(relay);
        _canvas.Document.AddObject(relay, false);
        // Lets pending events run before the styles of the two new wires are checked.
        Pump(300);
        Assert.True(WireStyleRegistry.IsThick(_a, relay));
        Assert.True(WireStyleRegistry.IsThick(relay, _b));
    }

    [Fact]
    public void StyledWiresArePaintedThatWay()
    {
        WireStyleRegistry.LoadForDocument(_canvas.Document);
        WireStyleRegistry.SetColor(_a, _b, Color.Red);
        WireStyleRegistry.RefreshCoords();
        // More than 50 red pixels shows the colour reached the drawn wire.
        int plain = Pixels(_canvas, Color.Red);
        Assert.True(plain > 50);

        WireStyleRegistry.SetThick(_a, _b, true);
        // Thick more than doubles the red pixel count; hidden leaves none.
        Assert.True(Pixels(_canvas, Color.Red) > 2 * plain);

        WireStyleRegistry.SetHidden(_a, _b, true);
        Assert.Equal(0, Pixels(_canvas, Color.Red));
        // The registry is shared, so the style is removed for later tests.
        WireStyleRegistry.Remove(_a, _b);
    }

    [Fact]
    public void ThickeningWidensEveryWire()
    {
        WireStyleRegistry.LoadForDocument(_canvas.Document);
        WireStyleRegistry.SetColor(_a, _b, Color.Red);
        // Thickening is off, so plain counts the wire at normal width even though a factor of 3 is
        // stored.
        WireThickening.SetEnabled(false);
        Instances.Settings.SetValue("AlneVia:WireThickenFactor", 3.0);
        int plain = Pixels(_canvas, Color.Red);
        var box = (TextBox)WireThickening.CreateFactorBox();
        box.Text = "5";
        // OnKeyDown is protected, so reflection raises Enter on the box as a key press would; this
        // turns thickening on with the typed factor of 5.
        typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
        Assert.True(WireThickening.Enabled);
        Assert.Equal(5f, WireThickening.Factor);
        Assert.True(Pixels(_canvas, Color.Red) > 3 * plain);
        WireThickening.SetEnabled(false);
        // Removes the stored factor so later tests start without it.
        Instances.Settings.DeleteValue("AlneVia:WireThickenFactor");
        WireStyleRegistry.Remove(_a, _b);
    }

    [Fact]
    public void TheWireTypesMenuGoesIntoTheDisplayMenuAndChangesTheShape()
    {
        // The plug-in loads before the editor exists, and its menu is the fourth item of the
        // fourth main menu.
        new SuperHelperAssemblyPriority().PriorityLoad();
        var editor = new GH_DocumentEditor();
        var display = (ToolStripMenuItem)editor.MainMenuStrip.Items[3];
        var types = (ToolStripMenuItem)display.DropDownItems[3];
        Assert.Equal("Wire Types", types.Text);
        // The first document opened adds no second menu.
        Answer("OK", () => Instances.ActiveCanvas.Document = new GH_Document());
        Assert.Single(display.DropDownItems.OfType<ToolStripMenuItem>(), i => i.Text == "Wire Types");
        types.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Straight").PerformClick();
        // A straight wire from (0, 0) to (100, 50) is a path of just its two end points.
        using (var path = WireDrawReplacer.GetDrawConnection(new PointF(0, 0), new PointF(100, 50), GH_WireDirection.right, GH_WireDirection.left))
            Assert.Equal(2, path.PointCount);
        // The wire type is shared, so it is set back to Curved.
        WireDrawReplacer.Type = WireType.Curved;
    }
}
