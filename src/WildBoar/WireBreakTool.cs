/*
 * Lets the user Ctrl+left-drag a rectangle on a Grasshopper canvas and cuts the wires whose
 * straight grip-to-grip segment meets it. Install hooks mouse and paint handlers on canvases.
 * OnDown starts a band in canvas coordinates, OnMove resizes it and repaints, OnCanvasPaint draws
 * it dashed, and OnUp hands it to BreakWires. The static fields are shared by every hooked canvas,
 * and the on/off flag is persisted through MiniFeatureStateStore and mirrored on a toolbar button.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WildBoar
{
    public static class WireBreakTool
    {
        static bool _enabled = true;
        /// <summary>
        /// True only between a qualifying mouse-down and the next mouse-up; it gates move, up and
        /// paint handling.
        /// </summary>
        static bool _banding;
        /// <summary>
        /// _start and _band hold canvas content coordinates, not screen pixels, so the band stays
        /// put under zoom and pan.
        /// </summary>
        static PointF _start;
        static RectangleF _band;
        static ToolStripButton _btn;
        static bool _installed;

        // The one stored state of the tool: the mini feature tab's entry, which the state store
        // restores at the start.
        const string StateName = "Wire Alt+Click Break";

        /// <summary>
        /// Setting this persists the value and resyncs the button's check mark, so changes made in
        /// code show in the toolbar.
        /// </summary>
        public static bool Enabled { get { return _enabled; } set { _enabled = value; SaveState(); UpdateButton(); } }

        public static ToolStripButton CreateButton()
        {
            // The same button is returned while it is alive; a new one is built only when none
            // exists or the old one was disposed.
            if (_btn != null && !_btn.IsDisposed) return _btn;
            _btn = new ToolStripButton();
            try { _btn.Image = Properties.Resources.断开导线; }
            catch
            {
                // If loading the image resource throws, the button falls back to a text label.
                _btn.Text = "断线";
            }
            _btn.ImageScaling = ToolStripItemImageScaling.SizeToFit;
            _btn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            _btn.CheckOnClick = true;
            _btn.Checked = _enabled;
            _btn.ToolTipText = "断开导线（Ctrl+框选断线）";
            _btn.Click += delegate
            {
                // Turning the tool on requires MgmtAuthGuard.RequireAuth; on refusal the check is
                // reverted and Enabled is left unchanged. Turning it off needs no check.
                if (_btn.Checked && !MgmtAuthGuard.RequireAuth())
                {
                    _btn.Checked = false;
                    return;
                }
                Enabled = _btn.Checked;
            }; return _btn;
        }

        static void UpdateButton()
        {
            // Errors from touching the button are swallowed so a toggle or save does not throw
            // from UI sync.
            try { if (_btn != null && !_btn.IsDisposed) _btn.Checked = _enabled; }
            catch
            {
            }
        }

        public static void Install()
        {
            // Later calls return at once. The saved state is loaded before any canvas is hooked,
            // so the first gesture already sees it.
            if (_installed) return; _installed = true;
            LoadState();
            if (Instances.ActiveCanvas != null) HookCanvas(Instances.ActiveCanvas);
            Instances.CanvasCreated += delegate (GH_Canvas canvas) { HookCanvas(canvas); };
        }

        static void HookCanvas(GH_Canvas canvas)
        {
            canvas.MouseDown += OnDown;
            canvas.MouseMove += OnMove;
            canvas.MouseUp += OnUp;
            canvas.Paint += OnCanvasPaint;
        }

        static void OnDown(object sender, MouseEventArgs e)
        {
            if (!_enabled) return;
            if (e.Button != MouseButtons.Left) return;
            if ((Control.ModifierKeys & Keys.Control) == 0) return;
            var canvas = sender as GH_Canvas;
            if (canvas == null || canvas.Document == null) return;
            // The tool stays out of the way when the canvas is already running an interaction
            // whose type name contains Selection or Box.
            if (canvas.ActiveInteraction != null)
            {
                string n = canvas.ActiveInteraction.GetType().Name;
                if (n.IndexOf("Selection", StringComparison.Ordinal) >= 0 || n.IndexOf("Box", StringComparison.Ordinal) >= 0) return;
            }
            _banding = true;
            _start = canvas.Viewport.UnprojectPoint(e.Location);
            _band = new RectangleF(_start, SizeF.Empty);
            // Holding mouse capture on the canvas makes this tool's move and up handlers see the
            // whole gesture, even when the button is released outside the canvas.
            canvas.Capture = true;
        }

        static void OnMove(object sender, MouseEventArgs e)
        {
            if (!_banding) return;
            var canvas = sender as GH_Canvas; if (canvas == null) return;
            var p = canvas.Viewport.UnprojectPoint(e.Location);
            _band = RectFromPoints(_start, p);
            canvas.Refresh();
        }

        static void OnUp(object sender, MouseEventArgs e)
        {
            if (!_banding) return;
            // Cleared before the checks below, so every early return still ends the gesture.
            _banding = false;
            var canvas = sender as GH_Canvas;
            if (canvas == null || canvas.Document == null) return;
            if (e.Button != MouseButtons.Left) return;
            // Drags under 5 canvas units in either direction only repaint to clear the band; a 3
            // by 40 drag breaks nothing.
            if (Math.Abs(_band.Width) < 5 || Math.Abs(_band.Height) < 5) { canvas.Refresh(); return; }
            BreakWires(canvas.Document, _band);
            canvas.Refresh();
        }

        static void OnCanvasPaint(object sender, PaintEventArgs e)
        {
            // Also stops drawing if the tool is switched off mid-drag.
            if (!_banding || !_enabled) return;
            var canvas = sender as GH_Canvas; if (canvas == null) return;
            // The band is stored in canvas space and projected back to screen pixels for drawing.
            var r = canvas.Viewport.ProjectRectangle(_band);
            using (var pen = new Pen(Color.FromArgb(200, 255, 60, 60), 1.5f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                e.Graphics.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
        }

        static void BreakWires(GH_Document doc, RectangleF band)
        {
            bool changed = false;
            foreach (var p in AllInputParams(doc))
            {
                if (p.Attributes == null) continue;
                // A snapshot, so the loop walks a fixed list while RemoveSource edits the
                // parameter's sources.
                var sources = new List<IGH_Param>(p.Sources);
                foreach (var s in sources)
                {
                    if (s.Attributes == null) continue;
                    // The hit test uses the straight line between the source's output grip and
                    // this input grip.
                    if (!SegHitsRect(s.Attributes.OutputGrip, p.Attributes.InputGrip, band)) continue;
                    // Each cut records its own undo event; a removal that throws is skipped and
                    // the remaining cuts still run.
                    try { p.RecordUndoEvent("框选断线"); p.RemoveSource(s); changed = true; } catch { }
                }
            }
            // One recompute after all cuts, and none when nothing was removed.
            if (changed) doc.NewSolution(false);
        }

        static bool SegHitsRect(PointF a, PointF b, RectangleF r)
        {
            // A segment with either end inside the rectangle counts as a hit; otherwise it must
            // cross one of the four edges.
            if (r.Contains(a) || r.Contains(b)) return true;
            var P1 = new PointF(r.Left, r.Top); var P2 = new PointF(r.Right, r.Top);
            var P3 = new PointF(r.Left, r.Bottom); var P4 = new PointF(r.Right, r.Bottom);
            return SegCross(a, b, P1, P2) || SegCross(a, b, P2, P4) || SegCross(a, b, P4, P3) || SegCross(a, b, P3, P1);
        }
        internal static float CrossProduct(PointF p, PointF q) { return p.X * q.Y - p.Y * q.X; }
        internal static PointF Difference(PointF p, PointF q) { return new PointF(p.X - q.X, p.Y - q.Y); }
        /// <summary>
        /// Example: a=(0,0), b=(10,0), c=(5,-5), d=(5,5) gives d1=50, d2=-50, d3=-50, d4=50, so
        /// both products are negative and it returns true. Strict comparisons mean touching or
        /// collinear segments do not count.
        /// </summary>
        static bool SegCross(PointF a, PointF b, PointF c, PointF d)
        {
            float d1 = CrossProduct(Difference(d, c), Difference(a, c)), d2 = CrossProduct(Difference(d, c), Difference(b, c));
            float d3 = CrossProduct(Difference(b, a), Difference(c, a)), d4 = CrossProduct(Difference(b, a), Difference(d, a));
            return d1 * d2 < 0 && d3 * d4 < 0;
        }

        static IEnumerable<IGH_Param> AllInputParams(GH_Document doc)
        {
            foreach (var obj in doc.Objects)
            {
                // Free-standing parameters are returned themselves; components contribute each of
                // their input parameters.
                if (obj is IGH_Param) yield return (IGH_Param)obj;
                else if (obj is IGH_Component)
                {
                    var comp = (IGH_Component)obj;
                    foreach (var ip in comp.Params.Input) yield return ip;
                }
            }
        }

        static RectangleF RectFromPoints(PointF a, PointF b)
        {
            // Example: a=(10,20), b=(4,30) gives x=4, y=20, width 6, height 10, whatever the drag
            // direction.
            float x = Math.Min(a.X, b.X), y = Math.Min(a.Y, b.Y);
            return new RectangleF(x, y, Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
        }

        static void LoadState()
        {
            // A state never saved keeps the default of on.
            _enabled = MiniFeatureStateStore.Load(StateName) ?? _enabled;
        }
        static void SaveState()
        {
            // Called from the Enabled setter, so each toggle is stored immediately.
            MiniFeatureStateStore.Save(StateName, _enabled);
        }
    }
}
