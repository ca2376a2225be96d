/*
 * Edits a System.Drawing Pen through three bindable properties (color, integer thickness and a
 * dashed flag) that the XAML view reaches through a self DataContext. Setting any of them rewrites
 * the Pen held in the Value dependency property, creating one if Value is null. Assigning a new
 * Pen to Value copies its settings back into the properties and raises PropertyChanged for each. A
 * guard flag stops the control's own writes from echoing back.
 */
#pragma warning disable CS1591

namespace norneVik.Rhino.SnappingGecko.Settings
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows;
    using System.Windows.Controls;

    using Application = System.Windows.Application;


    public partial class GuidePenControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(Pen), typeof(GuidePenControl), new PropertyMetadata(null, DPChangedCallback));

        /// <summary>
        /// True only while UpdatePen runs, so that when UpdatePen assigns a new Pen, the resulting
        /// change callback does not overwrite the fields.
        /// </summary>
        private bool _InternalChanges;
        private Color _PenColor;
        public Color PenColor { get => _PenColor;
          set {
            _PenColor = value;
            UpdatePen();
          }
        }

        private int _PenThickness;
        public int PenThickness {
          get => _PenThickness;
          set {
            _PenThickness = value;
            UpdatePen();
          }
        }

        private int _PenDashed;
        public int PenDashed {
          get => _PenDashed;
          set {
            _PenDashed = value;
            UpdatePen();
          }
        }

        public Pen Value { get => (Pen)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        public GuidePenControl()
        {
            InitializeComponent();
            // Lets the XAML bindings resolve PenColor, PenThickness and PenDashed on this
            // instance.
            DataContext = this;
        }

        private static void DPChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null Pen is ignored, so the properties keep their previous values.
            if (d is GuidePenControl control && e.Property == ValueProperty && e.NewValue is Pen pen)
            {
                control.UpdateControls(pen);
            }
        }

        private void UpdatePen()
        {
            _InternalChanges = true;
            if (Value != null)
            {
                // The existing Pen is changed in place, so Value keeps the same instance and the
                // change callback does not fire.
                Value.Color = _PenColor;
                Value.Width = _PenThickness;
            }
            else
            {
                Value = new Pen(_PenColor, _PenThickness);
            }
            // Only 1 selects Custom and every other value gives Solid, while UpdateControls maps
            // any non-Solid style back to 1.
            Value.DashStyle = _PenDashed == 1 ? DashStyle.Custom : DashStyle.Solid;
            _InternalChanges = false;
        }

        public void UpdateControls(Pen pen)
        {
            if (!_InternalChanges)
            {
                _PenColor = pen.Color;
                // A fractional width is truncated, so 2.7 becomes 2.
                _PenThickness = (int)pen.Width;
                _PenDashed = pen.DashStyle == DashStyle.Solid ? 0 : 1;
                OnPropertyChanged(nameof(PenColor));
                OnPropertyChanged(nameof(PenThickness));
                OnPropertyChanged(nameof(PenDashed));
            }
        }

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
#pragma warning restore CS1591
