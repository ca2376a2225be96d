/*
 * Makes a double-click inside the body of a LoopStart component expire and recompute that
 * component's solution, while double-clicks elsewhere return Ignore so other handlers can respond.
 */
using Anemone.Properties;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino;
using Rhino.Geometry;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Linq;

namespace Anemone{
    #region Attributes 

    public class LoopStartAttributes : GH_ComponentAttributes { 

		public LoopStartAttributes(LoopStart owner):base(owner) { }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (ContentBox.Contains(e.CanvasLocation))
            {
                // Passing true asks Grasshopper to run a new solution at once, not just mark this
                // component as out of date.
                Owner.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }
            return GH_ObjectResponse.Ignore;
        }
	}

    #endregion



}
