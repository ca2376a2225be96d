using Grasshopper.GUI.Widgets;

namespace WildBoar
{
    #region Models

    /// <summary>
    /// Represents the state (visibility, type) of a single component widget
    /// in the tool panel.
    /// </summary>
    public class WidgetItemState
    {
        public IGH_Widget Widget;                    // The actual widget object
        public System.Windows.Forms.Control Control; // Optional: parent control
        public string Name;
        public string TypeName;
        /// <summary>
        /// Cached flag, separate from the live object's state.
        /// </summary>
        public bool Visible = true;
        public string Identity;

        /// <summary>Reads the current visibility from the live widget.</summary>
        public bool ReadVisible()
        {
            try
            {
                // Widget takes precedence over Control; Control is consulted only when Widget is
                // null.
                if (Widget != null) return Widget.Visible;
                if (Control != null) return Control.Visible;
            }
            catch { }
            // Defaults to visible when neither object is set or reading throws, so the item never
            // appears hidden by mistake.
            return true;
        }

        /// <summary>Writes a visibility value back to the live widget.</summary>
        public void WriteVisible(bool visible)
        {
            // Exceptions from the live object are swallowed, so a failed write leaves visibility
            // unchanged without notice.
            try
            {
                if (Widget != null) Widget.Visible = visible;
                else if (Control != null) Control.Visible = visible;
            }
            catch { }
        }
    }
    #endregion
}
