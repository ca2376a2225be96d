/*
 * Finds the zoom combo box on the Grasshopper canvas toolbar and sets its width from a stored
 * setting, or puts back the width it first saw when the feature is off. DesiredWidth reads and
 * clamps the setting. Apply finds the combo through FindZoomCombo, which walks the document
 * editor's control tree, and then widens it or restores it. The fields _enabled and _originalWidth
 * are static state shared by every call. CreateWidthBox returns a text box that saves a new width,
 * turns the feature on and calls Apply on Enter, on leaving the box or when its form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace WildBoar
{
    /// <summary>
    /// Widens the Grasshopper canvas zoom box to a user-chosen width.
    /// </summary>
    public static partial class ZoomBoxWidener
    {
        /// <summary>
        /// These bounds apply both to the stored setting and to typed input; DefaultWidth is used
        /// when reading the setting throws.
        /// </summary>
        public const int MinWidth = 40;
        public const int MaxWidth = 300;
        public const int DefaultWidth = 90;

        private const string WidthKey = "WildBoar:ZoomBoxWidth";

        private static bool _enabled = false;
        /// <summary>
        /// Zero means no width has been recorded yet, and in that case turning off restores
        /// nothing.
        /// </summary>
        private static int _originalWidth = 0;

        public static bool Enabled { get { return _enabled; } }

        public static int DesiredWidth()
        {
            try
            {
                int value = Instances.Settings.GetValue(WidthKey, DefaultWidth);
                // Out-of-range stored values are clamped rather than rejected, so 500 gives 300
                // and 10 gives 40.
                if (value < MinWidth) return MinWidth;
                if (value > MaxWidth) return MaxWidth;
                return value;
            }
            catch
            {
                return DefaultWidth;
            }
        }

        public static void SetEnabled(bool enabled)
        {
            _enabled = enabled;
            Apply();
        }

        public static void Apply()
        {
            try
            {
                ToolStripComboBox combo = FindZoomCombo();
                if (combo == null) return;

                // Records the combo's width only the first time it is seen with a nonzero width,
                // before any widening, so later restores return to the toolbar's own width.
                if (_originalWidth == 0 && combo.Width != _originalWidth)
                    _originalWidth = combo.Width;

                if (!_enabled)
                {
                    try { if (_originalWidth > 0) combo.Width = _originalWidth; } catch { }
                    return;
                }

                int target = DesiredWidth();
                // Skipping an equal width keeps repeated Apply calls from touching the control.
                if (combo.Width == target) return;
                // AutoSize is cleared first so the combo keeps the fixed width rather than an
                // automatic size.
                try { combo.AutoSize = false; combo.Width = target; } catch { }
            }
            catch { }
        }

        private static ToolStripComboBox FindZoomCombo()
        {
            try
            {
                ToolStrip strip = FindCanvasToolbar();
                // If no usable strip is found, this returns null and Apply then does nothing.
                if (strip == null || IsToolStripUnusable(strip)) return null;

                foreach(ToolStripItem item in strip.Items)
                {
                    ToolStripComboBox c = item as ToolStripComboBox;
                    // Matches the item name exactly and case-sensitively.
                    if (c != null && string.Equals(c.Name, "zoomTarget", StringComparison.Ordinal))
                        return c;
                }
            }
            catch { }
            return null;
        }

        private static ToolStrip FindCanvasToolbar()
        {
            Control root = Instances.DocumentEditor;
            if (root == null) return null;
            GH_Canvas canvas = FindControlRecursive<GH_Canvas>(root);
            // The canvas's parent is searched first, so a toolbar next to the canvas wins; the
            // whole editor is searched only as a fallback.
            Control searchRoot = canvas == null ? root : canvas.Parent;
            if (searchRoot == null) return null;
            ToolStrip strip = FindToolStripRecursive(searchRoot);
            if (strip == null)
                strip = FindToolStripRecursive(root);
            return strip;
        }

        /// <summary>
        /// Depth-first search that checks root before its children and returns the first match in
        /// control order.
        /// </summary>
        private static T FindControlRecursive<T>(Control root) where T : Control
        {
            T found = root as T;
            if (found != null) return found;

            foreach (Control child in root.Controls)
            {
                T match = FindControlRecursive<T>(child);
                if (match != null) return match;
            }
            return null;
        }

        private static ToolStrip FindToolStripRecursive(Control root)
        {
            foreach (Control child in root.Controls)
            {
                // StatusStrip and MenuStrip derive from ToolStrip, so they are skipped together
                // with their children; a ToolStrip with no items is passed over but searched into.
                if (child is StatusStrip || child is MenuStrip) continue;

                ToolStrip strip = child as ToolStrip;
                if (strip != null && strip.Items.Count > 0) return strip;

                ToolStrip nested = FindToolStripRecursive(child);
                if (nested != null) return nested;
            }
            return null;
        }

        public static Control CreateWidthBox()
        {
            TextBox box = new TextBox();
            box.Text = DesiredWidth().ToString();
            box.Font = new Font("Segoe UI", 9f);
            box.TextAlign = HorizontalAlignment.Center;

            // Bad text is reset to the stored width, so "abc" shows 90 under default settings; 350
            // is clamped and shown as 300 before saving.
            Action apply = delegate
            {
                try
                {
                    int value;
                    if (!int.TryParse(box.Text.Trim(), out value))
                    {
                        box.Text = ZoomBoxWidener.DesiredWidth().ToString();
                        return;
                    }
                    if (value < MinWidth) value = MinWidth;
                    if (value > MaxWidth) value = MaxWidth;
                    box.Text = value.ToString();
                    bool unchanged = value == ZoomBoxWidener.DesiredWidth();
                    // Re-entering the same width does nothing, so leaving the box or
                    // closing the form does not re-save.
                    if (unchanged) return;
                    Instances.Settings.SetValue(WidthKey, value);
                    // Saving a new width also turns the feature on and stores that state, and then
                    // the combo is widened.
                    _enabled = true;
                    MiniFeatureStateStore.Save("돋보기 박스 너비 증가", true);
                    ZoomBoxWidener.Apply();
                }
                catch { }
            };

            box.KeyDown += delegate(object s, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Return)
                {
                    // Suppressing the key press stops the box from handling Enter any further.
                    e.SuppressKeyPress = true;
                    apply();
                }
            };
            box.Leave += delegate { apply(); };
            box.HandleCreated += delegate
            {
                try
                {
                    // The owning form can only be found once the box has a handle, so the close
                    // hook is added here.
                    Form form = box.FindForm();
                    if (form != null)
                        form.FormClosed += delegate { apply(); };
                }
                catch { }
            };

            ToolTip tip = new ToolTip();
            tip.SetToolTip(box, "Min width " + MinWidth + ", max " + MaxWidth + ".");
            return box;
        }
    }
}
