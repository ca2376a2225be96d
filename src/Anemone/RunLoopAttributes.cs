/*
 * Gives the RunLoop component custom canvas attributes so that double-clicking its body resets the
 * component's TimerCounter to zero.
 */
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel;

namespace Anemone
{
    public class RunLoopAttributes : GH_ComponentAttributes
    {
        public RunLoopAttributes(RunLoop owner)
          : base((IGH_Component)owner)
        {
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var contentBox = this.ContentBox;
            // Only double-clicks inside the content box reset the counter; anywhere else the
            // method returns Ignore and leaves the event to the canvas.
            if (contentBox.Contains(e.CanvasLocation))
            {
                ((RunLoop)this.Owner).TimerCounter = 0;
                return GH_ObjectResponse.Handled;
            }
            return GH_ObjectResponse.Ignore;
        }
    }
}
