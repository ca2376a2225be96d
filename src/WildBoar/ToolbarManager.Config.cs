using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using GH_IO.Serialization;

namespace WildBoar
{
    /// <summary>
    /// Manages toolbar item visibility persistence and hybrid layout restoration (ordering + fallback visibility).
    /// - Restore to snapshot on "RestoreDefaults" so user overrides are cleared.
    /// - Persist user config to Sticky and restore later (ordering + visibility).
    /// </summary>
    public static partial class ToolbarManager
    {
        /// <summary>Save current visible states and order to config file (Sticky).</summary>
        public static void SaveStates(IList<ToolbarItemState> states)
        {
            // States are applied to the toolbar before anything is persisted, so a failure while
            // saving still leaves the on-screen layout changed.
            ApplyStates(states);
            try
            {
                if (states == null) return;
                var items = new List<ToolStripItem>();
                // Kept in step with items so index i pairs each identity with the visibility of
                // the same state; null states or items are dropped from both.
                var kept = new List<ToolbarItemState>();
foreach (var s in states)
                {
                    
                    if (s != null && s.Item != null)
                    {
                        items.Add(s.Item);
                        kept.Add(s);
                    }
                }

// Identities come back in the same order as items, so identities[i] describes items[i].
var identities = ToolbarItemIdentity.BuildIdentities(items);
var entries = new List<ToolbarLayoutEntry>();
for (int i = 0; i < items.Count; i++)
                {
                    entries.Add(new ToolbarLayoutEntry
                    {
                        Identity = identities[i],
                        Visible  = kept[i].Visible,
                        Order    = i
                    });
                }

ToolbarLayoutConfig.Save(entries);
            }
catch
            {
                // ignore
            }}

        /// <summary>
        /// Startup or explicit re-apply:
        /// - Apply saved order by identity when available.
        /// - Items without a saved entry keep their current visibility.
        /// </summary>
        public static void ApplySavedConfig()
        {
            
            try
            {
                if (_toolbar == null || _toolbar.IsDisposed) return;

                var entries = ToolbarLayoutConfig.Load();
                if (entries == null || entries.Count == 0) return;

                var currentItems = GetManagedItems();
                var currentIdentities = ToolbarItemIdentity.BuildIdentities(currentItems);

                // Map identity -> item
                var map = new Dictionary<string, ToolStripItem>(StringComparer.Ordinal);
                for (int i = 0; i < currentItems.Count; i++)
                {
                    // Only the first item with a given identity is mapped; later duplicates fall
                    // through to the leftover pass below.
                    if (!map.ContainsKey(currentIdentities[i]))
                        map.Add(currentIdentities[i], currentItems[i]);
                }

                var states = new List<ToolbarItemState>();

                // Ordered pass
                var used = new HashSet<ToolStripItem>();
foreach (var e in System.Linq.Enumerable.OrderBy(entries, en => en.Order))
                {
                    if (e == null || string.IsNullOrEmpty(e.Identity)) continue;

                    // An item is claimed once, so a repeated identity in the saved entries cannot
                    // place the same button twice.
                    if (map.TryGetValue(e.Identity, out var item) && !used.Contains(item))
                    {
                        states.Add(new ToolbarItemState { Item = item, Visible = e.Visible });
                        used.Add(item);
                    }
                }

// Buttons with no matching saved entry go after the ordered ones, in their current order and with
// their current visibility.
for (int i = 0; i < currentItems.Count; i++)
                {
                    if (used.Contains(currentItems[i])) continue;

                    states.Add(new ToolbarItemState { Item = currentItems[i], Visible = currentItems[i].Visible });
                }
                ApplyStates(states);
            }
catch
            {
                // ignore
            }}

        /// <summary>Reset to startup snapshot and clear stored config.</summary>
        public static void RestoreDefaults()
        {
            // Deletion failure is ignored so the toolbar is still reset to the snapshot.
            try { ToolbarLayoutConfig.Delete(); } catch { }
            RestoreToSnapshot();
        }
    }
}
