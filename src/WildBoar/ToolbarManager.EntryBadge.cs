/*
 * Keeps the toolbar entry button's icon and tooltip in step with the update state, and switches
 * toolbar management on or off. Update notifications call RefreshEntryBadge, which moves onto the
 * toolbar's UI thread, loads each icon once and caches it, and picks one based on UpdateState.
 * SetManagementEnabled saves the switch first. Then, only while the toolbar exists, it either pins
 * the entry, subscribes watchers and applies the saved config, or unsubscribes, stops the debounce
 * and restores the snapshot.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using RhinoWindows.Controls;
using System;
using System.Net.Http;
using System.Management;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows;

using System.Windows.Media;

namespace WildBoar
{
    public static partial class ToolbarManager
    {
        /// <summary>
        /// Returns the resource as a Bitmap, or converts it if it is an Icon. Any other type, a
        /// missing entry or a thrown exception yields null, so callers must tolerate null.
        /// </summary>
        private static System.Drawing.Image LoadEntryIcon()
        {
            try
            {
                var obj = WildBoar.Properties.Resources.ResourceManager.GetObject("运行小野猪");
                if (obj is System.Drawing.Bitmap b) return b;
                if (obj is System.Drawing.Icon ic) return ic.ToBitmap();
            }
            catch { }
            return null;
        }

        private static void OnUpdateStateChanged()
        {
            RefreshEntryBadge();
        }

        private static void RefreshEntryBadge()
        {
            bool hasUpdate = false;
            try
            {
                if (_toolbar == null || _toolbar.IsDisposed) return;
                if (_toolbar.InvokeRequired)
                {
                    // Re-queues itself on the toolbar's thread without waiting, so calls from
                    // other threads never touch the controls directly.
                    _toolbar.BeginInvoke(new Action(RefreshEntryBadge));
                    return;
                }
                if (_entryButton == null || _entryButton.IsDisposed) return;

                string latest = null;
                try
                {
                    hasUpdate = UpdateState.ShouldBadgeToolbar;
                    latest = UpdateState.LatestVersion;
                }
                catch { }

                // If the update icon resource throws, the normal icon stands in. If both end up
                // null, the button keeps the normal icon slot and loading is retried on the next
                // refresh.
                if (_normalIcon == null) _normalIcon = LoadEntryIcon();
                if (_updateIcon == null)
                {
                    try { _updateIcon = WildBoar.Properties.Resources.更新图标; }
                    catch { _updateIcon = _normalIcon; }
                }
                _entryButton.Image = (hasUpdate && _updateIcon != null) ? _updateIcon : _normalIcon;
                _entryButton.ToolTipText = (hasUpdate && !string.IsNullOrEmpty(latest))
                    ? $"小野猪 · 发现新版本 {latest}"
                    : "小野猪";
            }
            catch { }
        }

        public static void SetManagementEnabled(bool enabled)
        {
            // The switch is saved before the toolbar check, so it is recorded even when no live
            // toolbar exists.
            BarManagerSwitches.Set(Module1.ResolveStateKey<string>(unchecked(2997407655u - 1785808958u - 4240615541u)), enabled);
            Log(enabled ? "已挂接 Rhino 风格工具栏管理" : "已关闭工具栏管理");
            if (_toolbar == null || _toolbar.IsDisposed) return;
            if (enabled)
            {
                EnsureEntryPinned();
                SubscribeWatchers();
                ApplySavedConfig();
            }
            else
            {
                UnsubscribeWatchers();
                try { if (_debounce != null) { _debounce.Stop(); } }
                catch { }
                RestoreToSnapshot();
            }
        }
    }
}
