/*
 * Lets .wbpack files dropped onto a Grasshopper canvas become components, while any other drop
 * still reaches the canvas's usual handlers. Attach swaps the canvas's DragDrop handlers for one
 * interceptor and records what it removed. Detach later puts those handlers back. The interceptor
 * imports the drop only when every file ends in .wbpack; otherwise it replays the event to the
 * recorded handlers. Importing reads each file into its own component and lays the components out
 * from the drop point. All the added components go into one undo record.
 */
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace WildBoar
{
    /// <summary>
    /// Tracks takeovers in a static dictionary keyed by canvas, so one canvas is taken over at most
    /// once until Detach clears its entry.
    /// </summary>
    internal static class WbPackDragDropTakeover
    {
        /// <summary>
        /// Holds what Detach needs to undo one takeover: the event key, the canvas's handler list,
        /// the removed handlers and the interceptor.
        /// </summary>
        private sealed class Entry
        {
            internal object Key;
            internal EventHandlerList List;
            internal Delegate[] Original;
            /// <summary>
            /// Kept so that Detach removes exactly this delegate and leaves any handler added after
            /// Attach in place.
            /// </summary>
            internal DragEventHandler Ours;
        }

        // 画布 -> 接管记录；用于 Detach
        private static readonly Dictionary<GH_Canvas, Entry> Taken = new Dictionary<GH_Canvas, Entry>();

        /// <summary>
        /// Takes over the canvas's DragDrop event: the handlers there are recorded and removed,
        /// and one that looks at the drop first takes their place. Once per canvas; any failure
        /// leaves the canvas as it was.
        /// </summary>
        internal static void Attach(GH_Canvas canvas)
        {
            try
            {
                if (canvas == null || Taken.ContainsKey(canvas)) return;
                // The event's key is a private static of Control, named differently by each runtime.
                FieldInfo keyField = null;
                foreach (string name in new[] { "EventDragDrop", "DragDropEvent" })
                    keyField = keyField ?? typeof(Control).GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
                var list = (EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(canvas, null);
                if (keyField == null || list == null) return;

                Entry e = new Entry { Key = keyField.GetValue(null), List = list };
                Delegate current = list[e.Key];
                // Snapshot of the handlers present now; a handler added to the canvas after Attach
                // is not in it and is raised by the event directly.
                e.Original = current != null ? current.GetInvocationList() : new Delegate[0];
                foreach (Delegate d in e.Original) list.RemoveHandler(e.Key, d);
                e.Ours = (s, args) => OnDragDrop(canvas, e.Original, s, args);
                list.AddHandler(e.Key, e.Ours);
                canvas.AllowDrop = true;
                Taken[canvas] = e;
            }
            catch { }
        }

        /// <summary>
        /// Removing the entry first means a second Detach call on the same canvas returns early.
        /// </summary>
        internal static void Detach(GH_Canvas canvas)
        {
            try
            {
                if (canvas == null) return;
                Entry e;
                if (!Taken.TryGetValue(canvas, out e)) return;
                Taken.Remove(canvas);

                // 只摘除自己这条
                e.List.RemoveHandler(e.Key, e.Ours);

                // 把接管时记下的原处理程序按原顺序复原
                foreach (Delegate d in e.Original) e.List.AddHandler(e.Key, d);
            }
            catch { }
        }

        private static void OnDragDrop(GH_Canvas canvas, Delegate[] original, object sender, DragEventArgs e)
        {
            try
            {
                IDataObject d = e.Data;
                if (d != null && d.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = d.GetData(DataFormats.FileDrop) as string[];
                    // A mixed drop, for example one .gh and one .wbpack file, fails this test, so
                    // the whole drop goes to the original handlers.
                    if (files != null && files.Length > 0 && AllPackFiles(files))
                    {
                        ImportDropped(canvas, files, e);
                        return;
                    }
                }
            }
            catch { }

            // 不是 WildBoar 电池包 —— 原样下发给原有处理程序
            foreach (Delegate d in original)
            {
                // Each original handler is invoked on its own, so one that throws does not stop
                // the rest.
                try { d.DynamicInvoke(sender, e); } catch { }
            }
        }

        // 集合里每一条都是 .wbpack
        private static bool AllPackFiles(string[] files)
        {
            // An empty array would pass this loop, but the caller rejects zero-length drops first.
            foreach (string f in files)
            {
                if (string.IsNullOrEmpty(f)) return false;
                // The comparison ignores case, so "A.WBPACK" counts as a pack file.
                if (!f.EndsWith(".wbpack", StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }

        private static void ImportDropped(GH_Canvas canvas, string[] files, DragEventArgs e)
        {
            try
            {
                GH_Document doc = canvas.Document;
                if (doc == null) return;

                // DragEventArgs gives screen coordinates; they go to control pixels, then through
                // the viewport's pan and zoom into canvas space.
                Point clientPt = canvas.PointToClient(new Point(e.X, e.Y));
                PointF canvasPt = canvas.Viewport.UnprojectPoint(clientPt);

                GH_UndoRecord undo = new GH_UndoRecord("载入WB电池包");
                List<UnlockableComponent> added = new List<UnlockableComponent>();

                foreach (string path in files)
                {
                    byte[] bytes;
                    try { bytes = File.ReadAllBytes(path); }
                    catch (Exception ex)
                    {
                        MessageBox.Show("读取文件失败：\n" + ex.Message, "WB电池包", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // A file that cannot be read or loaded is skipped, and the remaining files
                        // are still imported.
                        continue;
                    }

                    UnlockableComponent comp = new UnlockableComponent();
                    comp.CreateAttributes();
                    if (!comp.TryLoadPack(bytes))
                    {
                        MessageBox.Show(Path.GetFileName(path) + "\n不是有效的 .wbpack 文件（或数据已损坏）。", "WB电池包", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        continue;
                    }

                    comp.NickName = Path.GetFileNameWithoutExtension(path);

                    if (added.Count == 0)
                    {
                        comp.Attributes.Pivot = canvasPt;
                    }
                    else
                    {
                        RectangleF prev = added[added.Count - 1].Attributes.Bounds;
                        // Each later component cascades diagonally from the previous one; previous
                        // bounds with Right 200 and Bottom 150 give a pivot of (230, 180).
                        comp.Attributes.Pivot = new PointF(prev.Right + 30f, prev.Bottom + 30f);
                    }

                    comp.Attributes.ExpireLayout();
                    // The layout runs right away so that Bounds is current when the next file
                    // reads it for placement.
                    comp.Attributes.PerformLayout();
                    undo.AddAction(new GH_AddObjectAction(comp));
                    doc.AddObject(comp, false);
                    added.Add(comp);
                }

                // When nothing loaded, no undo record is pushed and the selection is left
                // unchanged.
                if (added.Count == 0) return;

                doc.UndoServer.PushUndoRecord(undo);
                doc.DeselectAll();
                foreach (UnlockableComponent c in added) c.Attributes.Selected = true;

                foreach (UnlockableComponent c in added)
                {
                    // PromptPassword(null) is called only on added components whose HasData is
                    // false.
                    if (!c.HasData) c.PromptPassword(null);
                }

                // 触发一次重新求解
                foreach (UnlockableComponent c in added) c.ExpireSolution(true);

                canvas.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show("拖放载入出错：" + ex.Message, "WB电池包", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
