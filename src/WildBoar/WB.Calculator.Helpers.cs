/*
 * Helpers: a check that a tool strip is disposed or being disposed, and plain string joining.
 */
using System.Windows.Forms;

namespace WildBoar
{
    public static partial class ToolbarCalculator
    {
        private static bool IsToolbarDisposed(ToolStrip toolbar) => toolbar.IsDisposed || toolbar.Disposing;

        private static string ConcatText(string first, string second) => first + second;
    }
}
