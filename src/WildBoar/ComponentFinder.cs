/*
 * Hooks a key chord on the active Grasshopper canvas and opens a small floating window listing the
 * document's objects. Typing filters the list by name, nickname or description. Enter or a
 * double-click selects the chosen object, zooms in to at least 100%, centres the view on it and
 * closes the window. A static enable flag gates the shortcut, and one shared finder window is
 * reused until it is disposed. Enable must run while a canvas is active for the shortcut to work,
 * but ShowFromButton opens the finder whether or not the finder is enabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;

namespace WildBoar
{
    /// <summary>
    /// Press Ctrl+Alt+Shift+F in the Grasshopper canvas to open an inline find box.
    /// Type part of a component name, Enter to focus it.
    /// </summary>
    public static class ComponentFinder
    {
        /// <summary>
        /// Gates the shortcut handler: Disable clears it, so a handler that is still attached does
        /// nothing.
        /// </summary>
        private static bool _enabled = false;
        private static bool _hooked = false;
        /// <summary>
        /// The single finder window shared by every entry point; a new one is built only after this
        /// one is disposed.
        /// </summary>
        private static FinderForm _form;

        public static bool Enabled => _enabled;

        public static void Enable()
        {
            try
            {
                if (!_hooked)
                {
                    // The flag is set once attached, so the handler is bound only to the first
                    // canvas found active. Later calls never rebind it, even if another
                    // canvas becomes active.
                    var canvas = Instances.ActiveCanvas;
                    if (canvas != null && !canvas.IsDisposed)
                    {
                        canvas.KeyDown += OnKeyDown;
                        _hooked = true;
                    }
                }
                // Set even when no canvas could be hooked, so Enabled can read true while the
                // shortcut stays inert until a later Enable call finds a canvas.
                _enabled = true;
            }
            catch { }
        }

        public static void Disable()
        {
            _enabled = false;
            try
            {
                if (_hooked)
                {
                    _hooked = false;
                    var canvas = Instances.ActiveCanvas;
                    if (canvas != null && !canvas.IsDisposed) canvas.KeyDown -= OnKeyDown;
                }
                // Closing a modeless form also disposes it, so the next show builds a fresh
                // window.
                if (_form != null && !_form.IsDisposed) _form.Close();
            }
            catch { }
        }

        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!_enabled) return;
            try
            {
                if (e.Control && e.Alt && e.Shift && e.KeyCode == Keys.F)
                {
                    var canvas = Instances.ActiveCanvas;
                    if (canvas == null || canvas.IsDisposed || canvas.Document == null) return;
                    // Skips the chord while a control hosted on the canvas has keyboard focus.
                    if (canvas.HasControlWithFocus) return;
                    // Stops the key from also producing a character press after the finder opens.
                    e.SuppressKeyPress = true;
ShowFromToolbar(null);
                }
            }
            catch { }
        }

        public static void ShowFromButton()
        {
            ShowFromToolbar(null);
        }

        /// <summary>
        /// A non-empty initialText prefilters the list and selects the first match; null or empty
        /// shows all objects. Reload runs on every show, so the list reflects the document as it is
        /// now and the query is cleared before SetQuery.
        /// </summary>
        public static void ShowFromToolbar(string initialText)
        {
            try
            {
                var canvas = Instances.ActiveCanvas;
                if (canvas == null || canvas.IsDisposed || canvas.Document == null) return;
                if (_form == null || _form.IsDisposed)
                    _form = new FinderForm(canvas);

                _form.Reload(canvas);
                if (!string.IsNullOrEmpty(initialText))
                    _form.SetQuery(initialText);
                _form.ShowNearCursor();
            }
            catch { }
        }

        private sealed class FinderForm : Form
        {
            private readonly TextBox _box;
            private readonly ListBox _list;
            private GH_Canvas _canvas;
            /// <summary>
            /// _items holds the document's objects sorted by name. _view is the filtered subset in
            /// the same order as the ListBox rows, so a selected row index maps directly to an
            /// object.
            /// </summary>
            private List<IGH_DocumentObject> _items = new List<IGH_DocumentObject>();
            private List<IGH_DocumentObject> _view = new List<IGH_DocumentObject>();

            public FinderForm(GH_Canvas canvas)
            {
                _canvas = canvas;

                FormBorderStyle = FormBorderStyle.SizableToolWindow;
                Icon = ToolbarController.ToolbarIcon;

                Text = "Component Finder";
                Width = 340;
                Height = 380;
                StartPosition = FormStartPosition.Manual;
                TopMost = true;
                ShowInTaskbar = false;
                MinimizeBox = false;
                MaximizeBox = false;

                _box = new TextBox
                {
                    Dock = DockStyle.Top,
                    Font = new Font("Segoe UI", 10f)
                };

                _list = new ListBox
                {
                    Dock = DockStyle.Fill,
                    Font = new Font("Segoe UI", 9.5f),
                    IntegralHeight = false
                };

                // The list is added before the box because WinForms docks controls in reverse
                // order of addition. The box claims the top strip first, and the list fills what
                // remains.
                Controls.Add(_list);
                Controls.Add(_box);

                _box.TextChanged += (s, e) => Refill();
                _box.KeyDown += OnBoxKeyDown;
                _list.KeyDown += OnListKeyDown;
                _list.DoubleClick += (s, e) => ActivateCurrent();

                Reload(canvas);
            }

            public void Reload(GH_Canvas canvas)
            {
                _canvas = canvas;

                try
                {
                    var doc = canvas.Document;
                    // Objects without attributes are dropped because activation needs their
                    // bounds. Any exception leaves the finder with an empty list.
                    _items = doc.Objects
                        .Where(o => o != null && o.Attributes != null)
                        .OrderBy(o => o.Name)
                        .ToList();
                }
                catch
                {
                    _items = new List<IGH_DocumentObject>();
                }

                // Setting Text triggers Refill only when the text actually changes, so the
                // explicit call covers a box that was already empty.
                _box.Text = "";
                Refill();
            }

            public void ShowNearCursor()
            {
                // Places the window 12 pixels right of and below the pointer; for example, a
                // pointer at (500,300) puts the top-left corner at (512,312).
                Location = new Point(Cursor.Position.X + 12, Cursor.Position.Y + 12);
                Show();
                Activate();
                _box.Focus();
                _box.SelectAll();
            }

            public void SetQuery(string text)
            {
                _box.Text = text ?? "";
                if (_list.Items.Count > 0)
                    _list.SelectedIndex = 0;
            }

            private void Refill()
            {
                string q = (_box.Text ?? "").Trim();
                // A blank or whitespace-only query matches everything after Trim. At most 200
                // matches are listed in name order, so later matches stay hidden until the query
                // narrows.
                _view = _items.Where(o => Matches(o, q)).Take(200).ToList();
                _list.BeginUpdate();
                try
                {
                    _list.Items.Clear();
                    foreach (var o in _view) _list.Items.Add(Display(o));
                    if (_list.Items.Count > 0) _list.SelectedIndex = 0;
                }
                finally
                {
                    _list.EndUpdate();
                }
            }

            private static bool Matches(IGH_DocumentObject o, string q)
            {
                if (string.IsNullOrEmpty(q)) return true;
                return Contains(o.Name, q) || Contains(o.NickName, q) || Contains(o.Description, q);
            }

            /// <summary>
            /// This is a case-insensitive ordinal substring test, and a null or empty field never
            /// matches. For example, "add" matches a Name of "Addition".
            /// </summary>
            private static bool Contains(string haystack, string needle)
            {
                return !string.IsNullOrEmpty(haystack) &&
                       haystack.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            private static string Display(IGH_DocumentObject o)
            {
                string nick = o.NickName;
                // A Name of "Addition" with NickName "A" shows as "Addition    [A]". An empty
                // nickname, or one equal to the name, shows the name alone.
                return o.Name + (string.IsNullOrEmpty(nick) || nick == o.Name ? "" : "    [" + nick + "]");
            }

            private void OnBoxKeyDown(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Return)
                {
                    e.SuppressKeyPress = true;
                    ActivateCurrent();
                }
                else if (e.KeyCode == Keys.Down)
                {
                    e.SuppressKeyPress = true;
                    // Moves focus to the list only when it has rows, after which the list's own
                    // arrow keys move the selection.
                    if (_list.Items.Count > 0) _list.Focus();
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    e.SuppressKeyPress = true;
                    Close();
                }
            }

            private void ActivateCurrent()
            {
                IGH_DocumentObject pick = null;
                GH_Document doc = null;
                RectangleF b = default(RectangleF);

                try
                {
                    int i = _list.SelectedIndex;
                    // With no row selected, activation falls back to the first match. An empty
                    // view returns, and the finally block still closes the window.
                    if (i < 0)
                    {
                        if (_view.Count == 0) return;
                        i = 0;
                    }
                    if (i >= _view.Count) return;

                    pick = _view[i];
                    if (pick == null || pick.Attributes == null) return;

                    doc = _canvas.Document;
                    if (doc == null) return;

                    doc.DeselectAll();
                    pick.Attributes.Selected = true;
                    b = pick.Attributes.Bounds;

                    // Zoom is only raised, never lowered: 0.5 becomes 1, while 2.0 stays 2.0.
                    if (_canvas.Viewport.Zoom < 1f)
                        _canvas.Viewport.Zoom = 1f;
                    // Centres the view on the object's bounds; bounds at (100,40) with size 60x20
                    // give a midpoint of (130,50).
                    _canvas.Viewport.MidPoint = new PointF(
                        b.Left + b.Width / 2f,
                        b.Top + b.Height / 2f);

                    _canvas.Refresh();
                }
                catch
                {
                    // Any failure ends activation quietly, and the finally block still closes the
                    // window and refocuses the canvas.
                    return;
                }
                finally
                {
                    // Runs on every path, including the early returns, so activation always closes
                    // the finder and hands keyboard focus back to the canvas.
                    Close();
                    try { _canvas.Focus(); } catch { }
                }
            }

            /// <summary>
            /// Enter on a highlighted row activates it, the same as Enter in the text box.
            /// </summary>
            private void OnListKeyDown(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Return)
                {
                    e.SuppressKeyPress = true;
                    ActivateCurrent();
                }
            }
        }
    }
}
