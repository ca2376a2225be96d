/*
 * Gives each toolbar item an identity string and reports display and source names for items.
 * Identities come from two passes over the same list: the first counts how often each type name
 * and each type-plus-tooltip key occurs, and the second uses those counts to choose the shortest
 * key that is unique. The result has one entry per item, in list order.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace WildBoar
{
    public class ToolbarLayoutEntry
    {
        public string Identity = string.Empty;
        public int Order;
        public bool Visible = true;
    }

    public static class ToolbarItemIdentity
    {
        /// <summary>
        /// A null list gives an empty result.
        /// </summary>
        public static List<string> BuildIdentities(IList<ToolStripItem> items)
        {
            var result = new List<string>();
            if (items == null) return result;

            var typeCounts = new Dictionary<string, int>(System.StringComparer.Ordinal);
            var bareCounts = new Dictionary<string, int>(System.StringComparer.Ordinal);
            foreach (ToolStripItem item in items)
            {
                string typeName = TypeName(item);
                int count;
                // A missing key leaves count at 0, so the first sighting stores 1.
                typeCounts.TryGetValue(typeName, out count);
                typeCounts[typeName] = count + 1;
                string bare = typeName + Module1.ResolveFallbackKey<string>(275758497u) + (item.ToolTipText ?? string.Empty);
                bareCounts.TryGetValue(bare, out count);
                bareCounts[bare] = count + 1;
            }

            var seen = new Dictionary<string, int>(System.StringComparer.Ordinal);
            foreach (ToolStripItem item in items)
            {
                string typeName = TypeName(item);
                // The type name alone is used only when no other item shares that type.
                if (typeCounts[typeName] == 1)
                {
                    result.Add(typeName);
                    continue;
                }

                // The separator string here must be the one used in the counting pass, or this
                // lookup fails.
                string bare = typeName + Module1.ResolveFallbackKey<string>(275758497u) + (item.ToolTipText ?? string.Empty);
                if (bareCounts[bare] == 1)
                {
                    result.Add(bare);
                    continue;
                }

                // Example: two items of one type, both with the tooltip "Save", share a bare key;
                // they get that key plus the suffix and 1, then 2, in list order.
                int n;
                seen.TryGetValue(bare, out n);
                n++;
                seen[bare] = n;
                result.Add(bare + Module1.GetCopyCheckText<string>(2511312216u) + n);
            }
            return result;
        }

        public static string GetDisplayName(ToolStripItem item)
        {
            if (item == null) return string.Empty;
            // Tooltip text is preferred over Text; whitespace-only values are skipped.
            if (!string.IsNullOrWhiteSpace(item.ToolTipText)) return item.ToolTipText;
            if (!string.IsNullOrWhiteSpace(item.Text)) return item.Text;
            return item.GetType().Name;
        }

        /// <summary>Who put the item there: the plug-in tags the items it adds, the host's carry no tag.</summary>
        public static string GetSourceName(ToolStripItem item)
        {
            if (item == null) return string.Empty;
            // Any string Tag counts, whatever its content.
            return item.Tag is string ? BoarNames.Sln : "Grasshopper";
        }

        private static string TypeName(ToolStripItem item)
        {
            string typeName = item.GetType().FullName;
            // Falls back to the short name when FullName is null or empty.
            if (!string.IsNullOrEmpty(typeName)) return typeName;
            return item.GetType().Name;
        }
    }
}
