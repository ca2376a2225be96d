/*
 * Adds custom buttons to the Grasshopper canvas toolbar once that toolbar is ready, and tears the
 * shared static state back down on restart or session clear. Install subscribes to the
 * session-cleared event, looks up the document editor and passes it to ScheduleRetry with attempt
 * 0. DeferredInstall, given the editor and an attempt number, either hands a ready toolbar to
 * InstallInternal or schedules the next attempt. All state is static and shared across the partial
 * class, so ResetForGhRestart must run before Install can work again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Microsoft.Win32;
using WildBoarEx.Runtime;

namespace WildBoar
{
    public static partial class ToolbarManager
    {
        /// <summary>
        /// Set by Install, and cleared both when no document editor is found and by
        /// ResetForGhRestart.
        /// </summary>
        private static bool _installed;
        /// <summary>
        /// DeferredInstall treats a non-null, undisposed toolbar here as already installed and
        /// stops retrying.
        /// </summary>
        private static ToolStrip _toolbar;
        private static GH_Canvas _canvas;

        // --- ツールバーボタン ---
        private static ToolStripButton _entryButton;
        private static ToolStripButton _gridButton;
        private static ToolStripSeparator _entrySeparator;
        private static ToolStripSeparator _entrySep1;
        private static ToolStripButton _quickLaunchBtn;
        private static ToolStripButton _searchBtn;
        private static ToolStripButton _wireBreakBtn;
        private static ToolStripButton _sideViewBtn;
        private static ToolStripButton _snippetBtn;
        private static ToolStripButton _zoomBtn;

        // --- フォーム ---
        private static ManagerMainForm _mainForm;

        // --- Zoom位置管理 ---
        private static List<string> _originalOrder;
        private static System.Windows.Forms.Timer _debounce;
        private static bool _applying;
        private static bool _watching;

        /// <summary>
        /// DeferredInstall schedules another attempt only while the attempt number is below 20, so
        /// attempt 20 is the last one and logs the give-up message.
        /// </summary>
        private const int MaxInstallRetries = 20;

        // --- アイコン ---
        private static Image _normalIcon;
        private static Image _updateIcon;

        public static void Install()
        {
            // Guards against a second call adding buttons and the session-cleared handler again;
            // the flag is set before any lookup; a call that finds no document editor clears it again,
            // while a failed install still blocks later calls until ResetForGhRestart clears it.
            if (_installed) return;
            _installed = true;

            // Subscribing first means a session clear closes the management form from then on; a
            // failure to subscribe is swallowed and does not stop the install.
            try { KeepAliveAnchor.OnSessionCleared += OnSessionCleared; }
            catch { }

            try
            {
                var cb = GetDocumentEditor();
                if (cb == null)
                {
                    // Undoing the subscription before clearing the flag keeps a later Install call
                    // from subscribing the handler a second time.
                    try { KeepAliveAnchor.OnSessionCleared -= OnSessionCleared; }
                    catch { }
                    _installed = false;
                    return;
                }
                Log("toolbar not found on canvas, scheduling retry");
                ScheduleRetry(cb, 0);
            }
            catch (Exception ex)
            {
                Log(string.Concat("install failed: ", ex.Message));
            }
        }

        /// <summary>
        /// Grasshopper の UI リスタート後に
        /// 静的状態を破棄し、イベント購読を解除する。
        /// </summary>
        internal static void ResetForGhRestart()
        {
            try { UnsubscribeWatchers(); }
            catch { }
            try
            {
                if (_debounce != null)
                {
                    // The timer is stopped before it is disposed, and the field is nulled even if
                    // either call throws.
                    _debounce.Stop();
                    _debounce.Dispose();
                }
            }
            catch { }
            _debounce = null;

            try
            {
                // The form is closed only if it still exists, and the field is cleared either way.
                if (_mainForm != null && !_mainForm.IsDisposed) _mainForm.Close();
            }
            catch { }
            _mainForm = null;

            // Clearing the flag lets the next Install call run the whole lookup again.
            _installed = false;
            _toolbar = null;
            _canvas = null;
            _entryButton = null;
            _gridButton = null;
            _quickLaunchBtn = null;
            _searchBtn = null;
            _wireBreakBtn = null;
            _sideViewBtn = null;
            _snippetBtn = null;
            _zoomBtn = null;
            _originalOrder = null;
            _entrySeparator = null;
            _entrySep1 = null;
            _applying = false;
        }

        /// <summary>
        /// セッションがクリアされた時に呼ばれる。
        /// 開いている管理 UI を閉じる。
        /// </summary>
        private static void OnSessionCleared()
        {
            try
            {
                var form = _mainForm;
                if (form == null || form.IsDisposed) return;
                // Close must run on the form's UI thread; BeginInvoke queues it there without
                // blocking the caller.
                if (form.IsHandleCreated && form.InvokeRequired)
                {
                    // The form is captured in a local, so the queued call closes this instance
                    // even if _mainForm changes first.
                    form.BeginInvoke(new Action(() =>
                    {
                        try { form.Close(); }
                        catch { }
                    }));
                }
                else
                {
                    form.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// 管理 UI を開き直す。
        /// </summary>
        internal static void ReopenMainForm()
        {
            OpenMainForm(0);
        }

        // --- 診断ログ ---
        private static void Log(string message)
        {
            // The prefix is joined with no separator, so "install failed: x" is written as
            // "ToolbarManagerinstall failed: x".
            DiagnosticLog.Write(string.Concat("ToolbarManager", message));
        }

        private static void DeferredInstall(Control editor, int attempt)
        {
            try
            {
                if (editor == null) return;
                if (editor.IsDisposed) return;
                if (_toolbar != null && !_toolbar.IsDisposed) return;
                var tb = FindCanvasToolbar(editor);
                // A toolbar with no items yet counts as not ready, so the attempt falls through to
                // a retry.
                if (tb != null && !tb.IsDisposed && tb.Items.Count != 0) { InstallInternal(tb); return; }
                if (attempt < MaxInstallRetries)
                    ScheduleRetry(editor, attempt + 1);
                else
                    Log("install gave up after " + MaxInstallRetries.ToString() + " retries");
            }
            catch (Exception ex)
            {
                // No retry is scheduled here, so an exception ends the chain of attempts.
                Log("deferred install: " + ex.Message);
            }
        }
    }
}
