/*
 * Restores the managed toolbar items to a saved order, opens the manager window, and finds the
 * ToolStrip that sits beside a Grasshopper canvas. RestoreToSnapshot matches each current item to
 * the identity strings stored in _originalOrder and passes the resulting order to ApplyStates.
 * OpenMainForm keeps one ManagerMainForm in _mainForm across calls and builds a new one only when
 * none exists or the last was disposed. FindCanvasToolbar uses the depth-first
 * FindControlRecursive to locate the canvas, then searches its parent for a strip. The static
 * fields _toolbar, _originalOrder and _mainForm hold the shared state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using AlneVia;

namespace WildBoar
{
    public static partial class ToolbarManager
    {
        private static void RestoreToSnapshot()
        {
            // Nothing happens unless a live toolbar exists and a snapshot has been recorded.
            if (_toolbar != null && !_toolbar.IsDisposed)
            {
                bool flag = _originalOrder != null;
                if (flag)
                {
                    try
                    {
                        List<ToolStripItem> list = GetManagedItems();
                        // The identity list runs parallel to the item list, so list2[i] names
                        // list[i].
                        List<string> list2 = ToolbarItemIdentity.BuildIdentities(list);
                        Dictionary<string, ToolStripItem> dictionary = new Dictionary<string, ToolStripItem>(StringComparer.Ordinal);
                        int i = 0;
                        while (i < list.Count)
                        {
                            // When two items share an identity, the first keeps the key and the
                            // later ones are placed only by the trailing pass below.
                            bool flag2 = !dictionary.ContainsKey(list2[i]);
                            if (flag2)
                            {
                                dictionary.Add(list2[i], list[i]);
                            }
                            i++;
                        }
                        List<ToolbarItemState> list3 = new List<ToolbarItemState>();
                        HashSet<ToolStripItem> hashSet = new HashSet<ToolStripItem>();
                        // The snapshot order decides placement, and snapshot keys with no current
                        // item are skipped; for example, a snapshot of B, A over current items A,
                        // B, C yields B, A, C.
                        foreach (string key in _originalOrder)
                        {
                            ToolStripItem toolStripItem;
                            bool flag3 = dictionary.TryGetValue(key, out toolStripItem);
                            if (flag3)
                            {
                                hashSet.Add(toolStripItem);
                                list3.Add(new ToolbarItemState
                                {
                                    Item = toolStripItem,
                                    Visible = true
                                });
                            }
                        }
                        // Items absent from the snapshot keep their current relative order after
                        // the snapshot items, and every state marks its item visible.
                        int j = 0;
                        while (j < list.Count)
                        {
                            bool flag4 = !hashSet.Contains(list[j]);
                            if (flag4)
                            {
                                list3.Add(new ToolbarItemState
                                {
                                    Item = list[j],
                                    Visible = true
                                });
                            }
                            j++;
                        }
                        ApplyStates(list3);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private static List<IManagerTab> BuildTabs()
        {
            return new List<IManagerTab>
            {
                new MyAccountTab(),
                new MenuLayoutTab(),
                new PluginBarTab(),
                new ToolbarLayoutTab(),
                new MiniFeatureTab(),
                new CanvasShortcutsTab()
            };
        }

        private static void OpenMainForm(int tabIndex)
        {
            try
            {
                // The window opens only for a live toolbar and when AuthUi.tog returns true for
                // it.
                bool flag = _toolbar != null && !_toolbar.IsDisposed && AuthUi.tog(_toolbar);
                if (flag)
                {
                    bool flag2 = _mainForm == null || _mainForm.IsDisposed;
                    if (flag2)
                    {
                        // The tab list is built only with a new form, so a reused form keeps the
                        // tabs it was created with.
                        _mainForm = new ManagerMainForm(BuildTabs());
                    }
                    _mainForm.ShowNearCursor(tabIndex, _toolbar);
                }
            }
            catch
            {
            }
        }

        private static System.Windows.Forms.ToolStrip FindCanvasToolbar(System.Windows.Forms.Control editor)
        {
            GH_Canvas gh_Canvas = FindControlRecursive<GH_Canvas>(editor);
            // If no canvas is found, the search starts from the editor itself.
            System.Windows.Forms.Control control = (gh_Canvas != null) ? gh_Canvas.Parent : editor;
            System.Windows.Forms.ToolStrip toolStrip = null;
            bool flag = control != null;
            if (flag)
            {
                toolStrip = FindToolStripRecursive(control);
                bool flag2 = toolStrip != null;
                if (flag2)
                {
                    return toolStrip;
                }
            }
            // When the canvas parent holds no strip, the search widens to the whole editor and may
            // return null.
            return FindToolStripRecursive(editor);
        }

        /// <summary>
        /// Checks the root first, then each child subtree in Controls order, and returns the first
        /// match found or null when none matches.
        /// </summary>
        private static T FindControlRecursive<T>(System.Windows.Forms.Control root) where T : System.Windows.Forms.Control
        {
            T t = root as T;
            bool flag = t != null;
            T result;
            if (flag)
            {
                result = t;
            }
            else
            {
                T t2 = default(T);
                foreach (object obj in root.Controls)
                {
                    System.Windows.Forms.Control control = (System.Windows.Forms.Control)obj;
                    T t3 = FindControlRecursive<T>(control);
                    bool flag3 = t3 != null;
                    if (flag3)
                    {
                        t2 = t3;
                        break;
                    }
                }
                T t4 = t2;
                result = t4;
            }
            return result;
        }
    }
}
