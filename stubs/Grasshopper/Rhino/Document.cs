// Stand-in for the host's document (Rhino.RhinoDoc and its tables), plainly but for real:
// objects added to it are kept with their attributes and layer, and the few scripted commands
// the plug-in sends act on that table (_Exit closes the editor window). _-Export writes the
// selected objects to the named file in this stand-in's own plain format: one line per object, "Kind<TAB>Layer<TAB>Name<TAB>Colour"
// then its user strings as key=value. Not the host's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        public RhinoDoc()
        {
            Layers = new LayerTable();
            Objects = new ObjectTable(this);
            Views = new ViewTable();
        }

        /// <summary>The document the host has open; the stand-in opens one empty document.</summary>
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();

        public LayerTable Layers { get; }
        public ObjectTable Objects { get; }
        public ViewTable Views { get; }

        /// <summary>Whether the document changed since it was saved.</summary>
        public bool Modified { get; set; }
        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes();
    }

    public class ViewTable
    {
        public int RedrawCount { get; private set; }
        /// <summary>
        /// Redraw here only counts calls in RedrawCount and draws nothing, while in Rhino it
        /// repaints the document's views.
        /// </summary>
        public void Redraw() => RedrawCount++;

        /// <summary>The view the host shows; the stand-in has one.</summary>
        public Display.RhinoView ActiveView { get; } = new Display.RhinoView();
    }

    public static partial class RhinoApp
    {
        /// <summary>
        /// Runs the scripted commands the plug-in sends on the active document: _SelNone,
        /// _-SelLayer "name", _-Export "path", _Delete and _Exit (the editor window closes); each
        /// argument ends with _Enter.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            // The echo flag is ignored, and only the six tokens in the switch below are
            // understood. Any other word, which Rhino would pass to its command line, makes this
            // return false at once, and the commands before it in the script stay applied to the
            // in-memory tables.
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            if (doc == null) return false;
            List<string> tokens = Tokenize(script);
            for (int i = 0; i < tokens.Count; i++)
            {
                string argument = i + 1 < tokens.Count && !tokens[i + 1].StartsWith("_") ? tokens[i + 1] : null;
                switch (tokens[i])
                {
                    case "_SelNone":
                        foreach (RhinoObject o in doc.Objects) o.Select(false);
                        break;
                    case "_-SelLayer":
                        int layer = doc.Layers.Find(argument, true);
                        foreach (RhinoObject o in doc.Objects.Where(o => o.Attributes.LayerIndex == layer)) o.Select(true);
                        i++;
                        break;
                    case "_-Export":
                        File.WriteAllLines(argument, doc.Objects.Where(o => o.IsSelected).Select(o => Describe(doc, o)), Encoding.UTF8);
                        i++;
                        break;
                    case "_Delete":
                        foreach (RhinoObject o in doc.Objects.Where(o => o.IsSelected).ToList()) doc.Objects.Delete(o.Id, true);
                        break;
                    case "_Enter":
                        break;
                    case "_Exit": // the host closes: here, its editor window
                        Grasshopper.Instances.DocumentEditor?.Close();
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }

        private static string Describe(RhinoDoc doc, RhinoObject o)
        {
            ObjectAttributes a = o.Attributes;
            string layer = a.LayerIndex >= 0 && a.LayerIndex < doc.Layers.Count ? doc.Layers[a.LayerIndex].Name : "";
            return string.Join("\t", new[] { o.Geometry?.ToString() ?? "", layer, a.Name ?? "", ColorTranslator.ToHtml(a.ObjectColor) }
                .Concat(a.GetUserStrings().Select(kv => kv.Key + "=" + kv.Value)));
        }

        private static List<string> Tokenize(string script)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in script + " ")
            {
                if (c == '"') { quoted = !quoted; continue; }
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (current.Length > 0) tokens.Add(current.ToString());
                    current.Clear();
                }
                else current.Append(c);
            }
            return tokens;
        }
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectColorSource { ColorFromLayer, ColorFromObject }

    public enum TextJustification { BottomLeft, BottomCenter, BottomRight, MiddleLeft, MiddleCenter, MiddleRight, TopLeft, TopCenter, TopRight }

    public enum TextHorizontalAlignment { Left, Center, Right }

    public enum TextVerticalAlignment { Top, Middle, Bottom }

    public class Font
    {
        public string FaceName { get; private set; }
        public bool Bold { get; private set; }
        public bool Italic { get; private set; }

        public static Font FromQuartetProperties(string name, bool bold, bool italic) =>
            string.IsNullOrWhiteSpace(name) ? null : new Font { FaceName = name, Bold = bold, Italic = italic };
    }

    public class ObjectAttributes
    {
        private Dictionary<string, string> _userStrings = new Dictionary<string, string>();

        public int LayerIndex { get; set; }
        public string Name { get; set; }
        public ObjectColorSource ColorSource { get; set; }
        public Color ObjectColor { get; set; } = Color.Black;

        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return false;
            _userStrings[key] = value;
            return true;
        }

        public string GetUserString(string key) => _userStrings.TryGetValue(key, out string v) ? v : null;

        public IEnumerable<KeyValuePair<string, string>> GetUserStrings() => _userStrings;

        public ObjectAttributes Duplicate()
        {
            var copy = (ObjectAttributes)MemberwiseClone();
            copy._userStrings = new Dictionary<string, string>(_userStrings);
            return copy;
        }
    }

    public class Layer
    {
        public string Name { get; set; }
        public Color Color { get; set; }
        public bool IsDeleted { get; internal set; }
    }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes?.Duplicate() ?? new ObjectAttributes();
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
        public bool IsSelected { get; private set; }

        public void Select(bool on) => IsSelected = on;
    }

    /// <summary>A point as a document object.</summary>
    internal class PointGeometry : GeometryBase
    {
        public PointGeometry(Point3d location) { Location = location; }
        public Point3d Location { get; }
        public override string ToString() => "Point " + Location;
    }

    /// <summary>A line as a document object.</summary>
    internal class LineGeometry : GeometryBase
    {
        public LineGeometry(Line line) { Line = line; }
        public Line Line { get; }
        public override string ToString() => "Line " + Line.From + " " + Line.To;
    }
}

namespace Rhino.DocObjects.Tables
{
    public class LayerTable : IEnumerable<Layer>
    {
        private readonly List<Layer> _layers = new List<Layer>();

        public int Count => _layers.Count;
        public Layer this[int index] => _layers[index];

        /// <summary>The index of the layer of that name, or -1.</summary>
        public int Find(string name, bool ignoreDeletedLayers) =>
            _layers.FindIndex(l => l.Name == name && !(ignoreDeletedLayers && l.IsDeleted));

        public int Add(string name, Color color)
        {
            if (string.IsNullOrEmpty(name) || Find(name, true) >= 0) return -1;
            _layers.Add(new Layer { Name = name, Color = color });
            return _layers.Count - 1;
        }

        public bool Delete(int index, bool quiet)
        {
            if (index < 0 || index >= _layers.Count || _layers[index].IsDeleted) return false;
            _layers[index].IsDeleted = true;
            return true;
        }

        public IEnumerator<Layer> GetEnumerator() => _layers.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc _doc;
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc) { _doc = doc; }

        public int Count => _objects.Count;

        public RhinoObject FindId(Guid id) => _objects.FirstOrDefault(o => o.Id == id);

        /// <summary>Keeps the geometry with a copy of the attributes; objects on deleted layers are refused.</summary>
        private Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null) return Guid.Empty;
            int layer = attributes?.LayerIndex ?? 0;
            if (layer < 0 || (layer < _doc.Layers.Count && _doc.Layers[layer].IsDeleted)) return Guid.Empty;
            var o = new RhinoObject(geometry.Duplicate(), attributes);
            _objects.Add(o);
            return o.Id;
        }

        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => point.IsValid ? Add(new PointGeometry(point), attributes) : Guid.Empty;
        public Guid AddLine(Line line, ObjectAttributes attributes) => Add(new LineGeometry(line), attributes);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        /// <summary>
        /// AddArc and AddCircle ignore the arc or circle they are given and store an empty
        /// NurbsCurve, whereas Rhino adds the actual shape.
        /// </summary>
        public Guid AddArc(Arc arc, ObjectAttributes attributes) => Add(new NurbsCurve(), attributes);
        public Guid AddCircle(Circle circle, ObjectAttributes attributes) => Add(new NurbsCurve(), attributes);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
        public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes) => Add(extrusion, attributes);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);
        public Guid AddSubD(SubD subD, ObjectAttributes attributes) => Add(subD, attributes);
        public Guid AddPointCloud(PointCloud cloud, ObjectAttributes attributes) => Add(cloud, attributes);
        public Guid AddHatch(Hatch hatch, ObjectAttributes attributes) => Add(hatch, attributes);
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => Add(dot, attributes);
        public Guid AddLinearDimension(LinearDimension dimension, ObjectAttributes attributes) => Add(dimension, attributes);
        public Guid AddAngularDimension(AngularDimension dimension, ObjectAttributes attributes) => Add(dimension, attributes);
        public Guid AddRadialDimension(RadialDimension dimension, ObjectAttributes attributes) => Add(dimension, attributes);
        public Guid AddText(TextEntity text, ObjectAttributes attributes) => Add(text, attributes);
        public Guid AddText(Text3d text, ObjectAttributes attributes) =>
            Add(new TextEntity { PlainText = text.Text, Plane = text.TextPlane, TextHeight = text.Height }, attributes);

        public bool Delete(Guid id, bool quiet) => _objects.RemoveAll(o => o.Id == id) > 0;

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Display
{
    /// <summary>The view being drawn; the stand-in looks straight down.</summary>
    public class RhinoViewport
    {
        public Vector3d CameraDirection { get; set; } = new Vector3d(0, 0, -1);

        /// <summary>What the view shows, in model units.</summary>
        public BoundingBox Extents { get; private set; } = BoundingBox.Empty;

        public bool ZoomBoundingBox(BoundingBox box)
        {
            if (!box.IsValid) return false;
            Extents = box;
            return true;
        }
    }

    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();

        /// <summary>
        /// As with ViewTable.Redraw, this only counts calls, while Rhino repaints the view.
        /// </summary>
        public void Redraw() => RedrawCount++;
        public int RedrawCount { get; private set; }
    }

    /// <summary>Stand-in for the viewport's drawing: it records what is drawn, one line per call.</summary>
    public class DisplayPipeline
    {
        public List<string> Drawn { get; } = new List<string>();

        /// <summary>
        /// DrawCurve and DrawLine ignore the thickness argument and paint nothing: each call only
        /// appends one pipe-separated line to Drawn. Rhino's pipeline draws into the viewport.
        /// </summary>
        public void DrawCurve(Curve curve, Color color, int thickness) => Drawn.Add("curve|" + curve + "|" + ColorTranslator.ToHtml(color));

        public void DrawLine(Line line, Color color, int thickness) => Drawn.Add("line|" + line.From + "|" + line.To + "|" + ColorTranslator.ToHtml(color));

        public void Draw3dText(string text, Color color, Plane plane, double height, string fontFace, bool bold, bool italic) =>
            Draw3dText(text, color, plane, height, fontFace, bold, italic, DocObjects.TextHorizontalAlignment.Left, DocObjects.TextVerticalAlignment.Bottom);

        /// <summary>
        /// The plane, bold and italic arguments are ignored here. The recorded line keeps only the
        /// text, the colour, the height in invariant format, the face name and the two alignments,
        /// while Rhino places and styles the text with all of its arguments.
        /// </summary>
        public void Draw3dText(string text, Color color, Plane plane, double height, string fontFace, bool bold, bool italic,
            DocObjects.TextHorizontalAlignment horizontal, DocObjects.TextVerticalAlignment vertical) =>
            Drawn.Add(string.Join("|", "text", text, ColorTranslator.ToHtml(color), height.ToString(System.Globalization.CultureInfo.InvariantCulture), fontFace, horizontal, vertical));
    }
}
