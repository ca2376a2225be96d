// Stand-in for the host application (Rhino.RhinoApp): runs work on the editor's UI thread.
using System;
using System.Windows.Forms;

namespace Rhino
{
    public static partial class RhinoApp
    {
        /// <summary>Runs the method on the editor window's thread, or at once when no window is open.</summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args)
        {
            Form editor = Grasshopper.Instances.DocumentEditor;
            if (editor != null && editor.IsHandleCreated && !editor.IsDisposed && editor.InvokeRequired)
                editor.BeginInvoke(method, args);
            else
                method.DynamicInvoke(args);
        }
    }
}
