using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace WildBoar
{
    /// <summary>Runs the canvas shortcut bound to a key pressed on the canvas.</summary>
    public static class CanvasShortcutHook
    {
        private static bool _enabled;
        private static readonly HashSet<GH_Canvas> _hooked = new HashSet<GH_Canvas>();

        /// <summary>Set while a key box of the shortcuts tab waits for a key, so that key binds and does not run.</summary>
        public static bool IsKeyCaptureActive { get; set; }

        public static void Enable()
        {
            if (_enabled) return;
            _enabled = true;
            Hook(Instances.ActiveCanvas);
            Instances.CanvasCreated += Hook;
        }

        private static void Hook(GH_Canvas canvas)
        {
            if (canvas == null || !_hooked.Add(canvas)) return;
            canvas.KeyDown += OnKeyDown;
            canvas.Disposed += (s, e) => _hooked.Remove(canvas);
        }

        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (IsKeyCaptureActive || !(sender is GH_Canvas canvas) || canvas.HasControlWithFocus) return;
            CanvasShortcutEntry entry = CanvasShortcutRegistry.Find(e.KeyCode);
            if (entry == null || entry.Execute == null) return;
            GH_Document doc = canvas.Document;
            if (entry.RequiresGhForeground && !(canvas.FindForm()?.ContainsFocus ?? false)) return;
            List<IGH_DocumentObject> selected = doc?.SelectedObjects() ?? new List<IGH_DocumentObject>();
            if (entry.NeedsSelection && selected.Count == 0) return;
            try { entry.Execute(doc, selected); }
            catch (System.UnauthorizedAccessException) { } // the login was refused: the action ends there
            e.Handled = true;
            e.SuppressKeyPress = true;
            canvas.Refresh();
        }
    }
}
