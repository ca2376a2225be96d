// Stand-in for more of the host's editor (Grasshopper.GUI): the ribbon's tabs built from the
// component server's categories, canvas widgets, placing new objects, the dump interaction,
// cursors, fonts and skin colours, the document's selection, and value conversions used to
// guess an object from typed text. Not the host's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.GUI.Widgets;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Ribbon
{
    /// <summary>One subcategory's buttons on a ribbon tab.</summary>
    public class GH_RibbonPanel
    {
        public GH_RibbonPanel(string name, List<IGH_ObjectProxy> items) { Name = name; Items = items; }

        public string Name { get; }
        public List<IGH_ObjectProxy> Items { get; }
    }

    /// <summary>One category of the ribbon.</summary>
    public class GH_RibbonTab
    {
        public GH_RibbonTab(string nameFull) { NameFull = nameFull; }

        public string NameFull { get; }
        public Bitmap Icon { get; set; }
        public List<GH_RibbonPanel> Panels { get; } = new List<GH_RibbonPanel>();
        public bool Visible { get; set; } = true;
    }

    public partial class GH_Ribbon
    {
        public List<GH_RibbonTab> Tabs { get; } = new List<GH_RibbonTab>();

        /// <summary>One tab per category of the loaded component types, one panel per subcategory.</summary>
        public void PopulateRibbon()
        {
            Tabs.Clear();
            foreach (var category in Instances.ComponentServer.ObjectProxies.Where(p => p.Exposure != GH_Exposure.hidden)
                .GroupBy(p => p.Desc.Category ?? "").OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                var tab = new GH_RibbonTab(category.Key) { Icon = Instances.ComponentServer.GetCategoryIcon(category.Key) };
                foreach (var sub in category.GroupBy(p => p.Desc.SubCategory ?? "").OrderBy(g => g.Key, StringComparer.Ordinal))
                    tab.Panels.Add(new GH_RibbonPanel(sub.Key, sub.ToList()));
                Tabs.Add(tab);
            }
            Invalidate();
        }

        /// <summary>Draws the visible tabs' names across the top.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float x = 4;
            foreach (GH_RibbonTab tab in Tabs.Where(t => t.Visible))
            {
                e.Graphics.DrawString(tab.NameFull, Font, Brushes.Black, x, 4);
                x += e.Graphics.MeasureString(tab.NameFull, Font).Width + 12;
            }
        }
    }
}

namespace Grasshopper.GUI.Widgets
{
    /// <summary>Something drawn over the canvas in screen space, such as the navigation map.</summary>
    public interface IGH_Widget
    {
        string Name { get; }
        bool Visible { get; set; }
        Bitmap Icon_24x24 { get; }
        bool Contains(Point controlPoint, PointF canvasPoint);
    }

    public class GH_CanvasWidgetListEventArgs : EventArgs
    {
        public GH_CanvasWidgetListEventArgs(List<IGH_Widget> widgets) { Widgets = widgets; }

        public List<IGH_Widget> Widgets { get; }
    }

    /// <summary>A widget that only holds its name and visibility.</summary>
    public class GH_NamedWidget : IGH_Widget
    {
        public GH_NamedWidget(string name) { Name = name; }

        public string Name { get; }
        public bool Visible { get; set; } = true;
        public Bitmap Icon_24x24 => null;

        /// <summary>A named widget is not drawn, so it takes no room on the canvas.</summary>
        public bool Contains(Point controlPoint, PointF canvasPoint) => false;
    }
}

namespace Grasshopper.GUI.RemotePanel
{
    /// <summary>The remote control panel: a docked strip that can hold controls of plug-ins.</summary>
    public class RemoteControlPanel : UserControl
    {
        public RemoteControlPanel() { Height = 40; }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public partial class GH_Canvas
    {
        private List<IGH_Widget> _widgets;

        /// <summary>Raised when a canvas makes its widget list.</summary>
        public static event EventHandler<GH_CanvasWidgetListEventArgs> WidgetListCreated;

        /// <summary>The widgets drawn over this canvas.</summary>
        public List<IGH_Widget> Widgets
        {
            get
            {
                if (_widgets != null) return _widgets;
                _widgets = new List<IGH_Widget> { new GH_NamedWidget("Markov Widget"), new GH_NamedWidget("Compass"), new GH_NamedWidget("Profiler") };
                WidgetListCreated?.Invoke(this, new GH_CanvasWidgetListEventArgs(_widgets));
                return _widgets;
            }
        }

        /// <summary>Whether a control inside the canvas, such as a text box, has the keyboard.</summary>
        public bool HasControlWithFocus => ContainsFocus && !Focused;

        /// <summary>Makes an object of the type, places it at the canvas point and adds it to the document.</summary>
        public bool InstantiateNewObject(Guid id, PointF pivot, bool update) => InstantiateNewObject(id, null, pivot, update);

        /// <summary>The same, with text the new object starts from (a slider's value, a panel's text).</summary>
        public bool InstantiateNewObject(Guid id, string initCode, PointF pivot, bool update)
        {
            if (Document == null) return false;
            IGH_DocumentObject obj = Instances.ComponentServer.EmitObject(id);
            if (obj == null) return false;
            if (!string.IsNullOrEmpty(initCode) && obj is Kernel.Special.IGH_InitCodeAware aware) aware.SetInitCode(initCode);
            obj.Attributes.Pivot = pivot;
            Document.AddObject(obj, update);
            Refresh();
            return true;
        }
    }

    public partial class GH_Viewport
    {
        internal Control Owner { get; set; }

        /// <summary>The canvas point at the middle of the control.</summary>
        public PointF MidPoint
        {
            get
            {
                Size size = Owner?.ClientSize ?? Size.Empty;
                return UnprojectPoint(new PointF(size.Width / 2f, size.Height / 2f));
            }
            set
            {
                Size size = Owner?.ClientSize ?? Size.Empty;
                Tx = (int)Math.Round(size.Width / 2f - value.X * Zoom);
                Ty = (int)Math.Round(size.Height / 2f - value.Y * Zoom);
            }
        }
    }

    public static class GH_Skin
    {
        /// <summary>The colour of the canvas's grid lines; a clear colour hides the grid.</summary>
        public static Color canvas_grid = Color.FromArgb(30, 0, 0, 0);
    }
}

namespace Grasshopper.GUI.Canvas.Interaction
{
    /// <summary>Places a new object of the type where the mouse is released.</summary>
    public class GH_DumpInteraction : GH_AbstractInteraction
    {
        private readonly Guid _id;

        public GH_DumpInteraction(GH_Canvas canvas, Guid id) : base(canvas, null, true) { _id = id; }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            sender.InstantiateNewObject(_id, e.CanvasLocation, true);
            return GH_ObjectResponse.Release;
        }
    }
}

namespace Grasshopper.GUI
{
    public class GH_CursorServer
    {
        /// <summary>Gives the control a cursor by name; the hand cursors for panning.</summary>
        public void AttachCursor(Control control, string name) =>
            control.Cursor = name != null && name.IndexOf("Hand", StringComparison.OrdinalIgnoreCase) >= 0 ? Cursors.Hand : Cursors.Default;
    }

    public static class GH_FontServer
    {
        public static Font NewFont(Font font, FontStyle style) => new Font(font, style);
    }

    public static class GH_TextRenderingConstants
    {
        public const TextRenderingHint GH_CrispText = TextRenderingHint.ClearTypeGridFit;
    }

    public static partial class GH_GraphicsUtil
    {
        /// <summary>Marks an obsolete type's icon with a red stroke.</summary>
        public static void RenderObjectOverlay(Graphics g, IGH_ObjectProxy proxy, Rectangle icon)
        {
            if (proxy == null || !proxy.Obsolete) return;
            using (var pen = new Pen(Color.Red, 2f)) g.DrawLine(pen, icon.Left, icon.Bottom, icon.Right, icon.Top);
        }

        /// <summary>Shades a horizontal band, darker in its middle.</summary>
        public static void DentHorizontal(Graphics g, Rectangle region)
        {
            if (region.Width <= 0 || region.Height <= 0) return;
            using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(region, Color.FromArgb(0, Color.Black), Color.FromArgb(60, Color.Black), 0f))
            {
                brush.SetBlendTriangularShape(0.5f);
                g.FillRectangle(brush, region);
            }
        }
    }
}

namespace Grasshopper
{
    public static partial class Instances
    {
        public static GUI.GH_CursorServer CursorServer { get; } = new GUI.GH_CursorServer();
    }

    /// <summary>The editor's settings most plug-ins read, kept in the host's settings file.</summary>
    public static class CentralSettings
    {
        public static bool CanvasRadialMenu
        {
            get => Instances.Settings.GetValue("Canvas.RadialMenu", true);
            set => Instances.Settings.SetValue("Canvas.RadialMenu", value);
        }

        public static int CanvasMaxSearchResults
        {
            get => Instances.Settings.GetValue("Canvas.MaxSearchResults", 15);
            set => Instances.Settings.SetValue("Canvas.MaxSearchResults", value);
        }

        public static bool PreviewMeshEdges
        {
            get => Instances.Settings.GetValue("Preview.MeshEdges", true);
            set => Instances.Settings.SetValue("Preview.MeshEdges", value);
        }
    }
}

namespace Grasshopper.Kernel
{
    public partial class GH_Document
    {
        public List<IGH_DocumentObject> SelectedObjects() => Objects.Where(o => o.Attributes.Selected).ToList();

        public int SelectedCount => Objects.Count(o => o.Attributes.Selected);

        public void DeselectAll()
        {
            foreach (IGH_DocumentObject o in Objects) o.Attributes.Selected = false;
        }

        /// <summary>Marks the document as changed since it was saved, and tells its owner.</summary>
        public void Modified()
        {
            IsModified = true;
            Owner?.DocumentModified(this);
        }

        /// <summary>The file's name without folder and extension, "unnamed" for a new document.</summary>
        public string DisplayName => string.IsNullOrEmpty(FilePath) ? "unnamed" : System.IO.Path.GetFileNameWithoutExtension(FilePath);

        /// <summary>The topmost object whose box holds the canvas point.</summary>
        public IGH_Attributes FindAttribute(PointF pt, bool topLevelOnly) =>
            Objects.Reverse().Select(o => o.Attributes).FirstOrDefault(a => a.Bounds.Contains(pt));
    }

    /// <summary>An object that takes part in solutions.</summary>
    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        void RecordUndoEvent(string name);
    }

    /// <summary>An object that draws a preview in the viewport.</summary>
    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        Rhino.Geometry.BoundingBox ClippingBox { get; }
    }

    public enum GH_Conversion { Primary, Secondary, Both }

    /// <summary>Reads values from text as the host's conversions do, in the invariant culture.</summary>
    public static partial class GH_Convert
    {
        /// <summary>"x,y,z" or "{x,y,z}".</summary>
        public static bool ToPoint3d(string text, ref Rhino.Geometry.Point3d point, GH_Conversion conversion)
        {
            string[] parts = (text ?? "").Trim().Trim('{', '}', '(', ')').Split(',');
            if (parts.Length != 3) return false;
            double[] v = new double[3];
            for (int i = 0; i < 3; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            point = new Rhino.Geometry.Point3d(v[0], v[1], v[2]);
            return true;
        }

        public static bool StringToTime(string text, ref DateTime time) =>
            DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);

        public static bool ToDouble_Secondary(string text, ref double value) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        public static GH_ExpressionResult ParseExpression(string text, bool allowVariables)
        {
            try
            {
                object v = new System.Data.DataTable().Compute(text, null);
                return new GH_ExpressionResult(v != null && v != DBNull.Value && double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out _));
            }
            catch (Exception) { return new GH_ExpressionResult(false); }
        }
    }

    public class GH_ExpressionResult
    {
        public GH_ExpressionResult(bool numeric) { IsNumeric = numeric; }

        public bool IsNumeric { get; }
    }
}

namespace Grasshopper.Kernel.Special
{
    /// <summary>An object that can start from text typed in the search box.</summary>
    public interface IGH_InitCodeAware
    {
        void SetInitCode(string code);
    }

    public partial class GH_Panel : IGH_InitCodeAware
    {
        public static Guid PanelID => new Guid("a1e6c4f0-5d8b-4b7e-9a3e-2c71f05b9d42");

        public void SetInitCode(string code) => UserText = code;
    }

    /// <summary>A number slider: a value between a minimum and a maximum, set from a number or arithmetic typed in the search box.</summary>
    public class GH_NumberSlider : Parameters.Param_Number, IGH_InitCodeAware
    {
        public static Guid SliderGuid => new Guid("57da07bd-ecab-415d-9d86-af36d7073abc");

        public override Guid ComponentGuid => SliderGuid;

        public GH_NumberSlider() { Name = "Number Slider"; NickName = "Slider"; Description = "Numeric slider"; }

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        public double Value { get; set; }

        /// <summary>"a..b" or "a..b..c": the range and, with a third part, the value.</summary>
        public static bool HarvestRange(string text, ref string min, ref string max, ref string value)
        {
            string[] parts = (text ?? "").Split(new[] { ".." }, StringSplitOptions.None);
            if (parts.Length < 2 || parts.Length > 3) return false;
            foreach (string p in parts)
                if (!double.TryParse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _)) return false;
            min = parts[0].Trim();
            max = parts[1].Trim();
            value = parts.Length == 3 ? parts[2].Trim() : null;
            return true;
        }

        public void SetInitCode(string code)
        {
            string min = null, max = null, val = null;
            if (HarvestRange(code, ref min, ref max, ref val))
            {
                Minimum = double.Parse(min, CultureInfo.InvariantCulture);
                Maximum = double.Parse(max, CultureInfo.InvariantCulture);
                Value = val == null ? Minimum : double.Parse(val, CultureInfo.InvariantCulture);
            }
            else if (GH_Convert.ParseExpression(code, false).IsNumeric) // a number or arithmetic on numbers
            {
                double v = System.Convert.ToDouble(new System.Data.DataTable().Compute(code, null), CultureInfo.InvariantCulture);
                Value = v;
                Minimum = Math.Min(0, v);
                Maximum = Math.Max(1, v);
            }
            SetPersistentData(Value);
        }
    }

    /// <summary>A note written on the canvas.</summary>
    public class GH_Scribble : GH_DocumentObject, IGH_InitCodeAware
    {
        public static Guid ScribbleGuid => new Guid("7f5c6c55-f846-4a08-9c9a-cfdc285cc6fe");

        public GH_Scribble() : base("Scribble", "Scribble", "A note on the canvas", "Params", "Util") { }

        public override Guid ComponentGuid => ScribbleGuid;

        public string Text { get; set; } = "";

        public void SetInitCode(string code) => Text = code;
    }
}
