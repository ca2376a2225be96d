/*
 * Stores a list of toolbar layout entries as an XML file in the user's application-data folder,
 * reads the list back, and deletes the file. The element and attribute names come from shared
 * constants. All three methods use the path from ConfigPath. Load rebuilds entries from the item
 * elements, and Save writes them under a root that carries a version attribute. Every method
 * swallows exceptions, so Load reports any failure as null, and Save and Delete fail silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace WildBoar
{
    public static class MenuLayoutConfig
    {
        /// <summary>
        /// Save writes this as the root's version attribute, but Load never reads it back.
        /// </summary>
        private const int CurrentVersion = 1;

        public static string ConfigPath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    Obfuscation.WbCfgDir,
                    Obfuscation.WbCfgSubDir,
                    Obfuscation.WbCfgFile);
            }
        }

        public static List<ToolbarLayoutEntry> Load()
        {
            try
            {
                string path = ConfigPath;

                if (!File.Exists(path))
                {
                    // Load returns null rather than an empty list, so callers can tell "no saved
                    // layout" apart from a saved layout with no items.
                    return null;
                }

                XElement root = XElement.Load(path);

                // Load treats a root with a different name the same as a missing file.
                if (root == null || root.Name != Obfuscation.cfgRoot)
                {
                    return null;
                }

                var list = new List<ToolbarLayoutEntry>();

                foreach (XElement item in root.Elements(Obfuscation.cfgItem))
                {
                    ToolbarLayoutEntry entry = new ToolbarLayoutEntry();

                    XAttribute idAttr = item.Attribute(Obfuscation.cfgId);
                    XAttribute visAttr = item.Attribute(Obfuscation.cfgVisible);
                    XAttribute orderAttr = item.Attribute(Obfuscation.cfgOrder);

                    // A missing or empty id leaves Identity at its default, but the entry is still
                    // added to the list.
                    if (idAttr != null && !String.IsNullOrEmpty(idAttr.Value))
                    {
                        entry.Identity = idAttr.Value;
                    }
                    // Visibility defaults to true. Only the false token, compared
                    // case-insensitively, hides an entry, so an absent attribute or any other
                    // value means visible.
                    entry.Visible = visAttr == null || !String.Equals(visAttr.Value, Obfuscation.cfgFalse, StringComparison.OrdinalIgnoreCase);

                    int o;
                    // A missing or unparsable order falls back to the item's position. For
                    // example, the third item, with two entries already in the list, gets order 2.
                    // Duplicate orders are kept as they are.
                    entry.Order = orderAttr != null && int.TryParse(orderAttr.Value, out o) ? o : list.Count;

                    list.Add(entry);
                }

                return list;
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
                string path = ConfigPath;
                string dir = Path.GetDirectoryName(path);

                // Creates the whole folder chain on the first save and does nothing if it already
                // exists.
                Directory.CreateDirectory(dir);

                XElement root = new XElement(Obfuscation.cfgRoot,
                    new XAttribute(Obfuscation.cfgVersion, CurrentVersion));

                if (entries != null)
                {
                    foreach (ToolbarLayoutEntry e in entries)
                    {
                        // Null entries and entries without an identity are skipped, so every item
                        // that is written has an id.
                        if (e == null || String.IsNullOrEmpty(e.Identity))
                        {
                            continue;
                        }

                        XElement item = new XElement(Obfuscation.cfgItem,
                            new XAttribute(Obfuscation.cfgId, e.Identity),
                            new XAttribute(Obfuscation.cfgVisible, e.Visible ? Obfuscation.cfgTrue : Obfuscation.cfgFalse),
                            new XAttribute(Obfuscation.cfgOrder, e.Order));

                        root.Add(item);
                    }
                }

                // Overwrites any existing file. Failures such as an unwritable folder are
                // swallowed by the empty catch.
                root.Save(path);
            }
            catch
            {
            }
        }

        public static void Delete()
        {
            try
            {
                string path = ConfigPath;

                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }
    }
}
