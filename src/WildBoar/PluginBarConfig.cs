/*
 * Persists a toolbar tab layout as an XML file under a fixed subfolder of the user's roaming
 * application-data folder. Load reads Tab elements into ToolbarLayoutEntry objects, Save writes
 * them back, and Delete removes the file. All three swallow exceptions, so callers see a failure
 * only as a null result from Load or an unchanged file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace WildBoar
{
    public static class PluginBarConfig
    {
        /// <summary>
        /// Written as the Version attribute on save; Load does not read it back.
        /// </summary>
        private const int CurrentVersion = 1;

        public static string ConfigPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dalrerel", "plugin-bar.xml"); }
        }

        /// <summary>
        /// Returns null when the file is absent, unreadable, or has a root other than PluginBar,
        /// which keeps "no saved layout" distinct from an empty list.
        /// </summary>
        public static List<ToolbarLayoutEntry> Load()
        {
            try
            {
                var path = ConfigPath;
                if (!File.Exists(path))
                    return null;

                var doc = XElement.Load(path);
                if (doc == null)
                    return null;
                if (doc.Name != "PluginBar")
                    return null;

                var entries = new List<ToolbarLayoutEntry>();
                foreach (var tabEl in doc.Elements("Tab"))
                {
                    var entry = new ToolbarLayoutEntry();

                    var idAttr = tabEl.Attribute("Id");
                    if (idAttr != null && !string.IsNullOrEmpty(idAttr.Value))
                        entry.Identity = idAttr.Value;

                    var visibleAttr = tabEl.Attribute("Visible");
                    // A missing attribute, or any value other than "false" in any letter case,
                    // counts as visible.
                    entry.Visible = visibleAttr == null || !string.Equals(visibleAttr.Value, "false", StringComparison.OrdinalIgnoreCase);

                    var orderAttr = tabEl.Attribute("Order");
                    // A missing or non-numeric Order falls back to the entry's position in the
                    // file; for example, the third Tab with no Order gets 2.
                    if (orderAttr != null && int.TryParse(orderAttr.Value, out int order))
                        entry.Order = order;
                    else
                        entry.Order = entries.Count;

                    entries.Add(entry);
                }
                return entries;
            }
            catch
            {
                return null;
            }
        }

        public static void Save(IList<ToolbarLayoutEntry> entries)
        {
            try
            {
                var path = ConfigPath;
                var dir = Path.GetDirectoryName(path);
                // Creates the folder before writing; CreateDirectory does nothing if it already
                // exists.
                Directory.CreateDirectory(dir);

                var doc = new XElement("PluginBar",
                    new XAttribute("Version", CurrentVersion));

                if (entries != null)
                {
                    foreach (var entry in entries)
                    {
                        // Null entries and entries with no identity are skipped, so every written
                        // Tab has a non-empty Id.
                        if (entry == null || string.IsNullOrEmpty(entry.Identity))
                            continue;

                        doc.Add(new XElement("Tab",
                            new XAttribute("Id", entry.Identity),
                            new XAttribute("Visible", entry.Visible ? "true" : "false"),
                            new XAttribute("Order", entry.Order)));
                    }
                }

                doc.Save(path);
            }
            catch
            {
                // ignore
            }
        }

        public static void Delete()
        {
            try
            {
                var path = ConfigPath;
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
                // ignore
            }
        }
    }
}
