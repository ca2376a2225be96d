/*
 * Wraps Grasshopper's WinForms colour swatch in a WPF control so its colour can be bound as a
 * dependency property. A change to Colour is pushed into the hosted swatch by the property
 * callback. When the swatch raises ColourPickerClosed, its colour is copied back into Colour, so a
 * change flows both ways.
 */
using Grasshopper.GUI;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace norneVik.Rhino.SnappingGecko.Settings
{
    /// <summary>
    /// Interaction logic for WPFGH_ColourSwatch.xaml
    /// </summary>
    public partial class WPFGH_ColourSwatch : UserControl
    {
        public GH_ColourSwatchDelayed ChildSwatch { get; private set; }

        /// <summary>
        /// Uses System.Drawing.Color to match the hosted swatch, and defaults to green.
        /// </summary>
        public static readonly DependencyProperty ColourProperty =
            DependencyProperty.Register("Colour",
            typeof(Color), typeof(WPFGH_ColourSwatch),
                new PropertyMetadata(Color.Green, new PropertyChangedCallback(DPChangedCallback)));

        public Color Colour
        {
            get
            {
                return (Color)GetValue(ColourProperty);
            }
            set
            {
                SetValue(ColourProperty, value);
            }
        }

        private static void DPChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WPFGH_ColourSwatch a = d as WPFGH_ColourSwatch;
            // The callback runs only when the value changes, and the write-back from the swatch
            // gives it the colour it already holds, so no loop results.
            if (a != null && e.Property == ColourProperty)
            {
                a.ChildSwatch.Colour = (Color)e.NewValue;
            }
        }

        public WPFGH_ColourSwatch()
        {
            InitializeComponent();
            // If the host's child is not a GH_ColourSwatchDelayed, ChildSwatch stays null and no
            // event is wired.
            ChildSwatch = wfh.Child as GH_ColourSwatchDelayed;
            if (ChildSwatch != null)
            {
                ChildSwatch.Colour = Colour;
                // Colour is copied back only when this event fires.
                ChildSwatch.ColourPickerClosed += ChildSwatch_ColourChanged;
            }
        }

        private void ChildSwatch_ColourChanged(object sender, GH_ColourSwatchEventArgs e)
        {
            Colour = ChildSwatch.Colour;
        }
    }
}
