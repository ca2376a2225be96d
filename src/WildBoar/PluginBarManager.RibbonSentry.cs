/*
 * Restores the Grasshopper ribbon's plugin tabs to a saved order and watches ribbon painting.
 * RestoreToOriginalOrder lists the tabs named in _originalOrder first, then appends any other
 * current tabs, marks all visible, and hands the list to ApplyResolved. RibbonSentry intercepts
 * window messages to run OnRibbonBeforePaint.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.GUI.Ribbon;

namespace WildBoar
{
    /// <summary>
    /// Manages plugin ribbon panel tabs in Grasshopper.
    /// </summary>
    public static partial class PluginBarManager
    {
        private static void RestoreToOriginalOrder()
        {
            try
            {
                var ribbon = CurrentRibbon();
                if (ribbon == null) return;
                var tabMap = Universe(ribbon);
                var states = new List<PluginBarItemState>();
                // Shared by both loops, so each tab name enters states only once. For example,
                // saved order [B, A] with current tabs A, B, C yields B, A, C.
                var added = new HashSet<string>(StringComparer.Ordinal);
                if (_originalOrder != null)
                {
                    foreach (var fullName in _originalOrder)
                    {
                        // Saved names whose tab no longer exists in the ribbon are skipped.
                        if (!tabMap.TryGetValue(fullName, out var tab)) continue;
                        if (!added.Add(fullName)) continue;
                        states.Add(new PluginBarItemState { Tab = tab, Visible = true });
                    }
                }
                // Plugin tabs not in _originalOrder go to the end
                foreach (var kv in tabMap)
                {
                    if (!added.Add(kv.Key)) continue;
                    states.Add(new PluginBarItemState { Tab = kv.Value, Visible = true });
                }
                ApplyResolved(ribbon, states);
            }
            catch { }
        }

        private sealed class RibbonSentry : NativeWindow
        {
            protected override void WndProc(ref Message m)
            {
                // The hook runs before base.WndProc, so it acts before the default paint handling.
                if (m.Msg == WM_PAINT)
                {
                    OnRibbonBeforePaint();
                }
                base.WndProc(ref m);
            }
        }
    }
}
