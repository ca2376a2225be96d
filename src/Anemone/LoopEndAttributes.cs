/*
 * Draws the wires feeding a loop-end component's first input as layered, dashed green wires
 * instead of the standard Grasshopper style. Its other inputs and all non-wire canvas channels
 * keep the standard rendering. Render runs once per canvas channel, and only the Wires channel
 * takes the custom path. For each source wire it builds the canvas connection curve, then stacks
 * gradient, shadow and solid dashed strokes over it, with the stroke width tied to the viewport
 * zoom.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;

namespace Anemone
{
    public class LoopEndAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Binds these attributes to a LoopEnd, so Owner below is that component.
        /// </summary>
        public LoopEndAttributes(LoopEnd owner) : base(owner) { }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) {
            if (channel == GH_CanvasChannel.Wires) {
                if (Owner.Params.Input.Count > 0) {
                    // Only the first input gets the custom wire; inputs from index 1 are drawn by
                    // the loop after this block.
                    IGH_Param inputPort = Owner.Params.Input[0];
                    PointF lhs = inputPort.Attributes.InputGrip;

                    Vector3d firstDirection = new Vector3d();
                    Vector3d tempDirection = new Vector3d();

                    foreach (IGH_Param sourcePort in inputPort.Sources) {
                        PointF rhs = sourcePort.Attributes.OutputGrip;
                        // Vector from the source's output grip to this input's grip in canvas
                        // coordinates; its angle from the x axis orients the gradients below.
                        firstDirection = new Vector3d(lhs.X - rhs.X, lhs.Y - rhs.Y, 0);
                        tempDirection = new Vector3d(lhs.X - rhs.X, lhs.Y - rhs.Y, 0);
                        GraphicsPath path = null;
                        // Off-screen wires get no path, so the drawing block below is skipped for
                        // them.
                        if (canvas.Painter.ConnectionVisible(rhs, lhs)) {
                            path = GH_Painter.ConnectionPath(rhs, lhs, GH_WireDirection.right, GH_WireDirection.left);
                        }
                        // When both ends are selected, the input's standard wire drawing is used.
                        // The break then leaves the loop, so any remaining sources of this input
                        // get no custom wire in that frame.
                        if (sourcePort.Attributes.Parent.Selected & inputPort.Attributes.Parent.Selected) {
                            inputPort.Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Wires);
                            break;
                        }

                        // Width shrinks as zoom grows: zoom 1 gives 3, zoom 0.25 gives 6, and zoom
                        // 4 gives 1.5, which the clamp below raises to 3. Wires are therefore
                        // never thinner than 3.
                        float scale = (float)(3.0 / Math.Sqrt(canvas.Viewport.Zoom));
                        GH_ParamWireDisplay displayType = inputPort.WireDisplay;
                        if (scale < 3) { scale = 3; }

                        if (path != null) {
                            Color masterColor = Color.FromArgb(128, 210, 50);
                            Color colors0_6 = Color.FromArgb(50, Color.Black);
                            Color colors2_0 = Color.FromArgb(150, Color.Black);

                            RectangleF bounds = path.GetBounds();
                            // Padding keeps a perfectly horizontal or vertical wire from giving a
                            // zero-height or zero-width rectangle, which LinearGradientBrush
                            // rejects.
                            bounds.Width += 1;
                            bounds.Height += 1;

                            //outer
                            using (LinearGradientBrush raBrush = new LinearGradientBrush(bounds, Color.Transparent, masterColor, (float)RhinoMath.ToDegrees(Vector3d.VectorAngle(new Vector3d(1, 0, 0), tempDirection, Plane.WorldXY)))) {
                                Pen outer = new Pen(raBrush, scale);
                                outer.DashCap = DashCap.Triangle;
                                outer.DashPattern = new float[] { 5.0f, 1.0f };
                                graphics.DrawPath(outer, path);
                                outer.Dispose();
                            }

                            // Same gradient turned 180 degrees, so this pass is green toward the
                            // source end; together the two passes tint the whole wire.
                            using (LinearGradientBrush brush = new LinearGradientBrush(bounds, Color.Transparent, masterColor, 180 + (float)RhinoMath.ToDegrees(Vector3d.VectorAngle(new Vector3d(1, 0, 0), firstDirection, Plane.WorldXY)))) {
                                Pen pen = new Pen(brush, scale);
                                pen.DashCap = DashCap.Triangle;
                                pen.DashPattern = new float[] { 5.0f, 1.0f };
                                graphics.DrawPath(pen, path);
                                pen.Dispose();
                            }

                            //colors0_6
                            using (Pen pen = new Pen(colors0_6, scale)) {
                                pen.DashCap = DashCap.Triangle;
                                pen.DashPattern = new float[] { 5.0f, 1.0f };
                                graphics.DrawPath(pen, path);
                            }

                            // The input's wire display setting picks an extra layer. Default adds
                            // a darker black pass, faint hands off to the input's standard wire
                            // drawing, and hidden adds another faint black pass.
                            if (displayType == GH_ParamWireDisplay.@default) {
                                //colors2_0
                                using (Pen pen = new Pen(colors2_0, scale)) {
                                    pen.DashCap = DashCap.Triangle;
                                    pen.DashPattern = new float[] { 5.0f, 1.0f };
                                    graphics.DrawPath(pen, path);
                                }
                            } else if (displayType == GH_ParamWireDisplay.faint) {
                                inputPort.Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Wires);
                            } else if (displayType == GH_ParamWireDisplay.hidden) {
                                if (inputPort.Sources.Count > 0) {
                                    using (Pen pen = new Pen(colors0_6, scale)) {
                                        pen.DashCap = DashCap.Triangle;
                                        pen.DashPattern = new float[] { 5.0f, 1.0f };
                                        graphics.DrawPath(pen, path);
                                    }
                                }
                            }

                            // Solid green dashes are drawn last, so they sit on top of every
                            // earlier layer.
                            using (Pen pen = new Pen(masterColor, scale)) {
                                pen.DashCap = DashCap.Triangle;
                                pen.DashPattern = new float[] { 5.0f, 1.0f };
                                graphics.DrawPath(pen, path);
                            }

                            // A new path is built for each source, so each one is disposed here
                            // after drawing.
                            path.Dispose();
                        }
                    }
                }
                // Inputs from index 1 onward use their standard wire drawing; with one or no
                // inputs this loop does nothing.
                for (int i = 1; i <= Owner.Params.Input.Count - 1; i++) {
                    Owner.Params.Input[i].Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Wires);
                }
            } else {
                // Every channel other than Wires uses the standard component rendering.
                base.Render(canvas, graphics, channel);
            }
        }
    }
}
