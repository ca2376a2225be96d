/*
 * Wraps a Rhino TextEntity as Grasshopper data that can be previewed, transformed, cast and baked.
 * It keeps a display color, height and plane next to the entity, and the constructors replace a
 * height of 1e-6 or less with 1.0 and an invalid plane with WorldXY. Conversion to and from
 * Grasshopper's own text type uses reflection, with the resolved Type held in a static field
 * shared by every instance. Transform, Morph and DuplicateGeometry work on a deep copy, so the
 * source goo is left unchanged. The bounding box uses the entity's own box when valid and
 * otherwise estimates one from the height and the character count, and preview and bake both use
 * DisplayColor.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace WildBoar
{
    public class WbTextGoo : GH_Goo<TextEntity>, IGH_GeometricGoo, IGH_PreviewData, IGH_BakeAwareData
    {
        /// <summary>
        /// Stays null until GhTextEntityType is first read; if no lookup succeeds it is assigned
        /// null again, so the lookup is retried on every later access.
        /// </summary>
        private static Type _ghTextEntityCache;

        /// <summary>
        /// Color.Empty (the default-constructor value) makes the preview fall back to the wire
        /// color that Grasshopper supplies.
        /// </summary>
        internal Color DisplayColor { get; private set; }
        /// <summary>
        /// Read by the preview and the estimated bounding box, which both replace values of 1e-6 or
        /// less with 1.0 at the point of use.
        /// </summary>
        internal double DisplayHeight { get; set; }
        /// <summary>
        /// Used only when the entity's own plane is invalid.
        /// </summary>
        internal Plane DisplayPlane { get; set; }

        private static Type GhTextEntityType
        {
            get
            {
                // The three names are tried in order and the first non-null Type wins; only the
                // second carries an assembly name, so the other two resolve only if the type is
                // visible without one.
                return _ghTextEntityCache
                    ?? (_ghTextEntityCache = Type.GetType("Grasshopper.Kernel.Types.GH_TextEntity")
                       ?? Type.GetType("Grasshopper.Kernel.GH_TextEntity, Grasshopper")
                       ?? Type.GetType("Grasshopper.Kernel.GH_TextEntity"));
            }
        }

        /// <summary>
        /// Leaves Value null, so IsValid is false, and DisplayHeight at 0 until a cast or
        /// constructor sets it.
        /// </summary>
        public WbTextGoo()
        {
        }

        public WbTextGoo(TextEntity text, Color color)
        {
            Value = text;
            DisplayPlane = (text != null) ? text.Plane : Plane.WorldXY;
            // For example, an entity with TextHeight 0 gets a display height of 1.0, while one
            // with 2.5 keeps 2.5.
            DisplayHeight = (text != null && text.TextHeight > 0.000001) ? text.TextHeight : 1.0;
            DisplayColor = color;
        }

        /// <summary>
        /// The explicit height and plane override the entity's own; for example, a height of -3
        /// becomes 1.0 and an invalid plane becomes WorldXY.
        /// </summary>
        public WbTextGoo(TextEntity text, Color color, double displayHeight, Plane displayPlane)
        {
            Value = text;
            DisplayHeight = displayHeight > 0.000001 ? displayHeight : 1.0;
            DisplayPlane = displayPlane.IsValid ? displayPlane : Plane.WorldXY;
            DisplayColor = color;
        }

        public override IGH_Goo Duplicate()
        {
            // Deep-copies the entity, keeping null as null; passing through the constructor also
            // lifts a height of 0 from the default constructor to 1.0.
            return new WbTextGoo(
                Value?.Duplicate() as TextEntity,
                DisplayColor,
                DisplayHeight,
                DisplayPlane);
        }

        public override bool IsValid
        {
            get { return Value != null; }
        }

        public override string TypeName
        {
            get { return "Wb 2D Text"; }
        }

        public override string TypeDescription
        {
            get { return "WildBoar OK2D Text"; }
        }

        public override string ToString()
        {
            if (Value != null)
            {
                // For example, text "Hi" in a font named Arial prints as "Hi, Arial"; without a
                // font only the text is shown.
                return Value.PlainText + (Value.Font != null ? ", " + Value.Font.FaceName : "");
            }
            return "Wb 2D Text";
        }

        public override object ScriptVariable()
        {
            // Returns the stored entity itself, so changes made by a script reach this goo's
            // value.
            return Value;
        }

        /// <summary>
        /// Checks WbTextGoo first, then a raw TextEntity, then Grasshopper's text type through
        /// reflection, and returns false for anything else, including null.
        /// </summary>
        public override bool CastFrom(object source)
        {
            TextEntity te = source as TextEntity;
            if (source is WbTextGoo)
            {
                WbTextGoo wtg = source as WbTextGoo;
                // The same TextEntity instance is shared with the source goo, and only the color
                // is taken; height and plane keep this instance's values.
                Value = wtg.Value;
                DisplayColor = wtg.DisplayColor;
                return true;
            }
            if (te != null)
            {
                // The entity is stored without copying, and its height becomes the display height,
                // 1.0 if it is 1e-6 or less.
                Value = te;
                DisplayHeight = te.TextHeight > 0.000001 ? te.TextHeight : 1.0;
                return true;
            }
            
            if (source != null && GhTextEntityType != null && GhTextEntityType.IsAssignableFrom(source.GetType()))
            {
                // GH_TextEntity has TextEntity property
                try
                {
                    // A missing property or a null inner entity throws inside the try, and the
                    // exception is swallowed so the cast falls through to false.
                    PropertyInfo prop = GhTextEntityType.GetProperty("TextEntity", BindingFlags.Public | BindingFlags.Instance);
                    TextEntity innerTe = prop.GetValue(source) as TextEntity;
                    Value = (TextEntity)innerTe.Duplicate();
                    return true;
                }
                catch { }
            }

            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (Value == null) return false;

            // A string target receives only the plain text, with font and placement dropped.
            if (typeof(Q) == typeof(string))
            {
                target = (Q)(object)Value.PlainText;
                return true;
            }

            // Matches TextEntity and any of its base types, including object, and hands out the
            // stored entity rather than a copy.
            if (typeof(Q).IsAssignableFrom(typeof(TextEntity)))
            {
                target = (Q)(object)Value;
                return true;
            }

            // Attempt to cast to GH_TextEntity
            if (GhTextEntityType != null && typeof(Q).IsAssignableFrom(GhTextEntityType))
            {
                try
                {
                    object instance = null;
                    // Picks the constructor, public or not, whose first parameter is TextEntity,
                    // preferring the one with the fewest parameters.
                    ConstructorInfo ctor = GhTextEntityType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                        .Where(c => c.GetParameters().Length >= 1 && c.GetParameters()[0].ParameterType == typeof(TextEntity))
                        .OrderBy(c => c.GetParameters().Length).FirstOrDefault();
                    if (ctor != null)
                    {
                        var pars = ctor.GetParameters();
                        object[] cargs = new object[pars.Length];
                        cargs[0] = (TextEntity)Value.Duplicate();
                        // Every parameter after the first is passed as null.
                        for (int i = 1; i < pars.Length; i++) cargs[i] = null;
                        instance = ctor.Invoke(cargs);
                    }
                    else
                    {
                        // Alternative: create instance and set TextEntity property
                        instance = Activator.CreateInstance(GhTextEntityType, true);
                        // If the property is missing, the instance is still returned, without any
                        // text.
                        PropertyInfo prop = GhTextEntityType.GetProperty("TextEntity", BindingFlags.Public | BindingFlags.Instance);
                        if (prop != null)
                        {
                            prop.SetValue(instance, (TextEntity)Value.Duplicate());
                        }
                    }

                    // Any reflection failure above lands in the empty catch and makes the cast
                    // return false.
                    if (instance != null)
                    {
                        target = (Q)instance;
                        return true;
                    }
                }
                catch { }
            }

            return false;
        }

        public BoundingBox ClippingBox
        {
            get
            {
                // Preview clipping uses the same box as Boundingbox, so estimated boxes also
                // decide what gets clipped.
                return Boundingbox;
            }
        }

        public BoundingBox Boundingbox
        {
            get
            {
                if (Value == null) return BoundingBox.Empty;

                // The plane is used only by the estimate below; the entity's own box comes first.
                Plane plane = Value.Plane.IsValid ? Value.Plane : DisplayPlane;
                if (!plane.IsValid) plane = Plane.WorldXY;
                
                // As a fallback or proxy for TextEntity height, use the actual text bounding box if available
                try
                {
                    var box = Value.GetBoundingBox(true);
                    if (box.IsValid)
                    {
                        return box;
                    }
                }
                catch { }

                double h = DisplayHeight > 0.000001 ? DisplayHeight : 1.0;
                // Width grows by 0.6 times the height per character, and empty text still counts
                // as one; for example, height 2 and "Hi" give w = 2 * 2 * 0.6 = 2.4, a box from
                // (-2.4, -2) to (2.4, 2) in plane coordinates.
                double w = h * Math.Max(1, (Value.PlainText ?? "").Length) * 0.6;
                
                Point3d pMin = plane.PointAt(-w, -h, 0);
                Point3d pMax = plane.PointAt(w, h, 0);
                if (pMin.IsValid && pMax.IsValid)
                {
                    return new BoundingBox(pMin, pMax);
                }
                // If the plane points are invalid, the same extents are placed around the world
                // origin.
                return new BoundingBox(new Point3d(-w, -h, 0), new Point3d(w, h, 0));
            }
        }

        public Guid ReferenceID
        {
            get
            {
                // The text is not tied to a Rhino document object, so there is no reference id.
                return Guid.Empty;
            }
        }

        public bool IsReferencedGeometry
        {
            get
            {
                return false;
            }
        }

        public bool IsGeometryLoaded
        {
            get;
        }

        public bool LoadGeometry()
        {
            // Nothing is loaded; success only reflects whether an entity is present.
            return Value != null;
        }

        public bool LoadGeometry(RhinoDoc doc)
        {
            return Value != null;
        }

        public IGH_GeometricGoo DuplicateGeometry()
        {
            return Duplicate() as IGH_GeometricGoo;
        }

        public IGH_GeometricGoo Transform(Transform xform)
        {
            // Only the copied entity is transformed; DisplayPlane and DisplayHeight are carried
            // over unchanged.
            WbTextGoo copy = Duplicate() as WbTextGoo;
            TextEntity te = copy.Value;
            if (te != null)
            {
                te.Transform(xform);
            }
            return copy;
        }

        public IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            WbTextGoo copy = Duplicate() as WbTextGoo;
            if (copy.Value != null)
            {
                // The morph is applied in place to the copy's entity.
                xmorph.Morph(copy.Value);
            }
            return copy;
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            var box = Boundingbox;
            // The corners of the axis-aligned box are transformed, so the result can be larger
            // than a box fitted to the transformed text.
            box.Transform(xform);
            return box;
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // Null or empty text draws nothing.
            if (Value == null || string.IsNullOrEmpty(Value.PlainText)) return;

            Plane plane = Value.Plane.IsValid ? Value.Plane : DisplayPlane;
            if (!plane.IsValid) plane = Plane.WorldXY;
            double h = DisplayHeight > 0.000001 ? DisplayHeight : 1.0;

            // Without a font the preview uses Segoe UI, not bold and not italic.
            string fontName = Value.Font?.FaceName ?? "Segoe UI";
            bool bold = Value.Font != null ? Value.Font.Bold : false;
            bool italic = Value.Font != null ? Value.Font.Italic : false;
            TextHorizontalAlignment hAlign = TextHorizontalAlignment.Left;
            TextVerticalAlignment vAlign = TextVerticalAlignment.Bottom;
            var j = Value.Justification;
            // Each of the nine justifications maps to a horizontal and a vertical alignment, and
            // any other value keeps the Left/Bottom defaults; the text is then drawn in
            // DisplayColor, or in the preview color when that is empty.
            if (j == TextJustification.BottomLeft) { hAlign = TextHorizontalAlignment.Left; vAlign = TextVerticalAlignment.Bottom; }
            else if (j == TextJustification.BottomCenter) { hAlign = TextHorizontalAlignment.Center; vAlign = TextVerticalAlignment.Bottom; }
            else if (j == TextJustification.BottomRight) { hAlign = TextHorizontalAlignment.Right; vAlign = TextVerticalAlignment.Bottom; }
            else if (j == TextJustification.MiddleLeft) { hAlign = TextHorizontalAlignment.Left; vAlign = TextVerticalAlignment.Middle; }
            else if (j == TextJustification.MiddleCenter) { hAlign = TextHorizontalAlignment.Center; vAlign = TextVerticalAlignment.Middle; }
            else if (j == TextJustification.MiddleRight) { hAlign = TextHorizontalAlignment.Right; vAlign = TextVerticalAlignment.Middle; }
            else if (j == TextJustification.TopLeft) { hAlign = TextHorizontalAlignment.Left; vAlign = TextVerticalAlignment.Top; }
            else if (j == TextJustification.TopCenter) { hAlign = TextHorizontalAlignment.Center; vAlign = TextVerticalAlignment.Top; }
            else if (j == TextJustification.TopRight) { hAlign = TextHorizontalAlignment.Right; vAlign = TextVerticalAlignment.Top; }

            // Render the text inside the viewport preview
            args.Pipeline.Draw3dText(Value.PlainText, DisplayColor.IsEmpty ? args.Color : DisplayColor, plane, h, fontName, bold, italic, hAlign, vAlign);
        }

        /// <summary>The text is drawn with the wires; it has no shaded mesh.</summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }

        /// <summary>Nothing is cached per text: the box and the preview are made from the entity each time.</summary>
        public void ClearCaches()
        {
        }

        /// <summary>
        /// Needs both a document and an entity; a null doc or null Value returns false with an
        /// empty id.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid objGuid)
        {
            if (doc != null && Value != null)
            {
                // Changes the caller's attributes object so the baked text takes DisplayColor
                // rather than its layer color.
                att.ColorSource = ObjectColorSource.ColorFromObject;
                att.ObjectColor = DisplayColor;
                // A copy is added, so the document and this goo don't share one entity, and
                // success means AddText returned a non-empty id.
                objGuid = doc.Objects.AddText(Value.Duplicate() as TextEntity, att);
                return objGuid != Guid.Empty;
            }
            objGuid = Guid.Empty;
            return false;
        }
    }
}
