/*
 * Lets a double-click on the body of a ClassicLoopStart component restart its loop. The click is
 * tested against the attributes' content box in canvas coordinates, and a hit clears input 0's
 * data, zeroes Counter, sets Clicked and asks for a new solution.
 */
using System;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;

namespace Anemone
{
	public class ClassicLoopStartAttributes : GH_ComponentAttributes
	{
		public ClassicLoopStartAttributes(ClassicLoopStart owner) : base(owner)
		{
		}

		public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			RectangleF contentBox = GetContentBox(this);
			if (contentBox.Contains(GetCanvasLocation(e)))
			{
				ClassicLoopStart classicLoopStart = (ClassicLoopStart)base.Owner;
				classicLoopStart.Params.Input[0].ClearData();
				classicLoopStart.Counter = 0;
				// Counter and Clicked are reset before ExpireSolution(true), so the solve that
				// this call triggers already sees the reset state.
				classicLoopStart.Clicked = true;
				classicLoopStart.ExpireSolution(true);
				return GH_ObjectResponse.Handled;
			}
			// Double-clicks outside the content box return Ignore and are left for other handling.
			return GH_ObjectResponse.Ignore;
		}

		internal static RectangleF GetContentBox(GH_ComponentAttributes attributes)
		{
			return attributes.ContentBox;
		}

		internal static PointF GetCanvasLocation(GH_CanvasMouseEvent e)
		{
			return e.CanvasLocation;
		}
	}
}
