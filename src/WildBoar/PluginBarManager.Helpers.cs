/*
 * Switches the plug-in bar between the saved layout and the host's own order. It also wraps the
 * Grasshopper ribbon, component-server and reflection calls the bar's code uses to list tabs,
 * match components to their plug-in, and show or hide tabs. SetEnabled stores the new state before
 * acting on it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Grasshopper;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel;

namespace WildBoar
{
    public static partial class PluginBarManager
    {
        /// <summary>Turns the plug-in bar on (the saved layout) or off (the host's own order).</summary>
        public static void SetEnabled(bool enabled)
        {
            // The key the install at load and the tab read.
            BarManagerSwitches.Set(Module1.ResolveSwitchKey<string>(unchecked(3180077236u - 1876704501u - 2728920932u) ^ 449278842u ^ 449278842u), enabled);
            // On: Install runs first, then the saved layout is applied over it.
            if (enabled)
            {
                Install();
                ApplySavedConfig();
            }
            else
            {
                // Off: there is no Install step; only the host's defaults are put back.
                RestoreDefaults();
            }
        }

        /// <summary>
        /// Null when no editor exists yet, so callers must check before using the ribbon.
        /// </summary>
        private static GH_Ribbon CurrentRibbon() => Instances.DocumentEditor?.Ribbon;

        private static List<GH_RibbonTab> GetRibbonTabs(GH_Ribbon ribbon) => ribbon.Tabs;

        private static string GetTabFullName(GH_RibbonTab tab) => tab.NameFull;

        private static bool IsNullOrEmptyString(string text) => string.IsNullOrEmpty(text);

        /// <summary>
        /// Ordinal, so names match by exact characters, case included.
        /// </summary>
        private static StringComparer GetOrdinalComparer() => StringComparer.Ordinal;

        private static bool StringsEqual(string a, string b, StringComparison comparison) => string.Equals(a, b, comparison);

        private static GH_ComponentServer GetComponentServer() => Instances.ComponentServer;

        private static IList<IGH_ObjectProxy> GetObjectProxies(GH_ComponentServer server) => server.ObjectProxies;

        private static IGH_InstanceDescription GetProxyDescription(IGH_ObjectProxy proxy) => proxy.Desc;

        private static string GetDescriptionCategory(IGH_InstanceDescription description) => description.Category;

        private static Guid GetProxyLibraryGuid(IGH_ObjectProxy proxy) => proxy.LibraryGuid;

        private static GH_AssemblyInfo FindAssemblyInfo(GH_ComponentServer server, Guid id) => server.FindAssemblyInfo(id);

        private static string GetAssemblyInfoName(GH_AssemblyInfo info) => info.Name;

        private static Type GetObjectType(IGH_ObjectProxy proxy) => proxy.Type;

        /// <summary>
        /// A component's type leads to its assembly's simple name, without version or culture.
        /// </summary>
        private static Assembly GetTypeAssembly(Type type) => type.Assembly;

        private static AssemblyName GetAssemblyName(Assembly assembly) => assembly.GetName();

        private static string GetAssemblyNameText(AssemblyName name) => name.Name;

        private static bool IsContentVisible(GH_RibbonTab tab) => tab.Visible;

        private static void SetContentVisible(GH_RibbonTab tab, bool visible) => tab.Visible = visible;

        /// <summary>
        /// After visibility changes, PerformLayout re-measures the ribbon and Refresh repaints it.
        /// </summary>
        private static void LayoutRibbonControl(GH_Ribbon ribbon) => ribbon.PerformLayout();

        private static void RefreshControl(GH_Ribbon ribbon) => ribbon.Refresh();
    }
}
