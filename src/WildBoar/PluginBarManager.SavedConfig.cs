/*
 * Rebuilds the plugin bar of the current Grasshopper ribbon from the saved config. Tabs named in
 * the config come first, in saved order and with their saved visibility, and tabs not in the
 * config are appended as visible. The combined list goes to ApplyResolved, and any exception is
 * swallowed silently.
 */
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel;
using Rhino;
using WildBoar.Ribbon;

namespace WildBoar
{
    public static partial class PluginBarManager
    {
        // Intenta aplicar el diseño guardado.
        public static void ApplySavedConfig()
        {
            try
            {
                var ribbon = CurrentRibbon();
                if (ribbon == null) return;

                var config = GetConfig();
                if (config == null || config.Count == 0) return;

                var universe = Universe(ribbon);
                var resolved = new List<PluginBarItemState>();
                var seen = new HashSet<string>((IEqualityComparer<string>)GetOrdinalComparer());

                // 1) Items que están en el config (con su visibilidad).
                foreach (var entry in config)
                {
                    // Entries with no identity, or naming a tab no longer in the ribbon, are
                    // skipped.
                    if (entry == null || IsNullOrEmptyString(entry.Identity)) continue;
                    GH_RibbonTab tab;
                    if (!universe.TryGetValue(entry.Identity, out tab)) continue;
                    // A duplicate identity keeps only its first position in the config.
                    if (!seen.Add(entry.Identity)) continue;

                    resolved.Add(new PluginBarItemState { Tab = tab, Visible = entry.Visible });
                }

                // 2) IMPORTANTE: añadir al final los items nuevos que no están en el config.
                foreach (var kvp in universe)
                {
                    // Tabs already placed in step 1 are skipped, so each tab appears once: config
                    // [B] with ribbon tabs {A, B} gives B, then A as visible.
                    if (!seen.Add(kvp.Key)) continue;
                    resolved.Add(new PluginBarItemState { Tab = kvp.Value, Visible = true });
                }

                ApplyResolved(ribbon, resolved);
            }
            catch { }
        }
    }
}
