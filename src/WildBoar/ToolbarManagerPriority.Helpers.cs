/*
 * Attaches a handler to Grasshopper's canvas-created event; each call subscribes again.
 */
using Grasshopper;

namespace WildBoar
{
    public partial class ToolbarManagerPriority
    {
        internal static void SubscribeCanvasCreated(Instances.CanvasCreatedEventHandler handler)
        {
            Instances.CanvasCreated += handler;
        }
    }
}
