/*
 * Builds the "Wire Types" menu, whose entries act like radio buttons over the WireType values: a
 * click sets WireDrawReplacer.Type and redraws the canvas so the wires take the new shape.
 */
using System;
using System.Windows.Forms;

namespace RichedWireTypes
{
    public static class MenuCreator
    {
        /// <summary>The "Wire Types" menu: one checked entry per shape the wires can be drawn in.</summary>
        public static ToolStripMenuItem CreateMajorMenu()
        {
            var menu = new ToolStripMenuItem("Wire Types");
            foreach (WireType type in Enum.GetValues(typeof(WireType)))
            {
                var item = new ToolStripMenuItem(type.ToString()) { Tag = type, Checked = WireDrawReplacer.Type == type };
                item.Click += (s, e) =>
                {
                    WireDrawReplacer.Type = type;
                    // Each item's Tag holds its WireType, which makes this cast valid; only the
                    // clicked shape stays checked.
                    foreach (ToolStripMenuItem other in menu.DropDownItems) other.Checked = (WireType)other.Tag == type;
                    Grasshopper.Instances.RedrawCanvas();
                };
                menu.DropDownItems.Add(item);
            }
            return menu;
        }
    }
}
