/*
 * Tells whether a canvas is already disposed or is being disposed.
 */
using Grasshopper.GUI.Canvas;

namespace WildBoar
{
    public static partial class CanvasBookmarks
    {
        private static bool IsCanvasDisposed(GH_Canvas canvas) => canvas.IsDisposed || canvas.Disposing;
    }
}
