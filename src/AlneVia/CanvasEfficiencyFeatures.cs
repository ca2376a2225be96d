/*
 * Builds the mini canvas menu's toggle list and controls canvas grid visibility. Each menu entry
 * pairs a label with getter and setter lambdas that read and change static state on a feature
 * class, and some entries add an accessory control. The grid is hidden by setting the alpha of the
 * skin's grid colour to zero and shown by restoring the alpha of the first colour this code saw.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using WildBoar;

namespace AlneVia
{
    public static class CanvasEfficiencyFeatures
    {
        /// <summary>Top-level toggles surfaced in the mini canvas menu.</summary>
        public static List<GhMiniFeature> All()
        {
            // A new list with new lambdas is built on every call, and each lambda reads its
            // feature's state only when it is invoked. Every entry except the mesh-edge one sets
            // Persist.
            return new List<GhMiniFeature>
            {
                new GhMiniFeature
                {
                    Name = "캔버스 북마크",
                    Description = "숫자키로 줌 저장   ``+숫자로 불러오기",
                    IsToggle = true,
                    Persist = true,
                    GetChecked = () => CanvasBookmarks.Enabled,
                    SetChecked = v => { if (v) CanvasBookmarks.Enable(); else CanvasBookmarks.Disable(); }
                },
                new GhMiniFeature
                {
                    Name = "컴포넌트 검색",
                    Description = "노드 풀 탐색   F",
                    IsToggle = true,
                    Persist = true,
                    GetChecked = () => ComponentFinder.Enabled,
                    SetChecked = v => { if (v) ComponentFinder.Enable(); else ComponentFinder.Disable(); }
                },
                new GhMiniFeature
                {
                    Name = "PY 캔버스 격리",
                    Description = "클릭한 Python 블록만 열림 (새 창)   캔버스 PyBlock 더블클릭",
                    IsToggle = true,
                    Persist = true,
                    GetChecked = () => GhPythonAccelerator.IsIsolated(),
                    SetChecked = v => GhPythonAccelerator.SetIsolated(v)
                },
                new GhMiniFeature
                {
                    Name = "검색 결과 수정",
                    Description = "검색 결과 목록을 여러 줄로 + ctrl 오픈 필드",
                    IsToggle = true,
                    Persist = true,
                    GetChecked = () => SearchResultBoost.IsBoosted(),
                    SetChecked = v => SearchResultBoost.SetBoosted(v),
                    CreateAccessory = () => SearchResultBoost.CreateCountBox()
                },
                new GhMiniFeature
                {
                    Name = "메시 가시화 가장자리",
                    Description = "메시 프리뷰 가장자리 처리",
                    IsToggle = true,
                    GetChecked = () => PreviewTweaks.MeshEdgesEnabled,
                    SetChecked = v => PreviewTweaks.SetMeshEdges(v)
                },
                new GhMiniFeature
                {
                    Name = "선 레이어에 있을 시",
                    Description = "두껍게 표시",
                    IsToggle = true,
                    Persist = true,
                    GetChecked = () => WireThickening.Enabled,
                    SetChecked = v => WireThickening.SetEnabled(v),
                    CreateAccessory = () => WireThickening.CreateFactorBox()
                },
                new GhMiniFeature
                {
                    Name = "돋보기 박스 너비 증가",
                    Description = "돋보기 각도 증가",
                    IsToggle = true,
                    Persist = true,
                    GetChecked = () => ZoomBoxWidener.Enabled,
                    SetChecked = v => ZoomBoxWidener.SetEnabled(v),
                    CreateAccessory = () => ZoomBoxWidener.CreateWidthBox()
                },
                new GhMiniFeature
                {
                    Name = "컴포넌트 텍스트 사용자화",
                    Description = "컴포넌트 텍스트 사용자화가능",
                    IsToggle = true,
                    Persist = true,
                    GetChecked = () => GhTitleCustom.Enabled,
                    SetChecked = v => GhTitleCustom.SetEnabled(v),
                    CreateAccessory = () => GhTitleCustom.CreateTextBox(),
                    AccessoryWidth = 120
                },
                new GhMiniFeature
                {
                    Name = "계산기",
                    Description = "툴바 계산기 그룹 표시",
                    IsToggle = true,
                    Persist = true,
                    GetChecked = () => ToolbarCalculator.Enabled,
                    SetChecked = v => ToolbarCalculator.SetEnabled(v)
                }
            };
        }
    }

    /// <summary>
    /// Canvas grid visibility, driven through the alpha channel of the skin's grid colour.
    /// </summary>
    public static class CanvasGridState
    {
        /// <summary>
        /// The first grid colour seen by GetShown or SetShown. Its alpha and RGB are used to
        /// restore the grid after it has been hidden.
        /// </summary>
        static Color _gridOriginal;
        static bool _gridOriginalCached;

        /// <summary>
        /// Only the first call stores a colour, so later hides cannot overwrite it. If the grid is
        /// already transparent at that first call, the stored alpha is 0, and SetShown falls back
        /// to 40.
        /// </summary>
        static void CacheGridOriginal(Color current)
        {
            if (!_gridOriginalCached) { _gridOriginal = current; _gridOriginalCached = true; }
        }

        /// <summary>
        /// Reading the grid colour also caches it, so calling this before any hide records the
        /// visible colour. It reports true if reading the skin throws.
        /// </summary>
        public static bool GetShown()
        {
            try
            {
                Color g = GH_Skin.canvas_grid;
                CacheGridOriginal(g);
                return g.A > 0;
            }
            catch { return true; }
        }

        /// <summary>
        /// Any exception from the skin or the canvas is caught and discarded, so the caller gets no
        /// sign that a change did not take effect.
        /// </summary>
        public static void SetShown(bool shown)
        {
            try
            {
                Color g = GH_Skin.canvas_grid;
                CacheGridOriginal(g);
                // Showing restores the cached RGB with the cached alpha. Hiding keeps the current
                // RGB and only zeroes the alpha. For example, with a cached colour of (A 60, 200,
                // 200, 200): hide gives (0, 200, 200, 200) and show gives (60, 200, 200, 200).
                // With a cached alpha of 0, show gives alpha 40.
                Color wanted = shown
                    ? Color.FromArgb(_gridOriginal.A > 0 ? _gridOriginal.A : 40, _gridOriginal.R, _gridOriginal.G, _gridOriginal.B)
                    : Color.FromArgb(0, g.R, g.G, g.B);
                GH_Skin.canvas_grid = wanted;

                // The active canvas is redrawn so the new grid colour appears at once. If no
                // canvas is active, this step is skipped and only the skin value changes.
                GH_Canvas c = Instances.ActiveCanvas;
                if (c != null)
                {
                    c.Refresh();
                }
            }
            catch { }
        }
    }
}
