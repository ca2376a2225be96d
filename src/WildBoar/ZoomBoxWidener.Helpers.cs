/*
 * Reports a tool strip as unusable once it is disposed or while it is disposing.
 */
using System.Windows.Forms;

namespace WildBoar
{
    public static partial class ZoomBoxWidener
    {
        private static bool IsToolStripUnusable(ToolStrip strip) => strip.IsDisposed || strip.Disposing;
    }
}
