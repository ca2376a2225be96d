/*
 * Keeps one command popup over the Grasshopper canvas and one toolbar toggle button for it, and
 * saves the on/off state. The CommandLineEnabled setter does the main work: button clicks feed it,
 * it checks auth only when enabling, saves the state under two keys, syncs the button, and shows
 * or hides the popup. LoadEnabledState reads the saved state at startup, and the popup is created
 * lazily on the active canvas. On first creation the editor's SizeChanged is hooked once, and
 * DisposeCommandWindow resets all static state so the next round builds a new button and popup.
 */
using System;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas; // 用于获取选中对象，如有其他需求可换成OnPingDocument接口
using Grasshopper.Kernel; // GH_Document
using System.Drawing;

public static partial class ToolbarController
{
    /* ----- 单例容器 ----- */
    private static ToolStripButton _hk;
    private static SearchPopup _pop;

    /* ----- 持久化 ----- */
    private const string KeyHotkey = "启用命令行";             // 是否启用悬浮窗  （true/false）
    private const string KeyTaskbar = "快手快捷键";
    /// <summary>
    /// _timerGuard makes sure SizeChanged is subscribed at most once until DisposeCommandWindow
    /// clears it.
    /// </summary>
    private static bool _hooked = false;
    private static bool _timerGuard;
    /// <summary>
    /// Defaults to true, so with nothing saved LoadEnabledState still attaches the popup.
    /// </summary>
    private static bool _enabled = true;

    /// <summary>设置 HotKey（同步到工具条 Checked 状态）</summary>
    public static bool CommandLineEnabled
    {
        get { return _enabled; }
        set
        {
            // Exits early when the value is unchanged, so a Click that writes the same value does
            // not save or attach again.
            if (_enabled == value) return;
            // Only enabling needs auth; disabling always passes. If auth is refused, the button
            // (already flipped by CheckOnClick) is set back to the unchanged _enabled.
            if (value && !WildBoar.MgmtAuthGuard.RequireAuth())
            {
                SyncHotkeyButton();
                return;
            }
            _enabled = value;
            // The same value goes under both keys, so LoadEnabledState's fallback read agrees with
            // the primary one.
            WildBoar.MiniFeatureStateStore.Save(KeyHotkey, value);
            WildBoar.MiniFeatureStateStore.Save(KeyTaskbar, value);
            SyncHotkeyButton();
            if (value) AttachToCanvas();
            else HideCommandWindow();
        }
    }

    /* ====================================================================== *
     *  对   外   接   口
     * ====================================================================== */
    public static void SendKey(char a)
    {
        // Keys are passed on only while the popup is visible; otherwise they are dropped, and any
        // exception is swallowed.
        try { if (_pop != null && !_pop.IsDisposed && _pop.Visible) _pop.AppendChar(a); } catch { }
    }

    public static void ShowCommandWindow()
    {
        try { if (_pop != null && !_pop.IsDisposed && _pop.Visible) _pop.ClearSearch(); } catch { }
    }

    public static bool IsCommandWindowOpen()
    {
        try
        {
            if (_pop != null && !_pop.IsDisposed && _pop.Visible)
            {
                // Returns the popup's commit result; it is false when the popup is missing,
                // hidden, disposed or throws.
                return _pop.CommitSearchText();
            }
        }
        catch { }
        return false;
    }
    public static ToolStripButton CreateToolbarButton()
    {
        // The button is reused across toolbar rebuilds until DisposeCommandWindow sets it to null.
        if (_hk != null && !_hk.IsDisposed) return _hk;
        _hk = new ToolStripButton();
        try
        {
            _hk.Image = global::WildBoar.Properties.Resources.命令行快捷键;
        }
        catch
        {
            _hk.Text = KeyHotkey;
        }
        _hk.ImageScaling = ToolStripItemImageScaling.SizeToFit;
        _hk.CheckOnClick = true;
        _hk.Checked = CommandLineEnabled;
        _hk.DisplayStyle = ToolStripItemDisplayStyle.Image;
        _hk.ToolTipText = "快手中快捷键（CTRL+SHIFT+Q）";
        // A right-click opens the alias manager dialog after an auth check; a left-click is
        // handled through Click below.
        _hk.MouseUp += (s, e) =>
        {
            if (e.Button == MouseButtons.Right)
            {
                if (WildBoar.MgmtAuthGuard.RequireAuth())
                {
                    try
                    {
                        using (var dlg = new AliasManagerForm())
                        {
                            dlg.ShowDialog();
                        }
                    }
                    catch { }
                }
            }
        };
        // CheckOnClick has already toggled Checked, so the new state goes to the setter, which may
        // revert it.
        _hk.Click += (s, e) => CommandLineEnabled = _hk.Checked;
        return _hk;
    }

    /* ----- HotkeyPopForm 状态同步到工具条 ----- */
    private static void SyncHotkeyButton()
    {
        try { if (_hk != null && !_hk.IsDisposed) _hk.Checked = _enabled; } catch { }
    }

    /* ----- 读取持久化 ----- */
    public static void LoadEnabledState()
    {
        try
        {
            var oldEnable = WildBoar.MiniFeatureStateStore.Load(KeyHotkey);
            if (!oldEnable.HasValue) oldEnable = WildBoar.MiniFeatureStateStore.Load(KeyTaskbar);
            // If neither key is stored, _enabled keeps its current value, which is true by
            // default.
            if (oldEnable.HasValue) _enabled = oldEnable.Value;
        }
        catch { }
        // This runs even if loading threw, using whatever _enabled holds.
        if (_enabled) { AttachToCanvas(); }
    }

    public static System.Windows.Forms.ToolStripMenuItem CreateContextMenu(Grasshopper.Kernel.GH_Document doc)
    {
        try
        {
            var sels = doc.SelectedObjects();

            // Only exactly one non-null selection can give the active item; none, several, or an
            // exception lead to the disabled item.
            if (sels != null && sels.Count == 1 && sels[0] != null)
            {
                var obj = sels[0];

                // 生成现在就可以切换到 Alias 面板的菜单项事件
                EventHandler click = (s, e) =>
                {
                    try
                    {
                        ShowAliasForm(obj);
                    }
                    catch { }
                };
                // An object with an empty ComponentGuid also falls through to the disabled item.
                if (obj.ComponentGuid != Guid.Empty)
                    return new ToolStripMenuItem("组件重命名", null, click) { Enabled = true, ToolTipText = "设置/更改组件别名" };
            }
        }
        catch { }

        return new ToolStripMenuItem("不支持多选操作", null) { Enabled = false, ToolTipText = "请选择一个组件或一个电池" };

    }
    /// <summary>在当前选中对象上弹出 AliasForm</summary>
    private static void ShowAliasForm(Grasshopper.Kernel.IGH_DocumentObject obj)
    {
        try
        {
            // The dialog shows NickName, then Name, then the type name, whichever is first
            // non-null.
            string originalName = obj.NickName ?? obj.Name ?? obj.GetType().Name;

            using (var dlg = new EntryDialog(obj.ComponentGuid, originalName))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string alias = dlg.EnteredText;

                    // An empty entry clears the alias from the server and the alias file, and
                    // the server's aliases are saved, so it stays gone after a restart.
                    if (string.IsNullOrEmpty(alias))
                    {
                        // 清空
                        AliasManager.RemoveAlias(AliasManager.GetAliasForGuid(obj.ComponentGuid) ?? "");
                        // The current alias is looked up by GUID before removal, and "" is passed
                        // when there is none.
                        Grasshopper.Instances.ComponentServer.SaveAliases();
                    }
                    // 记录（本地持久化）
                    AliasManager.SaveAlias(alias, obj.ComponentGuid, originalName);
                }
            }
        }
        catch { }
    }

    public static void EnsureInitialized()
    {
        // Repeated calls only set the flag once.
        if (_hooked) return;
        _hooked = true;
    }

    internal static void DisposeCommandWindow()
    {
        try
        {
            if (_pop != null && !_pop.IsDisposed)
            {
                _pop.Close();
            }
        }
        catch { }
        _pop = null;
        _hk = null;          // 让工具条下一轮重新创建按钮
        _hooked = false;
        // Clearing the guard lets the next AttachToCanvas subscribe to SizeChanged again.
        _timerGuard = false;
    }



    /* ====================================================================== *
     *  显示 / 隐藏
     * ====================================================================== */
    public static void AttachToCanvas()
    {
        try
        {
            // A new popup is shown without PositionNearEditor and returns early; an existing one
            // is repositioned before it is shown.
            if (_pop == null || _pop.IsDisposed)
            {
                GH_Canvas canvas = Grasshopper.Instances.ActiveCanvas;
                // With no usable canvas, nothing is created and a later call tries again.
                if (canvas == null || canvas.IsDisposed) return;
                _pop = new SearchPopup(canvas);
                _pop.Show();
                HookEditorResize();
                return;
            }
            _pop.PositionNearEditor();
            _pop.Show();
        }
        catch { }
    }

    public static void HideCommandWindow()
    {
        try
        {
            if (_pop != null && !_pop.IsDisposed)
            {
                // Hide keeps the instance, so AttachToCanvas can reuse it.
                _pop.Hide();
            }
        }
        catch { }
    }

    private static void HookEditorResize()
    {
        // The guard is set before subscribing and cleared if there is no editor or an exception,
        // so a later attempt can retry.
        if (_timerGuard) return;
        _timerGuard = true;
        try
        {
            var editor = Grasshopper.Instances.DocumentEditor;
            if (editor == null)
            {
                _timerGuard = false;
                return;
            }
            editor.SizeChanged += (s, e) => OnEditorSizeChanged(editor);
        }
        catch
        {
            _timerGuard = false;
        }
    }

    /* ----- 编辑窗口 SizeChanged ----- */
    static void OnEditorSizeChanged(Form editor)
    {
        try
        {
            if (_pop != null && !_pop.IsDisposed)
            {
                // A short editor hides the popup whatever _enabled is. For example, height 250
                // hides it, while height 400 with _enabled true shows it again.
                if (editor.Height < 300)
                {
                    _pop.Hide();
                    return;
                }
                if (!_enabled) return;
                if (!_pop.Visible)
                {
                    _pop.Show();
                }
            }
        }
        catch { }
    }
}
