/*
 * Reads and rearranges a toolbar's items. It gathers a fixed set of its own items, checks whether
 * they sit side by side on the toolbar, saves the toolbar's current order and visibility as layout
 * entries, moves an item to a given index, and sets the grid button's checked state from the
 * canvas grid state. Most routines catch every exception and then return false or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AlneVia;

namespace WildBoar
{
    public static partial class ToolbarManager
    {
        /// <summary>
        /// Builds the list in a fixed order and skips items that are null or disposed, so the
        /// result may be empty.
        /// </summary>
        private static List<ToolStripItem> GetWildBoarItems()
        {
            var items = new List<ToolStripItem>();
            if (_quickLaunchBtn != null && !IsItemDisposed(_quickLaunchBtn)) items.Add(_quickLaunchBtn);
            if (_searchBtn != null && !IsItemDisposed(_searchBtn)) items.Add(_searchBtn);
            if (_wireBreakBtn != null && !IsItemDisposed(_wireBreakBtn)) items.Add(_wireBreakBtn);
            if (_sideViewBtn != null && !IsItemDisposed(_sideViewBtn)) items.Add(_sideViewBtn);
            if (_snippetBtn != null && !IsItemDisposed(_snippetBtn)) items.Add(_snippetBtn);
            if (_zoomBtn != null && !IsItemDisposed(_zoomBtn)) items.Add(_zoomBtn);
            if (_entryButton != null && !IsItemDisposed(_entryButton)) items.Add(_entryButton);
            if (_entrySeparator != null && !IsItemDisposed(_entrySeparator)) items.Add(_entrySeparator);
            if (_entrySep1 != null && !IsItemDisposed(_entrySep1)) items.Add(_entrySep1);
            if (_gridButton != null && !IsItemDisposed(_gridButton)) items.Add(_gridButton);
            return items;
        }

        private static bool IsWildBoarGroupContiguous()
        {
            try
            {
                var items = GetWildBoarItems();
                var indices = new List<int>();
                foreach (var item in items)
                {
                    int idx = IndexOfItem(GetToolStripItems(_toolbar), item);
                    if (idx >= 0) indices.Add(idx);
                }
                // Once sorted, the indices must run consecutively. For example, 3,4,5 passes but
                // 3,5 fails. Items not found on the toolbar, which return a negative index, are
                // left out rather than counted as gaps.
                indices.Sort();
                for (int i = 1; i < indices.Count; i++)
                {
                    if (indices[i] != indices[i - 1] + 1)
                        return false;
                }
                // If none of the items is on the toolbar, the group does not count as contiguous.
                return indices.Count > 0;
            }
            catch { }
            return false;
        }

        private static void SaveCurrentOrderAsConfig()
        {
            try
            {
                var items = new List<ToolStripItem>();
                // Walks the collection with an explicit enumerator, which the finally block
                // disposes if it is disposable.
                var e = GetElementEnumerator(GetToolStripItems(_toolbar));
                try
                {
                    while (MoveNextElement(e))
                    {
                        var item = (ToolStripItem)GetCurrentObject(e);
                        if (item != null) items.Add(item);
                    }
                }
                finally
                {
                    if (e is IDisposable d) DisposeObject(d);
                }

                var identities = ToolbarItemIdentity.BuildIdentities(items);
                var entries = new List<ToolbarLayoutEntry>();
                // Each entry uses the identity at the same index as its item, and Order records
                // the item's current position.
                for (int i = 0; i < items.Count; i++)
                {
                    entries.Add(new ToolbarLayoutEntry
                    {
                        Identity = identities[i],
                        Visible = IsItemVisible(items[i]),
                        Order = i
                    });
                }
                ToolbarLayoutConfig.Save(entries);
            }
            catch { }
        }

        private static void PinTo(ToolStripItem item, int index)
        {
            if (item == null) return;
            if (!IsItemDisposed(item))
            {
                // Removes the item only when it sits after the target index. For example, an item
                // at 7 pinned to 2 is removed and then inserted at 2. An item that is absent or
                // already at or before the target goes straight to insertion.
                if (IndexOfItem(GetToolStripItems(_toolbar), item) > index)
                {
                    RemoveItem(GetToolStripItems(_toolbar), item);
                }
                InsertItem(GetToolStripItems(_toolbar), index, item);
            }
        }

        public static void SyncGridButton()
        {
            try
            {
                if (_gridButton != null && !IsItemDisposed(_gridButton))
                {
                    SetButtonChecked(_gridButton, CanvasGridState.GetShown());
                }
            }
            catch { }
        }
    }
}
