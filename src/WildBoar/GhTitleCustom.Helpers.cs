/*
 * Tests an editor form for null, disposed or disposing, and builds document titles by
 * concatenation.
 */
using System.Windows.Forms;

namespace WildBoar
{
    public static partial class GhTitleCustom
    {
        private static bool IsEditorDisposed(Form editor) => editor == null || editor.IsDisposed || editor.Disposing;

        private static string BuildDocumentTitle(string prefix, string documentName) => prefix + documentName;
    }
}
