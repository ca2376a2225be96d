/*
 * Makes a double-click inside a LoopInput component's body expire its solution and ask Grasshopper
 * to recompute it; clicks elsewhere are ignored.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

namespace Anemone
{
    public class LoopInputAttributes : GH_ComponentAttributes
    {
        public LoopInputAttributes(LoopInput owner)
            : base(owner)
        { }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var draw_rct = ContentBox;

            if (draw_rct.Contains(e.CanvasLocation))
            {
                ((LoopInput)Owner).ExpireSolution(true);
                // Returning Handled marks the double-click as consumed, whereas Ignore below
                // leaves it for other handlers.
                return GH_ObjectResponse.Handled;
            }

            return GH_ObjectResponse.Ignore;
        }

    }
}
