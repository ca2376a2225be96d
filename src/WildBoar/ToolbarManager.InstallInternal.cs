/*
 * Installs the plugin's controls into a host toolbar and can later put them back in their default
 * places. InstallInternal keeps the toolbar and active canvas in shared static fields and builds
 * the entry button. If the disable flag is set, it installs only that button and stops. Otherwise
 * it creates the grid button, two separators and optional tool buttons, inserts them at the front,
 * applies saved settings and starts the other subsystems in a fixed order. EnsureEntryPinned
 * reuses the same static fields to restore the default slots when no saved layout exists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using WildBoar.Properties;
using AlneVia;

namespace WildBoar
{
    public static partial class ToolbarManager
    {
        static void InstallInternal(ToolStrip toolbar)
        {
            // These static fields are shared with EnsureEntryPinned. The snapshot is taken before
            // HideDefaultItems and the inserts below change the toolbar.
            _toolbar = toolbar;
            _canvas = Instances.ActiveCanvas;
            TakeOriginalSnapshot();

            // 入口按钮
            _entryButton = new ToolStripButton
            {
                Text = Module1.GetResultText<string>(2649188068u ^ 2127973666u ^ 4229099099u ^ 1875833666u),
                ToolTipText = Module1.ResolveLabel<string>(unchecked(4274831323u - 1157745607u + 2559284419u - 2984544538u)),
                Tag = Module1.ResolveText<string>(4248994479u ^ 1954154686u ^ 3817760021u),
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                ImageScaling = ToolStripItemImageScaling.SizeToFit
            };
            // The icon replaces the text display only when one loads. Otherwise the button keeps
            // showing its resolved text.
            var entryIcon = LoadEntryIcon();
            if (entryIcon != null)
            {
                _entryButton.Image = entryIcon;
                _entryButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            }
            // Returning here happens before the Click handler is wired and before any other button
            // is created, so the other button fields are left unassigned by this call.
            if (WildBoarDisableFlag.IsDisabled)
            {
                // 禁用状态：只装入口按钮
                InstallEntryButtonOnly();
                return;
            }
            _entryButton.Click += EntryHandlers.Instance.OnOpenMainForm;
            // A failed subscription is swallowed so the install goes on. The badge is still
            // refreshed once here.
            try { UpdateState.StateChanged += OnUpdateStateChanged; } catch { }
            RefreshEntryBadge();

            // 网格按钮
            _gridButton = new ToolStripButton();
            // If the image resource can't be read, the button gets a text label instead.
            try { _gridButton.Image = Resources.开关网格线; }
            catch { _gridButton.Text = Module1.ResolveAccessibleName<string>(unchecked((1079563444u ^ 4177997820u) + 501213550u) ^ 2899857772u ^ 2899857772u); }
            _gridButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            _gridButton.ImageScaling = ToolStripItemImageScaling.SizeToFit;
            _gridButton.Tag = Module1.GetUnknownTokenMessage<string>(unchecked(670328949u + 189637034u));
            _gridButton.ToolTipText = Module1.ResolveStateKey<string>(unchecked((2270934856u ^ 3334821614u ^ 4281026312u) + 2023172473u) ^ 2793821748u ^ 2793821748u);

            _entrySeparator = new ToolStripSeparator
            {
                Tag = Module1.ResolveSeparatorTip<string>(unchecked(2742503390u + 2860286715u) ^ 2181753608u ^ 2181753608u)
            };
            _entrySep1 = new ToolStripSeparator
            {
                Tag = Module1.ResolveSeparatorText<string>(unchecked(4256361532u + 1107165565u + 2603812574u) ^ 1053460939u ^ 1053460939u)
            };
            // Each tool factory may return null. A Tag is set only on a created button, and null
            // buttons are skipped when inserting below.
            _quickLaunchBtn = ToolbarController.CreateToolbarButton();
            if (_quickLaunchBtn != null)
                _quickLaunchBtn.Tag = Module1.ResolveLaunchText<string>(unchecked((1296641246u ^ 4294940886u) - 2793797262u));
            _searchBtn = DoubleClickSearchBox.CreateButton();
            if (_searchBtn != null)
                _searchBtn.Tag = Module1.ResolveSearchText<string>(unchecked(3091343984u + 962956937u + 3724945225u) ^ 2740150006u ^ 3169881333u ^ 3169881333u);
            _wireBreakBtn = WireBreakTool.CreateButton();
            if (_wireBreakBtn != null)
                _wireBreakBtn.Tag = Module1.ResolveLabel<string>(unchecked(4059689949u + 759002208u + 4174065592u - 1431163641u));
            _snippetBtn = SnippetManager.CreateButton();
            if (_snippetBtn != null)
                _snippetBtn.Tag = Module1.ResolveSnippetText<string>(unchecked((3664087068u ^ 1410831398u) + 2841008310u));
            _sideViewBtn = SideViewport.CreateButton();
            if (_sideViewBtn != null)
                _sideViewBtn.Tag = Module1.GetLabelTooltip<string>(unchecked(1311928326u + 3953248022u));
            _zoomBtn = ZoomSelectedBtn.CreateButton();
            if (_zoomBtn != null)
                _zoomBtn.Tag = Module1.GetFormatPrefix<string>(unchecked(1549790987u - 3014635787u) ^ 3840916222u);

            HideDefaultItems();
            // Fixed slots 0–9 form the entry group: entry button, separator, grid, quick tools,
            // closing separator. EnsureEntryPinned repeats these same indices, so both must change
            // together. A tool whose button was not made leaves no gap in the group.
            _toolbar.Items.Insert(0, _entryButton);
            _toolbar.Items.Insert(1, _entrySep1);	
            _toolbar.Items.Insert(2, _gridButton);
            // Worked example: if only the search and zoom buttons exist, they land at 3 and 4, and
            // the closing separator lands at 5.
            int slot = 3;
            if (_quickLaunchBtn != null) _toolbar.Items.Insert(slot++, _quickLaunchBtn);
            if (_searchBtn != null) _toolbar.Items.Insert(slot++, _searchBtn);
            if (_wireBreakBtn != null) _toolbar.Items.Insert(slot++, _wireBreakBtn);
            if (_sideViewBtn != null) _toolbar.Items.Insert(slot++, _sideViewBtn);
            if (_snippetBtn != null) _toolbar.Items.Insert(slot++, _snippetBtn);
            if (_zoomBtn != null) _toolbar.Items.Insert(slot++, _zoomBtn);
            _toolbar.Items.Insert(slot, _entrySeparator);

            // The saved config is applied right away. If the toolbar already has a handle, it is
            // queued once more through BeginInvoke to run later on the UI thread's message loop.
            ApplySavedConfig();
            // The grid button's checked state is read from the canvas after the config has been
            // applied.
            _gridButton.Checked = CanvasGridState.GetShown();
            if (_toolbar.IsHandleCreated)
                _toolbar.BeginInvoke(new Action(EntryHandlers.Instance.RunApplySavedConfig));

            _gridButton.Click += EntryHandlers.Instance.OnGridToggle;
            // The watchers are subscribed only when the resolved switch key is enabled.
            if (BarManagerSwitches.IsEnabled(Module1.ResolveStateKey<string>(unchecked(2997407655u - 1785808958u - 4240615541u))))
            {
                SubscribeWatchers();
            }

            // 恢复微功能状态
            MiniFeatureStateStore.RestoreAll();

            // 启动时应用 Anemone 自动运算开关
            try { AnemoneSwitch.Apply(); } catch { }

            // The plugin bar is installed only when its switch is enabled. The installers after it
            // run unconditionally, except the search box, which depends on its Enabled flag.
            if (BarManagerSwitches.IsEnabled(Module1.ResolveSwitchKey<string>(unchecked(3180077236u - 1876704501u - 2728920932u) ^ 449278842u ^ 449278842u)))
            {
                PluginBarManager.Install();
            }
            if (DoubleClickSearchBox.Enabled)
            {
                DoubleClickSearchBox.Install();
            }
            WidgetLayoutManager.Install();
            WireContextMenu.Install();
            MenuManager.Install();
            WireBreakTool.Install();
            SideViewport.Install();
            ToolbarController.EnsureInitialized();
            ToolbarController.LoadEnabledState();
            AliasManager.RestoreAliases();
            BuildIntegrity.Verify();
            UpdateInstaller.CleanupOnStartup();
            // The log line joins three resolved text pieces with the toolbar's type name and its
            // item count after all inserts.
            Log(Module1.ResolveLogPrefix<string>(unchecked(1060813928u + 1691887366u - 95844901u - 90722332u) ^ 3608019086u ^ 3608019086u) + toolbar.GetType().Name +
                Module1.GetCopyCheckText<string>(unchecked(376533276u - 1986720196u) ^ 980519641u) + toolbar.Items.Count +
                Module1.ResolveLogSuffix<string>(unchecked(1648463017u + 1750931201u)));
        }
        static void EnsureEntryPinned()
        {
            // Any exception is swallowed, so this call never passes a failure to its caller.
            try
            {
                // Nothing is done if InstallInternal never set the toolbar or the toolbar has
                // since been disposed.
                if (_toolbar == null || _toolbar.IsDisposed) return;
                // A saved layout takes precedence, and no pinning happens.
                if (ToolbarLayoutConfig.Load() != null) return;
                // An already contiguous group is saved as the config instead of being re-pinned.
                // Later calls then stop at the saved-layout check.
                if (IsWildBoarGroupContiguous()) { SaveCurrentOrderAsConfig(); return; }

                // Items are pinned to indices 0 and 2 through 9 in order, and the first separator
                // is pinned to index 1 last.
                PinTo(_entryButton, 0);
                PinTo(_gridButton, 2);
                PinTo(_quickLaunchBtn, 3);
                PinTo(_searchBtn, 4);
                PinTo(_wireBreakBtn, 5);
                PinTo(_sideViewBtn, 6);
                PinTo(_snippetBtn, 7);
                PinTo(_zoomBtn, 8);
                PinTo(_entrySeparator, 9);
                PinTo(_entrySep1, 1);
                // The grid's checked state is synced again, but only while the button still
                // exists.
                if (_gridButton != null && !_gridButton.IsDisposed)
                    _gridButton.Checked = CanvasGridState.GetShown();

            }
            catch
            {
            }
        }
    }
}
