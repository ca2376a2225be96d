/*
 * Stores a map from string keys to a Start (true) or End (false) flag as XML under the user's
 * application-data folder. Load reads that file into an ordinal-keyed dictionary, Save rewrites
 * the whole file from a list of pairs, and Delete removes it. All three swallow exceptions, so a
 * failure shows up only as an empty dictionary or as no change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace WildBoar
{
    /// <summary>
    /// 위젯 정렬 상태 저장·복원. %APPDATA%에 XML로 저장 (전체 캐드버전 공유)
    /// </summary>
    public static class WidgetLayoutConfig
    {
        /// <summary>
        /// Evaluated on each access, resolving to ApplicationData\WildBoarEx\WidgetLayout.xml.
        /// </summary>
        public static string ConfigPath =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "WildBoarEx", "WidgetLayout.xml");

        /// <summary>
        /// 저장된 정렬 상태 로드. 키=렌더 엔트리 식별자, 값=Start(true)/End(false).
        /// 파일이 없으면 빈 딕셔너리.
        /// </summary>
        public static Dictionary<string, bool> Load()
        {
            // Ordinal comparison makes keys case-sensitive, so "A" and "a" are separate entries.
            var result = new Dictionary<string, bool>(StringComparer.Ordinal);
            try
            {
                if (!File.Exists(ConfigPath)) return result;
                var root = XElement.Load(ConfigPath);
                // A root element with any other name is treated like a missing file, giving an
                // empty result.
                if (root == null || root.Name != "WildBoarWidgetLayout") return result;
                foreach (var child in root.Elements("Entry"))
                {
                    var keyAttr = child.Attribute("Key");
                    var startAttr = child.Attribute("Start");
                    if (keyAttr == null || string.IsNullOrEmpty(keyAttr.Value)) continue;
                    // Only "False" in any casing yields false; a missing attribute or other text
                    // such as "no" yields true, and a repeated key keeps its last value.
                    result[keyAttr.Value] =
                        startAttr == null || !string.Equals(startAttr.Value, "False", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch { /* 손상된 파일은 무시 */ }
            return result;
        }

        /// <summary>
        /// 정렬 상태 저장. 예외는 내부에서 삼킴 (레이아웃 조작에 영향 주지 않음).
        /// </summary>
        public static void Save(IList<KeyValuePair<string, bool>> entries)
        {
            try
            {
                string dir = Path.GetDirectoryName(ConfigPath);
                // Creates the folder so the first save can write; an existing folder is left as
                // is.
                Directory.CreateDirectory(dir);
                var root = new XElement("WildBoarWidgetLayout");
                // A null list still saves an empty root, which clears all stored entries.
                if (entries != null)
                {
                    foreach (var kv in entries)
                    {
                        if (string.IsNullOrEmpty(kv.Key)) continue;
                        root.Add(new XElement("Entry",
                            new XAttribute("Key", kv.Key),
                            new XAttribute("Start", kv.Value ? "True" : "False")));
                    }
                }
                root.Save(ConfigPath);
            }
            catch { /* 저장 실패는 조용히 무시 */ }
        }

        public static void Delete()
        {
            try { if (File.Exists(ConfigPath)) File.Delete(ConfigPath); } catch { }
        }
    }
}
