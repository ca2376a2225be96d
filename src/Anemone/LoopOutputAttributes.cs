/*
 * Canvas attributes for the loop-end component that re-solve it when its body is double-clicked.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Anemone
{
    public class LoopOutputAttributes : GH_ComponentAttributes
    {
        public LoopOutputAttributes(LoopOutput owner)
            : base(owner)
        { }

        /// <summary>A double-click on the body solves the loop's end again.</summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only the content box counts, so double-clicks on grips or the name stay with default
            // handling.
            if (ContentBox.Contains(e.CanvasLocation))
            {
                ((LoopOutput)Owner).ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }

            return GH_ObjectResponse.Ignore;
        }
    }
}
