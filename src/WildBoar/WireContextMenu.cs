/*
 * Adds a custom right-click menu for wires on Grasshopper canvases. Install hooks the active
 * canvas and every canvas created later, attaching raw mouse handlers, document event handlers and
 * a canvas validator. On a right press, or on a right click released within 20 pixels of the
 * press, the pointer is unprojected to canvas space and FindWireNear picks the closest visible
 * wire within an 18-pixel screen tolerance. ShowMenu then offers to break, thicken, recolour or
 * hide that wire. Static flags set on press are shared with the validator so the native canvas
 * menu is held back, and per-wire styles in WireStyleRegistry are reloaded, refreshed, cleaned and
 * migrated as the document changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Linq;

using Grasshopper.Kernel;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;

namespace WildBoar
{
    /// <summary>
    /// 导线右键菜单功能:按目标参数槽自定义右键菜单,可换色/加粗/断开/隐藏。
    /// 通过画布鼠标事件与 GH_CanvasValidator 接入画布右键菜单。
    /// </summary>
    public static class WireContextMenu
    {
        /// <summary>
        /// Rebuilt on every read: the log file lives in a Grasshopper\WildBoar folder under the
        /// roaming application data folder.
        /// </summary>
        private static string DebugPath
        {
            get
            {
                string folder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Grasshopper", "WildBoar");
                return System.IO.Path.Combine(folder, "wire-menu-debug.log");
            }
        }

        /// <summary>
        /// Appends one line stamped with hours, minutes, seconds and milliseconds, creating the
        /// folder first; every I/O exception is swallowed so logging cannot interrupt mouse
        /// handling.
        /// </summary>
        private static void DebugLog(string message)
        {
            try
            {
                string folder = System.IO.Path.GetDirectoryName(DebugPath);
                if (!string.IsNullOrEmpty(folder))
                    System.IO.Directory.CreateDirectory(folder);
                System.IO.File.AppendAllText(
                    DebugPath,
                    DateTime.Now.ToString("HH:mm:ss.fff") + " | " + message + "\r\n");
            }
            catch { }
        }

        /// <summary>
        /// Starts enabled; the mouse handlers and the validator all check this flag before acting.
        /// </summary>
        private static bool _enabled = true;
        public static bool Enabled
        {
            get { return _enabled; }
            set { SetEnabled(value); }
        }

        public static void SetEnabled(bool enabled)
        {
            // Returns early on an unchanged value, so the state store is written and the canvas
            // repainted only on a real toggle.
            if (_enabled == enabled) return;
            _enabled = enabled;
            MiniFeatureStateStore.Save("Wire Right-Click Menu", enabled);
            // Repaints the active canvas, if there is one, so the change shows at once; any
            // failure is ignored.
            try { Grasshopper.Instances.ActiveCanvas?.Refresh(); } catch { }
        }

        /// <summary>
        /// Guards Install so it runs only once per process.
        /// </summary>
        private static bool _installed = false;
        /// <summary>
        /// Set on a right press that already opened the wire menu, so OnMouseUp does not open a
        /// second one.
        /// </summary>
        private static bool _menuShownForDown;
        /// <summary>
        /// Read by WireMenuValidator to refuse the native menu; it stays as set until the next
        /// right press resets it.
        /// </summary>
        private static bool _suppressNativeMenu;
        /// <summary>
        /// Screen position of the last right press, used by OnMouseUp to tell a click from a drag.
        /// </summary>
        private static Point _downPos = Point.Empty;
        /// <summary>
        /// Canvases already hooked, so Hook attaches handlers at most once per canvas; entries are
        /// removed when a canvas is disposed.
        /// </summary>
        private static readonly HashSet<Grasshopper.GUI.Canvas.GH_Canvas> _hooked =
            new HashSet<Grasshopper.GUI.Canvas.GH_Canvas>();

        public static void Install()
        {
            if (_installed) return;

            // Set before any hooking, so a failure inside Hook still blocks a second install and a
            // duplicate CanvasCreated subscription.
            _installed = true;

            try
            {
                if (Grasshopper.Instances.ActiveCanvas != null)
                    Hook(Grasshopper.Instances.ActiveCanvas);
            }
            catch { }

            // Later canvases are hooked as they are created; exceptions are swallowed so one
            // failing canvas does not affect the rest.
            Grasshopper.Instances.CanvasCreated += canvas =>
            {
                try { Hook(canvas); } catch { }
            };
        }

        private static void Hook(Grasshopper.GUI.Canvas.GH_Canvas canvas)
        {
            // HashSet.Add returns false for a canvas already in the set, which makes repeated
            // calls for the same canvas a logged no-op.
            if (canvas == null || !_hooked.Add(canvas))
            {
                DebugLog("Hook 跳过 canvas=" + (canvas == null ? "null" : canvas.GetHashCode().ToString()));
                return;
            }
            DebugLog("Hook 挂接 canvas=" + canvas.GetHashCode());
            // Drops the canvas from the set on disposal so the static set does not keep it alive.
            canvas.Disposed += (s, e) => { try { _hooked.Remove(canvas); } catch { } };

            ((Control)canvas).MouseDown += OnMouseDown;
            ((Control)canvas).MouseUp += OnMouseUp;
            // Paint, document switch, object addition and deletion events keep the style registry
            // in step with the canvas and its document.
            canvas.CanvasPaintBegin += OnCanvasPaintBegin;
            canvas.DocumentChanged += OnDocumentChanged;
            canvas.Document_ObjectsAdded += OnObjectsAdded;
            canvas.Document_ObjectsDeleted += OnObjectsRemoved;

            // 打开文档时加载该文档的导线样式（换文档时覆盖）
            try
            {
                // Loads styles for the document already on the canvas when it is hooked; later
                // document switches are handled by OnDocumentChanged.
                WireStyleRegistry.LoadForDocument(canvas.Document);
            }
            catch { }

            // 为本画布添加右键菜单验证器
            try
            {
                // The canvas asks this validator before showing its own menu; see
                // CanShowCanvasMenu below.
                canvas.AddValidator(new WireMenuValidator());
                DebugLog("AddValidator 成功");
            }
            catch (Exception ex) { DebugLog("AddValidator 异常: " + ex.GetType().Name + " " + ex.Message); }
        }

        private static void OnCanvasPaintBegin(Grasshopper.GUI.Canvas.GH_Canvas canvas)
        {
            // Runs at the start of every canvas paint, so RefreshCoords is called once per frame.
            WireStyleRegistry.RefreshCoords();
        }

        private static void OnDocumentChanged(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.Canvas.GH_CanvasDocumentChangedEventArgs e)
        {
            try { WireStyleRegistry.LoadForDocument(sender.Document); } catch { }
        }

        private static void OnObjectsAdded(Grasshopper.Kernel.GH_Document sender, Grasshopper.Kernel.GH_DocObjectEventArgs e)
        {
            try
            {
                // Returns at once on null arguments or an empty object list.
                if (e == null || e.Objects == null || e.ObjectCount == 0) return;
                foreach (var obj in e.Objects)
                {
                    Grasshopper.Kernel.Special.GH_Relay relay = obj as Grasshopper.Kernel.Special.GH_Relay;
                    if (relay != null)
                    {
                        // Migration for each added relay is deferred by a one-shot 60 ms WinForms
                        // timer that ticks on the UI thread; each timer stops and disposes itself
                        // in its first tick, so migration runs once per relay.
                        var timer = new System.Windows.Forms.Timer { Interval = 60 };
                        timer.Tick += (s2, e2) =>
                        {
                            timer.Stop();
                            timer.Dispose();
                            try { WireStyleRegistry.MigrateRelayStyles(sender, relay); } catch { }
                        };
                        timer.Start();
                    }
                }
            }
            catch { }
        }

        private static void OnObjectsRemoved(Grasshopper.Kernel.GH_Document sender, Grasshopper.Kernel.GH_DocObjectEventArgs e)
        {
            try
            {
                if (e == null || e.Objects == null || e.ObjectCount == 0) return;
                foreach (var obj in e.Objects)
                {
                    // Only deleted parameters are matched here; their styles are removed by
                    // instance GUID.
                    IGH_Param param = obj as IGH_Param;
                    if (param != null)
                        WireStyleRegistry.RemoveByGuid(param.InstanceGuid);
                }
            }
            catch { }
        }

        static void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Only the right button is handled; other buttons pass through untouched.
                var canvas = sender as Grasshopper.GUI.Canvas.GH_Canvas;
                // 右键重新弹出时，先把画布上的旧菜单会话清掉。
                // 这样连续右键两次时，新菜单能真正替换前一个菜单，不会出现第二次没反应。
                try
                {
                    if (canvas != null && canvas.ActiveInteraction is MenuSessionInteraction)
                        canvas.ActiveInteraction = null;
                }
                catch { }
                // All three fields are reset on every right press, before the enabled and hit
                // checks, so a previous press never leaves stale flags for this one.
                _downPos = e.Location;
                _menuShownForDown = false;
                _suppressNativeMenu = false;
                DebugLog("MouseDown 右键 at=" + e.Location);

                // Returning here leaves both flags false, so the validator and OnMouseUp decide
                // with their own hit tests.
                if (!_enabled || canvas == null || canvas.Document == null) return;
                Grasshopper.Kernel.IGH_Param src = null, tgt = null;
                var _canvasPtDown = canvas.Viewport.UnprojectPoint(e.Location);
                // 18 screen pixels scaled to canvas units; with ZoomInverse 0.5 the tolerance is 9
                // canvas units, still 18 pixels on screen.
                float _tolDown = 18f * canvas.Viewport.ZoomInverse;
                if (!FindWireNear(canvas, _canvasPtDown, _tolDown, out src, out tgt)) return;
                if (src == null || tgt == null) return;

                // GH 的右键菜单时机很早（常由 validator 选中对象刷新触发），
                // 用普通组件选中仍会覆盖我们的菜单；但对导线可以按下即自定义，
                // 上层再补一个占位 interaction，让这个菜单会话继续存活，
                // 直到菜单关闭；连续右键迁移到另一根导线时，也会从这里接管。
                DebugLog("MouseDown 命中导线，按下即弹 src=" + src.NickName + " tgt=" + tgt.NickName);
                // Both flags are set before ShowMenu, so the release skips a second menu and the
                // validator refuses the native one for this press.
                _menuShownForDown = true;
                _suppressNativeMenu = true;
                ShowMenu(canvas, e.Location, e, src, tgt);
            }
        }

        static void OnMouseUp(object sender, MouseEventArgs e)
        {
            // Logs every button release, including the one that follows a menu opened on press,
            // before any filtering.
            DebugLog("MouseUp 入口 btn=" + e.Button + " enabled=" + _enabled +
                " dist=" + Dist(_downPos, e.Location).ToString("0.0") + " loc=" + e.Location +
                " menuShown=" + _menuShownForDown);
            if (!_enabled) return;
            if (e.Button != MouseButtons.Right) return;
            // 按下时已弹出菜单则不再重复弹出
            if (_menuShownForDown) return;

            // 右键抬起：只对短按视为点击（拖动则放行给 GH 平移）
            if (Dist(_downPos, e.Location) > 20) return;

            // Reached only for a short right click whose press did not already open the menu.
            var canvas = sender as Grasshopper.GUI.Canvas.GH_Canvas;
            if (canvas == null || canvas.Document == null) return;

            Grasshopper.Kernel.IGH_Param src = null, tgt = null;
            var ptCanvas = canvas.Viewport.UnprojectPoint(e.Location);
            float tol = 18f * canvas.Viewport.ZoomInverse;
            // The same hit test as on press, but at the release position.
            bool hit = FindWireNear(canvas, ptCanvas, tol, out src, out tgt);
            DebugLog("FindWireNear pt=" + ptCanvas + " tol=" + tol.ToString("0.0") +
                " vp(Tx=" + canvas.Viewport.Tx + ",Ty=" + canvas.Viewport.Ty +
                ",Zoom=" + canvas.Viewport.Zoom.ToString("0.00") + ") hit=" + hit +
                (hit ? " src=" + (src != null ? src.NickName : "null") + " tgt=" + (tgt != null ? tgt.NickName : "null") : ""));
            if (!hit) return;
            if (src == null || tgt == null) return;

            ShowMenu(canvas, e.Location, e, src, tgt);
        }

        /// <summary>
        /// Straight-line pixel distance; for (0,0) and (12,16) it is 20, which still counts as a
        /// click because only more than 20 is a drag.
        /// </summary>
        static float Dist(Point a, Point b)
        {
            float dx = a.X - b.X, dy = a.Y - b.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Scans every document object: a component contributes its input parameters, and a
        /// standalone parameter is tested itself. bestDist starts at tol and only shrinks, so the
        /// result is the wire nearest the point strictly within tolerance across the document. Any
        /// exception makes it return false.
        /// </summary>
        static bool FindWireNear(Grasshopper.GUI.Canvas.GH_Canvas canvas, System.Drawing.PointF canvasPt, float tol, out Grasshopper.Kernel.IGH_Param source, out Grasshopper.Kernel.IGH_Param target)
        {
            source = null;
            target = null;
            try
            {
                Grasshopper.Kernel.GH_Document doc = canvas != null ? canvas.Document : null;
                if (doc == null) return false;
                float bestDist = tol;
                bool found = false;
                foreach (var obj in doc.Objects)
                {
                    Grasshopper.Kernel.IGH_Component comp = obj as Grasshopper.Kernel.IGH_Component;
                    if (comp != null)
                    {
                        foreach (var tp in comp.Params.Input)
                        {
                            if (TryHit(tp, canvasPt, ref bestDist, ref source, ref target)) found = true;
                        }
                        continue;
                    }
                    Grasshopper.Kernel.IGH_Param p = obj as Grasshopper.Kernel.IGH_Param;
                    if (p != null)
                    {
                        if (TryHit(p, canvasPt, ref bestDist, ref source, ref target)) found = true;
                    }
                }
                return found;
            }
            catch { return false; }
        }

        /// <summary>
        /// A wire is identified by the target input parameter and one of its sources. Each source
        /// is measured from its output grip to the target's input grip, and best is shared by
        /// reference, so a later candidate must be strictly nearer to replace the current pick.
        /// </summary>
        static bool TryHit(Grasshopper.Kernel.IGH_Param tp, System.Drawing.PointF canvasPt, ref float best,
            ref Grasshopper.Kernel.IGH_Param source, ref Grasshopper.Kernel.IGH_Param target)
        {
            if (tp == null || tp.Attributes == null || tp.SourceCount == 0) return false;
            // Parameters whose wires are set to hidden display cannot be picked.
            if (tp.WireDisplay == Grasshopper.Kernel.GH_ParamWireDisplay.hidden) return false;
            bool hit = false;
            foreach (var src in tp.Sources)
            {
                if (src == null || src.Attributes == null) continue;
                float d = PointToWire(canvasPt, src.Attributes.OutputGrip, tp.Attributes.InputGrip);
                if (d < best)
                {
                    best = d;
                    source = src;
                    target = tp;
                    hit = true;
                }
            }
            return hit;
        }

        /// <summary>
        /// Measures against the curve drawn by WireDrawReplacer rather than a straight line: the
        /// path is flattened into a polyline and the smallest segment distance is kept. A path with
        /// fewer than two points yields float.MaxValue, so it never counts as a hit.
        /// </summary>
        static float PointToWire(System.Drawing.PointF p, System.Drawing.PointF outGrip, System.Drawing.PointF inGrip)
        {
            try
            {
                using (var path = RichedWireTypes.WireDrawReplacer.GetDrawConnection(outGrip, inGrip,
                    Grasshopper.GUI.Canvas.GH_WireDirection.right, Grasshopper.GUI.Canvas.GH_WireDirection.left))
                {
                    path.Flatten();
                    var pts = path.PathPoints;
                    float best = float.MaxValue;
                    for (int i = 0; i < pts.Length - 1; i++)
                    {
                        float d = PointToSegment(p, pts[i], pts[i + 1]);
                        if (d < best) best = d;
                    }
                    return best;
                }
            }
            catch
            {
                // If building the path throws, the straight segment between the two grips is used
                // instead.
                return PointToSegment(p, outGrip, inGrip);
            }
        }

        /// <summary>
        /// Projects p onto the line through a and b, clamps t to 0..1 and measures to the nearest
        /// point. For p=(5,5), a=(0,0), b=(10,0): t=0.5, nearest point (5,0), distance 5; for
        /// p=(15,0), t=1.5 clamps to 1 and the distance is 5 from b. A segment under 1e-9 squared
        /// length is treated as the point a.
        /// </summary>
        static float PointToSegment(System.Drawing.PointF p, System.Drawing.PointF a, System.Drawing.PointF b)
        {
            float dx = b.X - a.X, dy = b.Y - a.Y;
            float len2 = dx * dx + dy * dy;
            float t = len2 < 1e-9f ? 0f : ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2;
            t = Math.Max(0f, Math.Min(1f, t));
            float cx = a.X + t * dx, cy = a.Y + t * dy;
            float ex = p.X - cx, ey = p.Y - cy;
            return (float)Math.Sqrt(ex * ex + ey * ey);
        }

        static void ShowMenu(Grasshopper.GUI.Canvas.GH_Canvas canvas, Point location, MouseEventArgs rawEvent, Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target)
        {
            // 清掉画布上的当前交互与选中对象，再弹出菜单。
            try { canvas.ActiveInteraction = null; } catch { }
            // Clears the selected object as well, so the menu opens with nothing selected.
            try { canvas.ActiveObject = null; } catch { }

            // A new menu is built on every call, and each item captures this source and target.
            var menu = new ContextMenuStrip();
            menu.ShowImageMargin = false;
            menu.Font = new Font("微软雅黑", 9f);
            DebugLog("ShowMenu 弹出 at=" + location);

            // 菜单关闭后把菜单会话交互抹掉，否则后续鼠标操作会被旧会话拦截。
            menu.Closed += (s, ev) =>
            {
                try
                {
                    if (canvas.ActiveInteraction is MenuSessionInteraction) canvas.ActiveInteraction = null;
                }
                catch { }
            };

            // Breaking is the first item, ahead of the style options.
            menu.Items.Add("断开导线", null, (s, ev) => BreakWire(canvas, source, target));
            menu.Items.Add(new ToolStripSeparator());

            // Checked is set in the initializer before the handler is attached, so building the
            // menu does not write to the registry; only a user click does.
            var miThick = new ToolStripMenuItem("加粗导线") { CheckOnClick = true, Checked = WireStyleRegistry.IsThick(source, target) };
            miThick.CheckedChanged += (s, ev) => { WireStyleRegistry.SetThick(source, target, miThick.Checked); try { canvas.Refresh(); } catch { } };
            menu.Items.Add(miThick);
            menu.Items.Add(new ToolStripSeparator());

            menu.Items.Add("导线换色…", null, (s, ev) => PickColor(canvas, source, target));
            // Reset is enabled only when the registry holds a custom colour for this wire.
            var miReset = new ToolStripMenuItem("恢复默认颜色") { Enabled = WireStyleRegistry.HasColor(source, target) };
            miReset.Click += (s, ev) => { WireStyleRegistry.ResetColor(source, target); try { canvas.Refresh(); } catch { } };
            menu.Items.Add(miReset);
            menu.Items.Add(new ToolStripSeparator());

            var miHidden = new ToolStripMenuItem("隐藏导线") { CheckOnClick = true, Checked = WireStyleRegistry.IsHidden(source, target) };
            miHidden.CheckedChanged += (s, ev) => { WireStyleRegistry.SetHidden(source, target, miHidden.Checked); try { canvas.Refresh(); } catch { } };
            menu.Items.Add(miHidden);

            // The location is in canvas client coordinates, as delivered by the mouse event. After
            // Show, the placeholder interaction is set, and it is cleared by the Closed handler or
            // by the next right press.
            menu.Show(canvas, location);

            // 菜单打开期间在画布上挂一个占位交互，直到菜单关闭或下一次右键时清除。
            try { canvas.ActiveInteraction = new MenuSessionInteraction(canvas, new GH_CanvasMouseEvent(canvas.Viewport, rawEvent)); } catch { }
        }

        static void BreakWire(Grasshopper.GUI.Canvas.GH_Canvas canvas, Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target)
        {
            try
            {
                // The style entry is removed before the connection, so no style is left for a wire
                // that no longer exists.
                WireStyleRegistry.Remove(source, target);
                // The undo event is recorded before RemoveSource, so the recorded state still
                // includes the wire.
                target.RecordUndoEvent("断开导线");
                target.RemoveSource(source);
                // Starts a new solution so downstream results reflect the broken connection; any
                // exception in the sequence is swallowed.
                canvas.Document.NewSolution(false);
                canvas.Refresh();
            }
            catch { }
        }

        static void PickColor(Grasshopper.GUI.Canvas.GH_Canvas canvas, Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target)
        {
            try
            {
                using (var dialog = new ColorDialog { FullOpen = true })
                {
                    // The dialog is modal, owned by the canvas form; cancelling leaves the wire's
                    // colour unchanged.
                    if (dialog.ShowDialog(canvas.FindForm()) != DialogResult.OK) return;
                    WireStyleRegistry.SetColor(source, target, dialog.Color);
                    canvas.Refresh();
                }
            }
            catch { }
        }

        /// <summary>
        /// 菜单会话占位交互：菜单打开期间占住画布的鼠标交互，
        /// 按下、移动、双击均不处理。
        /// </summary>
        private sealed class MenuSessionInteraction : GH_AbstractInteraction
        {
            public MenuSessionInteraction(Grasshopper.GUI.Canvas.GH_Canvas canvas, GH_CanvasMouseEvent e)
                : base(canvas, e, false) { }

            public override Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseDown(Grasshopper.GUI.Canvas.GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                return Grasshopper.GUI.Canvas.GH_ObjectResponse.Ignore;
            }

            public override Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseMove(Grasshopper.GUI.Canvas.GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                return Grasshopper.GUI.Canvas.GH_ObjectResponse.Ignore;
            }

            /// <summary>
            /// Mouse-up is the only event this placeholder reports as Handled; press, move and
            /// double-click return Ignore.
            /// </summary>
            public override Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseUp(Grasshopper.GUI.Canvas.GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                return Grasshopper.GUI.Canvas.GH_ObjectResponse.Handled;
            }

            public override Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseDoubleClick(Grasshopper.GUI.Canvas.GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                return Grasshopper.GUI.Canvas.GH_ObjectResponse.Ignore;
            }
        }

        private sealed class WireMenuValidator : GH_CanvasValidator
        {
            /// <summary>
            /// Returning true lets the native canvas menu show. The order is: disabled allows it; a
            /// menu already opened on press refuses it; a missing canvas or document allows it;
            /// otherwise a wire within tolerance of pt refuses it. Any exception allows it.
            /// </summary>
            public override bool CanShowCanvasMenu(System.Drawing.PointF pt)
            {
                try
                {
                    if (!Enabled) return true;

                    // 按下右键时已弹出导线菜单，则不再弹出 GH 原生画布菜单
                    if (_suppressNativeMenu) return false;

                    if (base.Canvas == null || base.Document == null) return true;

                    // pt goes straight to FindWireNear as a canvas point, with the same 18-pixel
                    // tolerance as the mouse handlers.
                    float tol = 18f * base.Canvas.Viewport.ZoomInverse;
                    Grasshopper.Kernel.IGH_Param src = null, tgt = null;
                    bool near = FindWireNear(base.Canvas, pt, tol, out src, out tgt);
                    DebugLog("CanShowCanvasMenu pt=" + pt + " tol=" + tol.ToString("0.0") + " near=" + near);

                    // 匹配到导线则吃掉原生菜单，交给 MouseUp 弹自定义菜单
                    return !near;
                }
                catch (Exception ex)
                {
                    // Failures are logged with the exception type and message before the native
                    // menu is allowed.
                    DebugLog("CanShowCanvasMenu 异常 " + ex.GetType().Name + " " + ex.Message);
                    return true;
                }
            }
        }
    }
}
