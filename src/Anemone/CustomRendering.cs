/*
 * Draws the incoming wires of a component's first input as dashed green curves on the Grasshopper
 * canvas. RenderLinkWire does the drawing and calls the small static accessors below to read
 * parameters, grips, painter and zoom. It acts only on the Wires channel. For each source of input
 * 0, it builds a curve from that source's output grip to the input's grip and strokes it with a
 * pen whose width depends on the zoom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Microsoft.VisualBasic.CompilerServices;

namespace Anemone
{
	[StandardModule]
	public sealed class CustomRendering
	{
		/// <summary>
		/// Draws the wires into the component's link input (input 0) as dashed green lines, 3
		/// units wide or wider when zoomed out.
		/// </summary>
		internal static void RenderLinkWire(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel, GH_Component component)
		{
			List<IGH_Param> inputs = GetInputParams(GetParamServer(component));
			// Drawing happens only on the Wires channel, and an empty input list returns here so
			// inputs[0] is never read.
			if (channel != GH_CanvasChannel.Wires || inputs.Count == 0)
			{
				return;
			}

			PointF end = GetInputGrip(GetAttributes(inputs[0]));
			// Width is 3/sqrt(zoom) with a floor of 3: zoom 0.25 gives 3/0.5 = 6, while zoom 1
			// gives 3 and zoom 4 gives 1.5, which is raised to 3.
			float width = Math.Max(3f, (float)(3.0 / SquareRoot(GetZoom(GetViewport(canvas)))));
			foreach (IGH_Param source in GetSources(inputs[0]))
			{
				PointF start = GetOutputGrip(GetAttributes(source));
				// Wires that the painter reports as not visible are skipped before any path or pen
				// is created.
				if (!IsConnectionVisible(GetPainter(canvas), start, end))
				{
					continue;
				}

				// The path and the pen are disposed after each wire; GDI+ scales the 5,1 dash
				// pattern by the pen width, so the dashes lengthen as the wire widens.
				using (GraphicsPath path = CreateConnectionPath(start, end, GH_WireDirection.right, GH_WireDirection.left))
				using (Pen pen = new Pen(Color.FromArgb(128, 210, 50), width) { DashPattern = new float[] { 5f, 1f } })
				{
					graphics.DrawPath(pen, path);
				}
			}
		}

		internal static GH_ComponentParamServer GetParamServer(GH_Component component)
		{
			return component.Params;
		}

		internal static List<IGH_Param> GetInputParams(GH_ComponentParamServer paramServer)
		{
			return paramServer.Input;
		}

		internal static IGH_Attributes GetAttributes(IGH_DocumentObject documentObject)
		{
			return documentObject.Attributes;
		}

		internal static PointF GetInputGrip(IGH_Attributes attributes)
		{
			return attributes.InputGrip;
		}

		internal static IList<IGH_Param> GetSources(IGH_Param param)
		{
			return param.Sources;
		}

		internal static PointF GetOutputGrip(IGH_Attributes attributes)
		{
			return attributes.OutputGrip;
		}

		internal static GH_Painter GetPainter(GH_Canvas canvas)
		{
			return canvas.Painter;
		}

		internal static bool IsConnectionVisible(GH_Painter painter, PointF start, PointF end)
		{
			return painter.ConnectionVisible(start, end);
		}

		internal static GraphicsPath CreateConnectionPath(PointF start, PointF end, GH_WireDirection startDirection, GH_WireDirection endDirection)
		{
			// RenderLinkWire passes right for the start and left for the end, so each curve leaves
			// the output grip to the right and enters the input grip from the left.
			return GH_Painter.ConnectionPath(start, end, startDirection, endDirection);
		}

		internal static GH_Viewport GetViewport(GH_Canvas canvas)
		{
			return canvas.Viewport;
		}

		internal static float GetZoom(GH_Viewport viewport)
		{
			return viewport.Zoom;
		}

		internal static double SquareRoot(double value)
		{
			return Math.Sqrt(value);
		}

		internal static RectangleF GetPathBounds(GraphicsPath path)
		{
			return path.GetBounds();
		}
	}
}
