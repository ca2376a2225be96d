/*
 * Stores on/off switches for named UI bars in an XML file under the user's roaming application
 * data folder, and defines a data holder for canvas keyboard shortcuts. Set reads every stored
 * switch through LoadAll, changes one key and rewrites the whole file, so each write carries all
 * existing keys forward. IsEnabled also calls LoadAll, so the file is read again on every query
 * with no caching. Read and write failures are swallowed, so callers get false or an unchanged
 * file instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using Grasshopper.Kernel;

namespace WildBoar
{
    /// <summary>
    /// The three constants are key names that callers can pass to IsEnabled and Set, but any
    /// non-empty string is accepted as a key.
    /// </summary>
    public static class BarManagerSwitches
    {
        public const string MenuBar = "menuBar";
        public const string PluginBar = "pluginBar";
        public const string CanvasToolbar = "canvasToolbar";
        /// <summary>
        /// Resolves to AppData, then WildBoar, then Security, then PanelLayout.xml, and is rebuilt
        /// on each access.
        /// </summary>
        public static string StatePath => CombinePaths(CombineThreePaths(GetSpecialFolderPath(Environment.SpecialFolder.ApplicationData), "WildBoar", "Security"), "PanelLayout.xml");
        private static void Log(string message) { DiagnosticLog.Write("[BarMgr] " + message); }
        /// <summary>
        /// Returns true only when the file holds an entry for the key with Enabled set to true. A
        /// null or empty key, an absent key, a disabled entry or any exception all give false.
        /// </summary>
        public static bool IsEnabled(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                    return false;
                bool enabled;
                if (LoadAll().TryGetValue(key, out enabled))
                    return enabled;
                return false;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Null or empty keys are ignored. A failure anywhere, such as a locked file, leaves the
        /// file as it was and logs nothing.
        /// </summary>
        public static void Set(string key, bool enabled)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                    return;
                // Loading first keeps every other stored key; saving only the new pair would drop
                // them from the file.
                var dict = LoadAll();
                dict[key] = enabled;
                var path = StatePath;
                // XElement.Save fails when the folder is missing, so the folder is created first;
                // this does nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var root = new XElement("BarManagerState");
                foreach (var kv in dict)
                    root.Add(new XElement("BarState", new object[] { new XAttribute("Key", kv.Key), new XAttribute("Enabled", kv.Value ? "true" : "false") }));
                root.Save(path);
                // Runs only after the save succeeded, because an exception jumps straight to the
                // empty catch.
                Log(key + ": " + (enabled ? "enabled" : "disabled"));
            }
            catch { }
        }
        /// <summary>
        /// Returns an empty dictionary when the file is missing, cannot be parsed or has a root
        /// element other than BarManagerState. Elements whose Key attribute is missing or empty are
        /// skipped.
        /// </summary>
        public static Dictionary<string, bool> LoadAll()
        {
            // Ordinal comparison makes keys case-sensitive, so "menuBar" and "MenuBar" are
            // separate switches.
            var result = new Dictionary<string, bool>(StringComparer.Ordinal);
            try
            {
                var path = StatePath;
                if (!File.Exists(path))
                    return result;
                var doc = XElement.Load(path);
                if (doc == null)
                    return result;
                if (doc.Name != "BarManagerState")
                    return result;
                foreach (var el in doc.Elements("BarState"))
                {
                    var keyAttribute = el.Attribute("Key");
                    if (keyAttribute == null)
                        continue;
                    if (string.IsNullOrEmpty(keyAttribute.Value))
                        continue;
                    var enabledAttribute = el.Attribute("Enabled");
                    // A missing Enabled attribute, or any value other than "true" in some casing
                    // (for example "yes" or "1"), reads as disabled.
                    bool enabled = enabledAttribute != null && "true".Equals(enabledAttribute.Value, StringComparison.OrdinalIgnoreCase);
                    // If the file repeats a key, the last element wins. For example, true followed
                    // by false for the same key gives false.
                    result[keyAttribute.Value] = enabled;
                }
            }
            catch { }
            return result;
        }
        /// <summary>
        /// These internal helpers each pass their arguments straight to the matching framework call
        /// and add no checks or handling of their own.
        /// </summary>
        internal static string GetSpecialFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }
        internal static string CombineThreePaths(string first, string second, string third)
        {
            return Path.Combine(first, second, third);
        }
        internal static string CombinePaths(string first, string second)
        {
            return Path.Combine(first, second);
        }
        internal static bool IsMissingKey(string value)
        {
            return string.IsNullOrEmpty(value);
        }
        internal static string GetParentDirectory(string path)
        {
            return Path.GetDirectoryName(path);
        }
        internal static DirectoryInfo EnsureDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }
        internal static XName ToXName(string name)
        {
            return (XName)name;
        }
        internal static XElement CreateElement(XName name)
        {
            return new XElement(name);
        }
        internal static XAttribute CreateAttribute(XName name, object value)
        {
            return new XAttribute(name, value);
        }
        internal static XElement CreateElementWithContent(XName name, object[] content)
        {
            return new XElement(name, content);
        }
        internal static void AddToContainer(XContainer container, object content)
        {
            container.Add(content);
        }
        internal static void SaveElement(XElement element, string path)
        {
            element.Save(path);
        }
        internal static StringComparer CreateOrdinalComparer()
        {
            return StringComparer.Ordinal;
        }
        internal static bool FileExists(string path)
        {
            return File.Exists(path);
        }
        internal static XElement LoadElement(string path)
        {
            return XElement.Load(path);
        }
        internal static XName GetElementName(XElement element)
        {
            return element.Name;
        }
        internal static bool NameDiffers(XName first, XName second)
        {
            return first != second;
        }
        internal static IEnumerable<XElement> GetChildElements(XContainer container, XName name)
        {
            return container.Elements(name);
        }
        internal static XAttribute GetAttribute(XElement element, XName name)
        {
            return element.Attribute(name);
        }
        internal static string GetAttributeValue(XAttribute attribute)
        {
            return attribute.Value;
        }
        internal static bool EqualsIgnoreCase(string first, string second, StringComparison comparison)
        {
            return string.Equals(first, second, comparison);
        }
        internal static bool AdvanceEnumerator(IEnumerator enumerator)
        {
            return enumerator.MoveNext();
        }
        internal static void DisposeObject(IDisposable disposable)
        {
            disposable.Dispose();
        }
    }
    /// <summary>
    /// Holds data only; the class does not check its fields or run Execute itself.
    /// </summary>
    public class CanvasShortcutEntry
    {
        public string Id;
        /// <summary>
        /// Starts as true, while the other bool fields start as false.
        /// </summary>
        public bool NeedsSelection = true;
        public Keys Key;
        public string DisplayText;
        public string TooltipText;
        public bool IsFixed;
        public bool RequiresGhForeground;
        public Action<GH_Document, IList<IGH_DocumentObject>> Execute;
    }
}
