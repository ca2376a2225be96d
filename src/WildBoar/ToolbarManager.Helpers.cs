/*
 * Tests whether a form is null, closed or closing.
 */
using System.Windows.Forms;

namespace WildBoar
{
    public static partial class ToolbarManager
    {
        private static bool IsFormDisposed(Form form) => form == null || form.IsDisposed || form.Disposing;
    }
}
