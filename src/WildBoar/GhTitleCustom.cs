/*
 * Replaces the Grasshopper document editor's window title with a user-chosen string kept in
 * Grasshopper settings, and puts back a native title when the feature is turned off. SetEnabled
 * drives the flow. Enabling subscribes to the editor's TextChanged event and writes the custom
 * title. Disabling unsubscribes and writes back the last native title seen. While enabled, any
 * title change made by Grasshopper is recorded as the native title and the custom one is written
 * again. CreateTextBox supplies an editing control that saves the text and switches the feature on
 * or off.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace WildBoar
{
    public static partial class GhTitleCustom
    {
        /// <summary>
        /// Settings key under which the custom title is stored; CustomText falls back to
        /// DefaultTitle when the key is absent or the read throws.
        /// </summary>
        private const string TextKey = "WildBoar:GhWindowTitleText";
        public static readonly string DefaultTitle =
            "WildBoar IGES Fixer " + Module1.ReleaseMarker;

        private static bool _enabled;
        /// <summary>
        /// Tracks whether OnEditorTextChanged is subscribed, so Hook and Unhook never add or remove
        /// the handler twice.
        /// </summary>
        private static bool _hooked;
        /// <summary>
        /// True only while this class writes editor.Text. WinForms raises TextChanged during that
        /// assignment, and the flag stops the handler from recording the custom title as native and
        /// calling Apply again.
        /// </summary>
        private static bool _applying;
        /// <summary>
        /// Last title set by Grasshopper, captured in the handler. It stays null until the first
        /// change after enabling; in that case RestoreNative builds a title instead.
        /// </summary>
        private static string _nativeTitle;

        public static bool Enabled { get { return _enabled; } }

        public static string CustomText()
        {
            try
            {
                return GetSettings().GetValue(TextKey, DefaultTitle);
            }
            catch { }
            return DefaultTitle;
        }

        public static void SetEnabled(bool enabled)
        {
            _enabled = enabled;
            if (enabled)
            {
                // Hook returns early when no live editor exists, leaving _hooked false so a later
                // SetEnabled(true) can try again.
                Hook();
                Apply();
            }
            else
            {
                Unhook();
                RestoreNative();
            }
        }

        public static void Apply()
        {
            if (!_enabled) return;
            try
            {
                GH_DocumentEditor editor = Instances.DocumentEditor;
                if (editor == null) return;
                if (IsEditorDisposed(editor)) return;

                // A blank or whitespace-only stored title leaves the caption unchanged rather than
                // clearing it.
                string title = (CustomText() ?? "").Trim();
                if (title.Length == 0) return;
                // Skipping an identical write avoids raising TextChanged for nothing.
                if (editor.Text != title)
                {
                    _applying = true;
                    try { editor.Text = title; }
                    finally { _applying = false; }
                }
            }
            catch { }
        }

        private static void Hook()
        {
            if (_hooked) return;
            try
            {
                GH_DocumentEditor editor = Instances.DocumentEditor;
                if (editor == null) return;
                if (IsEditorDisposed(editor)) return;
                editor.TextChanged += OnEditorTextChanged;
                // Set only after the subscription succeeds, so a missing or disposed editor leaves
                // it false.
                _hooked = true;
            }
            catch { }
        }

        private static void Unhook()
        {
            if (!_hooked) return;
            try
            {
                GH_DocumentEditor editor = Instances.DocumentEditor;
                if (editor != null && !IsEditorDisposed(editor)) editor.TextChanged -= OnEditorTextChanged;
                // Cleared even when the editor is gone or disposed, so a later Hook can subscribe
                // again.
                _hooked = false;
            }
            catch { }
        }

        private static void OnEditorTextChanged(object sender, EventArgs e)
        {
            if (_applying) return;
            if (_enabled)
            {
                try
                {
                    GH_DocumentEditor ed = sender as GH_DocumentEditor;
                    // The text present before Apply runs is Grasshopper's own title, kept for
                    // RestoreNative.
                    if (ed != null) _nativeTitle = ed.Text;
                }
                catch { }
                Apply();
            }
        }

        private static void RestoreNative()
        {
            try
            {
                GH_DocumentEditor editor = Instances.DocumentEditor;
                if (editor == null) return;
                if (IsEditorDisposed(editor)) return;
                string title = _nativeTitle;
                // No native title was captured, so one is derived from the active canvas's
                // document, or a fixed label when no document is open.
                if (string.IsNullOrEmpty(title))
                {
                    try
                    {
                        GH_Canvas canvas = Instances.ActiveCanvas;
                        GH_Document doc = canvas != null ? canvas.Document : null;
                        title = doc != null
                            ? BuildDocumentTitle(Module1.GetLabelTooltip<string>(unchecked(3599433272u + 2447014408u) ^ 2931636174u ^ 381405831u), doc.DisplayName)
                            : Module1.GetDigitsSettingName<string>((2018365643u + 364370466u) ^ 577311641u);
                    }
                    catch { title = null; }
                }
                // If no title could be found, the custom title stays in place.
                if (string.IsNullOrEmpty(title)) return;
                _applying = true;
                try { editor.Text = title; }
                finally { _applying = false; }
            }
            catch { }
        }

        /// <summary>
        /// Simple TextBox for the custom title (Enter applies).
        /// </summary>
        public static System.Windows.Forms.Control CreateTextBox()
        {
            var box = new System.Windows.Forms.TextBox();
            box.Text = CustomText();
            box.Font = new System.Drawing.Font("Microsoft YaHei UI", 9f);

            // Commit routine shared by Enter, focus loss and form close. An empty box disables the
            // feature and persists that state. A non-empty box saves the text when it differs
            // ordinally, then enables the feature or reapplies it. Example: typing "  My Title "
            // stores "My Title".
            System.Action apply = delegate
            {
                try
                {
                    string txt = (box.Text ?? "").Trim();
                    string current = CustomText();
                    if (txt.Length == 0)
                    {
                        if (Enabled)
                        {
                            SetEnabled(false);
                            MiniFeatureStateStore.Save("컴포넌트 텍스트 사용자화", false);
                        }
                        return;
                    }
                    if (!string.Equals(txt, current, StringComparison.Ordinal))
                        GetSettings().SetValue(TextKey, txt);
                    if (!Enabled)
                    {
                        SetEnabled(true);
                        MiniFeatureStateStore.Save("컴포넌트 텍스트 사용자화", true);
                    }
                    else
                    {
                        Apply();
                    }
                }
                catch { }
            };

            box.KeyDown += delegate(object s, System.Windows.Forms.KeyEventArgs e)
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Return)
                {
                    apply();
                    // Stops the Return keystroke from being passed on to the text box as input.
                    e.SuppressKeyPress = true;
                }
            };
            box.Leave += delegate { apply(); };

            System.Windows.Forms.FormClosedEventHandler closed = null;
            // The hosting form can only be found once the handle exists; hooking its FormClosed
            // commits any pending text when the window closes.
            box.HandleCreated += delegate
            {
                try
                {
                    System.Windows.Forms.Form f = box.FindForm();
                    if (f != null)
                    {
                        if (closed == null)
                            closed = delegate { apply(); };
                        f.FormClosed += closed;
                    }
                }
                catch { }
            };

            var tip = new System.Windows.Forms.ToolTip();
            // Tooltip text comes from the localization lookup for this key.
            tip.SetToolTip(box, Module1.L.Get("tooltip_window_title"));
            return box;
        }

        private static GH_SettingsServer GetSettings()
        {
            // Grasshopper's global settings server, used for every read and write of TextKey.
            return Instances.Settings;
        }
    }
}
