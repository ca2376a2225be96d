/*
 * Holds one toolbar item with a visibility flag that starts true.
 */
using Grasshopper.GUI;
using System.Windows.Forms;

namespace WildBoar
{
    public class ToolbarItemState
    {
        public ToolStripItem Item;
        /// <summary>
        /// Checked on each read, so a null Item gives false.
        /// </summary>
        public bool IsSeparator => Item is ToolStripSeparator;
        public bool Visible = true;
    }
}
