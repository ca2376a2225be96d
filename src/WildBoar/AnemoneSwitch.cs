/*
 * Shows or hides every Grasshopper component whose subcategory contains "Anemone" by rewriting
 * each proxy's exposure, then redraws the ribbon and the active canvas. SetEnabled saves the new
 * state through MiniFeatureStateStore and then calls Apply, which can also run on its own. Each
 * original exposure is cached the first time it is seen, so turning the switch back on restores
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;

namespace WildBoar
{
    public static class AnemoneSwitch
    {
        private static bool _enabled = false;

        /// <summary>
        /// Keyed by proxy Guid. A value is stored only once, before its first change, so a later
        /// hidden value never replaces the original.
        /// </summary>
        private static readonly Dictionary<Guid, GH_Exposure> _originals = new Dictionary<Guid, GH_Exposure>();

        public static bool Enabled { get { return _enabled; } }

        public static void SetEnabled(bool enabled)
        {
            // Repeating the current state returns at once, without saving or refreshing.
            if (_enabled == enabled) return;
            _enabled = enabled;
            MiniFeatureStateStore.Save("Anemone Switch", enabled);
            Apply();
        }

        /// <summary>
        /// Shows the Anemone components when the switch is enabled and hides them otherwise,
        /// then refreshes the ribbon and the active canvas.
        /// </summary>
        public static void Apply()
        {
            try
            {
                GH_ComponentServer server = Grasshopper.Instances.ComponentServer;
                if (server == null) return;

                IList<IGH_ObjectProxy> proxies = server.ObjectProxies;
                if (proxies == null) return;

                foreach (IGH_ObjectProxy proxy in proxies)
                {
                    if (proxy == null) continue;
                    IGH_InstanceDescription desc = proxy.Desc;
                    string subCategory = (desc != null) ? (desc.SubCategory ?? "") : "";
                    if (string.IsNullOrEmpty(subCategory)) continue;

                    // The match is ordinal and case-sensitive anywhere in the text, so "Anemone"
                    // matches but "anemone" does not.
                    bool isAnemone = subCategory.IndexOf("Anemone", StringComparison.Ordinal) >= 0;
                    if (!isAnemone) continue;

                    if (!_originals.ContainsKey(proxy.Guid))
                        _originals[proxy.Guid] = proxy.Exposure;

                    if (_enabled)
                        proxy.Exposure = _originals[proxy.Guid];
                    else
                        proxy.Exposure = GH_Exposure.hidden;
                }

                // Each refresh has its own try, so a failure in one still lets the other run. The
                // outer catch means Apply never throws.
                try
                {
                    GH_ComponentServer.UpdateRibbonUI();
                }
                catch { }

                try
                {
                    GH_Canvas canvas = Grasshopper.Instances.ActiveCanvas;
                    if (canvas != null)
                        canvas.Refresh();
                }
                catch { }
            }
            catch { }
        }
    }
}
