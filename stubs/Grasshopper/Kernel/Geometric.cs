// Stand-in for the host's geometry data (Grasshopper.Kernel.Types' geometric goo and the
// preview and bake interfaces): wrappers that carry a shape, its box and a copy. Not the host's
// code.
using System;
using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(DisplayPipeline pipeline, Color color) { Pipeline = pipeline; Color = color; }
        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(DisplayPipeline pipeline) { Pipeline = pipeline; }
        public DisplayPipeline Pipeline { get; }
    }

    /// <summary>What a component is handed to draw its preview with.</summary>
    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
        RhinoViewport Viewport { get; }
        Color WireColour { get; }
        Color WireColour_Selected { get; }
    }

    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display) { Display = display; }
        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport { get; } = new RhinoViewport();
        public Color WireColour => Color.FromArgb(150, 0, 0);
        public Color WireColour_Selected => Color.FromArgb(0, 150, 0);
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        Guid ReferenceID { get; }
        bool IsReferencedGeometry { get; }
        bool IsGeometryLoaded { get; }
        IGH_GeometricGoo DuplicateGeometry();
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
        bool LoadGeometry();
        bool LoadGeometry(RhinoDoc doc);
        void ClearCaches();
    }

    /// <summary>A goo that carries a shape; the stand-in gives every kind its box, copy and type.</summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo() { }
        protected GH_GeometricGoo(T value) : base(value) { }

        /// <summary>
        /// Only values that are GeometryBase get a real box here; Line, Rectangle3d, Arc and Circle
        /// are structs, so their goo reports BoundingBox.Empty, and Transform and Morph hand back
        /// an unchanged copy. Grasshopper's own line, rectangle, arc and circle goo compute the box
        /// and apply the transform.
        /// </summary>
        public virtual BoundingBox Boundingbox => (m_value as GeometryBase)?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public Guid ReferenceID { get; set; }
        public bool IsReferencedGeometry => ReferenceID != Guid.Empty;
        public bool IsGeometryLoaded => m_value != null;
        public IGH_GeometricGoo DuplicateGeometry() => (IGH_GeometricGoo)Duplicate();
        public BoundingBox GetBoundingBox(Transform xform) { BoundingBox box = Boundingbox; box.Transform(xform); return box; }
        public virtual IGH_GeometricGoo Transform(Transform xform)
        {
            var copy = (GH_GeometricGoo<T>)DuplicateGeometry();
            (copy.m_value as GeometryBase)?.Transform(xform);
            return copy;
        }

        public virtual IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var copy = (GH_GeometricGoo<T>)DuplicateGeometry();
            if (copy.m_value is GeometryBase g) xmorph.Morph(g);
            return copy;
        }
        public bool LoadGeometry() => m_value != null;
        /// <summary>
        /// The document argument is ignored, and no referenced shape is ever looked up by
        /// ReferenceID; the result only tells whether a value is held. Grasshopper's referenced goo
        /// load their shape from the Rhino document here.
        /// </summary>
        public bool LoadGeometry(RhinoDoc doc) => m_value != null;
        public void ClearCaches() { }
        public override IGH_Goo Duplicate()
        {
            var copy = (GH_GeometricGoo<T>)MemberwiseClone();
            if (m_value is GeometryBase g) copy.m_value = (T)(object)g.Duplicate();
            return copy;
        }
    }

    public class GH_Line : GH_GeometricGoo<Line> { public GH_Line() { } public GH_Line(Line v) : base(v) { } }
    public class GH_Rectangle : GH_GeometricGoo<Rectangle3d> { }
    public class GH_Curve : GH_GeometricGoo<Curve> { public GH_Curve() { } public GH_Curve(Curve v) : base(v) { } }
    public class GH_Arc : GH_GeometricGoo<Arc> { }
    public class GH_Circle : GH_GeometricGoo<Circle> { }
    public class GH_Surface : GH_GeometricGoo<Brep> { public GH_Surface() { } public GH_Surface(Brep v) : base(v) { } }
    public class GH_Brep : GH_GeometricGoo<Brep> { public GH_Brep() { } public GH_Brep(Brep v) : base(v) { } }
    public class GH_Extrusion : GH_GeometricGoo<Extrusion> { }
    public class GH_Mesh : GH_GeometricGoo<Mesh> { public GH_Mesh() { } public GH_Mesh(Mesh v) : base(v) { } }
    public class GH_SubD : GH_GeometricGoo<SubD> { }
    public class GH_PointCloud : GH_GeometricGoo<PointCloud> { }
    public class GH_Hatch : GH_GeometricGoo<Hatch> { }
    public class GH_TextDot : GH_GeometricGoo<TextDot> { }
    public class GH_LinearDimension : GH_GeometricGoo<LinearDimension> { }
    public class GH_AngularDimension : GH_GeometricGoo<AngularDimension> { }
    public class GH_RadialDimension : GH_GeometricGoo<RadialDimension> { }

    public class GH_Plane : GH_Goo<Plane>
    {
        public GH_Plane() { m_value = Plane.WorldXY; }
        public GH_Plane(Plane value) : base(value) { }
        public override IGH_Goo Duplicate() => new GH_Plane(m_value);
        public override bool IsValid => m_value.IsValid;
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { }
        public GH_Colour(Color value) : base(value) { }
        public override IGH_Goo Duplicate() => new GH_Colour(m_value);

        /// <summary>Reads "r,g,b", "a,r,g,b", "#rrggbb" or a colour's name.</summary>
        protected override bool Parse(string text)
        {
            string[] parts = text.Split(',');
            if (parts.Length == 3 || parts.Length == 4)
            {
                int[] v = new int[parts.Length];
                for (int i = 0; i < v.Length; i++)
                    if (!int.TryParse(parts[i].Trim(), out v[i])) return false;
                m_value = v.Length == 3 ? Color.FromArgb(v[0], v[1], v[2]) : Color.FromArgb(v[0], v[1], v[2], v[3]);
                return true;
            }
            try { m_value = ColorTranslator.FromHtml(text); } catch (Exception) { return false; }
            return m_value.A > 0 || text.Equals("Transparent", StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString() => m_value.IsNamedColor ? m_value.Name : string.Join(",", m_value.A, m_value.R, m_value.G, m_value.B);
    }
}
