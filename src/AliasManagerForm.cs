/*
 * A dialog for viewing and editing aliases that map short names to Grasshopper components, with
 * all data going through the static AliasManager. The constructor builds a toolbar, a four-column
 * list and a status bar, then fills the list through RefreshList. Each action (pick a component,
 * edit, delete, import, export) ends by calling RefreshList, so the list and the status count
 * reload from AliasManager rather than being patched in place. Edits are keyed by component Guid
 * and deletes by the alias text in the list's first column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using WildBoar;

public class AliasManagerForm : Form
{
    /// <summary>
    /// Kept as fields because RefreshList and the event handlers use them after construction.
    /// </summary>
    ListView aliasList;
    Button componentsButton, deleteButton, exportButton, importButton, updateKeyButton;
    StatusStrip statusStrip;

    public AliasManagerForm()
    {
        // Toolbar
        var toolbar = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            Height = 36,
            Padding = new Padding(8, 4, 8, 0),
            FlowDirection = FlowDirection.LeftToRight
        };
        componentsButton = CreateButton("Components", 90, (s, e) => ShowComponentsMenu(s, e));
        deleteButton = CreateButton("Delete", 55, (s, e) => DeleteSelectedAlias(s, e));
        exportButton = CreateButton("Export", 90, (s, e) => ExportClicked(s, e));
        importButton = CreateButton("Import", 90, (s, e) => ImportClicked(s, e));
        updateKeyButton = CreateButton("Update Key", 95, (s, e) => { try { Process.Start("https://github.com/example-author/WildBoar/releases/latest", AliasManager.AliasFilePath); } catch { } });
        toolbar.Controls.AddRange(new Control[] { componentsButton, deleteButton, exportButton, importButton, updateKeyButton });

        // ListView
        aliasList = new ListView
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            MultiSelect = false,
            GridLines = true
        };
        // Column order matters: EditSelectedAlias reads the component name from SubItems[1], and
        // RefreshList adds sub-items in this order.
        aliasList.Columns.Add("Alias", 200);
        aliasList.Columns.Add("Component", 140);
        aliasList.Columns.Add("Subcategory", 70);
        aliasList.Columns.Add("Tags", 180);
        aliasList.DoubleClick += (s, e) => OnListDoubleClick();
        aliasList.KeyDown += OnListKeyDown;

        var container = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10, 0, 10, 0) };
        container.Controls.Add(aliasList);

        // Status bar
        statusStrip = new StatusStrip { Height = 22 };
        // RefreshList sets the text of Items[0] by casting it, so this label must stay first in
        // the strip.
        statusStrip.Items.Add(new ToolStripStatusLabel(""));

        // WinForms docks controls in reverse z-order, so the Fill container at index 0 is laid out
        // last and takes the space left by the toolbar and the status strip.
        this.Controls.AddRange(new Control[] { container, toolbar, statusStrip });
        this.Text = "WildBoar";
        this.Size = new Size(700, 450);
        this.MinimumSize = new Size(500, 300);
        this.StartPosition = FormStartPosition.CenterParent;
        this.Icon = ToolbarController.ToolbarIcon;
        this.Font = new Font("Segoe UI", 9f);

        // Must run after aliasList and statusStrip exist, since RefreshList writes to both.
        RefreshList();
    }

    /// <summary>
    /// Builds a category, then subcategory, then component context menu from the component server's
    /// proxies, and shows it below the Components button.
    /// </summary>
    void ShowComponentsMenu(object a, EventArgs b)
    {
        PropertyInfo prop;
        System.Collections.IEnumerable f;
        var cats = new SortedDictionary<string, SortedDictionary<string, List<IGH_ObjectProxy>>>();

        try
        {
            // The ObjectProxies property is read through reflection; if it is not found, or its
            // value is not enumerable, the method returns without showing anything.
            prop = typeof(GH_ComponentServer).GetProperty("ObjectProxies", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (prop == null) return;
            f = prop.GetValue(Instances.ComponentServer) as System.Collections.IEnumerable;
            if (f == null) return;

            foreach (var item in f)
            {
                var proxy = item as IGH_ObjectProxy;
                // Components with hidden exposure are left out of the menu.
                if (proxy == null || proxy.Exposure == GH_Exposure.hidden) continue;

                // Empty category or subcategory names are grouped under placeholder labels, so no
                // menu item has a blank caption.
                string cat = string.IsNullOrEmpty(proxy.Desc.Category) ? "<No Category>" : proxy.Desc.Category;
                string sub = string.IsNullOrEmpty(proxy.Desc.SubCategory) ? "<No Subcategory>" : proxy.Desc.SubCategory;

                if (!cats.ContainsKey(cat)) cats[cat] = new SortedDictionary<string, List<IGH_ObjectProxy>>();
                if (!cats[cat].ContainsKey(sub)) cats[cat][sub] = new List<IGH_ObjectProxy>();
                cats[cat][sub].Add(proxy);
            }
        }
        catch
        {
            // Any exception while collecting proxies shows a message and aborts, and no partial
            // menu is shown.
            System.Windows.Forms.MessageBox.Show(this, "Could not list the components.", "WildBoar");
            return;
        }

        var cm = new ContextMenuStrip();

        foreach (var catEntry in cats)
        {
            var catItem = new ToolStripMenuItem(catEntry.Key) { Font = new Font("Segoe UI", 9f, FontStyle.Bold) };

            foreach (var subEntry in catEntry.Value)
            {
                var subItem = new ToolStripMenuItem(subEntry.Key);

                // Keys are already sorted by the SortedDictionary maps; components inside each
                // subcategory are ordered by name here.
                foreach (var proxy in subEntry.Value.OrderBy(p => p.Desc.Name))
                {
                    string n = proxy.Desc.Name;
                    var item = new ToolStripMenuItem(n);
                    // The proxy and its name are copied into locals for the click handler to use.
                    var captured = proxy;
                    item.Click += (s2, e2) => EditAlias(captured.Guid, n);
                    subItem.DropDownItems.Add(item);
                }

                catItem.DropDownItems.Add(subItem);
            }

            cm.Items.Add(catItem);
        }

        cm.Show(componentsButton, new Point(0, componentsButton.Height));
    }

    /// <summary>
    /// Opens EntryDialog for one component. On OK, any alias already on that Guid is removed first,
    /// so a component never keeps an old alias next to a new one. If the dialog returns empty text,
    /// the alias is only cleared.
    /// </summary>
    void EditAlias(Guid cg, string cn)
    {
        using (var dlg = new EntryDialog(cg, cn))
        {
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // When the component has no alias, an empty string is passed to RemoveAlias.
                AliasManager.RemoveAlias(AliasManager.GetAliasForGuid(cg) ?? "");
                if (!string.IsNullOrEmpty(dlg.EnteredText))
                {
                    AliasManager.SaveAlias(dlg.EnteredText, cg, cn);
                }
                RefreshList();
            }
        }
    }

    void EditSelectedAlias()
    {
        if (aliasList.SelectedItems.Count == 0) return;
        var item = aliasList.SelectedItems[0];
        string curCn = item.SubItems[1].Text;
        // Matches the selected row's alias against stored entries without regard to case, and uses
        // the first match's Guid. If nothing matches, for example after an outside change, nothing
        // happens.
        var things = AliasManager.LoadAliasEntries().Where(e => e.Alias.Equals(item.Text, StringComparison.OrdinalIgnoreCase)).ToList();
        if (things.Count == 0) return;
        var e0 = things[0];
        // The name passed on is the displayed one, which RefreshList may have replaced with
        // DescribeComponent's name.
        EditAlias(e0.ComponentGuid, curCn);
    }

    void DeleteSelectedAlias(object a, EventArgs b)
    {
        if (aliasList.SelectedItems.Count == 0) return;
        string ali = aliasList.SelectedItems[0].Text;
        // Any answer other than Yes cancels the delete.
        if (System.Windows.Forms.MessageBox.Show(this, "Delete " + ali + "?", "WildBoar", MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes) return;
        AliasManager.RemoveAlias(ali);
        RefreshList();
    }

    void ExportClicked(object a, EventArgs b)
    {
        var d = new SaveFileDialog { Filter = "Configuration files (*.cfg)|*.cfg", DefaultExt = "*.cfg", FileName = "WildBoar.cfg" };
        using (d)
        {
            if (d.ShowDialog(this) == DialogResult.OK)
            {
                AliasManager.ExportAliases(d.FileName);
                System.Windows.Forms.MessageBox.Show(this, "Exported.", "WildBoar");
            }
        }
    }

    /// <summary>
    /// Reads a .cfg file line by line, accepting two formats, and reports how many aliases were
    /// saved.
    /// </summary>
    void ImportClicked(object a, EventArgs b)
    {
        var d = new OpenFileDialog { Filter = "WildBoar (*.cfg)|*.cfg" };
        using (d)
        {
            if (d.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    int cnt = 0;
                    foreach (var line in File.ReadAllLines(d.FileName))
                    {
                        string l = line.Trim();
                        int eq = l.IndexOf('=');
                        // A line as the export writes it, "alias = <Name>{guid}", names its
                        // component by id.
                        int open = l.IndexOf('{'), close = l.IndexOf('}');
                        // Example: "ln = <Line>{guid}" saves alias "ln" for that Guid with the
                        // name "Line", without any component search. The braces must come after
                        // '=' and hold a parseable Guid.
                        if (!l.StartsWith("wbalias//") && eq > 0 && open > eq && close > open && Guid.TryParse(l.Substring(open + 1, close - open - 1), out Guid id))
                        {
                            AliasManager.SaveAlias(l.Substring(0, eq).Trim(), id, l.Substring(eq + 1, open - eq - 1).Trim().Trim('<', '>').Trim());
                            cnt++;
                            continue;
                        }
                        // Otherwise only lines starting with "wbalias//" and containing '=' are
                        // used. The text after '=', with leading '*' removed, is searched as a
                        // component name, and the top search result's Guid is saved.
                        if (!l.StartsWith("wbalias//")) continue;
                        if (eq < 0) continue;
                        string ali = l.Substring(0, eq).Trim();
                        string gp = l.Substring(eq + 1).Trim().TrimStart('*').Trim();
                        if (string.IsNullOrEmpty(ali) || string.IsNullOrEmpty(gp)) continue;
                        IGH_ObjectProxy[] prox = null;
                        double[] ranks = null;
                        Instances.ComponentServer.FindObjects(new string[] { gp }, 1, ref prox, ref ranks);
                        // Names with no search result are skipped without being counted.
                        if (prox == null || prox.Length == 0) continue;
                        AliasManager.SaveAlias(ali, prox[0].Guid, gp);
                        cnt++;
                    }
                    System.Windows.Forms.MessageBox.Show(this, "Imported " + cnt + " aliases.", "WildBoar");
                }
                catch (System.Exception ex)
                {
                    // An exception stops the import partway. Aliases saved before it stay saved,
                    // and the refresh below still shows them.
                    System.Windows.Forms.MessageBox.Show(this, "Error: " + ex.Message, "WildBoar");
                }
                RefreshList();
            }
        }
    }

    /// <summary>
    /// Reloads every entry, sorted by alias without regard to case, and updates the count in the
    /// status label.
    /// </summary>
    void RefreshList()
    {
        aliasList.Items.Clear();
        
        foreach (var e in AliasManager.LoadAliasEntries().OrderBy(e => e.Alias.ToLowerInvariant()))
        {
            string cn = e.ComponentName;
            string sub = "";
            string tags = e.Category;
            // For entries with a Guid, the non-empty parts of DescribeComponent's result replace
            // the stored name, the blank subcategory and the stored category. Entries with an
            // empty Guid show only their stored values.
            if (e.ComponentGuid != Guid.Empty)
            {
                var t = AliasManager.DescribeComponent(e.ComponentGuid);
                if (!string.IsNullOrEmpty(t.Item1)) cn = t.Item1;
                if (!string.IsNullOrEmpty(t.Item2)) sub = t.Item2;
                if (!string.IsNullOrEmpty(t.Item3)) tags = t.Item3;
            }
            
            var item = new ListViewItem(e.Alias);
            item.SubItems.Add(cn);
            item.SubItems.Add(sub);
            item.SubItems.Add(tags);
            aliasList.Items.Add(item);
        }
        
        ((ToolStripStatusLabel)statusStrip.Items[0]).Text = $"{aliasList.Items.Count} aliases";
    }

    /// <summary>
    /// Builds a flat toolbar button 28 pixels high with the given caption, width and click handler.
    /// </summary>
    static Button CreateButton(string a, int b, EventHandler c)
    {
        var btn = new Button { Text = a, Width = b, Height = 28, FlatStyle = FlatStyle.Flat };
        btn.Click += c;
        return btn;
    }

    void OnListDoubleClick() { EditSelectedAlias(); }

    /// <summary>
    /// The Delete key uses the same confirmed delete as the toolbar button.
    /// </summary>
    private void OnListKeyDown(object a, KeyEventArgs b)
    {
        if (b.KeyCode == Keys.Delete) DeleteSelectedAlias(a, b);
    }
}
