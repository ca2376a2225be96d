/*
 * Reads and rewrites the layout of the toolbar items that WildBoar manages, which are the items
 * other than its own entry button and separator. GetCurrentStates captures each managed item with
 * its visibility, and ApplyStates takes such a list to reorder those items directly after the
 * entry slots and restore their visibility. The shared _toolbar field is checked for null or
 * disposal before use, and the _applying flag is raised while a layout is being applied.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WildBoar
{
    public static partial class ToolbarManager
    {
        /// <summary>
        /// 收集当前受管工具栏项目的布局状态。
        /// </summary>
        public static List<ToolbarItemState> GetCurrentStates()
        {
            var states = new List<ToolbarItemState>();
            // The list keeps the order of GetManagedItems and holds the item references
            // themselves, so they can be passed back to ApplyStates.
            foreach (ToolStripItem item in GetManagedItems())
                states.Add(new ToolbarItemState { Item = item, Visible = item.Visible });
            return states;
        }

        /// <summary>
        /// 工具栏项目总数。
        /// </summary>
        public static int TotalItemCount
        {
            get
            {
                try
                {
                    // A missing or disposed toolbar, or any exception while reading it, reports
                    // zero instead of failing.
                    return _toolbar == null || _toolbar.IsDisposed ? 0 : _toolbar.Items.Count;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// WildBoar 管理的工具栏项目数。
        /// </summary>
        public static int ManagedCount
        {
            get { return GetManagedItems().Count; }
        }


        /// <summary>
        /// 工具栏布局配置文件完整路径。
        /// </summary>
        public static string ConfigFilePath
        {
            get { return ToolbarLayoutConfig.ConfigPath; }
        }

        /// <summary>
        /// WildBoar 自身占用的工具栏位置数（入口按钮与分隔符）。
        /// </summary>
        private static int SelfSlotCount()
        {
            int count = 0;
            try
            {
                if (_toolbar == null || _toolbar.IsDisposed) return 0;
                if (_entryButton != null && _toolbar.Items.Contains(_entryButton)) count++;
                if (_entrySeparator != null && _toolbar.Items.Contains(_entrySeparator)) count++;
            }
            catch { }
            return count;
        }

        /// <summary>
        /// 首次调用时记录受管项目的原始顺序快照。
        /// </summary>
        private static void TakeOriginalSnapshot()
        {
            // The snapshot is taken only once; a failed attempt stores an empty list, so it is
            // never retried.
            if (_originalOrder != null) return;
            try { _originalOrder = ToolbarItemIdentity.BuildIdentities(GetManagedItems()); }
            catch { _originalOrder = new List<string>(); }
        }

        /// <summary>
        /// 按给定状态重新排列受管项目（紧接入口之后）并设置其可见性。
        /// </summary>
        public static void ApplyStates(IList<ToolbarItemState> states)
        {
            if (_toolbar == null || _toolbar.IsDisposed || states == null) return;
            // The flag stays set until the finally block, even when an exception is swallowed.
            _applying = true;
            try
            {
                // Removing every listed item before inserting any keeps the insertion indexes from
                // shifting because of items still in their old places.
                foreach (ToolbarItemState state in states)
                {
                    if (state == null || state.Item == null || IsSelf(state.Item)) continue;
                    _toolbar.Items.Remove(state.Item);
                }

                // With both the entry button and its separator present this is 2, so the first
                // state goes to index 2, the next to 3, and so on. Unlisted items end up after
                // them.
                int idx = SelfSlotCount();
                foreach (ToolbarItemState state in states)
                {
                    if (state == null || state.Item == null || IsSelf(state.Item)) continue;

                    _toolbar.Items.Insert(idx++, state.Item);
                    state.Item.Visible = state.Visible;
                }
            }
            catch { }
            finally { _applying = false; }
        }

    }
}
