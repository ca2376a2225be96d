/*
 * Scales 96-dpi sizes to screen pixels using the screen's horizontal dpi, read once and cached.
 */
using System;
using System.Drawing;

namespace WildBoar
{
    internal static class Global_Proc
    {
        private static float? _scale;

        /// <summary>A size in 96-dpi units scaled to the screen's dpi.</summary>
        internal static int UiAdjust(int logical)
        {
            if (_scale == null)
            {
                try { using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) _scale = g.DpiX / 96f; }
                catch (Exception) { _scale = 1f; }
            }
            // At 144 dpi the scale is 1.5, so 10 becomes 15.
            return (int)Math.Round(logical * _scale.Value);
        }
    }
}
