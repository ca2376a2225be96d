/*
 * Checks the plug-in's canvas toolbar group and its manager window, with the plug-in's start-up
 * loader run before each test. The loader adds the entry group to each new canvas toolbar. One
 * test opens, closes and reopens editors to show the group comes back. Another follows the layout
 * tab through its master switch, moving and hiding the host's Save button, saving, reloading on a
 * new canvas and resetting. Each test deletes the saved layout file and resets the manager first,
 * and Dispose unhooks the canvas handler, so no test sees another's layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using AlneVia;
using Grasshopper.GUI;
using WildBoar;
using Xunit;
using static Canvas;

/// <summary>The canvas toolbar and the manager window, installed as the plug-in's start installs them.</summary>
public class ToolbarHubTests : IDisposable
{
    /// <summary>
    /// This instance is kept so that Dispose can detach the handler it attached.
    /// </summary>
    private readonly ToolbarManagerPriority _priority = new ToolbarManagerPriority();

    public ToolbarHubTests()
    {
        Instances.ComponentServer.LoadAssembly(typeof(ToolbarManager).Assembly);
        // A deleted layout file and a reset manager mean each test starts from the host's own
        // toolbar.
        ToolbarLayoutConfig.Delete();
        ToolbarManager.ResetForGhRestart();
        _priority.PriorityLoad();
    }

    public void Dispose()
    {
        // A delegate built from the same target and method compares equal, so this removes the
        // handler PriorityLoad added.
        Instances.CanvasCreated -= (Instances.CanvasCreatedEventHandler)Delegate.CreateDelegate(typeof(Instances.CanvasCreatedEventHandler), _priority, "OnCanvasCreated");
        ToolbarLayoutConfig.Delete();
    }

    private static GH_DocumentEditor OpenEditor()
    {
        var editor = new GH_DocumentEditor();
        editor.Show();
        // Pumping before returning lets the tests read the toolbar as installed.
        Pump(600);
        return editor;
    }

    private static Button ButtonOf(Control root, string text) => All(root).OfType<Button>().First(b => b.Text == text);

    [Fact]
    public void TheEntryGroupIsInstalledInItsSlotsAndComesBackOnANewCanvas()
    {
        GH_DocumentEditor first = OpenEditor();
        List<ToolStripItem> items = first.CanvasToolbar.Items.Cast<ToolStripItem>().ToList();
        Assert.Equal(15, items.Count); // the group of ten before the host's five
        // Slots 0 to 9 carry string tags, with separators at 1 and 9 and seven buttons in 2 to 8.
        // Slot 10 holds the host's first item, openFile.
        Assert.All(items.Take(10), i => Assert.IsType<string>(i.Tag));
        Assert.IsType<ToolStripSeparator>(items[1]);
        Assert.IsType<ToolStripSeparator>(items[9]);
        Assert.All(items.Skip(2).Take(7), i => Assert.IsType<ToolStripButton>(i));
        Assert.Equal("openFile", items[10].Name);
        Assert.True(ToolbarManager.IsSelf(items[0]));

        first.Close(); // the canvas is destroyed
        GH_DocumentEditor second = OpenEditor();
        Assert.Equal(15, second.CanvasToolbar.Items.Count);
        Assert.True(ToolbarManager.IsSelf(second.CanvasToolbar.Items[0]));
        second.Close();
    }

    [Fact]
    public void TheEntryButtonAsksForLoginAndOpensNoWindowWhenRefused()
    {
        GH_DocumentEditor editor = OpenEditor();
        // Closing returns true here, so the login form did appear and was closed without logging
        // in.
        Assert.True(Closing<LoginForm>(() => editor.CanvasToolbar.Items[0].PerformClick()));
        Assert.Empty(Application.OpenForms.OfType<ManagerMainForm>());
        editor.Close();
    }

    [Fact]
    public void BehindTheGateTheToolbarTabMovesHidesSavesAndResetsTheToolbar()
    {
        GH_DocumentEditor editor = OpenEditor();
        ToolStrip bar = editor.CanvasToolbar;
        // BuildTabs is private, so it is reached through reflection to build the manager's six
        // tabs; tab 3 is the toolbar layout.
        var tabs = (IList<IManagerTab>)typeof(ToolbarManager).GetMethod("BuildTabs", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var form = new ManagerMainForm(tabs);
        Assert.Equal(6, form.TabCount);
        var tab = (ToolbarLayoutTab)tabs[3];
        form.ShowNearCursor(3, null);

        // The master switch turns management on; the tab's content follows it.
        CheckBox master = All(tab).OfType<CheckBox>().Single();
        ListView list = All(tab).OfType<ListView>().Single();
        Assert.All(tab.Controls.OfType<Panel>(), bar => Assert.False(bar.Bounds.IntersectsWith(list.Bounds))); // no row under the bars
        master.Checked = false;
        Assert.False(list.Enabled);
        master.Checked = true;
        Assert.True(list.Enabled);

        // The host's Save button goes up past Open and is hidden; the widgets are listed below.
        ToolStripItem save = bar.Items.Cast<ToolStripItem>().Single(i => i.Name == "saveFile");
        ListViewItem row = list.Items.Cast<ListViewItem>().Single(r => (r.Tag as ToolbarItemState)?.Item == save);
        Assert.Contains(list.Items.Cast<ListViewItem>(), r => r.Tag is WidgetItemState);
        row.Selected = true;
        // Moving the selected Save row up one place and applying puts it just before openFile.
        // Unchecking the row hides it.
        ButtonOf(tab, "▲ 上へ").PerformClick();
        row.Checked = false;
        ButtonOf(tab, "適用").PerformClick();
        int at = bar.Items.IndexOf(save);
        Assert.Equal("openFile", bar.Items[at + 1].Name);
        Assert.False(save.Available);

        // Saving shows a message box, which Answer confirms with OK.
        Answer("OK", () => ButtonOf(tab, "保存して Rhino に反映").PerformClick());
        Assert.True(File.Exists(ToolbarLayoutConfig.ConfigPath));
        form.Close();
        editor.Close();

        // The next canvas gets the saved layout.
        editor = OpenEditor();
        bar = editor.CanvasToolbar;
        save = bar.Items.Cast<ToolStripItem>().Single(i => i.Name == "saveFile");
        Assert.Equal("openFile", bar.Items[bar.Items.IndexOf(save) + 1].Name);
        Assert.False(save.Available);

        // Switching management off puts the toolbar back as it was found, on brings the layout back;
        // the reset clears the file and puts it back for good.
        tabs = (IList<IManagerTab>)typeof(ToolbarManager).GetMethod("BuildTabs", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        form = new ManagerMainForm(tabs);
        form.ShowNearCursor(3, null);
        master = All((Control)tabs[3]).OfType<CheckBox>().Single();
        Assert.True(master.Checked); // the switch the tab turned on is the one it reads back
        master.Checked = false;
        Assert.True(save.Available);
        Assert.Equal("saveFile", bar.Items[bar.Items.IndexOf(bar.Items["openFile"]) + 1].Name);
        master.Checked = true;
        Assert.False(save.Available);
        // The reset deletes the saved file and puts Save back after openFile, while management
        // stays switched on.
        Answer("OK", () => ButtonOf((Control)tabs[3], "既定に戻す").PerformClick());
        Assert.False(File.Exists(ToolbarLayoutConfig.ConfigPath));
        Assert.True(save.Available);
        Assert.Equal("saveFile", bar.Items[bar.Items.IndexOf(bar.Items["openFile"]) + 1].Name);
        form.Close();
        editor.Close();
    }
}
