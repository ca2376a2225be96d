/*
 * Registers the snap settings page with Grasshopper's settings dialog by supplying its category
 * and name text and building a Windows Forms control that embeds the WPF settings editor.
 */
using Grasshopper.GUI;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using RhinoWindows.Controls;

namespace norneVik.Rhino.SnappingGecko.Settings
{
    public class SnapSettingsFrontend : IGH_SettingFrontend
    {
        public string Category => Module1.ResolveLaunchText<string>(unchecked((2253863529u ^ 782294574u) + 2815358900u));

        /// <summary>
        /// Supplies no keywords and returns null rather than an empty sequence.
        /// </summary>
        public IEnumerable<string> Keywords => null;

        public string Name => Module1.nio<string>(unchecked(1063017232u - 2502203300u));

        public Control SettingsUI()
        {
            SnapSettingsControl control = new SnapSettingsControl();
            control.DataContext = SnapSettings.Instance;
            // The WPF control is wrapped in a WpfElementHost because SettingsUI must return a
            // Windows Forms Control.
            return new WpfElementHost(control, null);
        }
    }
}
