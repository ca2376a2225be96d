using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;

/// <summary>Drives the stand-in canvas as a user would: keys held, mouse events, paint passes read back.</summary>
internal static class Canvas
{
    private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>Holds or lets go of Ctrl in Mono's keyboard state, which Control.ModifierKeys reads.</summary>
    public static void Ctrl(bool down)
    {
        Assembly forms = typeof(Form).Assembly;
        object keyboard = forms.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        var table = (byte[])keyboard.GetType().GetField("key_state_table", Hidden).GetValue(keyboard);
        table[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
    }

    public static void Mouse(Control c, string what, MouseButtons button, int x, int y) =>
        typeof(Control).GetMethod("OnMouse" + what, Hidden).Invoke(c, new object[] { new MouseEventArgs(button, 1, x, y, 0) });

    public static void Key(Control c, Keys key) => typeof(Control).GetMethod("OnKeyDown", Hidden).Invoke(c, new object[] { new KeyEventArgs(key) });

    /// <summary>The context menu that is open now.</summary>
    public static ContextMenuStrip OpenMenu() =>
        ((IList)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
            .Cast<WeakReference>().Select(w => w.Target).OfType<ContextMenuStrip>().LastOrDefault(m => m.Visible);

    /// <summary>Paints the canvas into a picture and counts the pixels of one colour.</summary>
    public static int Pixels(GH_Canvas canvas, Color colour)
    {
        using (var picture = new Bitmap(400, 300))
        {
            using (Graphics g = Graphics.FromImage(picture))
                typeof(Control).GetMethod("OnPaint", Hidden).Invoke(canvas, new object[] { new PaintEventArgs(g, new Rectangle(0, 0, 400, 300)) });
            int n = 0;
            for (int x = 0; x < picture.Width; x++)
                for (int y = 0; y < picture.Height; y++)
                    if (picture.GetPixel(x, y).ToArgb() == colour.ToArgb()) n++;
            return n;
        }
    }

    /// <summary>Closes every open form of the type while the action runs; tells whether one opened.</summary>
    public static bool Closing<T>(Action action) where T : Form
    {
        bool seen = false;
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) => { foreach (T f in Application.OpenForms.OfType<T>().ToList()) { seen = true; f.Close(); } };
        timer.Start();
        try { action(); } finally { timer.Stop(); }
        return seen;
    }

    /// <summary>Answers every message box that opens while the action runs by pressing the named button.</summary>
    public static void Answer(string button, Action action)
    {
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().FullName.Contains("MessageBox")).ToList())
                All(box).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        };
        timer.Start();
        try { action(); } finally { timer.Stop(); }
    }

    /// <summary>Every control inside the root, at any depth.</summary>
    public static System.Collections.Generic.IEnumerable<Control> All(Control root) =>
        root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>Lets queued timers and posted calls run for a while.</summary>
    public static void Pump(int ms)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < ms) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
    }
}
