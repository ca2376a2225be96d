/*
 * Saves toolbar entries to one XML file under the user's roaming application data, reads them
 * back, and deletes that file. Load returns null when the file is missing, cannot be parsed, or
 * has a root other than "toolbars", so callers can tell "nothing saved" apart from an empty list.
 * Save and Delete catch every exception, so callers never learn that a write failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace WildBoar
{
  /// <summary>
  /// Persists Rhino toolbar visibility and order as XML under AppData.
  /// </summary>
  public static class ToolbarLayoutConfig
  {
    private const int CurrentVersion = 1;

    public static string ConfigPath => Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WildBoar", "wild boar"), "toolbar_layout.xml");

    public static List<ToolbarLayoutEntry> Load()
    {
      try
      {
        string path = ConfigPath;
        if (!File.Exists(path))
          return null;
        XElement root = XElement.Load(path);
        if (root == null || root.Name != "toolbars")
          return null;
        List<ToolbarLayoutEntry> list = new List<ToolbarLayoutEntry>();
        foreach (XElement toolbarElement in root.Elements("toolbar"))
        {
          XAttribute identityAttribute = toolbarElement.Attribute("identity");
          // Entries with no identity are skipped and do not raise list.Count, so they do not shift
          // the fallback order of later entries.
          if (string.IsNullOrEmpty(identityAttribute?.Value))
            continue;
          XAttribute visibleAttribute = toolbarElement.Attribute("visible");
          XAttribute orderAttribute = toolbarElement.Attribute("order");
          ToolbarLayoutEntry entry = new ToolbarLayoutEntry();
          entry.Identity = identityAttribute.Value;
          // Visibility defaults to true. Only the text "false", in any letter case, hides a
          // toolbar, so "0" or "no" still load as visible.
          entry.Visible = visibleAttribute == null || !string.Equals(visibleAttribute.Value, "false", StringComparison.OrdinalIgnoreCase);
          // A missing or non-integer order falls back to the entry's position among the entries
          // kept so far. For example, the third kept entry gets 2, which may equal an explicit
          // order on another entry.
          entry.Order = orderAttribute != null && int.TryParse(orderAttribute.Value, out int orderValue) ? orderValue : list.Count;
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
        // Creates the folder on first use, or does nothing if it already exists, so that the save
        // below does not fail.
        Directory.CreateDirectory(dir);
        // A null list still writes an empty root, which Load then reads back as an empty list
        // rather than null.
        XElement root = new XElement("toolbars", new XAttribute("version", 1));
        if (entries != null)
        {
          foreach (ToolbarLayoutEntry entry in entries)
          {
            if (entry == null || string.IsNullOrEmpty(entry.Identity))
              continue;
            root.Add(new XElement("toolbar",
              new XAttribute("identity", entry.Identity),
              new XAttribute("visible", entry.Visible ? "true" : "false"),
              new XAttribute("order", entry.Order)));
          }
        }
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
          File.Delete(path);
      }
      catch
      {
      }
    }
  }
}
