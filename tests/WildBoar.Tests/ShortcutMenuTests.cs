/*
 * Checks the plug-in's canvas shortcut registry, its key-capture tab and the main-menu layout
 * manager against a live editor. Bindings set in the registry make keys sent to the canvas run
 * their actions on the selected objects, and the tab's capture boxes write those same registry
 * entries and persist them. The menu manager applies a saved order and visibility to the editor's
 * menu at once and again after a document change, and its tab can switch the feature and restore
 * the host's order. Registry bindings and the saved menu config are static, so each test clears
 * what it set in a finally block.
 */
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
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using WildBoar;
using Xunit;
using static Canvas;

/// <summary>Canvas shortcuts and the main-menu layout on a stand-in editor.</summary>
public class ShortcutMenuTests
{
    /// <summary>
    /// xUnit builds the class once per test, so each test gets its own editor; only the menu test
    /// shows and closes it.
    /// </summary>
    private readonly GH_DocumentEditor _editor = new GH_DocumentEditor();
    private GH_Canvas Cv => _editor.Canvas;

    /// <summary>
    /// Single throws on a missing or repeated id, so a renamed entry fails at once.
    /// </summary>
    private static CanvasShortcutEntry Entry(string id) => CanvasShortcutRegistry.Entries.Single(e => e.Id == id);

    [Fact]
    public void BoundKeysRunTheirActionsOnTheSelection()
    {
        CanvasShortcutHook.Enable();
        var a = new Param_Integer(); a.Attributes.Pivot = new PointF(100, 100);
        var b = new Param_Integer(); b.Attributes.Pivot = new PointF(160, 300);
        var boxed = new SearchTests.Boxed();
        Cv.Document.AddObject(a, false);
        Cv.Document.AddObject(b, false);
        Cv.Document.AddObject(boxed, false);
        CanvasShortcutRegistry.UpdateBinding(Entry("align_left"), Keys.F6);
        CanvasShortcutRegistry.UpdateBinding(Entry("toggle_lock"), Keys.F7);
        CanvasShortcutRegistry.UpdateBinding(Entry("toggle_preview"), Keys.F8);
        CanvasShortcutRegistry.UpdateBinding(Entry("delete_selected"), Keys.F9);
        try
        {
            a.Attributes.Selected = b.Attributes.Selected = true;
            Key(Cv, Keys.F6);
            // b's left edge must end at 100, the left edge of a, which is leftmost of the two.
            Assert.Equal(100, b.Attributes.Bounds.Left);
            Key(Cv, Keys.F7);
            Assert.True(a.Locked && b.Locked);

            Cv.Document.DeselectAll();
            boxed.Attributes.Selected = true;
            Key(Cv, Keys.F8);
            Assert.True(boxed.Hidden);

            Cv.Document.DeselectAll();
            Key(Cv, Keys.F9); // nothing selected: the action needs a selection and does not run
            // All three objects remain, so the delete action really was skipped.
            Assert.Equal(3, Cv.Document.ObjectCount);
            b.Attributes.Selected = true;
            Key(Cv, Keys.F9);
            Assert.DoesNotContain(b, Cv.Document.Objects);
        }
        finally
        {
            // The registry is static, so every key bound here is set back to None so that other
            // tests find it free.
            foreach (string id in new[] { "align_left", "toggle_lock", "toggle_preview", "delete_selected" })
                CanvasShortcutRegistry.UpdateBinding(Entry(id), Keys.None);
        }
    }

    /// <summary>
    /// Raises the protected focus events directly, since the tab is never shown and its boxes can't
    /// take real focus.
    /// </summary>
    private static void Focus(Control box, bool got) =>
        typeof(Control).GetMethod(got ? "OnGotFocus" : "OnLostFocus", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { EventArgs.Empty });

    [Fact]
    public void TheTabBindsClearsCancelsAsksOnAClashAndTheBindingsAreSaved()
    {
        var tab = (Control)Activator.CreateInstance(typeof(CanvasShortcutsTab));
        KeyCaptureTextBox Box(string id) => All(tab).OfType<KeyCaptureTextBox>().Single(k => k.Entry.Id == id);

        Focus(Box("align_top"), true);
        Key(Box("align_top"), Keys.F11);
        Assert.Equal(Keys.F11, Entry("align_top").Key);
        Entry("align_top").Key = Keys.None; // read the saved bindings back, as at the next start
        // The loader is private and static; rereading the stored keys and getting F11 back shows
        // the binding was saved when it was set.
        typeof(CanvasShortcutRegistry).GetMethod("LoadSavedBindings", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        Assert.Equal(Keys.F11, Entry("align_top").Key);

        Focus(Box("align_bottom"), true);
        // Escape clears the binding, and it stays cleared once focus leaves the box.
        Key(Box("align_bottom"), Keys.Escape);
        Focus(Box("align_bottom"), false);
        Assert.Equal(Keys.None, Entry("align_bottom").Key);

        // F11 is taken: the box asks, and a cancel keeps both bindings.
        Focus(Box("align_bottom"), true);
        Answer("Cancel", () => Key(Box("align_bottom"), Keys.F11));
        Assert.Equal(Keys.F11, Entry("align_top").Key);

        Focus(Box("align_top"), true);
        // Delete also clears a binding, freeing F11.
        Key(Box("align_top"), Keys.Delete);
        Assert.Equal(Keys.None, Entry("align_top").Key);
    }

    [Fact]
    public void TheMenuLayoutIsSavedReappliedAfterADocumentChangeAndSwitchedFromTheTab()
    {
        _editor.Show();
        try
        {
            // Reset, delete the saved config, then Install: the manager starts from the host's own
            // menu with nothing saved.
            MenuManager.ResetForGhRestart();
            MenuConfigDelete();
            MenuManager.Install();
            List<MenuItemState> states = MenuManager.GetCurrentStates();
            // Help, the last item, goes to the front and Edit is hidden; SaveStates applies both
            // to the live menu straight away.
            MenuItemState help = states.Last();
            states.Remove(help);
            states.Insert(0, help);
            states.Single(s => s.Item.Text == "&Edit").Visible = false;
            MenuManager.SaveStates(states);
            MenuStrip menu = _editor.MainMenuStrip;
            Assert.Equal("&Help", menu.Items[0].Text);
            Assert.False(menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "&Edit").Visible);

            // The host puts its menu back; a document change brings the saved layout back.
            ToolStripItem helpItem = menu.Items[0];
            menu.Items.Remove(helpItem);
            menu.Items.Add(helpItem);
            // The new document is the change that triggers the reapply; the pump lets the
            // manager's response run.
            Cv.Document = new GH_Document();
            Pump(600);
            Assert.Equal("&Help", menu.Items[0].Text);

            var tab = new MenuLayoutTab();
            ListView list = All(tab).OfType<ListView>().Single();
            Assert.Equal(menu.Items.Count, list.Items.Count);
            Assert.Equal(DockStyle.Fill, list.Dock);
            Assert.Equal(0, tab.Controls.GetChildIndex(list)); // docked last, below the bars
            CheckBox master = All(tab).OfType<CheckBox>().Single();
            master.Checked = !master.Checked;
            // The checkbox writes the MenuLayout switch either way, and it is left checked so the
            // switch ends on.
            Assert.Equal(master.Checked, BarManagerSwitches.IsEnabled("MenuLayout"));
            master.Checked = true;

            tab.Show();
            Answer("OK", () => All(tab).OfType<Button>().Single(b => b.Text == "還原預設").PerformClick());
            Assert.Equal("&File", menu.Items[0].Text); // the host's own order again
        }
        finally { MenuConfigDelete(); _editor.Close(); }
    }

    /// <summary>
    /// Called both before Install and in the finally, so a saved layout never carries over into
    /// another test.
    /// </summary>
    private static void MenuConfigDelete() => MenuLayoutConfig.Delete();
}
