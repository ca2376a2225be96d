/*
 * A manager window that hosts tab providers, each supplying one control as a tab page, and pops up
 * next to the mouse cursor. The constructor adds a page only for a provider with a non-empty title
 * whose CreateContent succeeds and returns a control. Accepted providers are kept in the same
 * order as the pages, so the selected index points to its provider. Whenever the selection changes
 * or the window is shown, that provider's OnTabShown is called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace WildBoar
{
    public class ManagerMainForm : Form
    {
        private readonly TabControl _tabControl;
        /// <summary>
        /// Matches TabPages index for index, because a provider is added here only when its page is
        /// added.
        /// </summary>
        private readonly List<IManagerTab> _tabs = new List<IManagerTab>();

        public ManagerMainForm(IList<IManagerTab> tabs)
        {
            Text = "Menedzser";
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            ClientSize = new Size(640, 500);
            MinimumSize = new Size(640, 320);
            // Minimum and maximum width are both 640, so the user can resize only the height.
            MaximumSize = new Size(640, 4000);

            Icon = ToolbarController.ToolbarIcon;
            Icon = LoadFormIcon();

            _tabControl = new TabControl { Dock = DockStyle.Fill };

            if (tabs != null)
            {
                foreach (var tab in tabs)
                {
                    if (tab == null || string.IsNullOrEmpty(tab.Title))
                        continue;

                    Control content;
                    // A provider that throws or returns null gets no page and no list entry, which
                    // keeps the two lists aligned.
                    try { content = tab.CreateContent(); }
                    catch { continue; }
                    if (content == null)
                        continue;

                    content.Dock = DockStyle.Fill;
                    TabPage page = new TabPage(tab.Title);
                    page.Controls.Add(content);
                    _tabControl.TabPages.Add(page);
                    _tabs.Add(tab);
                }
            }

            _tabControl.SelectedIndexChanged += delegate { NotifyCurrentTab(); };
            Controls.Add(_tabControl);
        }

        public int TabCount { get { return _tabControl.TabPages.Count; } }

        /// <summary>
        /// Egerkurzor-kozeli megjelenites; kivalasztja a megadott indexu tabot.
        /// </summary>
        public void ShowNearCursor(int tabIndex, IWin32Window owner)
        {
            try
            {
                // An out-of-range index leaves the current selection unchanged.
                if (tabIndex >= 0 && tabIndex < _tabControl.TabPages.Count)
                    _tabControl.SelectedIndex = tabIndex;

                Point cursor = Cursor.Position;
                Rectangle area = Screen.FromPoint(cursor).WorkingArea;
                // The window opens 8 pixels right of and below the cursor, pulled back inside the
                // working area. Example: cursor X 1900, width 640, area right 1920 gives x = 1908,
                // and 1908 + 640 > 1920, so x = 1280.
                int x = cursor.X + 8;
                int y = cursor.Y + 8;
                if (x + Width > area.Right) x = area.Right - Width;
                if (y + Height > area.Bottom) y = area.Bottom - Height;
                // The left and top clamps run last, so a window larger than the area is aligned to
                // its top-left corner.
                if (x < area.Left) x = area.Left;
                if (y < area.Top) y = area.Top;
                Location = new Point(x, y);

                if (!Visible)
                {
                    if (owner != null) Show(owner); else Show();
                }
                Activate();
                // Needed because reselecting the current index raises no SelectedIndexChanged.
                // When the index did change, the provider is notified twice, once by the event and
                // once here.
                NotifyCurrentTab();
            }
            catch { }
        }

        private void NotifyCurrentTab()
        {
            try
            {
                int idx = _tabControl.SelectedIndex;
                // SelectedIndex is -1 when there are no pages.
                if (idx < 0 || idx >= _tabs.Count)
                    return;
                _tabs[idx].OnTabShown();
            }
            catch { }
        }

        private static Icon _formIcon;
        private static Icon LoadFormIcon()
        {
            // The icon is cached in a static field and shared by every instance. If loading fails,
            // the field stays null and the next call tries again.
            if (_formIcon != null)
                return _formIcon;
            try
            {
                object res = WildBoar.Properties.Resources.ResourceManager.GetObject("Wild_Boar_Icon");
                Icon icon = res as Icon;
                if (icon == null)
                {
                    // A bitmap resource is turned into an icon through GetHicon.
                    Bitmap bmp = res as Bitmap;
                    if (bmp != null)
                        icon = Icon.FromHandle(bmp.GetHicon());
                }
                if (icon != null)
                    _formIcon = icon;
            }
            catch { }
            return _formIcon;
        }
    }
}
