/*
 * Grasshopper component that reports which texts contain any of a list of keywords. It reads a
 * keyword list, a text list and an optional case-sensitivity flag, then tests each text against
 * the keywords in order. It outputs one boolean per text, in input order, and the ascending
 * indices of the matching texts.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using static Module1;

namespace WildBoar
{
    public class StringSearchComponent : WB_Component
    {
        public StringSearchComponent()
            : base("文本查找", "StrSearch", "Finds which texts contain any of the keywords", "WildBoar", "Text") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(nkf<string>(unchecked(1620501610u - 363572017u ^ 819828568u ^ 819828568u)), nir<string>(unchecked(3013214906u ^ 2234544388u)), GetIdentifierText<string>(unchecked(260792084u + 2344723702u - 2880922955u + 290751428u)), GH_ParamAccess.list);
            pManager.AddTextParameter(ResolveAccessibleName<string>(unchecked(1293710505u - 3225678332u + 3482520839u ^ 1937395597u)), GetLabelText<string>(unchecked(2194002903u + 1497158761u + 1851892371u)), nip<string>(unchecked(2145963585u + 1401377494u - 1931767562u ^ 3397199188u)), GH_ParamAccess.list);
            pManager.AddBooleanParameter(niu<string>(unchecked(3046461651u ^ 3043596638u)), nio<string>(unchecked(692085581u - 3929503939u)), nip<string>(unchecked(979506059u + 1349351728u - 1106977873u ^ 2245093987u ^ 2245093987u)), GH_ParamAccess.item, false);
            // The flag input is optional, so an unconnected flag leaves the default false and
            // matching ignores case.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter(ResolveSearchText<string>(unchecked(2424033865u - 1842073429u)), njs<string>(unchecked(126411841u - 3057065299u - 1578954760u ^ 489639954u)), nif<string>(unchecked(4109918212u + 3634300338u + 4270176777u - 4103396884u)), GH_ParamAccess.list);
            pManager.AddIntegerParameter(GetErrorText<string>(unchecked((723016715u - 1900162863u ^ 3856406787u) + 802546125u)), nkf<string>(unchecked((1756550211u ^ 2934556262u) - 1603846253u ^ 3592805134u ^ 3592805134u)), nkf<string>(unchecked(1517971404u - 2335392522u + 1287728001u + 1602385974u)), GH_ParamAccess.list);
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            List<string> searchPatterns = new List<string>();

            // If either list cannot be read, the method returns early and sets no outputs.
            if (!DA.GetDataList<string>(0, searchPatterns))
            {
                return;
            }

            List<string> textList = new List<string>();

            if (!DA.GetDataList<string>(1, textList))
            {
                return;
            }

            bool caseSensitive = false;

            DA.GetData<bool>(2, ref caseSensitive);

            List<bool> found = new List<bool>(textList.Count);

            List<string> loweredSearchPatterns = new List<string>();

            // Null or empty keywords are dropped, because string.Contains with an empty string
            // returns true and would match every non-empty text.
            foreach (string item in searchPatterns)
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                // When case is ignored, keywords and texts are both folded with ToLowerInvariant,
                // so the comparison stays consistent across cultures.
                loweredSearchPatterns.Add(caseSensitive ? item : item.ToLowerInvariant());
            }

            List<int> matchIndex = new List<int>();

            // Example with case ignored: keywords ["Cat", ""] and texts ["a cat", null, "dog"]
            // give patterns ["cat"], found [true, false, false] and matchIndex [0].
            for (int i = 0; i < textList.Count; i++)
            {
                string str = textList[i];

                string lowered = str == null ? null : (caseSensitive ? str : str.ToLowerInvariant());

                string text = lowered;

                bool matched = false;

                foreach (string item in loweredSearchPatterns)
                {
                    // A null or empty text never matches, so it is reported as false.
                    if (string.IsNullOrEmpty(text))
                    {
                        continue;
                    }

                    // Contains compares ordinally, and a match can fall anywhere inside the text.
                    if (text.Contains(item))
                    {
                        matched = true;

                        matchIndex.Add(i);

                        // Stopping at the first hit adds each index at most once, so matchIndex
                        // stays ascending and free of duplicates.
                        break;
                    }
                }

                found.Add(matched);
            }

            // found always has one entry per input text. matchIndex holds only the positions that
            // matched.
            DA.SetDataList(0, found);

            DA.SetDataList(1, matchIndex);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.文本查找;
            }
        }

        /// <summary>
        /// The fixed GUID identifies this component type, so it must stay the same for saved
        /// documents to find the component again.
        /// </summary>
        public override Guid ComponentGuid => new Guid(GetLabelText<string>(unchecked(3794116723u + 1837796169u + 986689677u - 696069622u ^ 2706151414u ^ 2706151414u)));
    }
}
