/*
 * Holds the snapping options as one shared, observable object and keeps them in Grasshopper's
 * persistent settings store. The Instance accessor creates the object on first use, and the
 * constructor loads every value from the store, falling back to built-in defaults when a key is
 * absent. Each property setter stores the new value, raises PropertyChanged for that property and
 * then rewrites all seventeen stored keys through SaveSettings. Each snap mode (edges, centers,
 * wires) has an on/off flag, an integer distance and a Pen. A Pen is stored as three keys: color,
 * width and whether it is dashed. ResetSettings deletes those keys so that reloading falls back to
 * the defaults.
 */
using Grasshopper.Kernel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace norneVik.Rhino.SnappingGecko.Settings
{
    public class SnapSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until Instance is first read. The constructor is public, so objects made with
        /// new are separate from this one but read and write the same stored keys.
        /// </summary>
        private static SnapSettings _Instance = null;
        public static SnapSettings Instance
        {
            get
            {
                // The first read runs the constructor and therefore LoadSettings, which reads from
                // Grasshopper.Instances.Settings.
                if (_Instance == null)
                {
                    _Instance = new SnapSettings();
                }
                return _Instance;
            }
        }

        public bool GlobalToggle
        {
            get => _GlobalToggle;
            // Every assignment notifies and saves, even when the value is unchanged. Listeners run
            // before the write, and the save rewrites all keys, not just this one.
            set
            {
                _GlobalToggle = value;
                OnPropertyChanged(nameof(GlobalToggle));
                SaveSettings();
            }
        }
        private bool _GlobalToggle;


        /// <summary>
        /// No range check is applied here; LoadSettings supplies 600 when nothing is stored.
        /// </summary>
        public double SnapRadius
        {
            get => _SnapRadius;
            set
            {
                _SnapRadius = value;
                OnPropertyChanged(nameof(SnapRadius));
                SaveSettings();
            }
        }
        private double _SnapRadius;


        public bool SnapToEdges
        {
            get => _SnapToEdges;
            set
            {
                _SnapToEdges = value;
                OnPropertyChanged(nameof(SnapToEdges));
                SaveSettings();
            }
        }
        private bool _SnapToEdges;
        /// <summary>
        /// Defaults to 10 when no stored value exists; the centers and wires counterparts default
        /// to 5 and 15.
        /// </summary>
        public int SnapToEdges_Distance
        {
            get => _SnapToEdges_Distance;
            set
            {
                _SnapToEdges_Distance = value;
                OnPropertyChanged(nameof(SnapToEdges_Distance));
                SaveSettings();
            }
        }
        private int _SnapToEdges_Distance;
        /// <summary>
        /// Only assigning a different Pen object raises PropertyChanged and saves. Changing Color,
        /// Width or DashStyle on the returned Pen goes unnoticed and is not stored until some
        /// setter or SaveSettings runs.
        /// </summary>
        public Pen SnapToEdges_Pen
        {
            get => _SnapToEdges_Pen;
            set
            {
                _SnapToEdges_Pen = value;
                OnPropertyChanged(nameof(SnapToEdges_Pen));
                SaveSettings();
            }
        }
        private Pen _SnapToEdges_Pen;


        public bool SnapToCenters
        {
            get => _SnapToCenters;
            set
            {
                _SnapToCenters = value;
                OnPropertyChanged(nameof(SnapToCenters));
                SaveSettings();
            }
        }
        private bool _SnapToCenters;
        public int SnapToCenters_Distance
        {
            get => _SnapToCenters_Distance;
            set
            {
                _SnapToCenters_Distance = value;
                OnPropertyChanged(nameof(SnapToCenters_Distance));
                SaveSettings();
            }
        }
        private int _SnapToCenters_Distance;
        public Pen SnapToCenters_Pen
        {
            get => _SnapToCenters_Pen;
            set
            {
                _SnapToCenters_Pen = value;
                OnPropertyChanged(nameof(SnapToCenters_Pen));
                SaveSettings();
            }
        }
        private Pen _SnapToCenters_Pen;


        public bool SnapToWires
        {
            get => _SnapToWires;
            set
            {
                _SnapToWires = value;
                OnPropertyChanged(nameof(SnapToWires));
                SaveSettings();
            }
        }
        private bool _SnapToWires;
        public int SnapToWires_Distance
        {
            get => _SnapToWires_Distance;
            set
            {
                _SnapToWires_Distance = value;
                OnPropertyChanged(nameof(SnapToWires_Distance));
                SaveSettings();
            }
        }
        private int _SnapToWires_Distance;
        public Pen SnapToWires_Pen
        {
            get => _SnapToWires_Pen;
            set
            {
                _SnapToWires_Pen = value;
                OnPropertyChanged(nameof(SnapToWires_Pen));
                SaveSettings();
            }
        }
        private Pen _SnapToWires_Pen;

        /// <summary>
        /// Raised once per assignment by the setters, and once for each of the eleven properties
        /// whenever LoadSettings runs, including during construction and ResetSettings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructor

        public SnapSettings()
        {
            LoadSettings();
        }

        #endregion



        #region Settings I/O

        /// <summary>
        /// Writes the backing fields directly instead of going through the setters, so loading does
        /// not trigger a save per value. Listeners are told once at the end through NotifyAll. Each
        /// GetValue returns the stored value, or the given default when the key is absent.
        /// </summary>
        public void LoadSettings()
        {
            _GlobalToggle = Grasshopper.Instances.Settings.GetValue(nameof(GlobalToggle), true);

            _SnapRadius = Grasshopper.Instances.Settings.GetValue(nameof(SnapRadius), 600d);

            _SnapToEdges = Grasshopper.Instances.Settings.GetValue(nameof(SnapToEdges), true);
            _SnapToEdges_Distance = Grasshopper.Instances.Settings.GetValue(nameof(SnapToEdges_Distance), 10);

            // The pen keys are literal strings that must match the interpolated keys in
            // SaveSettings and the literals in ResetSettings. Renaming a property changes only the
            // nameof-based keys, so all three places must change together.
            _SnapToEdges_Pen = new Pen(Grasshopper.Instances.Settings.GetValue("SnapToEdges_Pen.Color", Color.Red), Grasshopper.Instances.Settings.GetValue("SnapToEdges_Pen.Width", 1));
            // Every pen gets the same 10-on, 10-off dash pattern, and the stored boolean only
            // chooses Custom (use this pattern) or Solid. Edges default to solid, while centers
            // and wires default to dashed.
            _SnapToEdges_Pen.DashPattern = new float[] { 10, 10 };
            _SnapToEdges_Pen.DashStyle = (Grasshopper.Instances.Settings.GetValue("SnapToEdges_Pen.Pattern", false)) ? DashStyle.Custom : DashStyle.Solid;

            _SnapToCenters = Grasshopper.Instances.Settings.GetValue(nameof(SnapToCenters), true);
            _SnapToCenters_Distance = Grasshopper.Instances.Settings.GetValue(nameof(SnapToCenters_Distance), 5);

            _SnapToCenters_Pen = new Pen(Grasshopper.Instances.Settings.GetValue("SnapToCenters_Pen.Color", Color.Fuchsia), Grasshopper.Instances.Settings.GetValue("SnapToCenters_Pen.Width", 1));
            _SnapToCenters_Pen.DashPattern = new float[] { 10, 10 };
            _SnapToCenters_Pen.DashStyle = (Grasshopper.Instances.Settings.GetValue("SnapToCenters_Pen.Pattern", true)) ? DashStyle.Custom : DashStyle.Solid;

            _SnapToWires = Grasshopper.Instances.Settings.GetValue(nameof(SnapToWires), true);
            _SnapToWires_Distance = Grasshopper.Instances.Settings.GetValue(nameof(SnapToWires_Distance), 15);

            _SnapToWires_Pen = new Pen(Grasshopper.Instances.Settings.GetValue("SnapToWires_Pen.Color", Color.Green), Grasshopper.Instances.Settings.GetValue("SnapToWires_Pen.Width", 1));
            _SnapToWires_Pen.DashPattern = new float[] { 10, 10 };
            _SnapToWires_Pen.DashStyle = (Grasshopper.Instances.Settings.GetValue("SnapToWires_Pen.Pattern", true)) ? DashStyle.Custom : DashStyle.Solid;

            NotifyAll();
        }
        /// <summary>
        /// Deleting the keys makes the following LoadSettings fall back to every default. It also
        /// builds new Pen objects, so references held to the old pens no longer match the
        /// properties. SaveSettings then writes those defaults back into the store.
        /// </summary>
        public void ResetSettings()
        {
            Grasshopper.Instances.Settings.DeleteValue(nameof(GlobalToggle));
            Grasshopper.Instances.Settings.DeleteValue(nameof(SnapRadius));
            Grasshopper.Instances.Settings.DeleteValue(nameof(SnapToEdges));
            Grasshopper.Instances.Settings.DeleteValue(nameof(SnapToEdges_Distance));
            Grasshopper.Instances.Settings.DeleteValue("SnapToEdges_Pen.Color");
            Grasshopper.Instances.Settings.DeleteValue("SnapToEdges_Pen.Width");
            Grasshopper.Instances.Settings.DeleteValue("SnapToEdges_Pen.Pattern");
            Grasshopper.Instances.Settings.DeleteValue(nameof(SnapToCenters));
            Grasshopper.Instances.Settings.DeleteValue(nameof(SnapToCenters_Distance));
            Grasshopper.Instances.Settings.DeleteValue("SnapToCenters_Pen.Color");
            Grasshopper.Instances.Settings.DeleteValue("SnapToCenters_Pen.Width");
            Grasshopper.Instances.Settings.DeleteValue("SnapToCenters_Pen.Pattern");
            Grasshopper.Instances.Settings.DeleteValue(nameof(SnapToWires));
            Grasshopper.Instances.Settings.DeleteValue(nameof(SnapToWires_Distance));
            Grasshopper.Instances.Settings.DeleteValue("SnapToWires_Pen.Color");
            Grasshopper.Instances.Settings.DeleteValue("SnapToWires_Pen.Width");
            Grasshopper.Instances.Settings.DeleteValue("SnapToWires_Pen.Pattern");
            LoadSettings();
            SaveSettings();
        }

        /// <summary>
        /// Called only after all fields are assigned, so each handler sees the complete new state
        /// whichever property it is told about.
        /// </summary>
        private void NotifyAll()
        {
            OnPropertyChanged(nameof(GlobalToggle));

            OnPropertyChanged(nameof(SnapRadius));

            OnPropertyChanged(nameof(SnapToCenters));
            OnPropertyChanged(nameof(SnapToCenters_Distance));
            OnPropertyChanged(nameof(SnapToCenters_Pen));

            OnPropertyChanged(nameof(SnapToEdges));
            OnPropertyChanged(nameof(SnapToEdges_Distance));
            OnPropertyChanged(nameof(SnapToEdges_Pen));

            OnPropertyChanged(nameof(SnapToWires));
            OnPropertyChanged(nameof(SnapToWires_Distance));
            OnPropertyChanged(nameof(SnapToWires_Pen));
        }

        /// <summary>
        /// Reads through the properties, so all three pens must be non-null or the member access
        /// throws. Pattern is saved as true for any style other than Solid. A pen set to
        /// DashStyle.Dot, for example, comes back after reloading as Custom with the 10, 10
        /// pattern.
        /// </summary>
        public void SaveSettings()
        {
            Grasshopper.Instances.Settings.SetValue(nameof(GlobalToggle), GlobalToggle);

            Grasshopper.Instances.Settings.SetValue(nameof(SnapRadius), SnapRadius);

            Grasshopper.Instances.Settings.SetValue(nameof(SnapToCenters), SnapToCenters);
            Grasshopper.Instances.Settings.SetValue(nameof(SnapToCenters_Distance), SnapToCenters_Distance);
            Grasshopper.Instances.Settings.SetValue($"{nameof(SnapToCenters_Pen)}.Color", SnapToCenters_Pen.Color);
            Grasshopper.Instances.Settings.SetValue($"{nameof(SnapToCenters_Pen)}.Width", SnapToCenters_Pen.Width);
            Grasshopper.Instances.Settings.SetValue($"{nameof(SnapToCenters_Pen)}.Pattern", SnapToCenters_Pen.DashStyle != DashStyle.Solid);

            Grasshopper.Instances.Settings.SetValue(nameof(SnapToEdges), SnapToEdges);
            Grasshopper.Instances.Settings.SetValue(nameof(SnapToEdges_Distance), SnapToEdges_Distance);
            Grasshopper.Instances.Settings.SetValue($"{nameof(SnapToEdges_Pen)}.Color", SnapToEdges_Pen.Color);
            Grasshopper.Instances.Settings.SetValue($"{nameof(SnapToEdges_Pen)}.Width", SnapToEdges_Pen.Width);
            Grasshopper.Instances.Settings.SetValue($"{nameof(SnapToEdges_Pen)}.Pattern", SnapToEdges_Pen.DashStyle != DashStyle.Solid);

            Grasshopper.Instances.Settings.SetValue(nameof(SnapToWires), SnapToWires);
            Grasshopper.Instances.Settings.SetValue(nameof(SnapToWires_Distance), SnapToWires_Distance);
            Grasshopper.Instances.Settings.SetValue($"{nameof(SnapToWires_Pen)}.Color", SnapToWires_Pen.Color);
            Grasshopper.Instances.Settings.SetValue($"{nameof(SnapToWires_Pen)}.Width", SnapToWires_Pen.Width);
            Grasshopper.Instances.Settings.SetValue($"{nameof(SnapToWires_Pen)}.Pattern", SnapToWires_Pen.DashStyle != DashStyle.Solid);
        }
        #endregion

        /// <summary>
        /// The null-conditional call makes raising with no subscribers a no-op. Handlers run
        /// synchronously inside the caller, so a setter returns only after they finish.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
