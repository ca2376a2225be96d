/*
 * Bakes one Grasshopper data item into a Rhino document. It tests the item's runtime type against
 * a fixed list of wrapped geometry and annotation types, then adds the wrapped value with the
 * matching document call and the given attributes. Each type block writes the shared out id, and a
 * non-empty id ends the search with success. Data that matches none of the listed types but
 * implements the bake interface is handed to its own bake routine; anything else yields false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using Grasshopper.Kernel;
using GH_IO.Serialization;
using Rhino; // RhinoDoc
using Rhino.Geometry;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.Display;
using OfficeOpenXml;

namespace WildBoar
{
    internal static class BakeGeoHelper
    {
        /// <summary>
        /// Success means the document returned a non-empty object id, which is left in id; on the
        /// null and unknown-type paths id stays Guid.Empty.
        /// </summary>
        internal static bool AddGeometry(RhinoDoc doc, object goo, ObjectAttributes attr, out Guid id)
        {
            // Set first so the out parameter is assigned on every return path, and so each block
            // below sees a non-empty id only if its own add call produced one.
            id = Guid.Empty;

            if (goo == null) return false;

            // Points
            {
                if (goo is Grasshopper.Kernel.Types.GH_Point ghPoint) id = doc.Objects.AddPoint(ghPoint.Value, attr);
                // A matching type whose add call returns Guid.Empty does not return false here; id
                // stays empty and the search continues through the later blocks, down to the
                // bake-aware fallback.
                if (id != Guid.Empty) return true;
            }

            // Lines
            {
                if (goo is Grasshopper.Kernel.Types.GH_Line ghLine) id = doc.Objects.AddLine(ghLine.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Rectangles
            {
                // Rectangle3d is a value type rather than a Curve, so it is converted to a NURBS
                // curve before being added as a curve object.
                if (goo is Grasshopper.Kernel.Types.GH_Rectangle ghRect) id = doc.Objects.AddCurve(ghRect.Value.ToNurbsCurve(), attr);
                if (id != Guid.Empty) return true;
            }

            // Curves
            // PolyCurves
            {
                if (goo is Grasshopper.Kernel.Types.GH_Curve ghCurve) id = doc.Objects.AddCurve(ghCurve.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Arcs
            {
                if (goo is Grasshopper.Kernel.Types.GH_Arc ghArc) id = doc.Objects.AddArc(ghArc.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Circles
            {
                if (goo is Grasshopper.Kernel.Types.GH_Circle ghCircle) id = doc.Objects.AddCircle(ghCircle.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Surfaces
            {
                // The surface wrapper's value is passed to AddBrep, the same call used for breps
                // in the next block.
                if (goo is Grasshopper.Kernel.Types.GH_Surface ghSurface) id = doc.Objects.AddBrep(ghSurface.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // NURBS
            {
                if (goo is Grasshopper.Kernel.Types.GH_Brep ghBrep) id = doc.Objects.AddBrep(ghBrep.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Extrusions
            {
                if (goo is Grasshopper.Kernel.Types.GH_Extrusion ghExtrusion) id = doc.Objects.AddExtrusion(ghExtrusion.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Meshes
            {
                if (goo is Grasshopper.Kernel.Types.GH_Mesh ghMesh) id = doc.Objects.AddMesh(ghMesh.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // SubD
            {
                // An empty SubD wrapper is not passed to AddSubD; it falls through with id still
                // empty.
                if (goo is Grasshopper.Kernel.Types.GH_SubD ghSubD && ghSubD.Value != null) id = doc.Objects.AddSubD(ghSubD.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Point clouds
            {
                if (goo is Grasshopper.Kernel.Types.GH_PointCloud ghPointCloud) id = doc.Objects.AddPointCloud(ghPointCloud.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Hatch
            {
                if (goo is Grasshopper.Kernel.Types.GH_Hatch ghHatch) id = doc.Objects.AddHatch(ghHatch.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // TextDots
            {
                if (goo is Grasshopper.Kernel.Types.GH_TextDot ghTextDot) id = doc.Objects.AddTextDot(ghTextDot.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Linear Dimension
            {
                if (goo is Grasshopper.Kernel.Types.GH_LinearDimension ghLinearDimension) id = doc.Objects.AddLinearDimension(ghLinearDimension.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Angular Dimension
            {
                if (goo is Grasshopper.Kernel.Types.GH_AngularDimension ghAngularDimension) id = doc.Objects.AddAngularDimension(ghAngularDimension.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Radial Dimension
            {
                if (goo is Grasshopper.Kernel.Types.GH_RadialDimension ghRadialDimension) id = doc.Objects.AddRadialDimension(ghRadialDimension.Value, attr);
                if (id != Guid.Empty) return true;
            }

            // Some other types which don't derive from GH_Geometry

            // BakeAware data
            {
                // Reached by anything not baked above, so built-in wrappers are always tried with
                // the direct document calls first.
                var ghBakeAware = goo as Grasshopper.Kernel.IGH_BakeAwareData;
                // The result and id come straight from the object's own BakeGeometry, so id is not
                // guaranteed to be empty when this returns false.
                if (ghBakeAware != null) return ghBakeAware.BakeGeometry(doc, attr, out id);
            }

            // Unknown geometry type
            {
                // Non-null data with no listed wrapper type and no bake interface ends here with
                // id still Guid.Empty.
                return false; // error
            }
        }
    }
}
