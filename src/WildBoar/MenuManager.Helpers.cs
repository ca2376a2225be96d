/*
 * Tests a control for disposed or disposing, and joins two strings.
 */
using System.Windows.Forms;

namespace WildBoar
{
    public static partial class MenuManager
    {
        private static bool IsDisposedControl(Control control) => control.IsDisposed || control.Disposing;

        private static string ConcatText(string first, string second) => first + second;
    }
}
