/*
 * Manages the default ribbon tab order and makes sure some tab is shown. A one-time snapshot
 * stores a fixed list of built-in tab names, followed by any other tabs on the current ribbon.
 * Those other tabs are sorted by their name with a leading non-ASCII prefix removed.
 * RestoreDefaults deletes the saved configuration, clears the config cache, calls the
 * restore-to-original step and then clears the expected fingerprint. Errors in these steps are
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Interop;
using Grasshopper.GUI.Ribbon;
using Grasshopper.GUI;
using Grasshopper;

namespace WildBoar
{
    /// <summary>
    /// 管理插件Tab栏的显示顺序
    /// </summary>
    public static partial class PluginBarManager
    {
        private static void EnsureActiveTab(GH_Ribbon ribbon)
        {
            try
            {
                if (ribbon.Tabs.Count == 0)
                {
                    return;
                }

                foreach (var tab in ribbon.Tabs)
                {
                    if (tab != null && IsContentVisible(tab))
                    {
                        return;
                    }
                }

                // No tab had visible content, so the first tab is made visible and the ribbon does
                // not end up blank.
                SetContentVisible(ribbon.Tabs[0], true);
            }
            catch
            {
            }
        }

        private static void TakeOriginalSnapshot()
        {
            // The snapshot is taken only once, so it shows the ribbon as it was at the first call.
            if (_originalOrder != null) return;

            try
            {
                var builtIn = new List<string> { "开始", "显示", "参数", "映射", "组件", "注解", "文件", "设置", "组", "测试", "3D绘图", "WildBeast" };

                var ribbon = CurrentRibbon();
                if (ribbon == null) return;

                var known = new HashSet<string>(builtIn, StringComparer.OrdinalIgnoreCase);
                _originalOrder = new List<string>(builtIn);

                var tabs = new List<string>();
                foreach (var t in ribbon.Tabs)
                {
                    if (t == null) continue;
                    var n = GetTabFullName(t);
                    if (!known.Contains(n))
                        tabs.Add(n);
                }
                // Names are compared after the leading non-ASCII run is stripped, so a name of
                // non-ASCII characters followed by "Beta" sorts as "Beta".
                tabs.Sort((left, right) => StripChinesePrefix(left).CompareTo(StripChinesePrefix(right)));

                _originalOrder.AddRange(tabs);
            }
            catch
            {
                // On failure an empty list is stored, which also stops any later attempt, because
                // the null check then returns early.
                _originalOrder = new List<string>();
            }
        }

        private static string StripChinesePrefix(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            int i = 0;
            while (i < name.Length)
            {
                char c = name[i];
                if (c <= 127 || char.IsWhiteSpace(c)) break;
                i++;
            }
            // A name made only of non-ASCII characters is returned whole.
            if (i >= name.Length) return name;
            return name.Substring(i);
        }

        /// <summary>
        /// 恢复默认Tab顺序（并删除配置文件）
        /// </summary>
        public static void RestoreDefaults()
        {
            // Delete errors are ignored so that the cache reset and the reorder still run.
            try { PluginBarConfig.Delete(); } catch { }
            InvalidateConfigCache();
            RestoreToOriginalOrder();
            _expectedFingerprint = null;
        }
    }
}
