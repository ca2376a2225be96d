using grasshopperextension.Properties;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using System;
using System.Windows.Forms;
using WildBoar;

namespace AlneVia {
	public static class WireThickening {
		// Wire width factor: ×1 = Grasshopper's normal wire thickness, ×10 = 10x thicker (very broad).
		public const float   MinFactor = 1f;
		public const float   MaxFactor = 10f;
		public const float DefaultFactor = 3f;

		private const string FactorKey = "AlneVia:WireThickenFactor";

		static bool _enabled;
		public static bool Enabled => _enabled;

		public static void SetEnabled(bool enabled) {
			_enabled = enabled;
			try {
				GH_Canvas canvas = Instances.ActiveCanvas;
				if (canvas == null) return;
				canvas.Refresh();
			} catch { }
		}

		// Current setting, defaulting to ×3.
		public static float Factor {
			get {
				try {
					// The setting is read back as a clamped value, so an out-of-range stored
					// number such as 25 is reported as 10.
					float f = Clamp((float)Instances.Settings.GetValue(FactorKey, DefaultFactor));
					return f;
				}
				catch { return DefaultFactor; }
			}
		}

		// Edits the wire-width factor (×1–×10). Applied live on Enter / focus-out / form close.
		public static Control CreateFactorBox() {
			var box = new TextBox();
			box.Text      = Factor.ToString("0.0");
			box.Font      = new System.Drawing.Font("Microsoft Sans Serif", 9f);
			box.TextAlign = HorizontalAlignment.Center;

			// Hovering the box explains the control: thickens every wire by the factor / ×1–×MaxFactor.
			var tip = new ToolTip();
			tip.SetToolTip(box, Resources.WireThickenTip1 + MinFactor.ToString("0") + Resources.WireThickenTip2 + MaxFactor.ToString("0") + Resources.WireThickenTip3);

			Action apply = () => {
				try {
					float f;
					// Unparseable text is replaced by the stored factor rather than left in the
					// box.
					if (!float.TryParse(box.Text.Trim(), out f)) {
						box.Text = Factor.ToString("0.0");
						return;
					}
					f = Clamp(f);
					// Compares against the stored value before it is overwritten; typing 3 when
					// 3.0 is stored still rewrites the box text but skips the refresh.
					bool unchanged = Math.Abs(f - Factor) < 0.001f;
					Instances.Settings.SetValue(FactorKey, (double)f);
					box.Text = f.ToString("0.0");
					if (unchanged) return;
					// The first real change also switches the feature on and persists that state.
					if (!Enabled) {
						SetEnabled(true);
						MiniFeatureStateStore.Save("선 레이어에 있을 시", true);
					} else {
						Control canvas = Instances.ActiveCanvas;
						if (canvas != null) canvas.Refresh();
					}
				}
				catch { }
			};

			box.KeyDown += (s, e) => {
				if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; apply(); }
			};
			box.Leave += (s, e) => apply();

			// Also apply when the whole dialog closes, even if the box still holds focus.
			FormClosedEventHandler closedHandler = null;
			// FindForm only succeeds once the box sits in a form, so the close hook waits for the
			// handle; the shared handler keeps a recreated handle from reusing a new delegate.
			box.HandleCreated += (s, e) => {
				try {
					Form form = box.FindForm();
					if (form != null) {
						if (closedHandler == null) closedHandler = (s2, e2) => apply();
						form.FormClosed += closedHandler;
					}
				}
				catch { }
			};

			return box;
		}

		static float Clamp(float f) => f < MinFactor ? MinFactor : (f > MaxFactor ? MaxFactor : f);
	}
}
