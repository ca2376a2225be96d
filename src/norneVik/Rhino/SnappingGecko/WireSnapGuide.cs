/*
 * Stores wire grip anchors, each paired with horizontal guides made from other grips. During a
 * drag, for each anchor shifted by a delta, it takes the first guide near enough in Y and on the
 * expected side in X. Matches go into the caller's list, sorted by relative distance.
 */
using System.Collections.Generic;
using System.Drawing;

namespace norneVik.Rhino.SnappingGecko
{
    public class WireSnapGuide : SnapGuide
    {
        public bool InputWire { get; set; }
    }

    public class WireSnapList
    {
        public Dictionary<WireSnapGuide, List<WireSnapGuide>> Guides { get; set; }

        public WireSnapList()
        {
            Guides = new Dictionary<WireSnapGuide, List<WireSnapGuide>>();
        }

        /// <summary>
        /// The anchor only records the grip position; threshold, pen and InputWire go on each
        /// dependent guide, because FindGuides reads them from the children.
        /// </summary>
        public void AddWireSnap(PointF anchorGrip, IEnumerable<PointF> guideGrips, int distance, Pen pen, bool inputWire)
        {
            WireSnapGuide anchorGuide = new WireSnapGuide()
            {
                Orientation = SnapGuideOrientation.Horizontal,
                Y = anchorGrip.Y,
                X = anchorGrip.X
            };
            var dependentGuides = new List<WireSnapGuide>();

            Guides.Add(anchorGuide, dependentGuides);

            foreach (var guideGrip in guideGrips)
            {
                var guide = new WireSnapGuide()
                {
                    Orientation = SnapGuideOrientation.Horizontal,
                    Y = guideGrip.Y,
                    X = guideGrip.X,
                    InputWire = inputWire,
                    ThresholdDistance = distance,
                    LinePen = pen
                };
                dependentGuides.Add(guide);
            }
        }

        public void FindGuides(float zoomFactor, PointF delta, ref SortedList<float, KeyValuePair<SnapGuide, SnapGuide>> suitableGuides)
        {
            foreach (var key in Guides)
            {
                var anchorGuide = key.Key;
                foreach (WireSnapGuide childGuide in key.Value)
                {
                    var distance = System.Math.Abs((anchorGuide.Y + delta.Y) - childGuide.Y);
                    // True when the shifted anchor lies right of the guide; this must equal the
                    // guide's InputWire flag.
                    bool inputWire = (anchorGuide.X + delta.X) > childGuide.X;
                    // Dividing the threshold by zoomFactor scales it: anchor Y 100, delta Y 5,
                    // guide Y 108, threshold 10, zoom 2 gives distance 3 within the limit 5, so
                    // the key is 0.3.
                    if (distance <= (childGuide.ThresholdDistance / zoomFactor) && childGuide.InputWire == inputWire)
                    {
                        // The key is a ratio, 0 for an exact match, so the list sorts best first;
                        // the caller's comparer never ranks two keys equal, so equal ratios are all kept.
                        suitableGuides.Add(distance / 
                            childGuide.ThresholdDistance, 
                            new KeyValuePair<SnapGuide, SnapGuide>(anchorGuide, childGuide));
                        // Each anchor keeps only the first qualifying guide in list order, not
                        // necessarily the closest.
                        break;

                    }
                }
            }
        }
    }
}
