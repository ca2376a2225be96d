using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;

namespace WildBoar
{
    /// <summary>
    /// Static manager for the Grasshopper canvas toolbar: watches toolbar and
    /// document changes and re-applies its customisations.
    /// </summary>
    public static partial class ToolbarManager
    {
        #region Watcher subscription

        /// <summary>Subscribe all watchers exactly once (guarded by the flag).</summary>
        private static void SubscribeWatchers()
        {
            if (_watching) return;
            try
            {
                var tstp = _toolbar;
                // With no live toolbar nothing is attached and the flag stays false, so a later
                // call can still subscribe.
                if (tstp == null || tstp.IsDisposed) return;
                tstp.ItemAdded += OnToolbarItemsChanged;
                tstp.ItemRemoved += OnToolbarItemsChanged;
                if (_canvas != null)
                {
                    _canvas.DocumentChanged += OnCanvasDocumentChanged;
                }
                // The flag is set only after every handler is attached; if wiring throws partway,
                // a later call retries and may attach a handler twice.
                _watching = true;
            }
            catch
            {
                // never let watcher wiring wedge the host
            }
        }

        /// <summary>Unsubscribe all watchers exactly once (guarded by the flag).</summary>
        private static void UnsubscribeWatchers()
        {
            if (!_watching) return;
            try
            {
                var tstp = _toolbar;
                if (tstp != null && !tstp.IsDisposed)
                {
                    tstp.ItemAdded -= OnToolbarItemsChanged;
                    tstp.ItemRemoved -= OnToolbarItemsChanged;
                }
            }
            catch
            {
                // host/grasshopper may already be tearing the toolbar down
            }
            // A separate try keeps a toolbar failure from stopping the canvas handler from being
            // detached.
            try
            {
                if (_canvas != null)
                {
                    _canvas.DocumentChanged -= OnCanvasDocumentChanged;
                }
            }
            catch
            {
                // best-effort
            }
            // The flag is cleared even when detaching threw, so a later subscribe always rewires
            // rather than being skipped.
            _watching = false;
        }

        #endregion

        #region Watchers / debounce

        /// <summary>ToolStrip item add/remove watcher.</summary>
        private static void OnToolbarItemsChanged(object sender, ToolStripItemEventArgs e)
        {
            RequestReapply();
        }

        /// <summary>Canvas document-changed watcher (document switch).</summary>
        private static void OnCanvasDocumentChanged(object sender, EventArgs e)
        {
            RequestReapply();
        }

        /// <summary>(Re)start the ~300ms debounce and, on expiry, re-apply.</summary>
        private static void RequestReapply()
        {
            // The flag is set while Apply runs, so the item add/remove events that Apply's own
            // changes raise don't queue another reapply, which would otherwise loop.
            if (_applying) return; // suspended: Apply is rewriting items itself
            try
            {
                if (_debounce == null)
                {
                    // Created lazily on first request and then reused; a Windows Forms Timer ticks
                    // on the UI thread, so Apply can touch the toolbar directly.
                    _debounce = new Timer { Interval = 300 };
                    _debounce.Tick += EntryHandlers.Instance.OnDebounceTick;
                }
                // Stopping before starting restarts the 300 ms countdown, so a burst of changes
                // collapses into one Apply that runs 300 ms after the last event.
                _debounce.Stop();
                _debounce.Start();
            }
            catch
            {
                // never let a re-apply wedge the host
            }
        }

        #endregion

        #region Public listed API

        /// <summary>
        /// True if the item is the manager's own entry button or separator.
        /// </summary>
        public static bool IsSelf(ToolStripItem item) =>
            item != null && (item == _entryButton || item == _entrySeparator);

        /// <summary>
        /// The Grasshopper canvas toolbar (ToolStrip), or null if not attached
        /// or already disposed.
        /// </summary>
        internal static ToolStrip GetCanvasToolbar() =>
            _toolbar != null && !_toolbar.IsDisposed ? _toolbar : null;

        /// <summary>
        /// Current items in the toolbar ToolStrip other than the manager's own.
        /// </summary>
        public static List<ToolStripItem> GetManagedItems()
        {
            var result = new List<ToolStripItem>();
            try
            {
                var tstp = _toolbar;
                if (tstp == null || tstp.IsDisposed) return result;
                foreach (ToolStripItem item in tstp.Items)
                {
                    // Items already collected before an exception are still returned by the catch
                    // below.
                    if (!IsSelf(item)) result.Add(item);
                }
            }
            catch
            {
                // grasshopper type/property change — fall back to collected items
            }
            return result;
        }

        #endregion
    }
}
