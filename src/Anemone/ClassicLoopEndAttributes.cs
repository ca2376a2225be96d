/*
 * Adds canvas behaviour for a ClassicLoopEnd component. Double-clicking inside its content box
 * toggles the owner's pause flag and re-solves it. Rendering adds a link wire on the wires
 * channel; channels other than wires and objects draw nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Components;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters.Hints;

using Rhino;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Grasshopper;

namespace Anemone
{
  public class ClassicLoopEndAttributes : GH_ComponentAttributes
  {
    public ClassicLoopEndAttributes(ClassicLoopEnd owner) : base(owner) { }

    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      RectangleF bounds = ContentBoxOf(this);
      // Clicks outside the content box, such as on parameter grips, return Ignore so other
      // handlers can respond.
      if (bounds.Contains(CanvasLocationOf(e)))
      {
        ClassicLoopEnd loopEnd = (ClassicLoopEnd)Owner;
        loopEnd.pause = !loopEnd.pause;
        // Passing true recomputes right away, so the toggled pause state takes effect without
        // further input.
        loopEnd.ExpireSolution(true);
        return GH_ObjectResponse.Handled;
      }
      return GH_ObjectResponse.Ignore;
    }

    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      if (channel == GH_CanvasChannel.Wires)
      {
        base.Render(canvas, graphics, channel);
        // Drawn after the base wires, so the link wire appears on top of them.
        CustomRendering.RenderLinkWire(canvas, graphics, channel, (GH_Component)Owner);
      }
      else if (channel == GH_CanvasChannel.Objects)
      {
        base.Render(canvas, graphics, channel);
      }
    }

    internal static RectangleF ContentBoxOf(GH_ComponentAttributes attributes)
    {
      return attributes.ContentBox;
    }

    internal static PointF CanvasLocationOf(GH_CanvasMouseEvent e)
    {
      return e.CanvasLocation;
    }
  }
}
