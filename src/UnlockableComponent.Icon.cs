/*
 * Paints a 24-pixel square icon with transparent corners by layering four shapes on one graphics
 * object: a rounded background, an arc, a rounded rectangle and a small ellipse. Each brush or pen
 * is disposed in its own finally block right after its single use. The graphics object is disposed
 * before the bitmap is returned, so the caller owns only the bitmap.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Grasshopper.Kernel;
using WildBoar;

public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
    // UI Icon for the component
    private static Bitmap CreateIcon()
    {
        var bmp = CreateBitmap(24, 24, PixelFormat.Format32bppArgb);
        var g = CreateGraphics(bmp);
        try
        {
            // Antialiasing is set before any drawing so the curved edges blend into the
            // transparent background.
            SetSmoothingMode(g, SmoothingMode.AntiAlias);
            ClearGraphics(g, Color.Transparent);

            var back = CreateSolidBrush(Color.FromArgb(45, 82, 75));
            try
            {
                FillRoundedRect(g, back, 1f, 1f, 22f, 22f, 5f);
            }
            finally
            {
                if (back != null)
                {
                    DisposeObject(back);
                }
            }

            var acc = Color.FromArgb(232, 190, 90);
            var pen = CreatePen(acc, 2.2f);
            try
            {
                // A start angle of 180 with a sweep of 180 draws the top half of the 9-unit
                // circle, so its ends sit at y 8.5, above the body that starts at y 11.
                DrawArcShape(g, pen, 7.5f, 4f, 9f, 9f, 180f, 180f);
            }
            finally
            {
                if (pen != null)
                {
                    DisposeObject(pen);
                }
            }

            var sun = CreateSolidBrush(acc);
            try
            {
                FillRoundedRect(g, sun, 5.5f, 11f, 13f, 9f, 2f);
            }
            finally
            {
                if (sun != null)
                {
                    DisposeObject(sun);
                }
            }

            // The dot uses the background color so it reads as a hole in the body.
            var dot = CreateSolidBrush(Color.FromArgb(45, 82, 75));
            try
            {
                FillEllipseShape(g, dot, 11f, 14f, 2.4f, 2.4f);
            }
            finally
            {
                if (dot != null)
                {
                    DisposeObject(dot);
                }
            }
        }
        finally
        {
            if (g != null)
            {
                DisposeObject(g);
            }
        }

        return bmp;
    }
}
