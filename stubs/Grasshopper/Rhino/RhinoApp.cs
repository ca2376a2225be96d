// Stand-in for the host application (Rhino.RhinoApp): runs work on the editor's UI thread.
using System;
using System.Windows.Forms;

namespace Rhino
{
    public static partial class RhinoApp
    {
        /// <summary>The host's main window, as far as work is handed to its thread.</summary>
        public static MainWindow MainApplicationWindow { get; } = new MainWindow();

        /// <summary>The handle of the window the editor sits in.</summary>
        public static IntPtr MainWindowHandle() => Grasshopper.Instances.DocumentEditor?.Handle ?? IntPtr.Zero;

        public sealed class MainWindow
        {
            /// <summary>Runs the method on the UI thread, as a window's Invoke does; a null method throws.</summary>
            public object Invoke(Delegate method)
            {
                if (method == null) throw new ArgumentNullException(nameof(method));
                InvokeOnUiThread(method);
                return null;
            }
        }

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
