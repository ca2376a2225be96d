/*
 * Opens the snippet manager as a modal dialog over the Grasshopper editor. It can be opened from
 * one shared toolbar button or from a new canvas menu item made on each call.
 */
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;

namespace WildBoar
{
    /// <summary>Opens the snippet manager, the list of the user's user objects, from the canvas toolbar or the canvas menu.</summary>
    public static class SnippetManager
    {
        private const string Title = "电池片段管理";

        private static ToolStripButton _btn;

        public static ToolStripButton CreateButton()
        {
            // The button is reused while alive, so repeated toolbar builds don't stack click
            // handlers. Once it is disposed, a new one is made.
            if (_btn != null && !_btn.IsDisposed) return _btn;
            _btn = new ToolStripButton { Text = "片段", DisplayStyle = ToolStripItemDisplayStyle.Text, ToolTipText = Title };
            _btn.Click += delegate { ShowForm(); };
            return _btn;
        }

        public static ToolStripMenuItem CreateCanvasMenuItem(GH_Document doc)
        {
            var item = new ToolStripMenuItem(Title);
            item.Click += delegate { ShowForm(); };
            return item;
        }

        private static void ShowForm()
        {
            // Each opening builds a new form and disposes it when ShowDialog returns.
            using (var form = new SnippetManagerForm())
                form.ShowDialog(Instances.DocumentEditor);
        }
    }
}
