using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.RemotePanel;

namespace RCPMenu
{
    public partial class SidePanelPriority
    {
        private const int DefaultPanelWidth = 250;

        private static bool IsControlDisposed(Control control) => control.IsDisposed || control.Disposing;

        /// <summary>
        /// Docks the remote control panel at the editor's left, hidden, with a strip holding its
        /// title, a width box (200 to 500) shown while editing, and the edit toggle; the canvas
        /// toolbar's side panel button shows and hides it.
        /// </summary>
        private static void AddPanel(GH_DocumentEditor editor)
        {
            var parts = new RemotePanelToolbar();
            parts.rcppanel = new RemoteControlPanel { Dock = DockStyle.Left, Width = DefaultPanelWidth, Visible = false };
            parts.title = new ToolStripLabel("Remote Control Panel");
            parts.input = new ToolStripTextBox { Text = DefaultPanelWidth.ToString(), Width = 60 };
            parts.editpanel = new ToolStripButton("Width") { CheckOnClick = true };
            var strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            strip.Items.AddRange(new ToolStripItem[] { parts.title, parts.input, parts.editpanel });
            parts.rcppanel.Controls.Add(strip);

            parts.rcppanel.VisibleChanged += parts.SyncEnabledWithVisible;
            parts.input.KeyPress += parts.OnInputKeyPress;
            parts.input.KeyDown += parts.OnInputKeyDown;
            parts.editpanel.CheckedChanged += parts.OnEditPanelCheckedChanged;
            parts.OnEditPanelCheckedChanged(null, null);
            parts.SyncEnabledWithVisible(null, null);
            editor.Controls.Add(parts.rcppanel);

            if (RcpPanelBtn.SidePanelmenuBtn() == null) return;
            RcpPanelBtn.show.Click += parts.OnTogglePanelClick;
            RcpPanelBtn.show.EnabledChanged += parts.OnHidePanelRequested;
        }
    }
}
