/*
 * Hosts the snap settings editor: the control binds to the shared SnapSettings.Instance, and its
 * reset button calls ResetSettings on that same instance.
 */
using System.Windows;
using System.Windows.Controls;
using norneVik.Rhino.SnappingGecko.Settings;

namespace norneVik.Rhino.SnappingGecko.Settings
{
    /// <summary>
    /// SnapSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SnapSettingsControl : UserControl
    {
        public SnapSettingsControl()
        {
            // Set before InitializeComponent, so the XAML's bindings start out with the shared
            // settings as their source.
            this.DataContext = SnapSettings.Instance;
            InitializeComponent();
        }

        private void resetSettings_Click(object sender, RoutedEventArgs e)
        {
            // Works on the shared instance rather than a copy.
            SnapSettings.Instance.ResetSettings();
        }
    }
}
