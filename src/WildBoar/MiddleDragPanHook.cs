/*
 * Lets a middle-button drag pan the Grasshopper canvas while a middle click still opens the radial
 * menu. MiddleDragPanHook listens to mouse events on one canvas at a time. On a middle press it
 * records the start point and viewport offset, sets the shared validator's Suppressing flag so the
 * canvas menu is vetoed, and installs a MiddleButtonPanInteraction. On move it either leaves
 * panning to that interaction or, when the canvas holds no interaction or a radial menu, pans the
 * viewport itself. On release it decides between drag and click, rebuilds the radial menu for a
 * click, and resets all per-press state on every mouse-up.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;

namespace WildBoar
{
    /// <summary>中键按下拖拽画布（平移视图），类比 Maya。</summary>
    public class MiddleButtonPanInteraction : GH_PanInteraction
    {
        /// <summary>
        /// Set in Destroy when the pan became active, so the hook can still tell at mouse-up that
        /// this interaction moved the view after it has been torn down.
        /// </summary>
        public bool WasDragged;

        public MiddleButtonPanInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e)
            : base(canvas, e) { }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Any button other than middle during a move ends this interaction.
            if (e.Button != MouseButtons.Middle)
                return GH_ObjectResponse.Release;

            if (!m_active)
            {
                // Activation needs strictly more than 2 px on either axis from the press point in
                // control coordinates, so a 2 px wobble is still treated as a click.
                if (Math.Abs(e.ControlX - m_control_mousedown.X) > 2 ||
                    Math.Abs(e.ControlY - m_control_mousedown.Y) > 2)
                    m_active = true;
            }

            if (!m_active)
                return GH_ObjectResponse.Ignore;

            if (m_preventUpdate)
                return GH_ObjectResponse.Ignore;

            if (!m_newCursor)
            {
                Instances.CursorServer.AttachCursor((Control)sender, "GH_HandPan");
                m_newCursor = true;
            }

            // The offset from the pan start is added to the translation saved at start, so a move
            // from (100,100) to (110,95) gives Tx = original X + 10 and Ty = original Y - 5.
            int deltaX = e.ControlX - m_panStart.X;
            int deltaY = e.ControlY - m_panStart.Y;
            WrapCursor();

            sender.Viewport.Tx = m_originalTarget.X + deltaX;
            sender.Viewport.Ty = m_originalTarget.Y + deltaY;

            ((Control)sender).Refresh();
            sender.OnViewportChanged();

            return GH_ObjectResponse.Ignore;
        }

        public override void Destroy()
        {
            // Recorded before base.Destroy so the flag shows whether this press ever passed the 2
            // px activation.
            if (m_active)
                WasDragged = true;
            base.Destroy();
        }
    }

    /// <summary>中键拖动平移画布：按下时安装平移交互并屏蔽画布菜单，
    /// 拖动时交互未能接管则手工平移；单击（无拖动）抬起时补发径向菜单。</summary>
    public static class MiddleDragPanHook
    {
        /// <summary>
        /// The comparison is &gt;= on either axis, so dx = 3 is still a click while dx = -4 counts
        /// as a drag; this is separate from the interaction's own 2 px activation.
        /// </summary>
        private const int DragThreshold = 4; // 这个一定范围内认为是点击，防止修改位置

        private static bool _enabled;
        private static GH_Canvas _canvas;
        private static bool _pending;          // 中键已按下，正在等判定
        private static bool _fallbackPan;      // 中键交互未能接管 → 自己手工平移
        private static bool _dragLogged;       // 诊断：本次按下已记录过拖动判定
        private static bool _movedBeyond;       // 本次按下移动是否超过阈值
        /// <summary>
        /// Press position and viewport translation at the middle press; fallback panning measures
        /// from these, not from the previous move.
        /// </summary>
        private static Point _startMouse;
        private static int _startTx;
        private static int _startTy;
        /// <summary>
        /// The interaction installed for the current press, kept so mouse-up can read WasDragged;
        /// null when installation failed or state was reset.
        /// </summary>
        private static MiddleButtonPanInteraction _pan;

        /// <summary>
        /// One validator instance moves with every attach, and its Suppressing flag is what makes
        /// the canvas menu refuse to open.
        /// </summary>
        private static readonly RadialMenuSuppressValidator _validator =
            new RadialMenuSuppressValidator();

        public static bool Enabled { get { return _enabled; } }

        /// <summary>样条上下文菜单弹出前调用：暂时屏蔽径向菜单。</summary>
        internal static void SuppressCanvasMenu() { _validator.Suppressing = true; }

        public static void Log(string message) { DiagnosticLog.Write("" + message); }

        /// <summary>画布创建时由事件安装；否则处理当前已有画布，反复调用幂等。</summary>
        public static void Enable()
        {
            // The guard makes repeated calls no-ops, so CanvasCreated is not subscribed twice.
            if (_enabled) return;
            _enabled = true;
            try { Grasshopper.Instances.CanvasCreated += OnCanvasCreated; } catch { }
            // Covers a canvas that already exists before the subscription; exceptions are
            // swallowed so enabling does not throw.
            try { Attach(Grasshopper.Instances.ActiveCanvas); } catch { }
            Log("中键拖动画布已启用");
        }

        public static void Disable()
        {
            _enabled = false;
            try { Grasshopper.Instances.CanvasCreated -= OnCanvasCreated; } catch { }
            try { Detach(); } catch { }
            ResetState();
            Log("中键拖动画布已禁用");
        }

        private static void OnCanvasCreated(GH_Canvas canvas)
        {
            // Skips attaching if Disable ran in the meantime.
            if (!_enabled) return;
            try { Attach(canvas); } catch { }
        }

        private static void Attach(GH_Canvas canvas)
        {
            // Detaching first keeps a single canvas hooked, moves the handlers and validator from
            // the old canvas to the new one, and clears any half-finished press.
            Detach();
            if (canvas == null || canvas.IsDisposed) return;
            _canvas = canvas;
            _canvas.MouseDown += OnMouseDown;
            _canvas.MouseMove += OnMouseMove;
            _canvas.MouseUp += OnMouseUp;
            // 安装前后的验证器数量：确认注册是否真的生效
            int before = ValidatorCount();
            try { _canvas.AddValidator(_validator); }
            catch { Log("验证器注册抛异常，否决闸失效，仍有占位+兜底"); }
            int after = ValidatorCount();
            // Only a larger count is logged as success, so -1 on both sides reads as unconfirmed.
            Log("验证器注册：集合数量 " + before + " -> " + after + (after > before ? "（成功）" : "（未确认，否决可能失效）"));
        }

        private static void Detach()
        {
            if (_canvas != null)
            {
                try
                {
                    if (!_canvas.IsDisposed)
                    {
                        _canvas.MouseDown -= OnMouseDown;
                        _canvas.MouseMove -= OnMouseMove;
                        _canvas.MouseUp -= OnMouseUp;
                        // Removing the validator lets the old canvas show its menu again whatever
                        // Suppressing holds.
                        _canvas.RemoveValidator(_validator);
                    }
                }
                catch { }
                _canvas = null;
            }
            ResetState();
        }

        /// <summary>诊断：读 GH_Canvas.m_validators 所指对象的 m_validators 列表 Count，
        /// 取不到返回 -1。</summary>
        private static int ValidatorCount()
        {
            try
            {
                // Any failing step, such as a missing field or a value that is not a collection,
                // returns -1, so the result serves logging only.
                FieldInfo docField = typeof(GH_Canvas).GetField("m_validators", BindingFlags.Instance | BindingFlags.NonPublic);
                if (docField == null) return -1;
                object doc = docField.GetValue(_canvas);
                if (doc == null) return -1;
                FieldInfo listField = doc.GetType().GetField("m_validators", BindingFlags.Instance | BindingFlags.NonPublic);
                if (listField == null) return -1;
                System.Collections.ICollection col = listField.GetValue(doc) as System.Collections.ICollection;
                return col != null ? col.Count : -1;
            }
            catch { return -1; }
        }

        private static void ResetState()
        {
            _pending = false;
            _fallbackPan = false;
            _dragLogged = false;
            _movedBeyond = false;
            _pan = null;
            // This is the only place Suppressing goes false, so the canvas menu is re-enabled only
            // when a gesture is reset here.
            _validator.Suppressing = false;
        }

        private static void OnMouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Middle)
                {
                    // A left or right press clears suppression left from an earlier gesture or
                    // from SuppressCanvasMenu before returning.
                    if (_validator.Suppressing) ResetState();
                    return;
                }
                // Each middle press starts from a clean state and drops any earlier pan
                // interaction.
                ResetState();
                GH_Viewport vp = _canvas != null && !_canvas.IsDisposed ? _canvas.Viewport : null;
                if (vp == null) return;
                _pending = true;
                _startMouse = e.Location;
                _startTx = vp.Tx;
                _startTy = vp.Ty;
                Log("中键按下，ActiveInteraction=" + TypeName(_canvas.ActiveInteraction));
                // The veto is on before the pan is installed and stays on while the press is
                // undecided; a click gets its menu back from OnMouseUp.
                _validator.Suppressing = true;
                try
                {
                    _pan = new MiddleButtonPanInteraction(_canvas, new GH_CanvasMouseEvent(vp, e));
                    _canvas.ActiveInteraction = _pan;
                }
                catch (Exception ex)
                {
                    // With _pan null, WasDragged is unavailable at mouse-up, so only the threshold
                    // or fallback flags can mark a drag.
                    _pan = null;
                    Log("平移交互安装失败：" + ex.GetType().Name + "（转兜底平移）");
                }
            }
            catch { ResetState(); }
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!_pending) return;
            try
            {
                // Reads the live button state instead of the event, so a release that never
                // reached OnMouseUp still ends the press.
                if ((Control.MouseButtons & MouseButtons.Middle) == 0)
                {
                    ResetState();
                    return;
                }
                int dx = e.X - _startMouse.X;
                int dy = e.Y - _startMouse.Y;
                bool beyond = Math.Abs(dx) >= DragThreshold || Math.Abs(dy) >= DragThreshold;
                if (beyond) _movedBeyond = true;
                // The interaction is inspected only once the 4 px threshold is passed and until
                // fallback starts; an active interaction of any other type is left to do the
                // panning.
                if (!_fallbackPan && beyond)
                {
                    IGH_MouseInteraction active = _canvas != null && !_canvas.IsDisposed ? _canvas.ActiveInteraction : null;
                    if (active is GH_RadialMenuInteraction)
                    {
                        Log("兜底：拖动中检测到径向菜单交互，已摘除并转手工平移");
                        // Removing the radial menu interaction and panning by hand keeps the drag
                        // working when a menu opened despite the veto.
                        try { _canvas.ActiveInteraction = null; } catch { }
                        _fallbackPan = true;
                    }
                    else if (active == null)
                    {
                        _fallbackPan = true;
                    }
                    else if (!_dragLogged && (object)active == (object)_pan)
                    {
                        _dragLogged = true;
                        Log("进入拖动（官方平移交互接管，阈值 2px）");
                    }
                }
                if (_fallbackPan)
                {
                    GH_Viewport vp = _canvas != null && !_canvas.IsDisposed ? _canvas.Viewport : null;
                    if (vp == null) { ResetState(); return; }
                    // Offsets are absolute from the press: with _startTx = 50 and dx = 12 the view
                    // sits at Tx = 62 however many moves came before.
                    vp.Tx = _startTx + dx;
                    vp.Ty = _startTy + dy;
                    _canvas.Refresh();
                }
            }
            catch { }
        }

        private static void OnMouseUp(object sender, MouseEventArgs e)
        {
            // The finally block resets state on every mouse-up, including other buttons and
            // failures, which also lifts the menu veto.
            try
            {
                if (e.Button != MouseButtons.Middle) return;
                bool dragged = _pan != null && _pan.WasDragged;
                // A press counts as a click only if it stayed under 4 px, never activated the pan
                // interaction and never fell back to manual panning.
                bool moved = _fallbackPan || _movedBeyond || dragged;
                Log("抬起：WasDragged=" + dragged + "，_movedBeyond=" + _movedBeyond + "，兜底=" + _fallbackPan
                    + " → " + (moved ? "拖动，不补发菜单" : "单击，补发菜单"));
                if (moved)
                {
                    if (_canvas != null && !_canvas.IsDisposed) _canvas.Refresh();
                }
                else if (_pending)
                {
                    RebuildRadialMenu(e);
                }
            }
            catch { }
            finally { ResetState(); }
        }

        /// <summary>单击（无拖动）时补发径向菜单。</summary>
        private static void RebuildRadialMenu(MouseEventArgs e)
        {
            try
            {
                if (_canvas == null || _canvas.IsDisposed) return;
                if (_canvas.ActiveInteraction is GH_RadialMenuInteraction) return; // 官方已建，别重复
                // Respects the Grasshopper setting that turns the canvas radial menu off.
                if (!CentralSettings.CanvasRadialMenu) return;
                GH_Viewport vp = _canvas.Viewport;
                if (vp == null) return;
                // Built at the release point; Suppressing is still true here because ResetState
                // runs only after this method returns.
                _canvas.ActiveInteraction =
                    new GH_RadialMenuInteraction(_canvas, new GH_CanvasMouseEvent(vp, e));
                Log("径向菜单已重建（单击补发）");
            }
            catch (Exception ex) { Log("径向菜单重建失败：" + ex.GetType().Name); }
        }

        private static string TypeName(object obj)
        {
            return obj == null ? "null" : obj.GetType().Name;
        }
    }
}
