/*
 * Builds one cached toolbar button that zooms the active Rhino viewport to the combined clipping
 * box of the selected, visible, preview-capable objects in the active Grasshopper document.
 * CreateButton keeps the button in a static field and returns the same instance until it is
 * disposed. It also subscribes to the current canvas's DocumentChanged event to keep the button's
 * Enabled state in sync. OnClick gathers the boxes, zooms and redraws. The helpers search the
 * control tree depth-first for the canvas and for the first non-empty ToolStrip.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using WildBoar.Properties;
using Grasshopper.Kernel;
using Rhino;

namespace WildBoar
{
    /// <summary>
    /// 创建“缩放至选中”工具栏按钮的工具类。
    /// 按钮功能：将 Rhino 视图缩放到当前选中组件的预览物体，并触发 Rhino 重绘（触发预览更新）。
    /// </summary>
    public static class ZoomSelectedBtn
    {
        // 保存按钮实例，避免重复创建
        private static ToolStripButton _btn;

        /// <summary>
        /// 创建或返回已存在的“缩放至选中”按钮实例
        /// </summary>
        public static ToolStripButton CreateButton()
        {
            // 如果按钮已经存在且未释放，直接返回
            if (_btn != null && !_btn.IsDisposed) return _btn;

            // A new button is built only when no live one is cached, so each instance gets its
            // Click and DocumentChanged handlers attached exactly once.
            _btn = new ToolStripButton
            {
                Image = Resources.缩放选中,      // 自定义图标
                ImageScaling = ToolStripItemImageScaling.SizeToFit,
                ToolTipText = "缩放至选中"
            };

            // 初始状态：有文档则启用
            _btn.Enabled = Instances.ActiveCanvas?.Document != null;

            // 动态订阅画布变化（例如切换文档时刷新按钮状态）
            var canvas = Instances.ActiveCanvas;
            // The lambda captures the canvas that is active at creation time; if there is none
            // then, Enabled is never refreshed through this event.
            if (canvas != null)
                canvas.DocumentChanged += (s, e) =>
                {
                    // The handler can still fire after the button is disposed, hence the check.
                    if (_btn != null && !_btn.IsDisposed)
                        _btn.Enabled = canvas?.Document != null;
                };

            // 点击后执行缩放并触发重绘
            _btn.Click += OnClick;

            return _btn;
        }

        private static ToolStrip FindCanvasToolbar(Control editor)
        {
            // 画布实例
            var canvas = FindControlRecursive<GH_Canvas>(editor);
            // The canvas's parent is searched first; if the canvas is missing or that container
            // holds no toolbar, the search falls back to the whole editor.
            if (canvas?.Parent is Control container)
            {
                // 在容器中查找 ToolStrip
                ToolStrip badge = FindToolStripRecursive(container);
                if (badge != null) return badge;
            }
            // 如果没找到，则兜底在整窗口查找
            return FindToolStripRecursive(editor);
        }

        /// <summary>
        /// 在控件树中递归查找指定类型 T 的控件（深度优先搜索）
        /// </summary>
        private static T FindControlRecursive<T>(Control root) where T : Control
        {
            // 如果根本身就是目标类型，直接返回
            if (root is T result) return result;

            // 遍历所有子控件，递归查找
            foreach (Control child in root.Controls)
            {
                T found = FindControlRecursive<T>(child);
                if (found != null) return found; // 找到就返回
            }
            return null; // 整棵子树都没找到
        }

        /// <summary>
        /// 在控件树中递归查找第一个含有项目的 ToolStrip（深度优先搜索）
        /// 跳过状态栏和菜单，找不到时返回 null
        /// </summary>
        private static ToolStrip FindToolStripRecursive(Control root)
        {
            // Children are searched one at a time, each subtree in full before the next sibling.
            // An empty ToolStrip is not returned, but its children are still searched.
            foreach (Control child in root.Controls)
            {
                // 跳过状态栏和菜单（防止误判为工具栏）
                if (child is StatusStrip || child is MenuStrip) continue;

                // 如果是含有项目的 ToolStrip，直接返回
                if (child is ToolStrip ts && ts.Items.Count > 0)
                    return ts;

                // 递归在子控件里继续查找
                ToolStrip found = FindToolStripRecursive(child);
                if (found != null) return found;
            }

            return null;
        }

        /// <summary>
        /// 点击事件：将 Rhino 视图缩放到当前选中组件的预览物体，然后触发 Rhino 重绘
        /// </summary>
        private static void OnClick(object sender, EventArgs e)
        {
            // Any exception is swallowed, so a failure leaves the view unchanged without a
            // message.
            try
            {
                var canvas = Instances.ActiveCanvas;
                // `!= true` returns both when the canvas is null and when it has no document.
                if (canvas?.IsDocument != true) return;

                var doc = canvas.Document;

                // 收集包围盒
                var bbox = Rhino.Geometry.BoundingBox.Empty;
                if (doc.SelectedCount == 0) return;

                // 计算选中组件的包围盒
                foreach (var obj in doc.SelectedObjects())
                {
                    // Objects that fail these tests add nothing. If none pass, bbox stays Empty
                    // and invalid, so no zoom happens.
                    if (obj is IGH_PreviewObject pv && !pv.Hidden && pv.IsPreviewCapable)
                    {
                        var bb = pv.ClippingBox;
                        if (bb.IsValid) bbox.Union(bb);
                    }
                }

                // 如果有有效边界，就缩放视图
                if (bbox.IsValid)
                {
                    // 包围盒过小时不缩放
                    if (bbox.Diagonal.Length < 0.001) return;

                    // This uses Rhino's active document. A null anywhere in the chain skips the
                    // zoom.
                    var doc2 = Rhino.RhinoDoc.ActiveDoc;
                    var vp = doc2?.Views?.ActiveView?.ActiveViewport;
                    if (vp != null)
                    {
                        // For example, boxes (0,0,0)-(1,1,1) and (5,5,5)-(6,6,6) union to
                        // (0,0,0)-(6,6,6), whose diagonal of about 10.39 passes the 0.001
                        // threshold.
                        vp.ZoomBoundingBox(bbox);

                        // 触发一次 Rhino 重绘，让预览立即更新
                        doc2.Views.Redraw();
                    }
                }
            }
            catch { /* UI 操作失败时静默忽略 */ }
        }
    }
}
