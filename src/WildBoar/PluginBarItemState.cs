/*
 * Pairs a ribbon tab with a visibility flag and derives its identity from the tab's full name.
 */
using Grasshopper.GUI.Ribbon;

namespace WildBoar
{
    public class PluginBarItemState
    {
        public GH_RibbonTab Tab;

        public string Identity
        {
            get { return Tab == null ? string.Empty : (Tab.NameFull ?? string.Empty); }
        }

        public bool Visible = true;
    }
}
