// Stand-in for the host's settings server: values by key, kept in a plain text file (one
// "key=value" line each) under the user's application-data folder. Not the host's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Grasshopper.Kernel
{
    public class GH_SettingsServer
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly string _file;

        public GH_SettingsServer(string name)
        {
            // This stub keeps the values as escaped key=value lines in a .settings file, unlike
            // Grasshopper's own settings server, which keeps each set as an XML file in that
            // folder, so the host's saved settings are neither read nor written here.
            _file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", name + ".settings");
            if (!File.Exists(_file)) return;
            foreach (string line in File.ReadAllLines(_file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) _values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
            }
        }

        private T Get<T>(string key, T fallback, Func<string, T> parse)
        {
            if (!_values.TryGetValue(key, out string text)) return fallback;
            try { return parse(text); } catch (FormatException) { return fallback; }
        }

        public string GetValue(string key, string fallback) => Get(key, fallback, s => s);
        public bool GetValue(string key, bool fallback) => Get(key, fallback, bool.Parse);
        // A whole number written as a double reads back as an int.
        public int GetValue(string key, int fallback) => Get(key, fallback, s => (int)double.Parse(s, CultureInfo.InvariantCulture));
        public System.Drawing.Color GetValue(string key, System.Drawing.Color fallback) => Get(key, fallback, s => System.Drawing.Color.FromArgb(int.Parse(s, CultureInfo.InvariantCulture)));
        public double GetValue(string key, double fallback) => Get(key, fallback, s => double.Parse(s, CultureInfo.InvariantCulture));

        public void SetValue(string key, string value) => Set(key, value ?? "");
        public void SetValue(string key, bool value) => Set(key, value.ToString());
        public void SetValue(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public void SetValue(string key, double value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public void SetValue(string key, System.Drawing.Color value) => Set(key, value.ToArgb().ToString(CultureInfo.InvariantCulture));

        public void DeleteValue(string key)
        {
            if (_values.Remove(key)) Save();
        }

        private void Set(string key, string value)
        {
            _values[key] = value;
            Save();
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllLines(_file, _values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        }
    }
}
