using System;
using System.Windows.Forms;

namespace WildBoar
{
    /// <summary>One row of the mini feature tab: a toggle with its state, or a button that runs an action.</summary>
    public class GhMiniFeature
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsToggle { get; set; }

        /// <summary>Whether the toggle's state is saved and restored at the next start.</summary>
        public bool Persist { get; set; }

        /// <summary>Whether the row takes the tab's whole width.</summary>
        public bool FullWidth { get; set; }

        public Func<bool> GetChecked { get; set; }
        public Action<bool> SetChecked { get; set; }

        /// <summary>What a button row runs.</summary>
        public Action Execute { get; set; }

        /// <summary>Makes the control shown beside the toggle, such as a value box.</summary>
        public Func<Control> CreateAccessory { get; set; }

        /// <summary>The accessory's width; 0 for the tab's default.</summary>
        public int AccessoryWidth { get; set; }
    }

    /// <summary>A tab of the manager window.</summary>
    public interface IManagerTab
    {
        string Title { get; }
        Control CreateContent();
        void OnTabShown();
    }
}
