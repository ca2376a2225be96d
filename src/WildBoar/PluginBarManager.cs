/*
 * Holds one static, one-time hook into the Grasshopper ribbon. Install logs the tab count, then
 * takes a snapshot, applies the saved layout, starts a watchdog timer and attaches a render hook,
 * in that order. The _installed flag turns later Install calls into no-ops until ResetForGhRestart
 * stops the timer, releases the sentry, detaches the paint handler and clears the flags. Layout
 * config is read through a short-lived cache, so watchdog ticks close together reuse one load.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel;

namespace WildBoar
{
    /// <summary>
    /// Toggles Wild Boar tab visibility in the Grasshopper ribbon.
    /// </summary>
    public static partial class PluginBarManager
    {
        private const int WatchdogIntervalMs = 1500;

        private static bool _installed;
        private static bool _applying;
        private static List<string> _originalOrder;
        private static readonly Dictionary<string, GH_RibbonTab> _hidden =
            new Dictionary<string, GH_RibbonTab>();
        private static System.Windows.Forms.Timer _watchdog;
        private static string _expectedFingerprint;

        // Config cache to avoid repeated disk reads during watchdog cycles
        private static List<ToolbarLayoutEntry> _configCache;
        private static DateTime _configCacheTime;
        private static bool _configCacheDirty = true;

        private static Grasshopper.GUI.Ribbon.GH_Ribbon _cachedRibbon;

        private const int WM_PAINT = 15;
        private static RibbonSentry _sentry;
        private static GH_Ribbon _hookedRibbon;

        private static string _lastFailedDrift;
        private static DateTime _lastApplyTime;
        private static int _rapidChangeCount;
        private static DateTime _cooldownUntil;
        private const int CooldownMs = 2000;
        private const int RapidThreshold = 5;
        private const int PauseDurationMs = 30000;

        // Get config with caching to avoid repeated disk I/O during 1.5-second watchdog cycles
        private static List<ToolbarLayoutEntry> GetConfig()
        {
            // The config reloads when marked dirty or when the cached copy is 2000 ms old or more.
            // With the 1500 ms watchdog, a load at 0 s is reused at 1.5 s and reloaded at 3.0 s.
            if (_configCacheDirty || (DateTime.Now - _configCacheTime).TotalMilliseconds >= 2000)
            {
                _configCache = PluginBarConfig.Load();
                _configCacheTime = DateTime.Now;
                _configCacheDirty = false;
            }
            return _configCache;
        }

        // Invalidate cache when config changes
        private static void InvalidateConfigCache()
        {
            // The next GetConfig call reloads from disk however recent the cached copy is.
            _configCacheDirty = true;
        }

        public static void Install()
        {
            if (_installed) return;
            // The flag is set before the try. A missing ribbon or a thrown exception still blocks
            // further Install attempts until ResetForGhRestart runs.
            _installed = true;

            try
            {
                var ribbon = CurrentRibbon();
                if (ribbon == null) return;

                Log("Tabs: " + ribbon.Tabs.Count.ToString());
                TakeOriginalSnapshot();
                ApplySavedConfig();
                StartWatchdog();
                // The saved order is held while the ribbon repaints.
                EnsureRenderHook(ribbon);
                Log("Installed");
            }
            catch (Exception ex)
            {
                Log("Install failed: " + ex.Message);
            }
        }

        /// <summary>Clear in-memory state so the next Install re-snapshots the ribbon.
        /// Call before a forced Grasshopper restart.</summary>
        internal static void ResetForGhRestart()
        {
            // Each teardown step sits in its own try, so one failure does not skip the rest. The
            // fields are nulled, so a second reset finds nothing left to release.
            try { _watchdog?.Stop(); _watchdog?.Dispose(); } catch { }
            _watchdog = null;

            try
            {
                if (_sentry != null)
                {
                    _sentry.ReleaseHandle();
                    _sentry = null;
                }
            }
            catch { }

            try
            {
                // A ribbon that is already disposed is skipped rather than unhooked.
                if (_hookedRibbon != null && !_hookedRibbon.IsDisposed)
                {
                    _hookedRibbon.Paint -= OnRibbonPaint;
                }
            }
            catch { }
            _hookedRibbon = null;
            _hidden.Clear();
            _expectedFingerprint = null;
            // Once this flag is cleared, Install gets past its guard again.
            _installed = false;
            _applying = false;
        }

        /// <summary>
        /// Every message carries the class-name prefix, so this class's lines can be picked out in
        /// the shared diagnostic log.
        /// </summary>
        private static void Log(string message) => DiagnosticLog.Write("PluginBarManager: " + message);
    }
}
