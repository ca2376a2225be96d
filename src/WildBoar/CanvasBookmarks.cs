/*
 * Saves and restores the Grasshopper canvas viewport for each digit key by handling KeyDown on the
 * active canvas. Enable attaches the handler once and sets _enabled. Disable clears the flag and
 * detaches from whichever canvas is active at that moment. The handler maps the key to 0 to 9,
 * then either records the viewport zoom and midpoint in _slots or applies a recorded slot and
 * refreshes. Exceptions are swallowed in every entry point.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace WildBoar
{
    // Canvas bookmarks for Grasshopper. Ctrl+digit stores the current view
    // (pan + zoom), a plain digit recalls it. State is held in memory only.
    public static partial class CanvasBookmarks
    {
        /// <summary>
        /// Keyed 0 to 9; storing the same digit again overwrites the earlier slot.
        /// </summary>
        private static readonly Dictionary<int, Slot> _slots = new Dictionary<int, Slot>();
        private static bool _enabled;
        /// <summary>
        /// Tracks whether OnKeyDown is attached, so repeated Enable calls do not subscribe it
        /// twice.
        /// </summary>
        private static bool _hooked;

        private class Slot { public float Zoom; public PointF Mid; }

        public static void Enable()
        {
            try
            {
                // If no usable canvas exists yet, _enabled is still set but no handler is
                // attached, so keys do nothing until a later Enable finds a canvas.
                if (!_hooked)
                {
                    GH_Canvas canvas = Instances.ActiveCanvas;
                    if (canvas != null && !IsCanvasDisposed(canvas))
                    {
                        canvas.KeyDown += OnKeyDown;
                        _hooked = true;
                    }
                }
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
                    GH_Canvas canvas = Instances.ActiveCanvas;
                    if (canvas != null && !IsCanvasDisposed(canvas)) canvas.KeyDown -= OnKeyDown;
                    _hooked = false;
                }
            }
            catch { }
        }

        public static bool Enabled { get { return _enabled; } }

        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!_enabled) return;
            try
            {
                GH_Canvas canvas = Instances.ActiveCanvas;
                if (canvas == null || IsCanvasDisposed(canvas)) return;
                if (canvas.Document == null) return;
                // Skips when a control on the canvas has focus, so digits typed into it are not
                // taken as bookmarks.
                if (canvas.HasControlWithFocus) return;

                int d = DigitOf(e.KeyCode);
                if (d < 0) return;

                if (e.Control)
                {
                    // Ctrl combined with Shift or Alt neither stores nor recalls.
                    if (e.Shift || e.Alt) return;
                    _slots[d] = new Slot { Zoom = canvas.Viewport.Zoom, Mid = canvas.Viewport.MidPoint };
                    e.SuppressKeyPress = true;
                    return;
                }

                if (e.Alt) return;
                Slot s;
                // An unset digit leaves the key press unsuppressed.
                if (!_slots.TryGetValue(d, out s)) return;
                canvas.Viewport.Zoom = s.Zoom;
                canvas.Viewport.MidPoint = s.Mid;
                e.SuppressKeyPress = true;
                canvas.Refresh();
            }
            catch { }
        }

        private static int DigitOf(Keys key)
        {
            // Example: Keys.D7 minus Keys.D0 gives 7, and NumPad7 also gives 7, so both key rows
            // share the same slots.
            if (key >= Keys.D0 && key <= Keys.D9) return (int)key - (int)Keys.D0;
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9) return (int)key - (int)Keys.NumPad0;
            return -1;
        }
    }
}
