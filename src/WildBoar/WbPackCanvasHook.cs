/*
 * Subclasses the canvas window to watch right-button press and release pairs. A release that did
 * not move opens a custom menu instead of Grasshopper's own. On empty canvas, the stock canvas
 * menu gets the pack, host/part and snippet items spliced in; over an UnlockableComponent's menu
 * region, that component's own items plus the pack item are shown. The manager keeps one hook per
 * canvas and waits for the window handle before attaching.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace WildBoar
{
    /// <summary>
    /// 画布窗口的 WM_RBUTTONDOWN/WM_RBUTTONUP 钩子。未拖动的完整右键若落在画布空白处,
    /// 在 Grasshopper 的画布菜单中插入打包、宿主与片段菜单项后显示;若落在打包组件的菜单区,
    /// 则显示该组件自身菜单加打包项。其余情况交还给 Grasshopper 处理。
    /// </summary>
    internal sealed class WbPackCanvasHook : NativeWindow
    {
        private const int WmRButtonDown = 0x0204;
        private const int WmRButtonUp = 0x0205;
        private const int WmMButtonDown = 0x0207;

        private readonly GH_Canvas _canvas;
        private Point _downPos;
        /// <summary>
        /// Set on each press and cleared on each release, so only a release that follows a press
        /// seen by this hook can open a menu.
        /// </summary>
        private bool _downValid;

        internal WbPackCanvasHook(GH_Canvas canvas)
        {
            _canvas = canvas;
            AssignHandle(canvas.Handle);
        }

        internal void Detach()
        {
            try { ReleaseHandle(); }
            catch { }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WmMButtonDown)
            {
                // A middle-button press only notifies the pan hook and is still passed on to
                // Grasshopper.
                MiddleDragPanHook.SuppressCanvasMenu();
            }
            else if (m.Msg == WmRButtonDown)
            {
                _downPos = LParamPoint(m.LParam);
                _downValid = true;
            }
            else if (m.Msg == WmRButtonUp)
            {
                bool armed = _downValid;
                _downValid = false;
                // Returning here withholds WM_RBUTTONUP from Grasshopper, so its own menu does not
                // also open.
                if (armed && TryShowMergedMenu(m)) { return; }
            }
            base.WndProc(ref m);
        }

        private bool TryShowMergedMenu(Message m)
        {
            try
            {
                if (_canvas.IsDisposed || !_canvas.IsHandleCreated) { return false; }

                Point cp = LParamPoint(m.LParam);
                Size ds = SystemInformation.DragSize;
                // The tolerance is half the system drag size on each axis; with a 4×4 drag size, a
                // release more than 2 pixels from the press counts as a drag and is left alone.
                if (Math.Abs(cp.X - _downPos.X) > ds.Width / 2 ||
                    Math.Abs(cp.Y - _downPos.Y) > ds.Height / 2) { return false; }
                if (!_canvas.ClientRectangle.Contains(cp)) { return false; }
                if (!_canvas.ModifiersEnabled) { return false; }
                if (_canvas.IsActiveWidget) { return false; }
                if (_canvas.ActiveObject != null) { return false; }

                // 仅平移/缩放一类的激活交互会被清掉,其余交互交还给 Grasshopper。
                if (_canvas.ActiveInteraction != null)
                {
                    // The interaction is matched by type name: a name containing "Pan" or "Zoom"
                    // is cancelled so the menu can open, and any other interaction keeps control.
                    string t = _canvas.ActiveInteraction.GetType().Name;
                    if (t.IndexOf("Pan", StringComparison.Ordinal) < 0 && 
                        t.IndexOf("Zoom", StringComparison.Ordinal) < 0) { return false; }
                    _canvas.ActiveInteraction = null;
                }

                GH_Document doc = _canvas.Document;
                if (doc == null || !_canvas.IsDocument) { return false; }

                // Hit testing uses document coordinates, so the client point is unprojected
                // through the viewport first.
                PointF docPt = _canvas.Viewport.UnprojectPoint(cp);
                IGH_Attributes a = doc.FindAttribute(docPt, false);

                if (a != null)
                {
                    // A click on an object outside its menu region, or on an object that is not an
                    // UnlockableComponent, goes back to Grasshopper.
                    if (!a.IsMenuRegion(docPt)) { return false; }
                    if (a.DocObject == null) { return false; }

                    if (a.DocObject is UnlockableComponent)
                    {
                        ContextMenuStrip menu = new ContextMenuStrip();
                        // The separator is added only when the component appended at least one
                        // item, so the pack item never follows a lone separator.
                        if (a.DocObject.AppendMenuItems(menu) && menu.Items.Count > 0)
                        {
                            menu.Items.Add(new ToolStripSeparator());
                        }

                        menu.Items.Add(BuildPackItem(doc));

                        _canvas.Capture = false;
                        menu.Show(_canvas, cp);
                        return true;
                    }

                    return false;
                }

                foreach (IGH_DocumentObject obj in doc.Objects)
                {
                    // Any object whose type name contains "Placeholder" and whose bounds contain
                    // the point defers the click to Grasshopper.
                    if (obj.Attributes != null && obj.GetType().Name.IndexOf("Placeholder", StringComparison.Ordinal) >= 0)
                    {
                        if (obj.Attributes.Bounds.Contains(docPt)) { return false; }
                    }
                }

                foreach (Grasshopper.GUI.Widgets.IGH_Widget w in _canvas.Widgets)
                {
                    if (w.Visible && w.Contains(cp, docPt)) { return false; }
                }

                ToolStripDropDownMenu canvasMenu = _canvas.CanvasOldSchoolMenu();

                ToolStripMenuItem packItem = BuildPackItem(doc);

                // The pack item goes right after the item whose text is exactly "Cluster", or at
                // the end when there is no such item.
                int insertIdx = -1;
                for (int i = 0; i < canvasMenu.Items.Count; i++)
                {
                    if (canvasMenu.Items[i].Text == "Cluster")
                    {
                        insertIdx = i;
                        break;
                    }
                }
                if (insertIdx >= 0)
                {
                    canvasMenu.Items.Insert(insertIdx + 1, packItem);
                }
                else
                {
                    canvasMenu.Items.Add(packItem);
                }

                ToolStripMenuItem hostPartItem = ToolbarController.CreateContextMenu(doc);

                // Each later item is anchored just after the previous one, giving the order pack,
                // host/part, snippet; if the anchor cannot be found, the item is appended instead.
                int afterPack = canvasMenu.Items.IndexOf(packItem);
                if (afterPack >= 0)
                {
                    canvasMenu.Items.Insert(afterPack + 1, hostPartItem);
                }
                else
                {
                    canvasMenu.Items.Add(hostPartItem);
                }

                ToolStripMenuItem wrapItem = SnippetManager.CreateCanvasMenuItem(doc);

                int afterHost = canvasMenu.Items.IndexOf(hostPartItem);
                if (afterHost >= 0)
                {
                    canvasMenu.Items.Insert(afterHost + 1, wrapItem);
                }
                else
                {
                    canvasMenu.Items.Add(wrapItem);
                }
                _canvas.Capture = false;
                canvasMenu.Show(_canvas, cp);
                return true;
            }
            catch
            {
                // Any exception during hit testing or menu building yields false, so Grasshopper
                // handles the click as usual.
                return false;
            }
        }

        private static ToolStripMenuItem BuildPackItem(Grasshopper.Kernel.GH_Document doc)
        {
            ToolStripMenuItem item = new ToolStripMenuItem("打包成WB电池包…", null, (s, e2) => WbPackMenuPriority.PackFromActiveCanvas());
            item.Enabled = doc.SelectedCount > 0;
            item.ToolTipText = "";
            return item;
        }

        private static Point LParamPoint(IntPtr lParam)
        {
            int v = lParam.ToInt32();
            // The low and high words are read as signed 16-bit values, so positions left of or
            // above the client area stay negative; lParam 0x00C80064 gives (100, 200).
            return new Point(unchecked((short)(v & 0xFFFF)), unchecked((short)(v >> 16)));
        }
    }

    /// <summary>
    /// 画布钩子的生命周期。画布句柄尚未创建时,等 HandleCreated 后再挂接。
    /// </summary>
    internal static class WbPackCanvasHookManager
    {
        /// <summary>
        /// Keyed by canvas, so each canvas gets at most one hook; Detach finds the hook to release
        /// through the same map.
        /// </summary>
        private static readonly Dictionary<GH_Canvas, WbPackCanvasHook> Hooks =
            new Dictionary<GH_Canvas, WbPackCanvasHook>();

        internal static void Attach(GH_Canvas canvas)
        {
            try
            {
                if (canvas == null || canvas.IsDisposed) { return; }
                if (Hooks.ContainsKey(canvas)) { return; }
                if (!canvas.IsHandleCreated)
                {
                    EventHandler handler = null;
                    // The handler unsubscribes itself before retrying, so it runs once and the
                    // retry goes through all the normal checks again.
                    handler = (s, e) =>
                    {
                        canvas.HandleCreated -= handler;
                        Attach(canvas);
                    };
                    canvas.HandleCreated += handler;
                    return;
                }

                Hooks[canvas] = new WbPackCanvasHook(canvas);
                WbPackDragDropTakeover.Attach(canvas);
            }
            catch { }
        }

        internal static void Detach(GH_Canvas canvas)
        {
            try
            {
                if (canvas == null) { return; }
                WbPackCanvasHook hook;
                if (!Hooks.TryGetValue(canvas, out hook)) { return; }
                // The entry is removed before the handle is released, so a later Attach can create
                // a fresh hook even if the release fails.
                Hooks.Remove(canvas);
                hook.Detach();
                WbPackDragDropTakeover.Detach(canvas);
            }
            catch { }
        }
    }
}
