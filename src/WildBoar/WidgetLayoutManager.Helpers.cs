using System.Windows.Forms;

namespace WildBoar
{
    public static partial class WidgetLayoutManager
    {
        /// <summary>
        /// Also true while disposal is under way, not only once it has finished.
        /// </summary>
        private static bool IsControlDisposed(Control control) => control.IsDisposed || control.Disposing;

        private static string CombineText(string first, string second) => first + second;
    }
}
