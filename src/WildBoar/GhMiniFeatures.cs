/*
 * Assembles the toggle entries the panel shows, each pairing a label and description with a getter
 * and setter that read and write state held by another static class. A new list with new delegates
 * is built on each call, so nothing is cached here. Entries come in this order: the two fixed
 * entries, then whatever CanvasEfficiencyFeatures.All returns, then six wire and canvas entries.
 */
using System;
using System.Collections.Generic;
using AlneVia;

namespace WildBoar {
    /// <summary>
    /// Collection of small feature toggles listed together in the QoL panel.
    /// Each entry has a stable Name; the underlying feature still lives in its
    /// own static class (CanvasGridState, MiddleDragPanHook, etc.) and this
    /// catalog is the read/write shim the panel actually drives.
    /// </summary>
    public static class GhMiniFeatures {
        public static List<GhMiniFeature> All() {
            var list = new List<GhMiniFeature> {
                new GhMiniFeature {
                    // Canvas Grid is the only entry built here without setting Persist, so it
                    // takes whatever default GhMiniFeature gives that property.
                    Name        = "Canvas Grid",
                    Description = "M = toggle a faint paper grid behind the canvas.",
                    IsToggle    = true,
                    GetChecked  = () => CanvasGridState.GetShown(),
                    SetChecked  = v => {
                        CanvasGridState.SetShown(v);
                    },
                },
                new GhMiniFeature {
                    Name        = "Space-Pan Mode",
                    Description = "Drag the canvas with your middle mouse button — or the left mouse button while SHIFT is held — like Flash / FigJam / Vexel.",
                    IsToggle    = true,
                    Persist     = true,
                    GetChecked  = () => MiddleDragPanHook.Enabled,
                    SetChecked  = v => {
                        // Exceptions from Enable or Disable are discarded, so after a failed
                        // switch the getter keeps reporting MiddleDragPanHook.Enabled, which may
                        // differ from the value the panel asked for.
                        try {
                            if (v) MiddleDragPanHook.Enable();
                            else   MiddleDragPanHook.Disable();
                        } catch { }
                    },
                },
            };
            // Canvas efficiency features registered alongside the entries above.
            list.AddRange(CanvasEfficiencyFeatures.All());
            // This entry is bound to ToolbarController.CommandLineEnabled, so toggling it flips
            // that flag directly; changing the binding changes what this checkbox controls.
            list.Add(new GhMiniFeature {
                Name        = "Wire Highlight",
                Description = "Hover any wire to light it up green; click to select.",
                IsToggle    = true,
                Persist     = true,
                GetChecked  = () => ToolbarController.CommandLineEnabled,
                SetChecked  = v => { ToolbarController.CommandLineEnabled = v; },
            });
            list.Add(new GhMiniFeature {
                Name        = "Wire Alt+Click Break",
                Description = "Hover a wire and hold ALT — the wire flashes red. Click to break it.",
                IsToggle    = true,
                Persist     = true,
                GetChecked  = () => WireBreakTool.Enabled,
                SetChecked  = v => { WireBreakTool.Enabled = v; },
            });
            // Some setters call a SetEnabled method and others assign an Enabled property; each
            // mirrors what the matching class exposes, so switch one style for the other only
            // where that class offers it.
            list.Add(new GhMiniFeature {
                Name        = "Wire Right-Click Menu",
                Description = "Right-click the green wire for Delete / Multiply / Graft.",
                IsToggle    = true,
                Persist     = true,
                GetChecked  = () => WireContextMenu.Enabled,
                SetChecked  = v => { WireContextMenu.SetEnabled(v); },
            });
            list.Add(new GhMiniFeature {
                Name        = "Double-Click Search",
                Description = "Double left-click any point → Grasshopper search box.",
                IsToggle    = true,
                Persist     = true,
                GetChecked  = () => DoubleClickSearchBox.Enabled,
                SetChecked  = v => { DoubleClickSearchBox.SetEnabled(v); },
            });
            // This toggle only switches SideViewport.Enabled; tearing the viewport down when the
            // canvas is destroyed is done separately, by GhRestartReset.
            list.Add(new GhMiniFeature {
                Name        = "Side-Viewport Preview",
                Description = "Float the 3D viewport panel (EH Ctrl+J) next to the GH canvas.",
                IsToggle    = true,
                Persist     = true,
                GetChecked  = () => SideViewport.Enabled,
                SetChecked  = v => { SideViewport.Enabled = v; },
            });
            list.Add(new GhMiniFeature {
                Name        = "Anemone Switch",
                Description = "EH Tab: auto-detect an Anemone component under the cursor and flip its mode.",
                IsToggle    = true,
                Persist     = true,
                GetChecked  = () => AnemoneSwitch.Enabled,
                SetChecked  = v => { AnemoneSwitch.SetEnabled(v); },
            });
            // The caller owns the returned list; because it is rebuilt each time, adding or
            // removing items does not affect later calls.
            return list;
        }
    }
}
