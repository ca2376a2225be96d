// Stand-in for the host's small editor controls that settings pages host: the slider, the
// double-buffered panel, the colour picker's event types, and the settings page contract.
// Plain WinForms controls that keep their values; not the host's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;

namespace Grasshopper.GUI.Base
{
    public enum GH_SliderAccuracy { Float, Integer, Even, Odd }
    public enum GH_SliderRailDisplay { Simple, Filled }
    public enum GH_SliderTickDisplay { None, Simple }
    public enum GH_SliderGripDisplay { Shape, Numeric }

    public class GH_SliderEventArgs : EventArgs
    {
        public GH_SliderEventArgs(decimal value, bool intermediate) { Value = value; Intermediate = intermediate; }
        public decimal Value { get; }
        public bool Intermediate { get; }
    }

    public class GH_ColourPickerEventArgs : EventArgs
    {
        public GH_ColourPickerEventArgs(Color colour) { Colour = colour; }
        public Color Colour { get; }
    }
}

namespace Grasshopper.GUI
{
    /// <summary>A value between a minimum and a maximum; setting it clamps and tells the listeners.</summary>
    public class GH_Slider : Control
    {
        private decimal _value, _minimum, _maximum = 1m;

        public delegate void ValueChangedEventHandler(object sender, GH_SliderEventArgs e);
        public event ValueChangedEventHandler ValueChanged;

        public bool DrawControlBorder { get; set; }
        public Color ControlEdgeColour { get; set; }
        public bool DrawControlShadows { get; set; }
        public Color ControlShadowColour { get; set; }
        public GH_SliderAccuracy Type { get; set; }
        public int DecimalPlaces { get; set; }
        public string FormatMask { get; set; }
        public GH_SliderRailDisplay RailDisplay { get; set; }
        public GH_SliderTickDisplay TickDisplay { get; set; }
        public GH_SliderGripDisplay GripDisplay { get; set; }
        public Color GripTopColour { get; set; }
        public Color GripBottomColour { get; set; }
        public Color GripEdgeColour { get; set; }

        public decimal Minimum { get => _minimum; set { _minimum = value; Value = _value; } }
        public decimal Maximum { get => _maximum; set { _maximum = value; Value = _value; } }

        public decimal Value
        {
            get => _value;
            set
            {
                decimal clamped = Math.Min(Math.Max(value, _minimum), _maximum);
                if (clamped == _value) return;
                _value = clamped;
                Invalidate();
                ValueChanged?.Invoke(this, new GH_SliderEventArgs(clamped, false));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(_value.ToString(FormatMask ?? "N"), Font, SystemBrushes.ControlText, 2, 2);
        }
    }

    /// <summary>A panel painted through a back buffer.</summary>
    public class GH_DoubleBufferedPanel : Panel
    {
        public GH_DoubleBufferedPanel() { DoubleBuffered = true; }
    }

    /// <summary>Holds a colour; setting another one tells the listeners.</summary>
    public class GH_ColourPicker : Control
    {
        private Color _colour;

        public event EventHandler<GH_ColourPickerEventArgs> ColourChanged;

        public Color Colour
        {
            get => _colour;
            set
            {
                if (value == _colour) return;
                _colour = value;
                BackColor = Color.FromArgb(255, value);
                ColourChanged?.Invoke(this, new GH_ColourPickerEventArgs(value));
            }
        }
    }

    public class GH_ColourSwatchEventArgs : EventArgs
    {
        public GH_ColourSwatchEventArgs(Color colour) { Colour = colour; }
        public Color Colour { get; }
    }

    /// <summary>A page of the host's preferences window.</summary>
    public interface IGH_SettingFrontend
    {
        string Category { get; }
        string Name { get; }
        IEnumerable<string> Keywords { get; }
        Control SettingsUI();
    }
}

namespace Grasshopper.GUI
{
    /// <summary>What the shortcut editor gathers: each plug-in appends the menu items it offers for keys.</summary>
    public class GH_MenuShortcutEventArgs : EventArgs
    {
        public List<ToolStripMenuItem> Items { get; } = new List<ToolStripMenuItem>();
        public void AppendItem(ToolStripMenuItem item) => Items.Add(item);
    }

    public partial class GH_DocumentEditor
    {
        public delegate void AggregateShortcutMenuItemsEventHandler(object sender, GH_MenuShortcutEventArgs e);
        public static event AggregateShortcutMenuItemsEventHandler AggregateShortcutMenuItems;

        /// <summary>The menu items offered for shortcut keys, gathered as the shortcut editor opens.</summary>
        public static List<ToolStripMenuItem> ShortcutMenuItems()
        {
            var e = new GH_MenuShortcutEventArgs();
            AggregateShortcutMenuItems?.Invoke(null, e);
            return e.Items;
        }
    }
}

namespace Grasshopper.GUI
{
    public static partial class GH_GraphicsUtil
    {
        /// <summary>Fills the box with the colour and outlines it.</summary>
        public static void RenderColourIcon(Graphics g, Rectangle box, Color colour)
        {
            using (var brush = new SolidBrush(colour)) g.FillRectangle(brush, box);
            g.DrawRectangle(Pens.Black, box.X, box.Y, box.Width - 1, box.Height - 1);
        }
    }
}

namespace Grasshopper.Kernel
{
    public abstract partial class GH_DocumentObject
    {
        public delegate void ColourEventHandler(GH_ColourPicker sender, GH_ColourPickerEventArgs e);

        /// <summary>Appends a colour picker to the menu; each colour picked is handed to the handler.</summary>
        public static GH_ColourPicker Menu_AppendColourPicker(ToolStrip menu, Color colour, ColourEventHandler handler)
        {
            var picker = new GH_ColourPicker { Colour = colour, Size = new Size(120, 24) };
            if (handler != null) picker.ColourChanged += (s, e) => handler(picker, e);
            menu.Items.Add(new ToolStripControlHost(picker));
            return picker;
        }
    }
}

namespace RhinoWindows.Controls
{
    /// <summary>A WinForms control that shows a WPF element.</summary>
    public class WpfElementHost : System.Windows.Forms.Integration.ElementHost
    {
        public WpfElementHost(System.Windows.UIElement element, object owner)
        {
            Child = element;
            Dock = DockStyle.Fill;
        }
    }
}
