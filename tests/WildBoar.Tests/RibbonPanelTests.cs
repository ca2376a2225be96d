/*
 * Drives the plug-in's ribbon-tab manager, widget layout manager, side-panel button and display
 * menu item against live editors and checks what each changes. The managers keep static state that
 * outlives one editor, so each test resets or restores defaults before it acts and switches the
 * feature back off or restores defaults at the end. A layout is applied when it is saved and again
 * later, after the ribbon is rebuilt and painted or a new canvas builds its widget list, and the
 * tests check both moments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Ribbon;
using Grasshopper.GUI.Widgets;
using WildBoar;
using Xunit;
using static Canvas;

/// <summary>Ribbon tabs, canvas widgets, the side panel and the display menu item on a stand-in editor.</summary>
public class RibbonPanelTests
{
    /// <summary>
    /// Invokes the protected OnClick through reflection, so the control's Click handlers run
    /// whether or not it is shown or enabled.
    /// </summary>
    private static void Click(Control c) =>
        typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });

    [Fact]
    public void RibbonTabsAreHiddenAndReorderedFromTheTabAndTheLayoutHolds()
    {
        // The plug-in's components are loaded onto the server before the ribbon is built from it.
        Instances.ComponentServer.LoadAssembly(typeof(GhMiniFeatures).Assembly);
        var editor = new GH_DocumentEditor();
        editor.Ribbon.PopulateRibbon();
        // Resetting, restoring defaults and enabling start the manager from the default layout,
        // whatever earlier tests saved.
        PluginBarManager.ResetForGhRestart();
        PluginBarManager.RestoreDefaults();
        PluginBarManager.SetEnabled(true);
        List<string> before = editor.Ribbon.Tabs.Select(t => t.NameFull).ToList();
        Assert.Contains("Anemone", before);

        var tab = new PluginBarTab { Dock = DockStyle.Fill };
        var host = new Form { Size = new Size(600, 500) };
        host.Controls.Add(tab);
        host.Show();
        ListView list = All(tab).OfType<ListView>().Single();
        ListViewItem anemone = list.Items.Cast<ListViewItem>().Single(i => i.Text.Contains("Anemone"));
        // The last two rows set up the reorder check: once the last row moves up one place, its
        // tab must come before the tab that was second to last.
        ListViewItem last = list.Items[list.Items.Count - 1], second = list.Items[list.Items.Count - 2];
        string lastTab = ((PluginBarItemState)last.Tag).Tab.NameFull, secondTab = ((PluginBarItemState)second.Tag).Tab.NameFull;
        last.Selected = true;
        Click(All(tab).OfType<Button>().Single(b => b.Text == "Yukarı")); // up one place
        anemone.Checked = false;
        // Saving raises a message box, answered OK, and the saved layout reaches the live ribbon
        // at once.
        Answer("OK", () => Click(All(tab).OfType<Button>().Single(b => b.Text == "Kaydet")));
        Assert.DoesNotContain("Anemone", editor.Ribbon.Tabs.Select(t => t.NameFull));
        List<string> names = editor.Ribbon.Tabs.Select(t => t.NameFull).ToList();
        Assert.True(names.IndexOf(lastTab) < names.IndexOf(secondTab));

        // The host rebuilds its ribbon; the next paint brings the saved layout back.
        editor.Ribbon.PopulateRibbon();
        Assert.Contains("Anemone", editor.Ribbon.Tabs.Select(t => t.NameFull));
        // The editor is never shown, so the paint is raised directly with a bitmap's graphics.
        using (var picture = new Bitmap(200, 50))
        using (Graphics g = Graphics.FromImage(picture))
            typeof(Control).GetMethod("OnPaint", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor.Ribbon, new object[] { new PaintEventArgs(g, new Rectangle(0, 0, 200, 50)) });
        Assert.DoesNotContain("Anemone", editor.Ribbon.Tabs.Select(t => t.NameFull));

        // Restoring defaults must bring the hidden tab back at once; disabling afterwards leaves
        // the bar feature off for other tests.
        PluginBarManager.RestoreDefaults();
        Assert.Contains("Anemone", editor.Ribbon.Tabs.Select(t => t.NameFull));
        PluginBarManager.SetEnabled(false);
        host.Close();
    }

    [Fact]
    public void WidgetVisibilityIsSavedAndAppliedWhenTheListIsMade()
    {
        var editor = new GH_DocumentEditor();
        // Reset and Install start the manager afresh; SaveStates then hides the widget on the open
        // canvas straight away, as the next assert shows.
        WidgetLayoutManager.ResetForGhRestart();
        WidgetLayoutManager.Install();
        List<WidgetItemState> states = WidgetLayoutManager.GetCurrentStates();
        states.Single(s => s.Name == "Compass").Visible = false;
        WidgetLayoutManager.SaveStates(states);
        Assert.False(editor.Canvas.Widgets.Single(w => w.Name == "Compass").Visible);

        // A new canvas makes its own list; the saved visibility is applied to it.
        var next = new GH_DocumentEditor();
        WidgetLayoutManager.ResetForGhRestart();
        WidgetLayoutManager.Install();
        // Reading Widgets makes the new canvas build its list; the pump gives pending UI work time
        // to run before the check.
        List<IGH_Widget> made = next.Canvas.Widgets;
        Pump(500);
        Assert.False(made.Single(w => w.Name == "Compass").Visible);
        // Profiler was not changed, so it stays visible and only the saved Compass change takes
        // effect.
        Assert.True(made.Single(w => w.Name == "Profiler").Visible);
        WidgetLayoutManager.RestoreDefaults();
    }

    [Fact]
    public void TheSidePanelButtonShowsAndHidesThePanelAndItsWidthIsKeptInRange()
    {
        new RCPMenu.SidePanelPriority().PriorityLoad();
        var editor = new GH_DocumentEditor();
        editor.Show();
        try
        {
            Pump(300);
            var panel = All(editor).OfType<Grasshopper.GUI.RemotePanel.RemoteControlPanel>().Single();
            Assert.False(panel.Visible);
            // The same static button toggles: the first click shows the panel and the second hides
            // it.
            RCPMenu.RcpPanelBtn.show.PerformClick();
            Assert.True(panel.Visible);
            ToolStripTextBox width = All(panel).OfType<ToolStrip>().Single().Items.OfType<ToolStripTextBox>().Single();
            width.Text = "300";
            Key(width.TextBox, Keys.Return);
            Assert.Equal(300, panel.Width);
            // 600 is refused and the width stays at 300, so the allowed range tops out somewhere
            // from 300 up to below 600.
            width.Text = "600";
            Key(width.TextBox, Keys.Return);
            Assert.Equal(300, panel.Width);
            RCPMenu.RcpPanelBtn.show.PerformClick();
            Assert.False(panel.Visible);
        }
        finally { editor.Close(); }
    }

    [Fact]
    public void TheDisplayMenuGetsTheSunglassesAfterShowTooltip()
    {
        new Sunglasses.SunglassesPriority().PriorityLoad();
        var editor = new GH_DocumentEditor();
        // Menu index 3 is taken as the display menu, and the new item must sit right after Show
        // Tooltip.
        ToolStripItemCollection display = ((ToolStripMenuItem)editor.MainMenuStrip.Items[3]).DropDownItems;
        int tooltip = display.IndexOf(display.Find("Show Tooltip", false)[0]);
        var item = (ToolStripMenuItem)display[tooltip + 1];
        Assert.Equal("Sunglasses", item.Text);
        // Counts fully transparent canvas pixels before and after the click; with 1000 clear
        // pixels before, fewer than 500 may remain.
        Color clear = Color.FromArgb(0, 0, 0, 0);
        int before = Pixels(editor.Canvas, clear);
        item.PerformClick();
        Assert.True(Pixels(editor.Canvas, clear) < before / 2); // the canvas is veiled
        // The second click takes the veil off again.
        item.PerformClick();
    }
}
