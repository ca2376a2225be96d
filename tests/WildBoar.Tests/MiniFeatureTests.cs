using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlneVia;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using WildBoar;
using Xunit;
using static Canvas;

/// <summary>Each mini feature through its own entry point on a stand-in editor.</summary>
public class MiniFeatureTests
{
    private readonly GH_DocumentEditor _editor = new GH_DocumentEditor { Size = new Size(800, 600) };
    private GH_Canvas Cv => _editor.Canvas;

    public MiniFeatureTests()
    {
        Cv.Size = new Size(800, 500);
        Instances.ComponentServer.LoadAssembly(typeof(GhMiniFeatures).Assembly);
    }

    private static void Enter(Control box) => Key(box, Keys.Return);

    [Fact]
    public void TheTabHasARowPerFeatureAndItsTogglesSwitchThem()
    {
        var tab = new MiniFeatureTab { Size = new Size(700, 500) };
        List<CheckBox> boxes = All(tab).OfType<CheckBox>().ToList();
        Assert.Equal(GhMiniFeatures.All().Count(f => f.IsToggle && f.GetChecked != null), boxes.Count);
        CheckBox grid = boxes.Single(b => b.Text == "Canvas Grid");
        bool before = CanvasGridState.GetShown();
        typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { EventArgs.Empty });
        Assert.Equal(!before, CanvasGridState.GetShown());
        CanvasGridState.SetShown(true);
        Assert.True(All(tab).OfType<TextBox>().Any()); // the accessories sit beside their rows
    }

    [Fact]
    public void TheGridIsHiddenAndShownAgain()
    {
        CanvasGridState.SetShown(false);
        Assert.Equal(0, GH_Skin.canvas_grid.A);
        CanvasGridState.SetShown(true);
        Assert.True(GH_Skin.canvas_grid.A > 0);
        Assert.True(Pixels(Cv, Color.FromArgb(255, 212, 208, 200)) < 400 * 300); // the grid lines are painted
    }

    private static void HoldMiddle(bool down) =>
        typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("MouseState", BindingFlags.Static | BindingFlags.NonPublic)
            .SetValue(null, down ? MouseButtons.Middle : MouseButtons.None);

    [Fact]
    public void AMiddleDragPansAndAMiddleClickOpensTheRadialMenu()
    {
        MiddleDragPanHook.Disable();
        MiddleDragPanHook.Enable();
        HoldMiddle(true);
        try
        {
            int tx = Cv.Viewport.Tx;
            Mouse(Cv, "Down", MouseButtons.Middle, 100, 100);
            Mouse(Cv, "Move", MouseButtons.Middle, 150, 120);
            Mouse(Cv, "Up", MouseButtons.Middle, 150, 120);
            Assert.Equal(tx + 50, Cv.Viewport.Tx);
            Assert.False(Cv.ActiveInteraction is GH_RadialMenuInteraction);

            Mouse(Cv, "Down", MouseButtons.Middle, 100, 100);
            Mouse(Cv, "Up", MouseButtons.Middle, 100, 100);
            Assert.IsType<GH_RadialMenuInteraction>(Cv.ActiveInteraction);
        }
        finally { HoldMiddle(false); MiddleDragPanHook.Disable(); Cv.ActiveInteraction = null; }
    }

    [Fact]
    public void CtrlDigitStoresTheViewAndTheDigitBringsItBack()
    {
        CanvasBookmarks.Disable();
        CanvasBookmarks.Enable();
        Cv.Viewport.Zoom = 2f;
        Cv.Viewport.MidPoint = new PointF(300, 200);
        Key(Cv, Keys.D1 | Keys.Control);
        Cv.Viewport.Zoom = 0.5f;
        Cv.Viewport.MidPoint = new PointF(-50, 10);
        Key(Cv, Keys.D1);
        Assert.Equal(2f, Cv.Viewport.Zoom);
        Assert.Equal(300, Cv.Viewport.MidPoint.X, 0);
        CanvasBookmarks.Disable();
    }

    [Fact]
    public void TheFinderFiltersAndEnterSelectsAndCentres()
    {
        var target = new Param_Number { NickName = "Radius" };
        target.Attributes.Pivot = new PointF(400, 300);
        Cv.Document.AddObject(new Param_Integer(), false);
        Cv.Document.AddObject(target, false);
        ComponentFinder.Enable();
        Key(Cv, Keys.F | Keys.Control | Keys.Alt | Keys.Shift);
        Form finder = Application.OpenForms.Cast<Form>().Last();
        TextBox box = All(finder).OfType<TextBox>().Single();
        box.Text = "Radius";
        Enter(box);
        Assert.True(target.Attributes.Selected);
        Assert.Equal(450, Cv.Viewport.MidPoint.X, 0);
        ComponentFinder.Disable();
    }

    [Fact]
    public void PythonIsolationRenamesTheScriptPluginAwayAndBack()
    {
        MethodInfo path = typeof(GhPythonAccelerator).GetMethod("ActivePath", BindingFlags.Static | BindingFlags.NonPublic);
        string folder = Path.Combine(Path.GetDirectoryName(typeof(GH_ComponentServer).Assembly.Location),
            (string)typeof(GhPythonAccelerator).Assembly.GetType("Module1").GetMethod("Token", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "#" + unchecked(3330353845u + 1774312265u + 3994428575u ^ 1815274817u) }));
        Directory.CreateDirectory(folder);
        try
        {
            string active = (string)path.Invoke(null, null);
            File.WriteAllText(active, "plug-in");
            Assert.True(GhPythonAccelerator.SetIsolated(true));
            Assert.False(File.Exists(active));
            Assert.True(File.Exists(active + ".off"));
            Assert.True(GhPythonAccelerator.IsIsolated());
            Assert.False(GhPythonAccelerator.SetIsolated(false));
            Assert.True(File.Exists(active));
        }
        finally { Directory.Delete(folder, true); }
    }

    [Fact]
    public void TheSearchCountAndMeshEdgesGoToTheEditorSettings()
    {
        var box = (TextBox)SearchResultBoost.CreateCountBox();
        box.Text = "20";
        Enter(box);
        SearchResultBoost.SetBoosted(true);
        Assert.Equal(20, CentralSettings.CanvasMaxSearchResults);
        SearchResultBoost.SetBoosted(false);
        Assert.Equal(SearchResultBoost.GhDefault, CentralSettings.CanvasMaxSearchResults);
        PreviewTweaks.SetMeshEdges(false);
        Assert.False(CentralSettings.PreviewMeshEdges);
        PreviewTweaks.SetMeshEdges(true);
    }

    [Fact]
    public void TheZoomBoxTakesTheWidthTypedAndGetsItsOwnBack()
    {
        var combo = _editor.CanvasToolbar.Items.OfType<ToolStripComboBox>().Single(c => c.Name == "zoomTarget");
        ZoomBoxWidener.SetEnabled(false);
        int original = combo.Width;
        var box = (TextBox)ZoomBoxWidener.CreateWidthBox();
        box.Text = "150";
        Enter(box);
        ZoomBoxWidener.SetEnabled(true);
        Assert.Equal(150, combo.Width);
        ZoomBoxWidener.SetEnabled(false);
        Assert.Equal(original, combo.Width);
    }

    [Fact]
    public void TheWindowTitleShowsTheTextTypedUntilSwitchedOff()
    {
        var box = (TextBox)GhTitleCustom.CreateTextBox();
        box.Text = "My studio";
        Enter(box);
        GhTitleCustom.SetEnabled(true);
        Assert.Equal("My studio", _editor.Text);
        GhTitleCustom.SetEnabled(false);
        Assert.NotEqual("My studio", _editor.Text);
        Assert.EndsWith(Cv.Document.DisplayName, _editor.Text); // no host title was seen, so one is built from the document
    }

    [Fact]
    public void TheToolbarCalculatorEvaluatesAsYouType()
    {
        ToolbarManager.ResetForGhRestart();
        ToolbarManager.Install(); // as at load, on the editor's canvas toolbar
        Pump(600);
        ToolbarCalculator.SetEnabled(true);
        Assert.True(ToolbarCalculator.IsShown(_editor.CanvasToolbar));
        ToolbarCalculator.InputItem.TextBox.ContextMenuStrip.Items[2].PerformClick(); // two digits
        ToolbarCalculator.InputItem.Text = "2^3 + (1 + 2) * 4 % 5";
        Assert.Equal("10.00", ToolbarCalculator.ResultItem.Text);
        ToolbarCalculator.InputItem.TextBox.ContextMenuStrip.Items[4].PerformClick(); // four digits
        ToolbarCalculator.InputItem.Text = "1/3";
        Assert.Equal("0.3333", ToolbarCalculator.ResultItem.Text);
        ToolbarCalculator.InputItem.TextBox.ContextMenuStrip.Items[2].PerformClick();
        ToolbarCalculator.SetEnabled(false);
        Assert.False(ToolbarCalculator.IsShown(_editor.CanvasToolbar));
    }

    [Fact]
    public void TheAnemoneSwitchHidesAndRestoresTheLoopsOnTheRibbon()
    {
        IGH_ObjectProxy loop = Instances.ComponentServer.ObjectProxies.First(p => p.Type == typeof(Anemone.ClassicLoopStart));
        AnemoneSwitch.SetEnabled(true);
        AnemoneSwitch.SetEnabled(false);
        Assert.Equal(GH_Exposure.hidden, loop.Exposure);
        Assert.DoesNotContain(_editor.Ribbon.Tabs.SelectMany(t => t.Panels).SelectMany(p => p.Items), p => p == loop);
        AnemoneSwitch.SetEnabled(true);
        Assert.Equal(GH_Exposure.primary, loop.Exposure);
    }

    [Fact]
    public void TheSideViewportDocksBesideTheCanvas()
    {
        _editor.Show();
        SideViewport.ResetForGhRestart();
        SideViewport.Install();
        SideViewport.Enabled = true;
        Control panel = _editor.Controls.Cast<Control>().Single(c => c.Controls.OfType<RhinoWindows.Controls.ViewportControl>().Any());
        Assert.True(panel.Visible);
        Assert.Equal(DockStyle.Right, panel.Dock);
        SideViewport.Enabled = false;
        Assert.False(panel.Visible);
        _editor.Close();
    }

    [Fact]
    public void SavedStatesAreRestoredAtTheNextStart()
    {
        MiniFeatureStateStore.Save("Space-Pan Mode", true);
        MiniFeatureStateStore.Save("Side-Viewport Preview", false);
        MiddleDragPanHook.Disable();
        MiniFeatureStateStore.RestoreAll();
        Assert.True(MiddleDragPanHook.Enabled);
        Assert.Equal(true, MiniFeatureStateStore.Load("Space-Pan Mode"));
        MiniFeatureStateStore.Save("Space-Pan Mode", false);
        MiniFeatureStateStore.RestoreAll();
        Assert.False(MiddleDragPanHook.Enabled);
    }
}
