using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace WildBoar {
    /// <summary>
    /// Watches <see cref="Instances.CanvasDestroyed"/> and tears down every
    /// per-canvas singleton bound to the dying <see cref="GH_Canvas"/>
    /// instance, so the next install path re-runs cleanly against the
    /// freshly-constructed canvas.
    /// </summary>
    internal static class GhRestartReset {
        static bool _hooked;
        /// <summary>
        /// Subscribes at most once per process, so repeated calls never attach duplicate handlers.
        /// The flag is set before subscribing, so a failed subscribe is not retried.
        /// </summary>
        public static void EnsureHooked() {
            if (_hooked)
            {
                return;
            }
            _hooked = true;
            try { SubscribeCanvasDestroyed(OnCanvasDestroyed); } catch { }
        }

        /// <summary>
        /// Each reset is wrapped on its own so one failing teardown does not skip the rest. The
        /// canvas argument is unused; every reset is global.
        /// </summary>
        private static void OnCanvasDestroyed(GH_Canvas canvas) {
            try { ToolbarManager.ResetForGhRestart(); } catch { }
            try { MenuManager.ResetForGhRestart(); } catch { }
            try { PluginBarManager.ResetForGhRestart(); } catch { }
            try { WidgetLayoutManager.ResetForGhRestart(); } catch { }
            try { ToolbarController.DisposeCommandWindow(); } catch { }
            try { SideViewport.ResetForGhRestart(); } catch { }
        }
        internal static void SubscribeCanvasDestroyed(Grasshopper.Instances.CanvasDestroyedEventHandler a) {
            Grasshopper.Instances.CanvasDestroyed += a;
        }
    }
}
