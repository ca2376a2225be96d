using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;

namespace Sunglasses
{
    /// <summary>The Display menu's "Sunglasses" switch: it dims the canvas behind a dark veil.</summary>
    public class SunglassesMenuItem : ToolStripMenuItem
    {
        public SunglassesMenuItem() : base("Sunglasses")
        {
            CheckOnClick = true;
            Checked = Settings.Enabled;
            CheckedChanged += (s, e) => Settings.SetEnabled(Checked);
        }
    }

    /// <summary>The veil's state and the brush it is painted with.</summary>
    internal static class Settings
    {
        private static SolidBrush _veil;
        private static GH_Canvas _canvas;

        internal static bool Enabled { get; private set; }

        internal static void SetEnabled(bool enabled)
        {
            Enabled = enabled;
            GH_Canvas canvas = Instances.ActiveCanvas;
            if (enabled && canvas != null && canvas != _canvas)
            {
                if (_canvas != null) _canvas.Paint -= OnPaint;
                _canvas = canvas;
                _canvas.Paint += OnPaint;
            }
            canvas?.Invalidate();
        }

        private static void OnPaint(object sender, PaintEventArgs e)
        {
            if (!Enabled) return;
            if (_veil == null) _veil = new SolidBrush(Color.FromArgb(90, 0, 0, 0));
            e.Graphics.FillRectangle(_veil, ((Control)sender).ClientRectangle);
        }

        /// <summary>Lets go of the canvas and the brush; the switch stays as it was.</summary>
        internal static void Dispose()
        {
            if (_canvas != null) _canvas.Paint -= OnPaint;
            _canvas = null;
            _veil?.Dispose();
            _veil = null;
        }
    }
}
