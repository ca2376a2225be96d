/*
 * Sets up the shared static toolbar. It schedules a delayed install retry on a one-shot WinForms
 * timer, puts an entry button and a separator at the front of `_toolbar`, and hides built-in items
 * matched by tooltip or type name. Each method swallows its exceptions, so a toolbar failure does
 * not reach the caller.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WildBoar
{
    public static partial class ToolbarManager
    {
        /// <summary>
        /// Each call makes a new timer that fires once, 250 ms later. `attempt` goes to
        /// `DeferredInstall` unchanged, so any counting or limit on attempts is left to that
        /// method.
        /// </summary>
        private static void ScheduleRetry(Control editor, int attempt)
        {
            try
            {
                var timer = new Timer();
                timer.Interval = 250;
                timer.Tick += (_, __) =>
                {
                    try
                    {
                        // The timer stops before the install runs, so it does not tick again every
                        // 250 ms while `DeferredInstall` works or after it.
                        timer.Stop();
                    }
                    catch { }

                    DeferredInstall(editor, attempt);
                };
                timer.Start();
            }
            catch
            {
                // 最後一層防呆，避免因 timer 操作造成整體流程崩潰
            }
        }

        private static void InstallEntryButtonOnly()
        {
            try
            {
                _entryButton = new ToolStripButton();

                var icon = LoadEntryIcon();
                _entryButton.Text = "派發";

                if (icon != null)
                    _entryButton.Image = icon;
                else
                    _entryButton.Image = null;

                // The button shows only the image when an icon loaded, and falls back to its text
                // label when `LoadEntryIcon` returned null.
                _entryButton.DisplayStyle = icon != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
                _entryButton.ToolTipText = "派發 WildBoar 動畫模型";
                _entryButton.ImageScaling = ToolStripItemImageScaling.SizeToFit;
                _entryButton.Click += (o, e) => CanvasCapsule.ShowLogin();

                // The button goes in at index 0, then the separator at 1, so the order is button,
                // separator, then the original first item.
                _toolbar.Items.Insert(0, _entryButton);
                _toolbar.Items.Insert(1, new ToolStripSeparator());
            }
            catch
            {
            }
        }

        private static void HideDefaultItems()
        {
            try
            {
                var layout = WildBoar.ToolbarLayoutConfig.Load();
                // A layout that loads means all items stay as they are. The built-in items are
                // hidden only when `Load` returns null.
                if (layout != null) return;

                foreach (ToolStripItem item in _toolbar.Items)
                {
                    if (item == null)
                        continue;

                    // Only the tooltip is lowercased, so "Play" or "PLAY" match "play". The
                    // type-name checks stay case-sensitive: "Run" matches "Runner" but not
                    // "runner".
                    string tip = (item.ToolTipText ?? "").ToLowerInvariant();
                    string typeName = item.GetType().FullName ?? "";

                    bool shouldHide =
                        (tip.Contains("錘子") && tip.Contains("載入")) ||
                        typeName.Contains("Solver") ||
                        tip.Contains("play") ||
                        typeName.Contains("Play") ||
                        typeName.Contains("Run") ||
                        tip.Contains("run") ||
                        typeName.Contains("Stop") ||
                        tip.Contains("stop");

                    // Matched items stay in the collection and are only made invisible. Nothing
                    // here shows them again.
                    if (shouldHide)
                        item.Visible = false;
                }
            }
            catch
            {
                // 忽略
            }
        }
    }
}
