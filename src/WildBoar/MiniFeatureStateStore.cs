/*
 * Keeps a name-to-bool map of toggle states in one XML file, and LoadAll is the single reader that
 * Load and Save both build on. Save reads the whole map, changes one entry and writes the whole
 * file back. RestoreAll pushes saved values onto registered features through Load, which reparses
 * the file once per feature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace WildBoar
{
    // Persists the on/off state of toggle-style (IsToggle == true) mini-features
    // to a small XML file under %APPDATA%.
    //
    // Save never throws - a failed disk write isn't worth interrupting the user
    // over.
    public static class MiniFeatureStateStore
    {
        public static string StatePath { get {
            // Recomputed on every access, so each Load, Save and LoadAll call resolves the path
            // again.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                BoarNames.Sln,
                "wmenus-state.xml");
        } }
        private static void Log(string message) { DiagnosticLog.Write("MiniFeatureStateStore: " + message); }

        // Returns null when the file or the named entry doesn't exist yet
        public static bool? Load(string name)
        {
            bool value;
            try
            {
                if (string.IsNullOrEmpty(name)) { return null; }
                // Parses the whole file for this one lookup; there is no cache between calls.
                if (LoadAll().TryGetValue(name, out value))
                {
                    return value;
                }
            }
            catch { }

            return null;
        }

        public static void Save(string name, bool isChecked)
        {
            try
            {
                if (string.IsNullOrEmpty(name)) { return; }
                var states = LoadAll();
                // Read-modify-write: if the existing file can't be parsed, LoadAll returns an
                // empty map and the rewritten file holds only this entry.
                states[name] = isChecked;

                var path = StatePath;
                // Needed on the first save, when the application-data subfolder may not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var doc = new XElement("MiniFeatures");
                foreach (var kv in states) { doc.Add(new XElement("Feature",
                    new XAttribute("Name", kv.Key),
                    new XAttribute("Checked", kv.Value ? "true" : "false"))); }
                doc.Save(path);
            }
            catch { }
        }

        // Walks every registered IsToggle mini-feature and re-runs its
        // SetChecked with the last saved value.
        public static void RestoreAll()
        {
            try
            {
                foreach (var feature in GhMiniFeatures.All())
                {
                    if (feature == null || !feature.IsToggle || feature.SetChecked == null || feature.GetChecked == null || !feature.Persist)
                    {
                        continue;
                    }

                    var saved = Load(feature.Name);
                    if (saved == null)
                    {
                        continue;
                    }

                    try
                    {
                        bool current;
                        // If reading the current state throws, current is set to the opposite of
                        // the saved value, so the comparison below always calls SetChecked.
                        try { current = feature.GetChecked(); }
                        catch { current = !saved.Value; }
                        if (current != saved.Value)
                        {
                            feature.SetChecked(saved.Value);
                        }
                    }
                    catch (Exception e) { Log("restore failed for " + feature.Name + ": " + e); }
                }
            }
            catch { }
        }

        public static Dictionary<string, bool> LoadAll()
        {
            // Ordinal keys make names case-sensitive, so "Foo" and "foo" are separate entries.
            var result = new Dictionary<string, bool>(StringComparer.Ordinal);
            try
            {
                var path = StatePath;
                if (path == null || !File.Exists(path)) { return result; }
                var doc = XElement.Load(path);
                // A file whose root element is not MiniFeatures is treated like a missing file and
                // yields an empty map.
                if (doc == null || doc.Name != "MiniFeatures") { return result; }
                foreach (var f in doc.Elements("Feature"))
                {
                    XAttribute name = f.Attribute("Name");
                    if (name == null || string.IsNullOrEmpty(name.Value))
                    {
                        continue;
                    }
                    XAttribute checked_ = f.Attribute("Checked");
                    // Only a case-insensitive "true" counts as checked: "TRUE" gives true, while
                    // "yes" or a missing attribute gives false. A repeated name keeps the last
                    // value.
                    result[name.Value] = checked_ != null && string.Equals(checked_.Value, "true", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch { }

            return result;
        }
    }
}
