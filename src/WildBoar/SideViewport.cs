using System.Windows.Forms;
using Grasshopper;
using RhinoWindows.Controls;

namespace WildBoar
{
    /// <summary>
    /// The host's 3D view in a panel docked beside the canvas, switched from a toolbar button or
    /// the mini feature tab.
    /// </summary>
    public static class SideViewport
    {
        private const int PanelWidth = 320;

        private static bool _enabled;
        private static bool _installed;
        private static Panel _panel;
        private static ToolStripButton _btn;

        public static bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                MiniFeatureStateStore.Save("Side-Viewport Preview", value);
                if (_installed) Apply();
                if (_btn != null && !_btn.IsDisposed) _btn.Checked = value;
            }
        }

        public static ToolStripButton CreateButton()
        {
            if (_btn != null && !_btn.IsDisposed) return _btn;
            _btn = new ToolStripButton
            {
                Text = "3D",
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                CheckOnClick = true,
                Checked = _enabled,
                ToolTipText = "Side-Viewport Preview"
            };
            _btn.Click += delegate { Enabled = _btn.Checked; };
            return _btn;
        }

        /// <summary>Puts the panel in the editor as the current state asks; calling it again does nothing.</summary>
        public static void Install()
        {
            if (_installed) return;
            _installed = true;
            Apply();
        }

        /// <summary>The editor is gone with its panel and button; the next Install builds them anew.</summary>
        public static void ResetForGhRestart()
        {
            _installed = false;
            _panel = null;
            _btn = null;
        }

        private static void Apply()
        {
            Form editor = Instances.DocumentEditor;
            if (editor == null || editor.IsDisposed) return;
            if (_enabled && (_panel == null || _panel.IsDisposed))
            {
                _panel = new Panel { Dock = DockStyle.Right, Width = PanelWidth };
                _panel.Controls.Add(new ViewportControl { Dock = DockStyle.Fill });
                editor.Controls.Add(_panel);
            }
            if (_panel != null && !_panel.IsDisposed) _panel.Visible = _enabled;
        }
    }
}
