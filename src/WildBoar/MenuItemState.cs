/*
 * Pairs a Windows Forms tool strip item with a visibility flag.
 */
using System.Windows.Forms;

namespace WildBoar
{
    public class MenuItemState
    {
        public ToolStripItem Item;
        /// <summary>
        /// Defaults to visible.
        /// </summary>
        public bool Visible = true;
    }
}
