/*
 * Builds a length dimension for a Rhino curve and either draws it or adds it to a document. Create
 * offsets the curve within a plane, puts a tick at each end of the offset running back toward the
 * curve, and labels the offset's midpoint with a prefix plus the scaled length. The resulting
 * object never changes after construction. Draw orients the label from the camera direction each
 * frame, BakeGeometry orients it from the plane normal, and BoundingBox pads the lines by the
 * label's size.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;
using System;
using System.Drawing;
using System.Linq;

namespace WildBoar
{
    class CurveLengthDimensionData
    {
        private readonly Curve _curve;
        private readonly Curve _offsetCurve;
        private readonly Line _arrowStart;
        private readonly Line _arrowEnd;
        private readonly string _text;
        private readonly double _textSize;
        private readonly double _textWidth;
        private readonly Point3d _textPos;
        private readonly Plane _plane;

        private CurveLengthDimensionData(Curve curve, Curve offsetCurve, Line arrowStart, Line arrowEnd, string text, double textSize, double textWidth, Point3d textPos, Plane plane)
        {
            _curve = curve;
            _offsetCurve = offsetCurve;
            _arrowStart = arrowStart;
            _arrowEnd = arrowEnd;
            _text = text;
            _textSize = textSize;
            _textWidth = textWidth;
            _textPos = textPos;
            _plane = plane;
        }

        public BoundingBox BoundingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                box.Union(_arrowEnd.BoundingBox);
                box.Union(_arrowStart.BoundingBox);
                if (_offsetCurve != null)
                {
                    box.Union(_offsetCurve.GetBoundingBox(true));
                }
                // Pads by half the larger of text height and text width because the label sits at
                // the offset midpoint and can stick out past the lines; with size 1 and width 3.2
                // the box grows by 1.6 on every side.
                box.Inflate(Math.Max(_textSize, _textWidth) * 0.5);

                return box;
            }
        }

        /// <summary>
        /// Returns null for a curve whose length is at or below RhinoMath.ZeroTolerance, or when
        /// offsetting yields no curve; format is the prefix written before the length, which is
        /// shown multiplied by factor.
        /// </summary>
        public static CurveLengthDimensionData Create(Curve curve, Plane plane, double offset, string format, double factor)
        {
            // The text height and the tick length, in model units.
            double size = 1.0;
            double length = curve.GetLength();
            if (length <= RhinoMath.ZeroTolerance) return null;

            // Only the first returned offset piece is used below, so an offset that splits into
            // several curves is dimensioned along that piece alone.
            var offsetCurves = curve.Offset(plane, offset, RhinoMath.ZeroTolerance, CurveOffsetCornerStyle.Sharp);
            if (offsetCurves == null || offsetCurves.Length == 0) return null;

            var offsetCurve = offsetCurves[0];

            var start = curve.PointAtStart;
            var end = curve.PointAtEnd;

            var offsetStart = offsetCurve.PointAtStart;
            var offsetEnd = offsetCurve.PointAtEnd;

            double mid = offsetCurve.Domain.Mid;
            var midPt = offsetCurve.PointAt(mid);

            // Each tick points from an offset end back toward the matching curve end, so ticks
            // have a fixed length of size whatever the offset distance is.
            var v1 = start - offsetStart;
            v1.Unitize();
            var v2 = end - offsetEnd;
            v2.Unitize();

            var arrowStart = new Line(offsetStart, offsetStart + v1 * size);
            var arrowEnd = new Line(offsetEnd, offsetEnd + v2 * size);

            // The prefix goes before the length, so the label always carries the length.
            string text = format + (length * factor).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            double textWidth = MeasureTextWidth(text, size);

            return new CurveLengthDimensionData(curve, offsetCurve, arrowStart, arrowEnd, text, size, textWidth, midPt, plane);
        }

        private static double MeasureTextWidth(string text, double size)
        {
            if (string.IsNullOrEmpty(text)) return 0.0;

            // Width is the X extent of the text laid flat in WorldXY at the given height, so it
            // does not depend on the dimension plane.
            var bbox = new Text3d(text, Plane.WorldXY, size).BoundingBox;
            return bbox.Diagonal.X;
        }

        public void Draw(DisplayPipeline display, RhinoViewport viewport, Color color)
        {
            if (_offsetCurve != null)
            {
                display.DrawCurve(_offsetCurve, color, 1);
            }
            display.DrawLine(_arrowStart, color, 1);
            display.DrawLine(_arrowEnd, color, 1);

            if (string.IsNullOrEmpty(_text)) return;

            // upV becomes the text plane's X axis, so the label runs along the offset tangent at
            // its midpoint, or along the plane X axis when there is no offset curve.
            var upV = _offsetCurve != null ? _offsetCurve.TangentAt(_offsetCurve.Domain.Mid) : _plane.XAxis;
            upV.Unitize();

            var camDir = viewport.CameraDirection;
            var cross = Vector3d.CrossProduct(upV, camDir);
            // The label is skipped for this frame when the cross product is not a valid vector.
            if (cross.IsValid == false) return;

            // upV is reversed when its dot product with the camera direction is negative.
            if (Vector3d.Multiply(upV, camDir) < 0.0)
            {
                upV = -upV;
            }

            var textPlane = new Plane(_textPos, upV, cross);

            display.Draw3dText(_text, color, textPlane, _textSize, "Tahoma", false, false);
        }

        /// <summary>
        /// objGuid gets the id of the first object added successfully, tried in the order offset
        /// curve, start tick, end tick. Returns false for a null document, when none of these is
        /// added, or when the text plane cannot be built even though lines were already added; the
        /// text's id is neither returned nor checked.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid objGuid)
        {
            objGuid = Guid.Empty;
            if (doc == null) return false;

            bool ok = false;
            Guid objGuid2 = Guid.Empty;

            if (_offsetCurve != null)
            {
                objGuid = doc.Objects.AddCurve(_offsetCurve, att);
                ok = objGuid != Guid.Empty;
            }

            objGuid2 = doc.Objects.AddLine(_arrowStart, att);

            if (objGuid2 != Guid.Empty)
            {
                if (!ok) objGuid = objGuid2;
                ok = true;
            }

            objGuid2 = doc.Objects.AddLine(_arrowEnd, att);

            if (objGuid2 != Guid.Empty)
            {
                if (!ok) objGuid = objGuid2;
                ok = true;
            }

            if (!ok) return false;

            // Unlike Draw, the label is baked only when an offset curve exists.
            if (string.IsNullOrEmpty(_text) == false && _offsetCurve != null)
            {
                var upV = _offsetCurve.TangentAt(_offsetCurve.Domain.Mid);
                upV.Unitize();
                var plane = _plane;
                // The plane normal stands in for the camera direction, so the baked text does not
                // depend on the view.
                var cross = Vector3d.CrossProduct(upV, plane.ZAxis);
                if (cross.IsValid == false) return false;

                if (Vector3d.Multiply(upV, plane.ZAxis) < 0.0)
                {
                    upV = -upV;
                }

                var textPlane = new Plane(_textPos, upV, cross);

                var text3d = new Text3d(_text, textPlane, _textSize);
                doc.Objects.AddText(text3d, att);
            }

            return true;
        }
    }
}
