/*
 * Rebuilds the ribbon's tab order from a resolved list: resolved tabs are detached, visible ones
 * re-inserted at the front in list order, and hidden ones stored in the shared _hidden map by
 * identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.GUI.Ribbon;

namespace WildBoar
{
    public static partial class PluginBarManager
    {
        static void ApplyResolved(GH_Ribbon ribbon, IList<PluginBarItemState> resolved)
        {
            _applying = true;
            try
            {
                var tabs = GetRibbonTabs(ribbon);
                foreach (var s in resolved)
                    if (s != null && s.Tab != null && tabs.Contains(s.Tab))
                        tabs.Remove(s.Tab); // detach every resolved tab before re-inserting
                // Built locally so _hidden is replaced only after the loop finishes; a repeated
                // identity keeps its last tab.
                var hidden = new Dictionary<string, GH_RibbonTab>(StringComparer.Ordinal);
                int insertAt = 0;
                foreach (var s in resolved)
                {
                    if (s == null || s.Tab == null) continue;
                    if (!s.Visible)
                    {
                        hidden[s.Identity] = s.Tab;
                        continue;
                    }
                    // Example: A visible, B hidden, C visible gives A at 0 and C at 1, ahead of
                    // unresolved tabs.
                    tabs.Insert(insertAt++, s.Tab);
                }
                _hidden.Clear();
                foreach (var kv in hidden) _hidden.Add(kv.Key, kv.Value);
                EnsureActiveTab(ribbon);
                LayoutRibbonControl(ribbon);
                RefreshControl(ribbon);
                _expectedFingerprint = Fingerprint(ribbon);
            }
            catch
            {
                // Never let a ribbon re-layout escalate into a hard crash.
            }
            finally
            {
                // Runs even after a swallowed exception.
                _applying = false;
            }
        }
    }
}
