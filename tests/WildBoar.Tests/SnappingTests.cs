/*
 * Drives the snapping plug-in through a real document editor. Each test loads the plug-in, opens
 * an editor, places objects at fixed canvas points and sends mouse events to the canvas, then
 * checks pivots, bounds, menu state or the pixel count of a guide colour. SnapSettings.Instance is
 * shared and saved, so both the constructor and Dispose reset it, and a test that needs a
 * non-default start sets it before Open. The last two tests work on SnapSettings and SnapList
 * directly, with no editor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using norneVik.Rhino.SnappingGecko;
using norneVik.Rhino.SnappingGecko.Settings;
using Xunit;
using static Canvas;

/// <summary>Snapping on a stand-in editor started as the host starts the plug-in.</summary>
public class SnappingTests : IDisposable
{
    /// <summary>
    /// Null until Open runs; Dispose allows for tests that never open an editor.
    /// </summary>
    private GH_DocumentEditor _editor;
    /// <summary>
    /// Only usable after Open, since it reads through the editor.
    /// </summary>
    private GH_Canvas Cv => _editor.Canvas;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from the defaults whatever
    /// an earlier test saved.
    /// </summary>
    public SnappingTests() { SnapSettings.Instance.ResetSettings(); }

    /// <summary>Starts the plug-in's snapping as the host does and opens the editor.</summary>
    private void Open()
    {
        // The plug-in loads before the editor is built, in the order the host uses, and Menu looks
        // for the plug-in's item in this editor's main menu.
        new SnappingGeckoMain().PriorityLoad();
        _editor = new GH_DocumentEditor();
        _editor.Show();
    }

    public void Dispose()
    {
        // Settings are reset after closing because a fresh SnapSettings reads saved values, so a
        // change saved during this test would otherwise reach the next one.
        _editor?.Close();
        SnapSettings.Instance.ResetSettings();
    }

    /// <summary>
    /// Looked up by the key "sgMenu"; if that key is absent the lookup yields null and the first
    /// use of Menu throws.
    /// </summary>
    private ToolStripMenuItem Menu => (ToolStripMenuItem)_editor.MainMenuStrip.Items["sgMenu"];

    /// <summary>
    /// Single throws both on no match and on two items with the same text, so a mistyped or doubled
    /// label fails the test.
    /// </summary>
    private ToolStripMenuItem Item(string text) => Menu.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == text);

    /// <summary>
    /// The tests then aim the mouse a little inside this pivot to grab the object.
    /// </summary>
    private T Place<T>(T obj, float x, float y) where T : Grasshopper.Kernel.IGH_DocumentObject
    {
        Cv.Document.AddObject(obj, false);
        obj.Attributes.Pivot = new PointF(x, y);
        return obj;
    }

    /// <summary>
    /// The sequence is a hover, a press, one move and a release at the target. whileHeld runs after
    /// the move but before the release, while the drag is still live and a snap guide can be on
    /// screen.
    /// </summary>
    private void Drag(int x, int y, int toX, int toY, Action whileHeld = null)
    {
        Mouse(Cv, "Move", MouseButtons.None, x, y);
        Mouse(Cv, "Down", MouseButtons.Left, x, y);
        Mouse(Cv, "Move", MouseButtons.Left, toX, toY);
        whileHeld?.Invoke();
        Mouse(Cv, "Up", MouseButtons.Left, toX, toY);
    }

    [Fact]
    public void TheMenuTogglesAndReadsBackTheSettingsAndOffersItsItemsForShortcuts()
    {
        Open();
        // Checks the order of the four items, not only that they are present.
        Assert.Equal(new[] { "Global Toggle", "Snap To Edges", "Snap To Centers", "Snap To Wires" }, Menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
        Item("Global Toggle").PerformClick();
        // A new SnapSettings reads the stored values, so this shows the click saved the change and
        // did not only set the shared instance.
        Assert.False(new SnapSettings().GlobalToggle); // saved
        Assert.False(Item("Snap To Edges").Enabled);

        // Changed elsewhere, read back when the menu opens.
        SnapSettings.Instance.SnapToWires = false;
        SnapSettings.Instance.GlobalToggle = true;
        Menu.ShowDropDown();
        Assert.True(Item("Global Toggle").Checked);
        Assert.False(Item("Snap To Wires").Checked);
        Assert.True(Item("Snap To Edges").Enabled);
        Menu.HideDropDown();

        Item("Snap To Centers").PerformClick();
        Assert.False(SnapSettings.Instance.SnapToCenters);
        // Every item of the plug-in's menu must be among the host's shortcut menu items.
        List<ToolStripMenuItem> shortcuts = GH_DocumentEditor.ShortcutMenuItems();
        Assert.All(Menu.DropDownItems.OfType<ToolStripMenuItem>(), i => Assert.Contains(i, shortcuts));
    }

    [Fact]
    public void ADragFromEmptyCanvasLeavesTheSelectionWhereItIs()
    {
        Open();
        Place(new Param_Number(), 100, 100);
        Param_Number selected = Place(new Param_Number(), 300, 200);
        selected.Attributes.Selected = true;
        // The press is on empty canvas, 100 below the selected object. Moving up 97 would carry
        // its top from 200 to 103, which is 3 from the other's 100 and inside the default edge
        // distance of 10, so any move or snap of the selection would show in its pivot.
        Mouse(Cv, "Down", MouseButtons.Left, 200, 300);
        Mouse(Cv, "Move", MouseButtons.Left, 200, 203); // its top would be 3 off the other's
        Mouse(Cv, "Move", MouseButtons.Left, 200, 204);
        Mouse(Cv, "Up", MouseButtons.Left, 200, 204);
        Assert.Equal(new PointF(300, 200), selected.Attributes.Pivot);
    }

    [Fact]
    public void ADraggedObjectSnapsToAnEdgeWithItsGuideDrawnAndNotWhenSwitchedOffTillReset()
    {
        Open();
        Place(new Param_Number(), 100, 100);
        Param_Number moved = Place(new Param_Number(), 300, 300);
        int guide = 0;
        // Pressed 20 inside the object at (300, 300) and moved up 197; the guide colour is counted
        // while the button is still down.
        Drag(320, 320, 320, 123, () => guide = Pixels(Cv, SnapSettings.Instance.SnapToEdges_Pen.Color));
        Assert.Equal(new PointF(300, 100), moved.Attributes.Pivot); // its top 103 went to the other's 100
        Assert.True(guide > 0);
        // Once the button is released, no guide pixels remain.
        Assert.Equal(0, Pixels(Cv, SnapSettings.Instance.SnapToEdges_Pen.Color));

        // With snapping off, a move of 3 from pivot 100 ends at 103 and stays there.
        Item("Global Toggle").PerformClick();
        Drag(320, 110, 320, 113);
        Assert.Equal(new PointF(300, 103), moved.Attributes.Pivot); // the host's own drag

        // Reset turns the global toggle back on. A further move of 3 puts the top at 106, still
        // within 10 of 100, so it snaps back to 100.
        SnapSettings.Instance.ResetSettings(); // as the settings page's reset does
        Drag(320, 113, 320, 116);
        Assert.Equal(new PointF(300, 100), moved.Attributes.Pivot);
    }

    [Fact]
    public void ADraggedParameterSnapsLevelWithTheGripAtTheOtherEndOfItsWire()
    {
        // With edges and centres also switched off below, only a wire snap can move the target.
        SnapSettings.Instance.GlobalToggle = false; // off at the start, switched on from the menu
        Open();
        Item("Global Toggle").PerformClick();
        SnapSettings.Instance.SnapToEdges = false;
        SnapSettings.Instance.SnapToCenters = false;
        Param_Number source = Place(new Param_Number(), 0, 0); // output grip at y 25
        Param_Number target = Place(new Param_Number(), 300, 300);
        target.AddSource(source);
        // Moving up 290 takes the pivot from 300 to 10 and the input grip to 35. That is 10 from
        // the source's output grip at 25 and within the default wire distance of 15, so the pivot
        // lands on 0 and the two grips level.
        Drag(350, 320, 350, 30); // its input grip would be at y 35
        Assert.Equal(new PointF(300, 0), target.Attributes.Pivot);
    }

    [Fact]
    public void APanelSizedByItsCornerSnapsItsEdgeAndTheHostSizesItWhenOff()
    {
        Open();
        GH_Panel panel = Place(new GH_Panel(), 100, 100);
        Place(new Param_Number(), 300, 200);
        // The press is at the panel's lower right corner. Moving down 47 would put the bottom at
        // 197, within 10 of the number parameter's top at 200, so the height becomes 100 instead
        // of 97.
        Drag(198, 148, 198, 195); // the bottom edge would be at 197
        Assert.Equal(new RectangleF(100, 100, 100, 100), panel.Attributes.Bounds);

        Item("Global Toggle").PerformClick();
        // With snapping off, the same 47 move from the new bottom at 200 gives a height of 147.
        Drag(198, 198, 198, 245);
        Assert.Equal(new RectangleF(100, 100, 100, 147), panel.Attributes.Bounds);
    }

    [Fact]
    public void SettingsAreSavedReadBackAndReset()
    {
        SnapSettings s = SnapSettings.Instance;
        // Each value is set on the shared instance and read back through a new SnapSettings, which
        // loads what was saved.
        s.SnapRadius = 250;
        s.SnapToCenters_Distance = 8;
        s.SnapToWires_Pen = new Pen(Color.Blue, 2.5f);
        s.GlobalToggle = false;
        var read = new SnapSettings();
        Assert.Equal(250, read.SnapRadius);
        Assert.Equal(8, read.SnapToCenters_Distance);
        Assert.Equal(Color.Blue.ToArgb(), read.SnapToWires_Pen.Color.ToArgb());
        Assert.Equal(2, read.SnapToWires_Pen.Width); // written as a double, read as a whole number
        Assert.Equal(DashStyle.Solid, read.SnapToWires_Pen.DashStyle);
        Assert.False(read.GlobalToggle);

        s.ResetSettings();
        read = new SnapSettings();
        Assert.True(read.GlobalToggle && read.SnapToEdges && read.SnapToCenters && read.SnapToWires);
        Assert.Equal(600, read.SnapRadius);
        Assert.Equal(new[] { 10, 5, 15 }, new[] { read.SnapToEdges_Distance, read.SnapToCenters_Distance, read.SnapToWires_Distance });
        Assert.Equal(new[] { Color.Red.ToArgb(), Color.Fuchsia.ToArgb(), Color.Green.ToArgb() }, new[] { read.SnapToEdges_Pen, read.SnapToCenters_Pen, read.SnapToWires_Pen }.Select(p => p.Color.ToArgb()));
        Assert.Equal(new[] { DashStyle.Solid, DashStyle.Custom, DashStyle.Custom }, new[] { read.SnapToEdges_Pen, read.SnapToCenters_Pen, read.SnapToWires_Pen }.Select(p => p.DashStyle).ToArray());
    }

    [Fact]
    public void TheGuideSearchKeepsToTheWindowAndRanksTheNearestFirst()
    {
        var list = new SnapList();
        // Each call adds a rectangle's guides with a snap distance of 10; each guide's Start keeps
        // the rectangle's left x, giving 0, 200 and 500.
        list.AddGuidesFromBounds(new RectangleF(500, 40, 50, 20), 10, Pens.Red); // right of the window
        list.AddGuidesFromBounds(new RectangleF(200, 14, 60, 20), 10, Pens.Red);
        list.AddGuidesFromBounds(new RectangleF(0, 0, 50, 20), 10, Pens.Red);
        list.AddAnchorsFromBounds(new RectangleF(100, 15, 50, 20)); // top 15, bottom 35
        Assert.Equal(new[] { 0f, 200f, 500f }, list.HorizontalGuides.Keys.Select(k => k.Start).Distinct());

        var found = new SortedList<float, KeyValuePair<SnapGuide, SnapGuide>>(new norneVik.Rhino.SnappingGecko.EqualityComparer<float>());
        // Searching from (120, 20) at a zoom of 1, the anchors at 15 and 35 find guides at 14 and
        // 34, one away, and the edge at 20, five from 15.
        list.FindHorizontalGuides(new PointF(120, 20), new RectangleF(-1000, -1000, 3000, 3000), 1f, 200f, PointF.Empty, ref found);
        Assert.Equal(new[] { 14f, 34f, 20f }, found.Values.Select(v => v.Value.Y)); // 1, 1 and 5 away; the 40 one is out of the window
        // The keys come out in ascending order, nearest first.
        Assert.Equal(found.Keys.OrderBy(k => k), found.Keys);

        found = new SortedList<float, KeyValuePair<SnapGuide, SnapGuide>>(new norneVik.Rhino.SnappingGecko.EqualityComparer<float>());
        // At a zoom of 4 the reach of 10 becomes 2.5, so the two guides one away stay and the one
        // five away drops out.
        list.FindHorizontalGuides(new PointF(120, 20), new RectangleF(-1000, -1000, 3000, 3000), 4f, 200f, PointF.Empty, ref found);
        Assert.Equal(new[] { 14f, 34f }, found.Values.Select(v => v.Value.Y)); // zoomed in, the reach is a quarter
    }
}
