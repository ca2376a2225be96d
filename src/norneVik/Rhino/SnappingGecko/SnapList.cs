/*
 * Keeps snap lines built from rectangles and pivot points, and matches moving anchors against
 * fixed guides. Anchors describe the dragged item and guides describe the targets. The Add methods
 * fill both sets: a rectangle becomes its four edges, and a pivot becomes one horizontal and one
 * vertical line, each keyed by the span it covers. The Find methods shift every anchor by a drag
 * offset and collect anchor–guide pairs within a zoom-scaled threshold into a list the caller
 * owns, sorted by score. The lists must be filled before searching, and nothing here clears them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace norneVik.Rhino.SnappingGecko
{
    /// <summary>
    /// Horizontal entries are lines of constant Y keyed by their X span; vertical entries are lines
    /// of constant X keyed by their Y span.
    /// </summary>
    public class SnapList
    {
        /// <summary>
        /// Lines of the dragged item; the Find methods offset their positions by the drag delta
        /// before comparing.
        /// </summary>
        public SortedList<FloatRange, SnapGuide> HorizontalAnchors { get; set; }
        public SortedList<FloatRange, SnapGuide> VerticalAnchors { get; set; }

        /// <summary>
        /// Fixed target lines; only these are filtered against the visible search window in the
        /// Find methods.
        /// </summary>
        public SortedList<FloatRange, SnapGuide> HorizontalGuides { get; set; }
        public SortedList<FloatRange, SnapGuide> VerticalGuides { get; set; }

        public SnapList()
        {
            // All four lists use the same comparer for range keys. That comparer also decides
            // whether a second Add with an equal range is accepted, because SortedList.Add rejects
            // a key the comparer reports as already present.
            HorizontalAnchors = new SortedList<FloatRange, SnapGuide>(new EqualityComparer<FloatRange>());
            VerticalAnchors = new SortedList<FloatRange, SnapGuide>(new EqualityComparer<FloatRange>());
            HorizontalGuides = new SortedList<FloatRange, SnapGuide>(new EqualityComparer<FloatRange>());
            VerticalGuides = new SortedList<FloatRange, SnapGuide>(new EqualityComparer<FloatRange>());
        }

        public void AddAnchorsFromBounds(RectangleF bounds, int distance = 0, Pen pen = null)
        {
            AddFromBounds(bounds, distance, pen, HorizontalAnchors, VerticalAnchors);
        }

        public void AddGuidesFromBounds(RectangleF bounds, int distance, Pen pen)
        {
            AddFromBounds(bounds, distance, pen, HorizontalGuides, VerticalGuides);
        }

        public void AddPivotAnchors(PointF pivot, int distance = 0, Pen pen = null)
        {
            // With RectangleF.Empty both anchor lines have zero length and a zero-width range key,
            // so only the pivot's X and Y matter when matching.
            AddPivot(pivot, RectangleF.Empty, distance, pen, HorizontalAnchors, VerticalAnchors);
        }

        public void AddPivotGuides(PointF pivot, RectangleF bounds, int distance, Pen pen)
        {
            AddPivot(pivot, bounds, distance, pen, HorizontalGuides, VerticalGuides);
        }

        /// <summary>
        /// Places a horizontal line through pivot.Y across the bounds' width and a vertical line
        /// through pivot.X across their height, so the rectangle sets only the extent and key, not
        /// the line positions.
        /// </summary>
        private void AddPivot(
            PointF pivot,
            RectangleF bounds,
            int distance,
            Pen pen,
            SortedList<FloatRange, SnapGuide> targetHorizontalList,
            SortedList<FloatRange, SnapGuide> targetVerticalList)
        {
            FloatRange xRange = new FloatRange(bounds.Left, bounds.Right);
            SnapGuide xGuide = new SnapGuide
            {
                Orientation = SnapGuideOrientation.Horizontal,
                Y = pivot.Y,
                X = bounds.Left,
                Length = bounds.Width,
                ThresholdDistance = distance,
                LinePen = pen
            };

            FloatRange yRange = new FloatRange(bounds.Top, bounds.Bottom);
            SnapGuide yGuide = new SnapGuide
            {
                Orientation = SnapGuideOrientation.Vertical,
                X = pivot.X,
                Y = bounds.Top,
                Length = bounds.Height,
                ThresholdDistance = distance,
                LinePen = pen
            };

            targetHorizontalList.Add(xRange, xGuide);
            targetVerticalList.Add(yRange, yGuide);
        }


        private void AddFromBounds
            (RectangleF bounds,
            int distance,
            Pen pen,
            SortedList<FloatRange, SnapGuide> targetHorizontalList,
            SortedList<FloatRange, SnapGuide> targetVerticalList)
        {
            // Each edge is keyed by its span along its own direction. For bounds (10, 20, 30, 40),
            // top Y=20 and bottom Y=60 both run over X 10..40, and left X=10 and right X=40 both
            // run over Y 20..60.
            FloatRange xRange = new FloatRange(bounds.Left, bounds.Right);
            SnapGuide xTopGuide = new SnapGuide
            {
                Orientation = SnapGuideOrientation.Horizontal,
                Y = bounds.Top,
                X = bounds.Left,
                Length = bounds.Width,
                ThresholdDistance = distance,
                LinePen = pen
            };

            SnapGuide xBottomGuide = new SnapGuide
            {
                Orientation = SnapGuideOrientation.Horizontal,
                Y = bounds.Bottom,
                X = bounds.Left,
                Length = bounds.Width,
                ThresholdDistance = distance,
                LinePen = pen
            };


            FloatRange yRange = new FloatRange(bounds.Top, bounds.Bottom);
            SnapGuide yLeftGuide = new SnapGuide
            {
                Orientation = SnapGuideOrientation.Vertical,
                X = bounds.Left,
                Y = bounds.Top,
                Length = bounds.Height,
                ThresholdDistance = distance,
                LinePen = pen
            };

            SnapGuide yRightGuide = new SnapGuide
            {
                Orientation = SnapGuideOrientation.Vertical,
                X = bounds.Right,
                Y = bounds.Top,
                Length = bounds.Height,
                ThresholdDistance = distance,
                LinePen = pen
            };

            // Top and bottom share one key, as do left and right, so the second Add of each pair
            // succeeds only if the comparer does not report that key as already present.
            targetHorizontalList.Add(xRange, xTopGuide);
            targetVerticalList.Add(yRange, yLeftGuide);

            targetHorizontalList.Add(xRange, xBottomGuide);
            targetVerticalList.Add(yRange, yRightGuide);
        }

        /// <summary>
        /// Appends (anchor, guide) pairs whose Y positions come close once the anchors are moved by
        /// delta; the list is not cleared first. The float key is the score, and SortedList.Add
        /// throws if two matches produce exactly the same score.
        /// </summary>
        public void FindHorizontalGuides(
            PointF canvasLocation,
            RectangleF visibleCanvas,
            float zoomFactor,
            float snapRadius,
            PointF delta,
            ref SortedList<float, KeyValuePair<SnapGuide, SnapGuide>> suitableHorizontalGuides,
            bool copyMode = false
        )
        {
            // The search window along X is the cursor position plus or minus snapRadius, clipped
            // to the visible canvas; X=500, radius 50 and visible 0..520 give 450..520.
            float anchorStart = Math.Max((float)canvasLocation.X - snapRadius, visibleCanvas.Left);
            float anchorEnd = Math.Min((float)canvasLocation.X + snapRadius, visibleCanvas.Right);

            foreach (KeyValuePair<FloatRange, SnapGuide> sectionGuide in HorizontalGuides)
            {
                FloatRange section = sectionGuide.Key;
                SnapGuide guide = sectionGuide.Value;

                if (!(section.End > anchorStart))
                    continue;

                // Breaking here treats the list as ordered by start, so after one guide starts at
                // or past the window end, no later guide is examined.
                if (section.Start >= anchorEnd)
                    break;

                foreach (KeyValuePair<FloatRange, SnapGuide> anchorGuide in HorizontalAnchors)
                {
                    SnapGuide anchor = anchorGuide.Value;
                    // The limit is the threshold divided by zoomFactor, so it shrinks as zoom
                    // grows. The score divides by the unscaled threshold and so lies in
                    // 0..1/zoomFactor. With threshold 8, zoom 2, anchor Y 100, delta Y 3 and guide
                    // Y 105, the distance is 2, which is within 4, giving a score of 0.25.
                    float distYPivot = Math.Abs((anchor.Y + delta.Y) - guide.Y);
                    if (distYPivot <= guide.ThresholdDistance / zoomFactor)
                        suitableHorizontalGuides.Add(
                            distYPivot / guide.ThresholdDistance,
                            new KeyValuePair<SnapGuide, SnapGuide>(anchor, guide));
                }
            }

            // Copy mode also pairs each anchor with itself. Its distance from its own unmoved
            // position is just the absolute value of delta.Y, so this check ignores the search
            // window and the guides entirely.
            if (copyMode)
            {
                foreach (KeyValuePair<FloatRange, SnapGuide> sectionGuide in HorizontalAnchors)
                {
                    SnapGuide anchor = sectionGuide.Value;
                    float distYPivot = Math.Abs(delta.Y);
                    if (distYPivot <= anchor.ThresholdDistance / zoomFactor)
                        suitableHorizontalGuides.Add(
                            distYPivot / anchor.ThresholdDistance,
                            new KeyValuePair<SnapGuide, SnapGuide>(anchor, anchor));
                }
            }
        }

        /// <summary>
        /// Mirrors FindHorizontalGuides on the other axis: the window runs along Y, and anchors are
        /// compared by their X shifted by delta.X.
        /// </summary>
        public void FindVerticalGuides(
            PointF canvasLocation,
            RectangleF visibleCanvas,
            float zoomFactor,
            float snapRadius,
            PointF delta,
            ref SortedList<float, KeyValuePair<SnapGuide, SnapGuide>> suitableVerticalGuides,
            bool copyMode = false
        )
        {
            float anchorStart = Math.Max((float)canvasLocation.Y - snapRadius, visibleCanvas.Top);
            float anchorEnd = Math.Min((float)canvasLocation.Y + snapRadius, visibleCanvas.Bottom);

            foreach (KeyValuePair<FloatRange, SnapGuide> sectionGuide in VerticalGuides)
            {
                FloatRange section = sectionGuide.Key;
                SnapGuide guide = sectionGuide.Value;

                if (!(section.End > anchorStart))
                    continue;

                if (section.Start >= anchorEnd)
                    break;

                foreach (KeyValuePair<FloatRange, SnapGuide> anchorGuide in VerticalAnchors)
                {
                    SnapGuide anchor = anchorGuide.Value;
                    float distXPivot = Math.Abs((anchor.X + delta.X) - guide.X);
                    if (distXPivot <= guide.ThresholdDistance / zoomFactor)
                        suitableVerticalGuides.Add(
                            distXPivot / guide.ThresholdDistance,
                            new KeyValuePair<SnapGuide, SnapGuide>(anchor, guide));
                }
            }

            // Self-pairing scores the absolute value of delta.X against each anchor's own
            // threshold, as the horizontal copy mode does for Y.
            if (copyMode)
            {
                foreach (KeyValuePair<FloatRange, SnapGuide> sectionGuide in VerticalAnchors)
                {
                    SnapGuide anchor = sectionGuide.Value;
                    float distXPivot = Math.Abs(delta.X);
                    if (distXPivot <= anchor.ThresholdDistance / zoomFactor)
                        suitableVerticalGuides.Add(
                            distXPivot / anchor.ThresholdDistance,
                            new KeyValuePair<SnapGuide, SnapGuide>(anchor, anchor));
                }
            }
        }

        /// <summary>
        /// Gives the signed offset along the shared direction of two parallel lines: the difference
        /// of top Y values for vertical lines, or of left X values for horizontal ones. Lines of
        /// different orientation yield positive infinity; anchor Y 30 and guide Y 10 give 20.
        /// </summary>
        public static float AnchorGuideDistance(SnapGuide anchor, SnapGuide guide)
        {
            if (anchor.Orientation != guide.Orientation)
                return float.PositiveInfinity;

            return anchor.Orientation == SnapGuideOrientation.Vertical ? anchor.Y - guide.Y : anchor.X - guide.X;
        }
    }
}
