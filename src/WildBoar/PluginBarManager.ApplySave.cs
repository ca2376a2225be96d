/*
 * Maps Grasshopper ribbon tabs to saved visibility states and persists them. GetTabSourceName
 * finds the first component proxy whose category equals a tab's full name and reports the name of
 * the library behind it. ApplyStates resolves state identities against the current ribbon's tabs,
 * keeps the first state for each identity, appends every unmentioned tab as visible, and hands the
 * ordered list to ApplyResolved. SaveStates applies first, then writes numbered entries to
 * PluginBarConfig and clears the config cache. All three swallow exceptions without reporting
 * them.
 */
using System;
using System.Collections.Generic;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel;

namespace WildBoar
{
    public static partial class PluginBarManager
    {
        public static string GetTabSourceName(GH_RibbonTab tab)
        {
            // A null tab or a tab without a full name gives the same empty result as no match.
            if ((object)tab == null || IsNullOrEmptyString(GetTabFullName(tab)))
                return string.Empty;

            try
            {
                // Only the first proxy whose category equals the tab name decides the result, and
                // the ordinal comparison means case must match exactly.
                foreach (IGH_ObjectProxy proxy in GetObjectProxies(GetComponentServer()))
                {
                    if (proxy == null || GetProxyDescription(proxy) == null)
                        continue;

                    if (!StringsEqual(GetDescriptionCategory(GetProxyDescription(proxy)), GetTabFullName(tab), StringComparison.Ordinal))
                        continue;

                    // The library's assembly info name is preferred; if it is missing or empty,
                    // the name of the assembly defining the proxy's object type is used.
                    GH_AssemblyInfo assemblyInfo = FindAssemblyInfo(GetComponentServer(), GetProxyLibraryGuid(proxy));
                    if (assemblyInfo != null && !IsNullOrEmptyString(GetAssemblyInfoName(assemblyInfo)))
                        return GetAssemblyInfoName(assemblyInfo);

                    return GetAssemblyNameText(GetAssemblyName(GetTypeAssembly(GetObjectType(proxy))));
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        public static void ApplyStates(IList<PluginBarItemState> states)
        {
            if (states == null)
                return;

            GH_RibbonTab gH_RibbonTab = default(GH_RibbonTab);
            try
            {
                GH_Ribbon gH_Ribbon = CurrentRibbon();
                if ((object)gH_Ribbon == null)
                {
                    return;
                }

                Dictionary<string, GH_RibbonTab> dictionary = Universe(gH_Ribbon);
                List<PluginBarItemState> list = new List<PluginBarItemState>();
                // Holds the identities already placed, so for a duplicate the first occurrence
                // wins: [A hidden, A visible] keeps A hidden.
                HashSet<string> hashSet = new HashSet<string>((IEqualityComparer<string>)GetOrdinalComparer());
                foreach (PluginBarItemState state in states)
                {
                    if (state == null || IsNullOrEmptyString(state.Identity) || !hashSet.Add(state.Identity))
                    {
                        continue;
                    }

                    // Identities with no tab on the current ribbon are logged and left out of the
                    // resolved list.
                    if (!dictionary.ContainsKey(state.Identity))
                    {
                        Log(Module1.GetFormatPrefix<string>(unchecked(1945932198u + 3304340694u) ^ 216581214u ^ 216581214u) + state.Identity);
                        continue;
                    }

                    if (dictionary.TryGetValue(state.Identity, out gH_RibbonTab))
                    {
                        list.Add(new PluginBarItemState
                        {
                            Tab = gH_RibbonTab,
                            Visible = state.Visible
                        });
                    }
                }

                // Tabs not named in states follow the listed ones in dictionary order and are
                // always visible: states [B hidden] with tabs A, B, C gives B hidden, then A and C
                // visible.
                foreach (KeyValuePair<string, GH_RibbonTab> item in dictionary)
                {
                    if (hashSet.Add(item.Key))
                    {
                        list.Add(new PluginBarItemState
                        {
                            Tab = item.Value,
                            Visible = true
                        });
                    }
                }

                ApplyResolved(gH_Ribbon, list);
            }
            catch
            {
            }
        }

        public static void SaveStates(IList<PluginBarItemState> states)
        {
            // The ribbon is changed before anything is written, so it reflects the states even if
            // saving later throws.
            ApplyStates(states);

            if (states == null)
            {
                return;
            }

            try
            {
                List<ToolbarLayoutEntry> entries = new List<ToolbarLayoutEntry>();
                // Unlike ApplyStates, duplicates and identities missing from the ribbon are kept;
                // Order counts only kept entries, so [null, A, B] gives A order 0 and B order 1.
                for (int i = 0; i < states.Count; i++)
                {
                    PluginBarItemState pluginBarItemState = states[i];
                    if (pluginBarItemState == null || IsNullOrEmptyString(pluginBarItemState.Identity))
                    {
                        continue;
                    }

                    entries.Add(new ToolbarLayoutEntry
                    {
                        Identity = pluginBarItemState.Identity,
                        Visible = pluginBarItemState.Visible,
                        Order = entries.Count
                    });
                }

                PluginBarConfig.Save(entries);
                // Skipped when Save throws, because the catch is entered first.
                InvalidateConfigCache();
            }
            catch
            {
            }
        }

    }
}
