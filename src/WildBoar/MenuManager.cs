/*
 * Reorders the top-level items of the Grasshopper editor's main menu strip and shows or hides them
 * according to a persisted layout, and can put them back on request. Install locates the strip and
 * hooks the active canvas's DocumentChanged event. It then records the order it first sees as
 * identity strings, and only after that applies the stored layout. Each layout operation turns the
 * strip's items into identities with BuildIdentities, matches them against stored or snapshot
 * identities, and passes an ordered MenuItemState list to ApplyStates, which detaches and
 * reinserts the items. The static fields hold state shared by all of these calls, and
 * ResetForGhRestart clears them so that a later Install starts over.
 */
namespace WildBoar
{
    /// <summary>
    /// Grasshopper 主菜单栏管理器。
    /// 安装时记录主菜单栏各项的原始顺序，按保存的布局重排并显示/隐藏菜单项；
    /// 画布文档切换后经 300ms 防抖重新应用布局；禁用或恢复默认时还原到原始顺序并全部显示。
    /// </summary>
    public static partial class MenuManager
    {
        /// <summary>
        /// Set before the try block, so a second Install returns at once even if the first one
        /// threw; only ResetForGhRestart clears it.
        /// </summary>
        private static bool _installed;
        private static System.Windows.Forms.MenuStrip _menuStrip;
        private static Grasshopper.GUI.Canvas.GH_Canvas _canvas;
        /// <summary>
        /// Keeps OnCanvasDocumentChanged from being attached twice to the canvas held in _canvas.
        /// </summary>
        private static bool _subscribed;
        /// <summary>
        /// Created lazily by RequestReapply and then reused for every later document change.
        /// </summary>
        private static System.Windows.Forms.Timer _debounce;
        /// <summary>
        /// Identities of the strip as first seen. Null means no snapshot has been taken yet; an
        /// empty list means the strip could not be read at that time.
        /// </summary>
        private static System.Collections.Generic.List<string> _originalOrder;

        public static void Install()
        {
            if (_installed) return;
            _installed = true;
            try
            {
                _menuStrip = FindMainMenuStrip();
                if (_menuStrip != null)
                {
                    Log("主菜单命中，名 = " + _menuStrip.Items.Count.ToString() + ", BarManagerSwitches.Preferences 逐项直绑");
                }
                else
                {
                    Log("主菜单区域未找到");
                }
                // The snapshot must come before ApplySavedConfig rearranges the items. Otherwise
                // the recorded "original" order would be the saved layout instead of the editor's
                // own order.
                SubscribeCanvas();
                TakeOriginalSnapshot();
                // 上次用户预设布局，缺失则视为从未被改过，不触碰官方默认
                ApplySavedConfig();
            }
            catch (System.Exception ex)
            {
                Log("Install 异常 = " + ex.Message);
            }
        }

        /// <summary>
        /// Because _originalOrder becomes null here, the next Install records a fresh snapshot from
        /// whatever menu exists then.
        /// </summary>
        internal static void ResetForGhRestart()
        {
            try { UnsubscribeCanvas(); } catch { }
            // Each cleanup step is wrapped on its own, so a failure in one does not stop the
            // remaining fields from being cleared.
            try { if (_debounce != null) { _debounce.Stop(); _debounce.Dispose(); } } catch { }
            _debounce = null;
            _menuStrip = null;
            _canvas = null;
            _installed = false;
            _originalOrder = null;
        }

        public static void SetEnabled(bool enabled)
        {
            // The switch is recorded under "MenuLayout" before any menu work, so it holds even if
            // the later steps do nothing.
            BarManagerSwitches.Set("MenuLayout", enabled);
            Log(enabled ? "已启用" : "已禁用");
            if (!enabled)
            {
                UnsubscribeCanvas();
                // Stopping the timer keeps a document change that arrived just before disabling
                // from re-applying the saved layout over the restored order.
                try { if (_debounce != null) { _debounce.Stop(); } } catch { }
                RestoreToSnapshot();
                return;
            }
            // Install already subscribes, snapshots and applies, so returning here avoids doing
            // all three twice.
            if (!_installed) { Install(); return; }
            SubscribeCanvas();
            // Does nothing when a snapshot already exists, so re-enabling keeps the order recorded
            // at first install.
            TakeOriginalSnapshot();
            ApplySavedConfig();
        }

        private static void SubscribeCanvas()
        {
            try
            {
                if (_subscribed) return;
                // A disposed cached canvas is replaced by the current active canvas. If there is
                // none, _subscribed stays false and a later call can retry.
                if (_canvas == null || IsDisposedControl(_canvas))
                {
                    _canvas = Grasshopper.Instances.ActiveCanvas;
                }
                if (_canvas != null)
                {
                    _canvas.DocumentChanged += OnCanvasDocumentChanged;
                    _subscribed = true;
                }
            }
            catch { }
        }

        private static void UnsubscribeCanvas()
        {
            try
            {
                if (!_subscribed) return;
                // Detaching from a disposed canvas is skipped. The finally block still clears the
                // flag, so the next SubscribeCanvas attaches to whatever canvas is active then.
                if (_canvas != null && !IsDisposedControl(_canvas))
                {
                    _canvas.DocumentChanged -= OnCanvasDocumentChanged;
                }
            }
            catch { }
            finally
            {
                _subscribed = false;
            }
        }

        private static void Log(string message)
        {
            DiagnosticLog.Write(ConcatText("TabBarManager | ", message));
        }

        /// <summary>
        /// 先取 DocumentEditor.MainMenuStrip（未释放且含菜单项）；
        /// 否则在 DocumentEditor 的子控件中逐级查找第一个未释放且含菜单项的 MenuStrip。
        /// </summary>
        private static System.Windows.Forms.MenuStrip FindMainMenuStrip()
        {
            try
            {
                System.Windows.Forms.Form editor = Grasshopper.Instances.DocumentEditor;
                if (editor == null) return null;
                System.Windows.Forms.MenuStrip mainStrip = editor.MainMenuStrip;
                // MainMenuStrip is accepted only when it is not disposed and has at least one
                // item. Otherwise the search falls through to the child controls.
                if (mainStrip != null && !IsDisposedControl(mainStrip) && mainStrip.Items.Count > 0) return mainStrip;
                System.Windows.Forms.Control root = Grasshopper.Instances.DocumentEditor;
                if (root != null) return FindMenuStripRecursive(root);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// The search is depth-first in Controls order. Each child is tested before its
        /// descendants, and the first non-disposed strip with items is returned, or null if none is
        /// found.
        /// </summary>
        private static System.Windows.Forms.MenuStrip FindMenuStripRecursive(System.Windows.Forms.Control root)
        {
            // 菜单栏可能嵌在子控件里，必须逐级下钻
            foreach (System.Windows.Forms.Control child in root.Controls)
            {
                System.Windows.Forms.MenuStrip strip = child as System.Windows.Forms.MenuStrip;
                if (strip != null && !IsDisposedControl(strip) && strip.Items.Count > 0) return strip;
                System.Windows.Forms.MenuStrip nested = FindMenuStripRecursive(child);
                if (nested != null) return nested;
            }
            return null;
        }

        /// <summary>
        /// 优先使用缓存的菜单栏，为空或已释放时重新查找
        /// </summary>
        private static System.Windows.Forms.MenuStrip CurrentMenuStrip()
        {
            try
            {
                // While the cache is null, every call repeats the full search.
                if (_menuStrip != null && !IsDisposedControl(_menuStrip)) return _menuStrip;
                _menuStrip = FindMainMenuStrip();
            }
            catch { }
            return _menuStrip;
        }

        /// <summary>
        /// 画布 DocumentChanged 事件（文档新建/关闭/重开时触发）。
        /// 300ms 防抖后重新应用布局
        /// </summary>
        private static void OnCanvasDocumentChanged(object sender, System.EventArgs e)
        {
            RequestReapply();
        }

        private static void RequestReapply()
        {
            try
            {
                // This is a Windows Forms timer, so Tick runs on the UI thread that owns the menu
                // strip.
                if (_debounce == null)
                {
                    _debounce = new System.Windows.Forms.Timer();
                    _debounce.Interval = 300;
                    _debounce.Tick += (s, e) =>
                    {
                        // Stopping inside Tick makes each burst of changes produce exactly one
                        // apply.
                        _debounce.Stop();
                        ApplySavedConfig();
                    };
                }
                // Stop followed by Start restarts the 300 ms wait. For example, three
                // DocumentChanged events 100 ms apart lead to a single ApplySavedConfig, 300 ms
                // after the last event.
                _debounce.Stop();
                _debounce.Start();
            }
            catch { }
        }

        // ---------------- 布局存取 ----------------
        public static System.Collections.Generic.List<string> BuildIdentities(
            System.Collections.Generic.IList<System.Windows.Forms.ToolStripItem> items)
        {
            // A key that occurs once is used as it is; repeated keys get "#n" suffixes in list
            // order. For texts File, Edit, &View, Edit the result is File, Edit#0, &View, Edit#1.
            // The result depends on order, so the stored identities only line up with lists built
            // the same way from the strip.
            System.Collections.Generic.List<string> identities
                = new System.Collections.Generic.List<string>();
            if (items == null) return identities;
            System.Collections.Generic.Dictionary<string, int> counts
                = new System.Collections.Generic.Dictionary<string, int>(
                    System.StringComparer.Ordinal);
            foreach (System.Windows.Forms.ToolStripItem item in items)
            {
                // The first pass counts each key, so the second pass knows which keys need a
                // suffix.
                string key = BaseKey(item); int count = 0;
                counts.TryGetValue(key, out count); counts[key] = count + 1;
            }
            System.Collections.Generic.Dictionary<string, int> seen
                = new System.Collections.Generic.Dictionary<string, int>(
                    System.StringComparer.Ordinal);
            foreach (System.Windows.Forms.ToolStripItem item in items)
            {
                string key = BaseKey(item); int index = 0;
                seen.TryGetValue(key, out index);
                if (counts[key] == 1)
                {
                    // 同名唯一直接用名称
                    identities.Add(key);
                }
                else
                {
                    identities.Add(key + "#" + index.ToString());
                    index++;
                    seen[key] = index;
                }
            }
            return identities;
        }

        private static string BaseKey(System.Windows.Forms.ToolStripItem item)
        {
            // The raw Text, '&' included, is the key. Items without text fall back to their
            // runtime type name, so two untexted items of one type become that name with #0 and
            // #1.
            if (!string.IsNullOrEmpty(item.Text)) return item.Text;
            string fullName = item.GetType().FullName;
            if (string.IsNullOrEmpty(fullName)) return item.GetType().Name;
            return fullName;
        }

        public static string GetDisplayName(System.Windows.Forms.ToolStripItem item)
        {
            if (item == null) return string.Empty;
            if (!string.IsNullOrWhiteSpace(item.Text))
                return item.Text.Replace("&", string.Empty);
            return ToolbarItemIdentity.GetDisplayName(item);
        }

        // ---------------- 菜单项状态 ----------------
        public static System.Collections.Generic.List<MenuItemState> GetCurrentStates()
        {
            System.Collections.Generic.List<MenuItemState> states = new System.Collections.Generic.List<MenuItemState>();
            try
            {
                System.Windows.Forms.MenuStrip strip = CurrentMenuStrip();
                if (strip == null) return states;
                foreach (System.Windows.Forms.ToolStripItem item in strip.Items)
                {
                    // Stores the live item references, so passing this list back to ApplyStates
                    // moves those same items on the strip.
                    states.Add(new MenuItemState { Item = item, Visible = item.Visible });
                }
            }
            catch { }
            return states;
        }

        public static void ApplyStates(System.Collections.Generic.IList<MenuItemState> states)
        {
            if (states == null) return;
            try
            {
                System.Windows.Forms.MenuStrip strip = CurrentMenuStrip();
                if (strip == null || IsDisposedControl(strip)) return;
                // 分离阶段：先移除所有未释放的菜单项
                foreach (MenuItemState state in states)
                {
                    // Null states and disposed items are skipped in both passes.
                    if (state == null || state.Item == null) continue;
                    if (state.Item.IsDisposed) continue;
                    strip.Items.Remove(state.Item);
                }
                // Listed items are reinserted from index 0 in list order. Strip items that are not
                // in the list stay after them, in their previous relative order.
                int position = 0;
                foreach (MenuItemState state in states)
                {
                    if (state == null || state.Item == null) continue;
                    if (state.Item.IsDisposed) continue;
                    strip.Items.Insert(position++, state.Item);
                    state.Item.Visible = state.Visible;
                }
            }
            catch { }
        }

        public static void SaveStates(System.Collections.Generic.IList<MenuItemState> states)
        {
            // The layout is applied to the strip before it is saved, so the saved file matches
            // what is shown.
            ApplyStates(states);
            try
            {
                if (states == null) return;
                System.Collections.Generic.List<System.Windows.Forms.ToolStripItem> items
                    = new System.Collections.Generic.List<System.Windows.Forms.ToolStripItem>();
                System.Collections.Generic.List<MenuItemState> kept = new System.Collections.Generic.List<MenuItemState>();
                foreach (MenuItemState state in states)
                {
                    // Null states are dropped while kept stays aligned with items, so
                    // identities[i] and kept[i] describe the same item.
                    if (state != null && state.Item != null) { items.Add(state.Item); kept.Add(state); }
                }
                System.Collections.Generic.List<string> identities = BuildIdentities(items);
                System.Collections.Generic.List<ToolbarLayoutEntry> entries
                = new System.Collections.Generic.List<ToolbarLayoutEntry>();
                for (int i = 0; i < items.Count; i++)
                {
                    // Order is the position among the kept states. For states A, null, B, the
                    // saved orders are 0 for A and 1 for B.
                    entries.Add(new ToolbarLayoutEntry
                    {
                        Identity = identities[i],
                        Visible = kept[i].Visible,
                        Order = i
                    });
                }
                MenuLayoutConfig.Save(entries);
            }
            catch { }
        }

        public static void ApplySavedConfig()
        {
            try
            {
                System.Windows.Forms.MenuStrip strip = CurrentMenuStrip();
                System.Collections.Generic.List<ToolbarLayoutEntry> entries = MenuLayoutConfig.Load();
                // A missing or empty saved layout leaves the menu exactly as it is.
                if (entries == null || entries.Count == 0) return;
                if (strip == null) return;
                System.Collections.Generic.List<System.Windows.Forms.ToolStripItem> items
                    = new System.Collections.Generic.List<System.Windows.Forms.ToolStripItem>();
                foreach (System.Windows.Forms.ToolStripItem item in strip.Items)
                {
                    items.Add(item);
                }
                System.Collections.Generic.List<string> identities = BuildIdentities(items);
                System.Collections.Generic.Dictionary<string, System.Windows.Forms.ToolStripItem> byIdentity
                    = new System.Collections.Generic.Dictionary<string, System.Windows.Forms.ToolStripItem>(
                        System.StringComparer.Ordinal);
                System.Collections.Generic.List<MenuItemState> states = new System.Collections.Generic.List<MenuItemState>();
                System.Collections.Generic.HashSet<System.Windows.Forms.ToolStripItem> placed
                    = new System.Collections.Generic.HashSet<System.Windows.Forms.ToolStripItem>();
                for (int i = 0; i < items.Count; i++)
                {
                    // Identities from BuildIdentities are already distinct; this check only
                    // ensures that the first item wins if two ever collide.
                    if (!byIdentity.ContainsKey(identities[i]))
                    {
                        byIdentity.Add(identities[i], items[i]);
                    }
                }
                // Entries are taken by ascending Order. An entry is skipped when its identity is
                // empty, absent from the strip, or maps to an item already placed. Example: saved
                // Edit#1 then File, with a current strip of File, Edit, Edit, View, gives the
                // second Edit, then File, then the first Edit and View.
                foreach (ToolbarLayoutEntry entry in System.Linq.Enumerable.OrderBy(entries, (t) => t.Order))
                {
                    if (entry == null) continue;
                    if (string.IsNullOrEmpty(entry.Identity)) continue;
                    System.Windows.Forms.ToolStripItem match = null;
                    if (!byIdentity.TryGetValue(entry.Identity, out match)) continue;
                    if (placed.Contains(match)) continue;
                    placed.Add(match); states.Add(new MenuItemState { Item = match, Visible = entry.Visible });
                }
                for (int i = 0; i < items.Count; i++)
                {
                    // Unmatched items keep their current visibility instead of being hidden.
                    if (placed.Contains(items[i])) continue;
                    // 配置中没有的菜单项按当前状态追加到末尾
                    states.Add(new MenuItemState
                    {
                        Item = items[i],
                        Visible = items[i].Visible
                    });
                }
                ApplyStates(states);
            }
            catch { }
        }

        // ---------------- 原始布局（用于禁用或恢复默认时还原）----------------
        private static void TakeOriginalSnapshot()
        {
            // Taken once per install; only ResetForGhRestart allows a new snapshot.
            if (_originalOrder != null) return;
            try
            {
                System.Windows.Forms.MenuStrip strip = CurrentMenuStrip();
                if (strip == null)
                {
                    _originalOrder = new System.Collections.Generic.List<string>();
                    return;
                }
                System.Collections.Generic.List<System.Windows.Forms.ToolStripItem> items
                    = new System.Collections.Generic.List<System.Windows.Forms.ToolStripItem>();
                foreach (System.Windows.Forms.ToolStripItem item in strip.Items)
                {
                    items.Add(item);
                }
                _originalOrder = BuildIdentities(items);
            }
            catch
            {
                _originalOrder = new System.Collections.Generic.List<string>();
            }
        }

        public static void RestoreDefaults()
        {
            // With the saved layout deleted, later ApplySavedConfig calls return without changes
            // until SaveStates writes a new one.
            try { MenuLayoutConfig.Delete(); } catch { }
            RestoreToSnapshot();
        }

        private static void RestoreToSnapshot()
        {
            // 把主菜单栏的项顺序还原到首次 Install 时的快照，并全部显示
            try
            {
                System.Windows.Forms.MenuStrip strip = CurrentMenuStrip();
                if (strip == null) return;
                // With no snapshot taken, nothing is restored.
                if (_originalOrder == null) return;

                System.Collections.Generic.List<System.Windows.Forms.ToolStripItem> items
                    = new System.Collections.Generic.List<System.Windows.Forms.ToolStripItem>();
                foreach (System.Windows.Forms.ToolStripItem item in strip.Items)
                {
                    items.Add(item);
                }
                // BuildIdentities 计算方式与 TakeOriginalSnapshot 完全一致
                System.Collections.Generic.List<string> identities = BuildIdentities(items);
                System.Collections.Generic.Dictionary<string, System.Windows.Forms.ToolStripItem> byIdentity
                    = new System.Collections.Generic.Dictionary<string, System.Windows.Forms.ToolStripItem>(
                        System.StringComparer.Ordinal);
                System.Collections.Generic.List<MenuItemState> states = new System.Collections.Generic.List<MenuItemState>();
                System.Collections.Generic.HashSet<System.Windows.Forms.ToolStripItem> placed
                    = new System.Collections.Generic.HashSet<System.Windows.Forms.ToolStripItem>();
                for (int i = 0; i < items.Count; i++)
                {
                    if (!byIdentity.ContainsKey(identities[i]))
                    {
                        byIdentity.Add(identities[i], items[i]);
                    }
                }
                // Snapshot identities are matched against identities computed the same way now. A
                // repeated name is matched by its index, so snapshot "Edit#1" finds the second
                // Edit currently on the strip.
                foreach (string identity in _originalOrder)
                {
                    System.Windows.Forms.ToolStripItem match = null;
                    if (!byIdentity.TryGetValue(identity, out match)) continue;
                    if (placed.Contains(match)) continue;
                    placed.Add(match);
                    // Restoring always shows every item, whatever the saved or current visibility
                    // was.
                    states.Add(new MenuItemState { Item = match, Visible = true });
                }
                // 快照时不存在的运行时新增项追加到末尾
                for (int i = 0; i < items.Count; i++)
                {
                    // If the snapshot is empty, every item lands here: the current order is kept
                    // and all items become visible.
                    if (placed.Contains(items[i])) continue;
                    states.Add(new MenuItemState { Item = items[i], Visible = true });
                }
                ApplyStates(states);
            }
            catch { }
        }
    }
}
