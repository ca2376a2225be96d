using System;
using System.Collections.Generic;
using Grasshopper.GUI.Ribbon;
using WildBoarEx;

namespace WildBoar
{
    public static partial class PluginBarManager
    {
        /// <summary>
        /// Idempotent: a second call returns early, so only one timer ever exists. Every tick
        /// re-runs ApplySavedConfig at WatchdogIntervalMs, so the layout is reasserted after the host
        /// changes tabs.
        /// </summary>
        private static void StartWatchdog()
        {
            if (_watchdog != null) return;
            try
            {
                // A Windows Forms timer raises Tick on the UI thread, which keeps ApplySavedConfig on the
                // same thread as the ribbon.
                _watchdog = new System.Windows.Forms.Timer();
                _watchdog.Interval = WatchdogIntervalMs;
                _watchdog.Tick += delegate { ApplySavedConfig(); };
                _watchdog.Start();
            }
            catch { }
        }

        /// <summary>
        /// Visible ribbon tabs go in first, so on a name clash the live tab wins over the hidden
        /// one. Keys compare ordinally, so case matters.
        /// </summary>
        private static Dictionary<string, GH_RibbonTab> Universe(GH_Ribbon ribbon)
        {
            var u = new Dictionary<string, GH_RibbonTab>(StringComparer.Ordinal);
            try
            {
                foreach (var t in GetRibbonTabs(ribbon))
                {
                    if (t == null) continue;
                    if (!u.ContainsKey(GetTabFullName(t))) u.Add(GetTabFullName(t), t);
                }
                foreach (var kv in _hidden)
                {
                    if (kv.Value == null) continue;
                    if (!u.ContainsKey(kv.Key)) u.Add(kv.Key, kv.Value);
                }
            }
            catch { }
            return u;
        }

        /// <summary>
        /// Visible tabs come first, then hidden ones. A tab present in both sources is listed
        /// twice. If there is no ribbon, or an error occurs, the list is empty or partial.
        /// </summary>
        public static List<PluginBarItemState> GetCurrentStates()
        {
            var list = new List<PluginBarItemState>();
            try
            {
                var ribbon = CurrentRibbon();
                if (ribbon == null) return list;
                foreach (var t in GetRibbonTabs(ribbon))
                {
                    if (t == null) continue;
                    list.Add(new PluginBarItemState { Tab = t, Visible = true });
                }
                foreach (var kv in _hidden)
                {
                    if (kv.Value == null) continue;
                    list.Add(new PluginBarItemState { Tab = kv.Value, Visible = false });
                }
            }
            catch { }
            return list;
        }

        public static string GetTabDisplayName(GH_RibbonTab tab)
        {
            if (tab == null) return string.Empty;
            var key = GetTabFullName(tab);
            return string.IsNullOrEmpty(key) ? string.Empty : key;
        }
    }
}
