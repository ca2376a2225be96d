/*
 * Wraps a Grasshopper GH_Slider, taken from the XAML host element, in a WPF user control and
 * exposes Value, Maximum, Minimum and InfinityEnd as dependency properties. Property changes reach
 * the child slider through DPChangedCallback, and slider moves come back into Value through
 * Slider_ValueChanged. The _InternalChanges flag stops Value written from a slider event from
 * being pushed back into the slider. With InfinityEnd set, a grip at Maximum shows "∞", and a
 * finished drag stores positive infinity.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;

namespace norneVik.Rhino.SnappingGecko.Settings
{
	public partial class WPFGH_Slider : UserControl
	{
		/// <summary>
		/// True only while Slider_ValueChanged is writing Value, so that UpdateSliderValue ignores
		/// the resulting callback.
		/// </summary>
		private bool _InternalChanges;

		public GH_Slider ChildSlider { get; private set; }

		public float Value
		{
			get
			{
				return (float)GetValue(ValueProperty);
			}
			set
			{
				SetValue(ValueProperty, value);
			}
		}

		public decimal Maximum
		{
			get
			{
				return (decimal)GetValue(MaximumProperty);
			}
			set
			{
				SetValue(MaximumProperty, value);
			}
		}

		public decimal Minimum
		{
			get
			{
				return (decimal)GetValue(MinimumProperty);
			}
			set
			{
				SetValue(MinimumProperty, value);
			}
		}

		public bool InfinityEnd
		{
			get
			{
				return (bool)GetValue(InfinityEndProperty);
			}
			set
			{
				SetValue(InfinityEndProperty, value);
			}
		}

		public WPFGH_Slider()
		{
			this.InitializeComponent();
			// If the host's child is not a GH_Slider, construction ends here, so the slider gets
			// no styling and no ValueChanged handler.
			ChildSlider = WindowsHost.Child as GH_Slider;
			if (ChildSlider == null)
			{
				return;
			}
			ChildSlider.DrawControlBorder = true;
			ChildSlider.ControlEdgeColour = System.Drawing.SystemColors.ControlText;
			ChildSlider.DrawControlShadows = true;
			ChildSlider.ControlShadowColour = Color.FromArgb(30, 0, 0, 0);
			// Integer accuracy with no decimals keeps values whole. "N" is the mask the value
			// handler restores after showing "∞".
			ChildSlider.Type = GH_SliderAccuracy.Integer;
			ChildSlider.DecimalPlaces = 0;
			ChildSlider.FormatMask = "N";
			ChildSlider.RailDisplay = GH_SliderRailDisplay.Filled;
			ChildSlider.TickDisplay = GH_SliderTickDisplay.Simple;
			ChildSlider.GripDisplay = GH_SliderGripDisplay.Numeric;
			ChildSlider.GripTopColour = System.Drawing.SystemColors.Window;
			ChildSlider.GripBottomColour = System.Drawing.SystemColors.Window;
			ChildSlider.GripEdgeColour = System.Drawing.SystemColors.ControlText;
			ChildSlider.ValueChanged += new GH_Slider.ValueChangedEventHandler(Slider_ValueChanged);
		}

		private static void DPChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WPFGH_Slider wPFGH_Slider = d as WPFGH_Slider;
			if (wPFGH_Slider != null)
			{
				// InfinityEnd changes also arrive here but match no branch, so they only show at
				// the next slider move.
				if (e.Property == ValueProperty)
				{
					wPFGH_Slider.UpdateSliderValue((float)e.NewValue);
					return;
				}
				if (e.Property == MaximumProperty)
				{
					wPFGH_Slider.ChildSlider.Maximum = (decimal)e.NewValue;
					return;
				}
				if (e.Property == MinimumProperty)
				{
					wPFGH_Slider.ChildSlider.Minimum = (decimal)e.NewValue;
				}
			}
		}

		public void UpdateSliderValue(float value)
		{
			if (!_InternalChanges)
			{
				// Both positive and negative infinity put the grip at Maximum.
				if (float.IsInfinity(value))
				{
					ChildSlider.Value = ChildSlider.Maximum;
					return;
				}
				ChildSlider.Value = (decimal)value;
			}
		}

		private void Slider_ValueChanged(object sender, GH_SliderEventArgs e)
		{
			GH_Slider gH_Slider = sender as GH_Slider;
			if (gH_Slider != null)
			{
				_InternalChanges = true;
				// Intermediate events during a drag only switch the mask. The final event at
				// Maximum with InfinityEnd then overwrites Value. For example, with Maximum 10,
				// releasing at 10 stores infinity, which UpdateSliderValue skips because the flag
				// is still set.
				if (e.Intermediate)
				{
					Value = (float)e.Value;
					if (ChildSlider.Value == ChildSlider.Maximum && InfinityEnd)
					{
						gH_Slider.FormatMask = "∞";
					}
					else
					{
						gH_Slider.FormatMask = "N";
					}
				}
				else
				{
					Value = (float)e.Value;
					if (ChildSlider.Value == ChildSlider.Maximum && InfinityEnd)
					{
						Value = float.PositiveInfinity;
						gH_Slider.FormatMask = "∞";
					}
					else
					{
						gH_Slider.FormatMask = "N";
					}
				}
				_InternalChanges = false;
			}
		}

		static WPFGH_Slider()
		{
			// Defaults are Value 0, Maximum 1, Minimum 0 and InfinityEnd false, and all four share
			// one change callback.
			WPFGH_Slider.ValueProperty = DependencyProperty.Register("Value", typeof(float), typeof(WPFGH_Slider), new PropertyMetadata(0f, new PropertyChangedCallback(WPFGH_Slider.DPChangedCallback)));
			WPFGH_Slider.MaximumProperty = DependencyProperty.Register("Maximum", typeof(decimal), typeof(WPFGH_Slider), new PropertyMetadata(decimal.One, new PropertyChangedCallback(WPFGH_Slider.DPChangedCallback)));
			WPFGH_Slider.MinimumProperty = DependencyProperty.Register("Minimum", typeof(decimal), typeof(WPFGH_Slider), new PropertyMetadata(decimal.Zero, new PropertyChangedCallback(WPFGH_Slider.DPChangedCallback)));
			WPFGH_Slider.InfinityEndProperty = DependencyProperty.Register("InfinityEnd", typeof(bool), typeof(WPFGH_Slider), new PropertyMetadata(false, new PropertyChangedCallback(WPFGH_Slider.DPChangedCallback)));
		}

		public static readonly DependencyProperty ValueProperty;

		public static readonly DependencyProperty MaximumProperty;

		public static readonly DependencyProperty MinimumProperty;

		public static readonly DependencyProperty InfinityEndProperty;
	}
}
