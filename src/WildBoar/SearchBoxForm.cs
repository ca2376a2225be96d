/*
 * Shows a borderless popup over a Grasshopper canvas that searches the component library as the
 * user types and inserts the chosen object at a fixed screen point. Text changes are debounced
 * into RebuildResults, which either recognises typed literal input as a single implied object or
 * scores library proxies by name, description or port text, depending on three check boxes, and
 * keeps at most 15 hits. LayoutHits then measures and colours each hit and stacks the rows upward
 * from the search box, and LayoutPopup resizes the window around the base point and keeps it on
 * screen. Painting reads the shared hit list, selected index and message. Enter, a click or the
 * mouse picks a hit, and InsertComponent instantiates it on the canvas before closing the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Point = System.Drawing.Point;

namespace WildBoar
{
    /// <summary>
    /// 无边框浮动搜索窗口：
    ///   * 每行 = 半透明图标 + 组件名 + 分隔 + 组件描述；
    ///   * 最多显示 MaxResults 条匹配结果；
    ///   * 搜索框在底部、固定不动，结果在上方展开；
    ///   * 复合搜索模式：组件名称 / 组件注释 / 端口注释可多选，默认名称开启；
    ///   * 关闭：Esc / 失焦。
    /// </summary>
    public class SearchBoxForm : Form
    {
        // 最多显示的结果数
        private const int MaxResults = 15;

        // 结果行内容高度（图标 + 文字的区域高度）
        private static readonly int RowContentHeight = Global_Proc.UiAdjust(26);

        // 每行之间的最小间距（仅结果列表，搜索框不受影响）
        private const int RowSpacing = 10;                              // 10 物理像素

        // 复合搜索模式的勾选行高度
        private static readonly int ChkRowHeight = Global_Proc.UiAdjust(26);

        // 搜索框文本区最小高度（保持一个对象高度）
        private static readonly int SearchBoxHeight = Global_Proc.UiAdjust(24);
        /// <summary>
        /// Before adjustment the icon spans x 5 to 29 and the name starts at 35, which leaves a
        /// 6-unit gap after the icon. NameGap separates the measured name from the description that
        /// PaintHits draws after it.
        /// </summary>
        private static readonly int IconLeft = Global_Proc.UiAdjust(5);                   // 左侧安全间距 5px
        private static readonly int IconSize = Global_Proc.UiAdjust(24);                  // 图标 24×24（逻辑单位）
        private static readonly int NameLeft = Global_Proc.UiAdjust(35);                // 名称起始 X（图标右侧留出间距）
        private static readonly int NameGap = Global_Proc.UiAdjust(8);                  // 名称与注释之间的固定间距

        // 勾选框区域参数：三个复选框宽度相等，中间间隙相同，整体动态居中
        private const int ChkBoxWidth = 90;         // 每个复选框宽度
        /// <summary>
        /// Three boxes of 90 and two gaps of 12 make a group 294 wide, which CenterCheckboxes
        /// centres in the check row. These two values are used as they stand, without UiAdjust,
        /// unlike the row heights above.
        /// </summary>
        private const int ChkGap = 12;             // 相邻复选框间隙
        // 窗口固定宽度（用户约定）
        private const int FormWidth = 400;

        /// <summary>
        /// _basePoint is in screen coordinates. LayoutPopup passes it to Screen.FromPoint and
        /// centres the window on it, and InsertComponent converts it to canvas client pixels and
        /// then to canvas space to place the new object.
        /// </summary>
        private readonly GH_Canvas _canvas;
        private readonly Point     _basePoint;

        /// <summary>
        /// Set at the start of InsertComponent. It makes a second click or Enter do nothing, and it
        /// stops the Deactivate handler from closing the form once insertion has begun, so the Hide
        /// and Close at the end of InsertComponent end the popup.
        /// </summary>
        private bool _inserted;

        private TextBox _txtSearch;
        private CheckBox _chkName;
        private CheckBox _chkDesc;
        private CheckBox _chkPort;
        private Panel _chkPanel;
        private HitPanel _pnlHits;

        /// <summary>
        /// Index into _hitList. Index 0 is the best hit and is drawn in the bottom row, next to the
        /// search box. It can become -1 when the mouse moves over no row, and SelectedHit clamps it
        /// when a hit is read.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// A non-empty _message switches the hit panel to message mode: PnlHits_Paint draws only
        /// this text, and the panel shrinks to one row.
        /// </summary>
        private string _message;
        /// <summary>
        /// List order is rank order. RebuildResults refills the list from scratch on each search,
        /// and LayoutHits gives every entry its Region and coloured spans.
        /// </summary>
        private readonly List<Hit> _hitList = new List<Hit>();

        // 端口说明缓存（按组件 Guid）
        private static readonly Dictionary<Guid, string> _portDescCache = new Dictionary<Guid, string>();

        // ---- Implied-object detection (处理 "2", "pt", "30,40", "1.3..5" 等特殊输入) ----
        // 参考 Grasshopper 原版 GH_SearchBox：输入可能不是组件关键字，而是直接需要
        // 实例化为某个特定对象（数字滑块、PT点、范围滑块等）。此时搜索结果只有这一项。

        // 候选按下 Enter 时直接插入的对象描述（Guid + 可选初始化字符串 / 点）
        private sealed class ImpliedObject
        {
            /// <summary>
            /// Point stays Point3d.Unset except for coordinate input. InitCode goes to
            /// InstantiateNewObject for every other implied kind and may be null, as for a bare
            /// "//", "~" or single operator character.
            /// </summary>
            public Guid    Guid;
            public string  InitCode;
            public Point3d Point = Point3d.Unset;
        }

        // Implied-object Guids（与 Grasshopper 原版保持一致）
        private static readonly Guid TimeGuid     = new Guid("{F8A94819-1E2B-4D67-9100-9E983AC493CC}"); // Time range
        private static readonly Guid DateGuid     = new Guid("{AB898D46-B8B3-4ED5-B28F-4F8047920262}"); // Date
        private static readonly Guid PiGuid       = new Guid("{0D2CCFB3-9D41-4759-9452-DA6A522C3EAA}"); // Pi
        private static readonly Guid FunctionGuid = new Guid("{9DF5E896-552D-4c8c-B9CA-4FC147FFA022}"); // Function (f(x))
        private static readonly Guid PointGuid    = new Guid("{FBAC3E32-F100-4292-8692-77240A42FD1A}"); // Point

        // 运算符符号 → 组件 Guid
        private static readonly KeyValuePair<string, Guid>[] OperatorGuids = new KeyValuePair<string, Guid>[]
        {
            new KeyValuePair<string, Guid>("+", new Guid("{A0D62394-A118-422D-ABB3-6AF115C75B25}")), // Addition
            new KeyValuePair<string, Guid>("-", new Guid("{9C007A04-D0D9-48E4-9DA3-9BA142BC4D46}")), // Subtraction
            new KeyValuePair<string, Guid>("*", new Guid("{CE46B74E-00C9-43C4-805A-193B69EA4A11}")), // Multiplication
            new KeyValuePair<string, Guid>("/", new Guid("{9C85271F-89FA-4e9f-9F4A-D75802120CCC}")), // Division
            new KeyValuePair<string, Guid>("\\", new Guid("{54DB2568-3441-4ae2-BCEF-92C4CC608E11}")), // Inverse
            new KeyValuePair<string, Guid>("%", new Guid("{431BC610-8AE1-4090-B217-1A9D9C519FE2}")), // Fraction
            new KeyValuePair<string, Guid>("&", new Guid("{2013E425-8713-42e2-A661-B57E78840337}")), // Cross
            new KeyValuePair<string, Guid>("<", new Guid("{AE840986-CADE-4e5a-96B0-570F007D4FC0}")), // Less than
            new KeyValuePair<string, Guid>(">", new Guid("{30D58600-1AAB-42db-80A3-F1EA6C4269A0}")), // Greater than
            new KeyValuePair<string, Guid>("=", new Guid("{5DB0FB89-4F22-4f09-A777-FA5E55AED7EC}"))  // Equality
        };

        /// <summary>
        /// basePoint is the screen point on which the search box is centred and where the inserted
        /// object is placed.
        /// </summary>
        public SearchBoxForm(GH_Canvas canvas, Point basePoint)
        {
            _canvas     = canvas;
            _basePoint  = basePoint;
            // This must be set before InitializeUI runs. InitializeUI calls SetDefaultMessage,
            // which runs LayoutPopup, and LayoutPopup sizes the window from _formWidth; left at
            // zero, the first SetBounds would give a window with no width.
            _formWidth  = FormWidth;        // 先给默认宽度，供高度阶段测量
            InitializeUI();
        }

        #region UI 构造

        private void InitializeUI()
        {
            // Layout is suspended while the docked panels are created, so docking is computed
            // once, by the PerformLayout call at the end.
            SuspendLayout();
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // The one-pixel padding keeps the docked children off the outer edge, so the frame
            // that OnPaint draws stays visible.
            Padding = new Padding(1);

            // --- 复合搜索模式勾选行 ---
            _chkPanel = new Panel
            {
                Dock   = DockStyle.Bottom,
                Height = ChkRowHeight,
            };
            // 三个复选框宽度相等，中间间隙相同，整体动态居中（当前窗口宽度计算）
            _chkName = MakeCheckBox("组件名称", true);
            _chkDesc = MakeCheckBox("组件注释", false);
            _chkPort = MakeCheckBox("端口注释", false);
            // Toggling a mode re-runs the search at once, without the typing debounce. LayoutHits
            // also picks coloured or plain spans from these boxes, so the highlighting changes
            // along with the results.
            _chkName.CheckedChanged += (s, e) => RebuildResults();
            _chkDesc.CheckedChanged += (s, e) => RebuildResults();
            _chkPort.CheckedChanged += (s, e) => RebuildResults();
            _chkPanel.Controls.Add(_chkName);
            _chkPanel.Controls.Add(_chkDesc);
            _chkPanel.Controls.Add(_chkPort);
            // The panel only has its real width after docking. The boxes are therefore recentred
            // on every resize, and once more after the first layout.
            _chkPanel.Resize += (s, e) => CenterCheckboxes();

            Panel pnlSearchBoxHolder = new Panel
            {
                Dock        = DockStyle.Bottom,
                Height      = SearchBoxHeight,
                Padding     = new Padding(6, 2, 6, 2),
                BackColor   = Color.White,
            };

            // 搜索框：白色背景，无边框
            _txtSearch = new TextBox
            {
                AutoCompleteMode = AutoCompleteMode.SuggestAppend,
                BorderStyle      = BorderStyle.None,
                BackColor        = Color.White,
                Dock             = DockStyle.Fill,
                Font             = new Font("Microsoft YaHei UI", 10f, FontStyle.Regular, GraphicsUnit.Point, 0),
                TextAlign        = HorizontalAlignment.Center,
                WordWrap         = false,
            };
            _txtSearch.KeyDown  += TxtSearch_KeyDown;
            // Each keystroke stops and restarts this 80 ms timer, so RebuildResults runs once, 80
            // ms after the last change; typing a word quickly causes a single search rather than
            // one per letter. Exceptions from a search are swallowed inside the tick handler.
            _searchDebounce = new Timer { Interval = 80 };
            _searchDebounce.Tick += (s, e) => {
                _searchDebounce.Stop();
                try { RebuildResults(); } catch { }
            };
            _txtSearch.TextChanged += (s, e) => {
                _searchDebounce.Stop();
                _searchDebounce.Start();
            };
            pnlSearchBoxHolder.Controls.Add(_txtSearch);

            // The hit panel is docked to the top, while the check row and the search box are
            // docked to the bottom. As LayoutHits changes the panel height, the results grow
            // upward, away from the search box.
            _pnlHits = new HitPanel
            {
                Dock = DockStyle.Top,
            };
            _pnlHits.Paint      += PnlHits_Paint;
            // A click anywhere on the hit panel inserts the current selection. MouseMove has
            // already selected the row under the pointer, and a click outside every row falls back
            // to the first hit through SelectedHit.
            _pnlHits.MouseDown  += (s, e) => InsertComponent();
            _pnlHits.MouseMove  += PnlHits_MouseMove;

            // WinForms docks controls in reverse order of the Controls collection. The search-box
            // holder, added last, takes the bottom edge first, and the check row sits just above
            // it.
            Controls.Add(_chkPanel);
            Controls.Add(_pnlHits);
            Controls.Add(pnlSearchBoxHolder);

            FormBorderStyle = FormBorderStyle.None;
            ControlBox      = false;
            MaximizeBox     = false;
            MinimizeBox     = false;
            ShowIcon        = false;
            ShowInTaskbar   = false;
            StartPosition   = FormStartPosition.Manual;
            SizeGripStyle   = SizeGripStyle.Hide;
            // KeyPreview lets the form's KeyDown see Escape before the text box does, so Escape
            // closes the popup whichever control has focus.
            KeyPreview      = true;

            this.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Cancel)
                    Close();
            };
            // Losing focus closes the popup, except after insertion has begun; in that case
            // InsertComponent closes it itself.
            this.Deactivate += (s, e) =>
            {
                if (!_inserted)
                    Close();
            };

            // Activation and focus run once the window is visible, so typing goes straight into
            // the search box; failures are ignored.
            this.Shown += (s, e) =>
            {
                try
                {
                    this.Activate();
                    _txtSearch.Focus();
                }
                catch { /* ignore */ }
            };

            // With AutoScaleMode.None, WinForms does not rescale the pixel sizes set here; sizes
            // come only from the constants above.
            AutoScaleMode = AutoScaleMode.None;
            // Puts the hint text in the hit panel and triggers the first LayoutPopup, which sets
            // the initial bounds around the base point.
            SetDefaultMessage();

            ResumeLayout(false);
            PerformLayout();

            // 首次布局后，居中复选框
            CenterCheckboxes();
        }

        // 黑色细边框
        protected override void OnPaint(PaintEventArgs e)
        {
            // The rectangle is one pixel smaller than the client area because a one-pixel pen
            // drawing a rectangle of width w covers w + 1 pixels.
            base.OnPaint(e);
            using (var pen = new Pen(Color.Black))
                e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }
        #endregion

        #region 搜索框外层面板

        /// <summary>
        /// Each box is created at (0, 2) with the fixed width and a height 4 less than the row,
        /// which leaves 2 pixels above and below. CenterCheckboxes sets the X positions later.
        /// </summary>
        private WbCheckBox MakeCheckBox(string text, bool checkedState)
        {
            return new WbCheckBox
            {
                Text      = text,
                Checked   = checkedState,
                AutoSize  = false,
                Size      = new Size(ChkBoxWidth, ChkRowHeight - 4),
                Location  = new Point(0, 2),
                Font      = Font,
            };
        }

        // 三个复选框动态居中（基于当前窗口客户区宽度，复选框宽度固定为 ChkBoxWidth）
        private void CenterCheckboxes()
        {
            if (_chkPanel == null || _chkName == null) return;
            int totalW = _chkPanel.ClientSize.Width;
            int groupW = 3 * ChkBoxWidth + 2 * ChkGap;   // 294
            // Example: a panel 398 wide gives (398 - 294) / 2 = 52, so the boxes start at 52, 154
            // and 256. If the panel is narrower than 294, the start is held at 2 and the last box
            // runs past the right edge.
            int startX = Math.Max(2, (totalW - groupW) / 2);
            _chkName.Location = new Point(startX,                                0 + 2);
            _chkDesc.Location = new Point(startX + ChkBoxWidth + ChkGap,         0 + 2);
            _chkPort.Location = new Point(startX + 2 * (ChkBoxWidth + ChkGap),   0 + 2);
        }

        #endregion

        #region 搜索逻辑

        /// <summary>
        /// Recomputes the hit list from the current text. Empty text shows the hint; an implied
        /// object yields exactly one hit; otherwise either the name-only path or the combined
        /// scoring path fills the list, which is then cut to MaxResults before layout. Every call
        /// resets the selection to the best hit.
        /// </summary>
        private void RebuildResults()
        {
            _hitList.Clear();
            _selectedIndex = 0;
            // _implied is cleared first, so an implied object from earlier text cannot match the
            // selection in InsertComponent after the query changes.
            _implied = null;

            string query = _txtSearch.Text.Trim();

            if (string.IsNullOrEmpty(query))
            {
                SetDefaultMessage();
                return;
            }

            // --- 先检测 Implied object（处理 "2"、"pt"、"30,40"、"1.3..5" 等输入） ---
            _implied = DetectImpliedObject(query);
            if (_implied != null)
            {
                try
                {
                    IGH_ObjectProxy proxy = Instances.ComponentServer.EmitObjectProxy(_implied.Guid);
                    if (proxy != null)
                    {
                        // The implied hit gets the largest possible weight and is the only entry.
                        // If no proxy comes back for its Guid, the list stays empty and the
                        // no-results message appears.
                        _hitList.Add(new Hit { Weight = double.MaxValue, Proxy = proxy });
                    }
                }
                catch { }

                LayoutHits();
                if (_hitList.Count == 0)
                    SetNoResultsMessage();
                else
                    ClearMessage();
                Invalidate();
                return;
            }

            bool searchName = _chkName.Checked;
            bool searchDesc = _chkDesc.Checked;
            bool searchPort = _chkPort.Checked;

            // With every box unchecked no search runs; the list was already cleared above, so only
            // the prompt is shown.
            if (!searchName && !searchDesc && !searchPort)
            {
                SetMessage("请勾选一种搜索模式");
                return;
            }

            int max = MaxResults;

            // ------------------------------------------------------------------
            //  模式 A：仅搜索组件名称（复选框只勾选 "组件名称"）
            //  → 沿用 ComponentServer.FindObjects（关键词 AND + NickName 权重）
            // ------------------------------------------------------------------
            if (searchName && !searchDesc && !searchPort)
            {
                // Mode A: the keywords are the space-separated words of the query, handed to
                // FindObjects with a cap of 15. Its results keep the order in which they are
                // returned.
                string[] keys = query.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                HashSet<Guid> seen = new HashSet<Guid>();
                if (keys.Length > 0)
                {
                    IGH_ObjectProxy[] results = null;
                    double[]          weights = null;
                    try { Instances.ComponentServer.FindObjects(keys, max, ref results, ref weights); }
                    catch { results = null; }

                    if (results != null)
                    {
                        for (int i = 0; i < results.Length; i++)
                        {
                            var p = results[i];
                            if (p == null) continue;
                            if (p.Obsolete) continue;
                            // seen drops duplicate Guids and lets the nickname pass below skip
                            // anything FindObjects already returned.
                            if (!seen.Add(p.Guid)) continue;
                            _hitList.Add(new Hit
                            {
                                Weight = (weights != null && i < weights.Length) ? weights[i] : 0,
                                Proxy  = p
                            });
                        }
                    }
                }

                // 补充：ComponentServer 的 FindObjects 以组件"完整名称（Name）"为主匹配，
                // 对于 NickName 类输入容易遗漏真正匹配的组件。
                // 此处再对全库做一次按 NickName 的匹配（前缀 / 子串），
                // 将这些漏项补入；补充项用较低的权重写入，排在列表更靠后的位置。
                string qLower = query.ToLowerInvariant();
                // Every non-obsolete, SDK-compliant proxy whose lowered NickName contains the
                // whole lowered query, spaces included, is appended after the FindObjects hits.
                // The list is not re-sorted and is cut to 15 afterwards, so these hits only appear
                // when FindObjects kept fewer than 15; for example, 11 kept hits leave room for 4
                // nickname hits.
                foreach (var pProxy in Instances.ComponentServer.ObjectProxies)
                {
                    if (pProxy == null || pProxy.Obsolete || !pProxy.SDKCompliant) continue;
                    if (seen.Contains(pProxy.Guid)) continue;

                    string nickRaw = pProxy.Desc != null ? pProxy.Desc.NickName : null;
                    if (string.IsNullOrEmpty(nickRaw)) continue;
                    string nick = nickRaw.ToLowerInvariant();

                    bool match = nick.StartsWith(qLower) ||   // 前缀匹配
                                 nick.Contains(qLower);       // 子串匹配

                    if (match)
                    {
                        // 用固定的较低权重塞进结果，使得 FindObjects 按 Name 匹配的真正强相关项
                        // 始终排在前面，而按 NickName 补充到的项排在后面。
                        _hitList.Add(new Hit { Weight = 10, Proxy = pProxy });
                        seen.Add(pProxy.Guid);
                        // Stopping at twice the cap, 30 entries, ends the scan early; anything
                        // past 15 is removed at the end anyway.
                        if (_hitList.Count >= max * 2) break; // 留出余量防止超出，之后会截断到 max
                    }
                }
            }
            // ------------------------------------------------------------------
            //  模式 B：其余组合（组件名称 / 组件注释 / 端口注释按勾选累加打分）
            // ------------------------------------------------------------------
            else
            {
                // Mode B: every non-obsolete, SDK-compliant proxy is scored by ScoreDescription
                // once for each checked source, and the scores are added. Proxies scoring zero are
                // dropped, and the rest are sorted by score, highest first.
                List<KeyValuePair<Hit, int>> scored = new List<KeyValuePair<Hit, int>>();
                foreach (var p in Instances.ComponentServer.ObjectProxies)
                {
                    if (p == null || p.Obsolete || !p.SDKCompliant) continue;

                    int weight = 0;
                    if (searchName)
                    {
                        string name     = p.Desc != null ? p.Desc.Name     : string.Empty;
                        string nickname = p.Desc != null ? p.Desc.NickName : string.Empty;
                        // Name and nickname are scored as one string, so a word found in either
                        // one counts. For example, name "Addition" with nickname "A" is scored
                        // against "Addition A".
                        weight += ScoreDescription(query, string.IsNullOrEmpty(nickname) ? name : name + " " + nickname);
                    }
                    if (searchDesc)
                        weight += ScoreDescription(query, p.Desc != null ? p.Desc.Description : string.Empty);

                    // Port text comes from GetPortDescription, which creates an instance of the
                    // object the first time its Guid is seen. With this box checked, the first
                    // search instantiates each scanned proxy once, until the cache holds them.
                    if (searchPort)
                        weight += ScoreDescription(query, GetPortDescription(p));

                    if (weight > 0)
                        scored.Add(new KeyValuePair<Hit, int>(new Hit { Weight = weight, Proxy = p }, weight));
                }
                scored.Sort((a, b) => b.Value.CompareTo(a.Value));
                foreach (var kv in scored)
                {
                    _hitList.Add(kv.Key);
                    // Only the first 30 scored hits are copied; the final cut below keeps 15.
                    if (_hitList.Count >= max * 2) break;
                }
            }

            // Both modes can leave up to 30 entries. The list is trimmed to MaxResults here, so
            // layout and painting see at most 15 rows.
            if (_hitList.Count > max)
                _hitList.RemoveRange(max, _hitList.Count - max);

            LayoutHits();

            // 没有结果时显示「无结果」消息；否则清空消息
            if (_hitList.Count == 0)
                SetNoResultsMessage();
            else
                ClearMessage();

            Invalidate();
        }

        // 重新计算命中的显示区域（每行固定高度 RowContentHeight + RowSpacing）
        private void LayoutHits()
        {
            // Measures each name on a 1x1 bitmap's Graphics with the form font and builds the
            // coloured spans for name, description and port text. It then stacks fixed-height rows
            // from the bottom up and resizes the panel and window. The spans use the raw text box
            // contents, and BuildSpans trims the query itself.
            string query = _txtSearch.Text;
            // 每行高度 = 内容高度 + 行间距
            int[] rowHeights = new int[_hitList.Count];
            using (Graphics gMeasure = Graphics.FromImage(new Bitmap(1, 1)))
            {
                for (int i = 0; i < _hitList.Count; i++)
                {
                    var hit = _hitList[i];

                    // 名称宽度（GenericTypographic 单行，获得精确度量）
                    string nameText = hit.Text;
                    // GenericTypographic measures without the extra padding of the default format,
                    // which is the same format PaintHits draws with. NameWidth later sets where
                    // the description starts.
                    float nameW = gMeasure.MeasureString(nameText, Font, int.MaxValue, StringFormat.GenericTypographic).Width;
                    hit.NameWidth = nameW;

                    // 名称区按关键词上色
                    hit.NameSpans = _chkName.Checked ? BuildSpans(nameText, query) : FlatSpan(nameText);

                    // 注释区按关键词上色（主注释：组件 Description；端口注释单独一组）
                    string mainDesc = hit.Proxy != null && hit.Proxy.Desc != null ? hit.Proxy.Desc.Description : string.Empty;
                    // Each text area is coloured only when its search mode is on; otherwise it
                    // becomes one plain span. Port spans stay null when port search is off, so
                    // only the description follows the name.
                    hit.MainSpans = _chkDesc.Checked ? BuildSpans(mainDesc, query) : FlatSpan(mainDesc);
                    hit.PortSpans = _chkPort.Checked ? BuildSpans(GetPortDescription(hit.Proxy), query) : null;

                    // Every row gets the same height, the content height plus the spacing,
                    // whatever text it holds.
                    rowHeights[i] = RowContentHeight + RowSpacing;
                }
            }

            int totalH = 0;
            for (int i = 0; i < rowHeights.Length; i++) totalH += rowHeights[i];

            // 命中结果按相关性递减排列：
            // 第一项（相关性最高）在最下方（靠近搜索框），依次向上
            int y = totalH;
            // Rows are laid out from the bottom up. With three hits of row height H the total is
            // 3H, hit 0 gets y = 2H, hit 1 gets H and hit 2 gets 0, so the best match sits next to
            // the search box and lower-ranked hits rise above it. Each region spans the full form
            // width of 400.
            for (int i = 0; i < _hitList.Count; i++)
            {
                y -= rowHeights[i];
                _hitList[i].Region = new Rectangle(0, y, FormWidth, rowHeights[i]);
            }
            // 高度不得低于一个高度为 RowContentHeight + RowSpacing 的空行（避免搜索框挤压）
            _pnlHits.Height = Math.Max(RowContentHeight + RowSpacing, totalH);

            // 重排弹窗：高度随结果增减而变化
            LayoutPopup();
        }

        // 取出组件 Guid 对应的端口说明（合并输入端口与输出端口，格式为 "名称: 说明"，以 "; " 分隔）
        // 结果按 Guid 缓存
        private static string GetPortDescription(IGH_ObjectProxy p)
        {
            // Builds a "NickName: Description" entry for each input parameter, then each output
            // parameter, that has a description, joined with "; ", for example "A: First value; B:
            // Second value; R: Result". The result is cached per Guid, including an empty string
            // for objects that are not components or that fail to build, so later calls for the
            // same Guid skip instantiation.
            if (p == null || p.Guid == Guid.Empty) return string.Empty;
            // 读写保护：避免并发写入
            string result;
            var cache = _portDescCache;
            bool cacheLocked = false;
            try
            {
                // The lock is held only for the lookup, and the instance is created outside it.
                // Two callers arriving together on a new Guid may both build it, and the store
                // below keeps whichever result was written first.
                System.Threading.Monitor.Enter(cache, ref cacheLocked);
                if (_portDescCache.TryGetValue(p.Guid, out string cached)) return cached;
            }
            finally { if (cacheLocked) System.Threading.Monitor.Exit(cache); }

            result = string.Empty;
            try
            {
                // A full object is created only to read its parameter lists. It is disposed in the
                // finally block when it implements IDisposable, and any exception leaves the
                // result empty.
                var obj  = p.CreateInstance();
                try
                {
                    var comp = obj as IGH_Component;
                    if (comp != null)
                    {
                        var list = new List<string>();
                        foreach (var param in comp.Params.Input)
                            if (param != null && !string.IsNullOrEmpty(param.Description))
                                list.Add((param.NickName ?? string.Empty) + ": " + param.Description);
                        foreach (var param in comp.Params.Output)
                            if (param != null && !string.IsNullOrEmpty(param.Description))
                                list.Add((param.NickName ?? string.Empty) + ": " + param.Description);
                        result = string.Join("; ", list);
                    }
                }
                finally
                {
                    var disposable = obj as IDisposable;
                    if (disposable != null)
                    {
                        try { disposable.Dispose(); }
                        catch { }
                    }
                }
            }
            catch { result = string.Empty; }

            cache = _portDescCache;
            cacheLocked = false;
            try
            {
                System.Threading.Monitor.Enter(cache, ref cacheLocked);
                // Stores only when the key is absent, so an entry written in the meantime is not
                // overwritten.
                if (!_portDescCache.ContainsKey(p.Guid)) _portDescCache[p.Guid] = result;
            }
            finally { if (cacheLocked) System.Threading.Monitor.Exit(cache); }

            return result;
        }

        // 从输入文本中解析可能的 Implied object（数字滑块、PT点、范围滑块、文本面板等）
        private static ImpliedObject DetectImpliedObject(string text)
        {
            try
            {
                // The checks run in a fixed order and the first match wins, so earlier rules
                // shadow later ones. "//x" becomes a panel before the "/" operator or date checks
                // see it, text with a comma is tried as a point before the rules below, and "/5"
                // becomes a Division component rather than a number. Any exception returns null,
                // which sends the text to the normal search.
                text = text.Trim();
                if (text.Length == 0) return null;

                // 引号开头 → 文本面板（引号本身不属于初始化字符串）
                if (text.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
                {
                    // Replace removes every double quote in the text, not only the leading one;
                    // the remaining characters become the panel's initial text.
                    return new ImpliedObject
                    {
                        Guid     = GH_Panel.PanelID,
                        InitCode = text.Replace("\"", string.Empty)
                    };
                }

                // 双斜杠开头 → 文本面板（// 之后的内容即为初始化字符串）
                if (text.StartsWith("//", StringComparison.OrdinalIgnoreCase))
                {
                    return new ImpliedObject
                    {
                        Guid     = GH_Panel.PanelID,
                        InitCode = (text.Length <= 2) ? null : text.Substring(2)
                    };
                }

                // X..Y → 范围滑块
                string rMin = null, rMax = null, rRes = null;
                // HarvestRange decides whether the text is a range. When it accepts, the whole
                // text becomes the slider's InitCode, and the three harvested parts are not used
                // here.
                if (GH_NumberSlider.HarvestRange(text, ref rMin, ref rMax, ref rRes))
                {
                    return new ImpliedObject
                    {
                        Guid     = GH_NumberSlider.SliderGuid,
                        InitCode = text
                    };
                }

                // X,Y,Z 坐标点
                if (text.Contains(","))
                {
                    Point3d pt = Point3d.Unset;
                    // Only text containing a comma is tried as a point, and only a valid parsed
                    // point is accepted; otherwise the checks below still run on the text.
                    if (GH_Convert.ToPoint3d(text, ref pt, GH_Conversion.Secondary) && pt.IsValid)
                    {
                        return new ImpliedObject
                        {
                            Guid  = PointGuid,
                            Point = pt
                        };
                    }
                }

                // ~ → 文本草稿
                if (text.StartsWith("~", StringComparison.OrdinalIgnoreCase))
                {
                    return new ImpliedObject
                    {
                        Guid     = GH_Scribble.ScribbleGuid,
                        InitCode = (text.Length <= 1) ? null : text.Substring(1)
                    };
                }

                // +  -  *  /  \ etc.; a "-" that starts a number is left to the number check below
                foreach (var vk in OperatorGuids)
                {
                    // Operators are tried in array order against the start of the text, and the
                    // rest of the text becomes InitCode: "*2" gives Multiplication with "2", and
                    // "+" alone gives Addition with null. A leading "-" is skipped when the whole
                    // text parses as a number, so "-20.25" falls through to the slider check while
                    // "-x" gives Subtraction.
                    if (text.StartsWith(vk.Key, StringComparison.OrdinalIgnoreCase) && !(vk.Key == "-" && GH_Convert.ParseExpression(text, true).IsNumeric))
                    {
                        return new ImpliedObject
                        {
                            Guid     = vk.Value,
                            InitCode = (text.Length <= 1) ? null : text.Substring(1)
                        };
                    }
                }

                // HH:MM → 时间值
                if (text.IndexOf(':') > 0 && OnlyChars(text, "0123456789:;. apmAPM"))
                    return new ImpliedObject { Guid = TimeGuid, InitCode = text };

                // 带 AM/PM 的时间
                string upper = text.ToUpperInvariant();
                // Text containing AM or PM in any case becomes a time only if StringToTime accepts
                // it. "Sample" contains AM and is tried here, but it fails the parse and moves on.
                // Forms such as "9:30 pm" were already caught by the colon rule just above.
                if (upper.Contains("PM") || upper.Contains("AM"))
                {
                    DateTime dt = DateTime.MinValue;
                    if (GH_Convert.StringToTime(text, ref dt))
                        return new ImpliedObject { Guid = TimeGuid, InitCode = text };
                }

                // 日期 D/M/Y（包含两个斜杠）
                if (text.IndexOf('/') >= 0 && text.IndexOf('/') != text.LastIndexOf('/')
                    && OnlyChars(text, "0123456789/.' "))
                    return new ImpliedObject { Guid = DateGuid, InitCode = text };

                // PI
                if (text.Equals(@"PI", StringComparison.OrdinalIgnoreCase)) return null;

                // 数字 * pi
                if (upper.Contains(@"PI") && text.Contains(@"*"))
                {
                    // "2*pi" splits into "2" and "pi". The first token parses as 2 and becomes the
                    // Pi component's InitCode. A bare "PI" was already sent to the normal search
                    // just above.
                    string[] tokens = text.Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                    double val = 0;
                    if (tokens.Length == 2 && GH_Convert.ToDouble_Secondary(tokens[0].Trim(), ref val))
                        return new ImpliedObject { Guid = PiGuid, InitCode = tokens[0].Trim() };
                }

                // f(x) 函数
                if (text.StartsWith("f(", StringComparison.OrdinalIgnoreCase))
                    return new ImpliedObject { Guid = FunctionGuid, InitCode = text };

                // 合法的数字表达式（负数亦可：-20.2567）
                if (GH_Convert.ParseExpression(text, true).IsNumeric)
                    return new ImpliedObject { Guid = GH_NumberSlider.SliderGuid, InitCode = text };

                // Plain words such as "slider" reach this point and return null, so they are
                // searched in the library.
                return null;
            }
            catch
            {
                return null;
            }
        }

        // 检查文本是否只由指定字符集合组成
        private static bool OnlyChars(string text, string charset)
        {
            // This is a case-sensitive membership test, character by character. Empty text passes,
            // but both callers only pass text already required to hold a colon or slash.
            for (int i = 0; i < text.Length; i++)
                if (charset.IndexOf(text[i]) < 0) return false;
            return true;
        }

        // Implied object 候选
        private ImpliedObject _implied;

        /// <summary>
        /// Created in InitializeUI. InsertComponent checks whether it is still running so that a
        /// pending search is done before the selection is read.
        /// </summary>
        private Timer _searchDebounce; // TextChanged 防抖

        // 在注释/描述文本里给关键词打分（关键词命中数量 + 字面匹配 + 前缀权重）
        private static int ScoreDescription(string query, string desc)
        {
            // Example: query "add num" against "Add two numbers". The whole query is not found;
            // "add" is found (+4) and starts the text (+2), and "num" is found (+4), for a total
            // of 10. The bonus for the whole query reuses RowSpacing, so it is also worth 10.
            if (string.IsNullOrEmpty(desc)) return 0;
            string qLower = query.ToLowerInvariant();
            string dLower = desc.ToLowerInvariant();
            int score = 0;
            if (dLower.Contains(qLower)) score += RowSpacing;   // 注释整体匹配
            string[] words = qLower.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var w in words)
            {
                if (string.IsNullOrEmpty(w)) continue;
                // Words of two or more characters earn 4 and single characters earn 1. The prefix
                // bonus is separate, so a word that starts the text earns both.
                if (dLower.Contains(w))       score += (w.Length >= 2 ? 4 : 1);
                if (dLower.StartsWith(w))     score += 2;           // 注释以关键词开头
            }
            // 中文字面命中（单字 +1，双字 +3）
            for (int i = 0; i < qLower.Length; i++)
            {
                // Each CJK character of the query scores 1 when it appears in the text, and 3 more
                // when the pair it forms with the next query character appears. For "加法" against
                // "加法运算": whole match 10, word 4 plus prefix 2, 加 +1, the pair 加法 +3, 法 +1, total
                // 21.
                char c = qLower[i];
                bool isCjk = (c >= 0x4E00 && c <= 0x9FFF);
                if (isCjk && dLower.Contains(c.ToString())) score += 1;
                if (isCjk && i + 1 < qLower.Length)
                {
                    string bi = qLower.Substring(i, 2);
                    if (dLower.Contains(bi)) score += 3;
                }
            }
            return score;
        }

        // ---------- 鼠标 / 键盘处理 ----------
        private void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Up moves to a higher index because the list is drawn bottom-up, so Up climbs away
            // from the search box; both directions wrap. With no hits, Up sets the index to 0 and
            // Down sets it to -1, and SelectedHit returns null either way.
            switch (e.KeyCode)
            {
                case Keys.Up:
                    _selectedIndex++;
                    if (_selectedIndex >= _hitList.Count) _selectedIndex = 0;
                    _pnlHits.Refresh();
                    break;
                case Keys.Down:
                    _selectedIndex--;
                    if (_selectedIndex < 0) _selectedIndex = _hitList.Count - 1;
                    _pnlHits.Refresh();
                    break;
                case Keys.Return:
                    InsertComponent();
                    break;
                case Keys.Cancel:
                case Keys.Escape:
                    Close();
                    break;
                // Other keys return before Handled is set, so they still reach the text box as
                // normal typing.
                default:
                    return;
            }
            e.Handled = true;
        }

        private void PnlHits_MouseMove(object sender, MouseEventArgs e)
        {
            // Hovering selects the row under the pointer. Outside every region the index becomes
            // -1, which removes the highlight, and a click then inserts hit 0 through SelectedHit.
            int hover = IndexUnderPixel(e.Location);
            if (hover == _selectedIndex) return;
            _selectedIndex = hover;
            _pnlHits.Refresh();
        }

        private int IndexUnderPixel(Point pt)
        {
            for (int i = 0; i < _hitList.Count; i++)
            {
                if (_hitList[i].Region.Contains(pt)) return i;
            }
            return -1;
        }

        private Hit SelectedHit
        {
            get
            {
                // Clamps the index rather than failing: -1 or below maps to the first hit and
                // anything past the end maps to the last, so Enter or a click picks a row whenever
                // any exist.
                if (_hitList.Count == 0) return null;
                int idx = _selectedIndex;
                if (idx <= 0) return _hitList[0];
                if (idx >= _hitList.Count) return _hitList[_hitList.Count - 1];
                return _hitList[idx];
            }
        }

        // ---------- 组件插入 ----------
        private void InsertComponent()
        {
            // 防止重复提交
            if (_inserted) return;
            // Set before any other work, so re-entry from a second click or key press is ignored
            // and the Deactivate handler stops closing the form.
            _inserted = true;

            try
            {
                if (_canvas == null || _canvas.IsDisposed) { Close(); return; }

                // 防抖计时器尚未触发时，先同步刷新结果
                if (_searchDebounce != null && _searchDebounce.Enabled)
                {
                    // If the text changed less than 80 ms ago, the list still reflects the old
                    // text; rebuilding here makes Enter act on what has been typed. The rebuild
                    // also resets the selection to hit 0.
                    _searchDebounce.Stop();
                    try { RebuildResults(); } catch { }
                }

                // 取当前选中的结果
                Hit selected = SelectedHit;
                if (selected == null || selected.Proxy == null)
                {
                    Close();
                    return;
                }

                // 基准点对应的画布坐标
                Point  bc = _canvas.PointToClient(_basePoint);
                PointF rc = _canvas.Viewport.UnprojectPoint(bc);

                // 判断是否为 Implied object 插入（数字滑块/PT点/文本面板等）
                if (_implied != null && selected.Proxy.Guid == _implied.Guid)
                {
                    // This branch is taken only when the selected hit is the implied object's
                    // proxy, which RebuildResults ensures whenever it made one. Points go through
                    // InsertPoint so the parsed coordinate becomes persistent data; every other
                    // kind is created with its InitCode.
                    if (_implied.Guid == PointGuid && _implied.Point.IsValid)
                    {
                        try { InsertPoint(_implied.Point, rc); }
                        catch { }
                    }
                    else
                    {
                        try { _canvas.InstantiateNewObject(_implied.Guid, _implied.InitCode, rc, true); }
                        catch { }
                    }
                }
                else
                {
                    // 以基准点作为插入位置
                    try { _canvas.InstantiateNewObject(selected.Proxy.Guid, rc, true); }
                    catch { }
                }
            }
            catch { }
            // Reached after success and after swallowed errors alike, so the popup goes away once
            // insertion has been attempted.
            Hide();
            Close();
        }

        // Implied-object PT：直接实例化带有特定坐标的 Point 参数，
        // 将参数的中心对齐到目标位置
        private void InsertPoint(Point3d rc, PointF pointF)
        {
            if (_canvas == null || _canvas.Document == null) return;

            Param_Point p = new Param_Point();
            p.PersistentData.Append(new GH_Point(rc));
            p.CreateAttributes();

            // 先将 Pivot 放到目标位置并完成布局，再按边界中心校正偏移
            p.Attributes.Pivot = pointF;
            // Layout runs once with the pivot at the target to learn the bounds, and then the
            // pivot moves by the gap between the target and the bounds centre. Example: target
            // (100, 100) and bounds 100 to 150 by 90 to 110 give centre (125, 100), so dx = -25
            // and dy = 0, which centres the parameter on the target.
            p.Attributes.ExpireLayout();
            p.Attributes.PerformLayout();

            RectangleF b = p.Attributes.Bounds;
            float dx = pointF.X - 0.5f * (b.Left + b.Right);
            float dy = pointF.Y - 0.5f * (b.Top + b.Bottom);
            p.Attributes.Pivot += new SizeF(dx, dy);

            // The layout is expired again after the shift, so the bounds are recomputed at the new
            // pivot.
            p.Attributes.ExpireLayout();
            _canvas.Document.AddObject(p, true, int.MaxValue);
        }

        #endregion

        #region 结果绘制（图标 + 关键词着色的名称与描述）

        /// <summary>
        /// Message mode and hit mode are exclusive: a non-empty _message hides any hits still in
        /// the list. The bottom line separates the results from the check row.
        /// </summary>
        private void PnlHits_Paint(object sender, PaintEventArgs e)
        {
            // 清除背景
            e.Graphics.Clear(BackColor);
            if (!string.IsNullOrEmpty(_message))
            {
                PaintMessage(e.Graphics);
            }
            else
            {
                PaintHits(e.Graphics);
            }
            // 结果区底部黑色分隔线
            e.Graphics.DrawLine(Pens.Black, 0, _pnlHits.Height - 1, _pnlHits.Width - 1, _pnlHits.Height - 1);
        }

        // 消息模式下绘制：黑色、居中
        private void PaintMessage(Graphics g)
        {
            // The font and string format are created on every paint and disposed at the end.
            Font f = GH_FontServer.NewFont(Font, FontStyle.Regular);
            StringFormat sf = new StringFormat
            {
                Alignment     = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
            };
            // The message is centred in the panel's bounds, inset by two pixels on each side.
            Rectangle rec = _pnlHits.Bounds;
            rec.Inflate(-2, -2);
            g.TextRenderingHint = GH_TextRenderingConstants.GH_CrispText;
            g.DrawString(_message, f, Brushes.Black, rec, sf);
            f.Dispose();
            sf.Dispose();
        }

        private void PaintHits(Graphics g)
        {
            // 清空背景，去除残影
            g.Clear(BackColor);
            g.SmoothingMode = SmoothingMode.None;

            // 选中项背景
            if (_selectedIndex >= 0 && _selectedIndex < _hitList.Count)
            {
                // The selection rectangle is shifted left by its own width and then doubled, so a
                // row 400 wide gives a dent from x -400 to 400. The visible part covers the row,
                // and the dent's left end lies outside the panel.
                Rectangle selRegion = _hitList[_selectedIndex].Region;
                selRegion.X -= selRegion.Width;
                selRegion.Width *= 2;
                GH_GraphicsUtil.DentHorizontal(g, selRegion);
            }

            Color borderColor = ForeColor;

            g.TextRenderingHint = GH_TextRenderingConstants.GH_CrispText;
            g.InterpolationMode = InterpolationMode.High;

            // Unselected names use ForeColor at alpha 150, the selected row uses full ForeColor,
            // and matched spans are red. Description text is black with red matches.
            using (var br       = new SolidBrush(borderColor))
            using (var brSub    = new SolidBrush(Color.FromArgb(150, borderColor)))
            using (var brMatch  = new SolidBrush(Color.Red))
            using (var brBlack  = new SolidBrush(Color.Black))
            {
                for (int i = 0; i < _hitList.Count; i++)
                {
                    Hit hit = _hitList[i];

                    // ---- 图标（显式正确大小） ----
                    Rectangle irect = new Rectangle(
                        hit.Region.X + IconLeft,
                        hit.Region.Y + (hit.Region.Height - IconSize) / 2,
                        IconSize, IconSize);
                    var icon = hit.Icon;
                    if (icon != null)
                        g.DrawImage(icon, irect);
                    // The overlay is drawn on top of the icon, inside the same box.
                    if (hit.Proxy != null)
                        GH_GraphicsUtil.RenderObjectOverlay(g, hit.Proxy, irect);

                    // ---- 组件名称（关键词着色） ----
                    Rectangle nrect = hit.Region;
                    nrect.X     += NameLeft;
                    nrect.Width -= NameLeft;
                    // Spans are drawn left to right, and drawing stops at the first span that
                    // would pass the right edge, so a long name is cut at a span boundary with no
                    // ellipsis.
                    if (hit.NameSpans != null && hit.NameSpans.Count > 0)
                    {
                        float nt = nrect.X;
                        foreach (var span in hit.NameSpans)
                        {
                            if (span.Text.Length == 0) continue;
                            // 右侧越界直接截断，无省略号
                            SizeF wSpan = g.MeasureString(span.Text, Font, int.MaxValue, StringFormat.GenericTypographic);
                            if (nt + wSpan.Width > nrect.Right) break;
                            g.DrawString(span.Text, Font,
                                span.Matched ? brMatch : (i == _selectedIndex ? br : brSub),
                                new PointF(nt, CenterY(nrect, wSpan.Height)), StringFormat.GenericTypographic);
                            nt += wSpan.Width;
                        }
                    }
                    // 注释紧贴名称右侧 + 固定间距

                    // ---- Description 注释（关键词着色，紧贴名称右侧） ----
                    float xd = nrect.X + hit.NameWidth + NameGap;
                    // The description starts after the width measured in LayoutHits plus NameGap,
                    // even when the name itself was cut short. When that start is already past the
                    // row's right edge, nothing more is drawn.
                    if (xd < nrect.Right)
                    {
                        // Description and port spans are joined into one run, so PaintSpans can
                        // scroll both together toward the longest match.
                        List<TextSpan> combined = new List<TextSpan>();
                        if (hit.MainSpans != null && hit.MainSpans.Count > 0)
                            combined.AddRange(hit.MainSpans);
                        if (hit.PortSpans != null && hit.PortSpans.Count > 0)
                            combined.AddRange(hit.PortSpans);
                        if (combined.Count > 0)
                        {
                            PaintSpans(g, combined, brMatch, brBlack, xd, nrect);
                        }
                    }
                }
            }
        }

        // 逐字符绘制，带关键词命中着色；空间不足时截断或省略号
        private float PaintSpans(Graphics g, List<TextSpan> spans, Brush brushMatch, Brush brushNormal, float x, Rectangle rect)
        {
            // Nothing is drawn unless more than 8 pixels remain between x and the right edge.
            if (spans == null || spans.Count == 0) return x;

            float avail = rect.Right - x;
            if (avail <= 8f) return x;

            // 拼接完整文本并记录匹配掩码（保持 StringBuilder 逐字符写入）
            StringBuilder sb = new StringBuilder();
            // The mask holds one flag for each character of the flattened text, so the colouring
            // survives drawing character by character.
            List<bool> mask = new List<bool>();
            foreach (var span in spans)
            {
                if (span.Text.Length == 0) continue;
                string s = span.Text;
                for (int k = 0; k < s.Length; k++)
                {
                    char ch = s[k];
                    sb.Append(ch);
                    mask.Add(span.Matched);
                }
            }

            // 直接测量整段文本宽度
            string full = sb.ToString();
            if (full.Length == 0) return x;

            float fullW = g.MeasureString(full, Font, int.MaxValue, StringFormat.GenericTypographic).Width;

            // 文本超出可见区时，计算起始字符，使最长匹配段尽量可见
            int firstMatch = 0;
            // When the text is wider than the space, the longest matched span by character count
            // (the first one on ties) is found. Drawing then starts at the first character whose
            // right edge reaches that span's midpoint minus half the space. Example: 200 pixels
            // available and a midpoint at 350 give a start of 250; with 7-pixel characters the
            // loop stops at k = 35, because 245 + 7 reaches 250.
            if (fullW > avail)
            {
                // 定位最长匹配段的中点
                float bestLen = -1f;
                float bestX = -1f;
                float acc = 0f;
                foreach (var span in spans)
                {
                    if (span.Text.Length == 0) continue;
                    float w = g.MeasureString(span.Text, Font, int.MaxValue, StringFormat.GenericTypographic).Width;
                    if (span.Matched && span.Text.Length > bestLen)
                    {
                        bestLen = span.Text.Length;
                        bestX = acc + w / 2f; // 最长匹配段中点
                    }
                    acc += w;
                }

                // 若无关键词匹配则从头开始
                if (bestX <= 0f)
                {
                    // With no matched span, bestX stays at -1, so drawing starts at the first
                    // character and the overflow ends in an ellipsis.
                    firstMatch = 0;
                }
                else
                {
                    // 让匹配段中点处在可见区中央
                    float halfW = avail / 2f;
                    float startX = Math.Max(0f, bestX - halfW);
                    // 反解起始字符索引
                    float acc2 = 0f;
                    for (int k = 0; k < full.Length; k++)
                    {
                        float cw = g.MeasureString(full[k].ToString(), Font, int.MaxValue, StringFormat.GenericTypographic).Width;
                        if (acc2 + cw >= startX) { firstMatch = k; break; }
                        acc2 += cw;
                    }
                }
            }

            // 逐字符绘制，保持着色精度；字符宽度缓存
            var chCache = new Dictionary<char, float>();
            // Widths are cached per character for this call only. Each character is measured on
            // its own, so the sum of the cached widths can differ from fullW.
            Func<char, float> getChW = ch =>
            {
                float f;
                if (!chCache.TryGetValue(ch, out f))
                {
                    var sh = g.MeasureString(ch.ToString(), Font, int.MaxValue, StringFormat.GenericTypographic);
                    f = sh.Width;
                    chCache[ch] = f;
                }
                return f;
            };

            float x2 = x;
            for (int i = firstMatch; i < full.Length; i++)
            {
                char ch = full[i];
                float charW = getChW(ch);
                // The first character that would cross the right edge ends drawing. An ellipsis is
                // drawn with the normal brush if it fits in the space left, and the right edge is
                // returned.
                if (x2 + charW > rect.Right)
                {
                    // 超出右边界，空间足够时绘制省略号后退出
                    float dotW = rect.Right - x2;
                    string eng = "\u2026";
                    SizeF dotS = g.MeasureString(eng, Font, int.MaxValue, StringFormat.GenericTypographic);
                    if (dotW >= dotS.Width)
                        g.DrawString(eng, Font, brushNormal, new PointF(x2, CenterY(rect, dotS.Height)), StringFormat.GenericTypographic);
                    return rect.Right;
                }
                // Each character is coloured by its own mask flag, so a red run can begin partway
                // into the visible text after scrolling.
                g.DrawString(ch.ToString(), Font, mask[i] ? brushMatch : brushNormal, new PointF(x2, CenterY(rect, Font.Height)), StringFormat.GenericTypographic);
                x2 += charW;
            }
            return x2;
        }

        // 不着色的单一分段
        private static List<TextSpan> FlatSpan(string text)
        {
            // Returns an empty list for null or empty text, and PaintHits treats an empty list as
            // nothing to draw.
            var list = new List<TextSpan>();
            if (!string.IsNullOrEmpty(text))
                list.Add(new TextSpan(text, false));
            return list;
        }

        /// <summary>
        /// Splits the text into alternating plain and matched spans. The whole query, each
        /// space-separated word, each adjacent pair of CJK characters and each single CJK character
        /// are located case-insensitively; the ranges are sorted and merged, and the gaps become
        /// plain spans. Example: "Addition" with query "add" finds [0,3) twice, merges it into one
        /// range, and yields "Add" matched and then "ition" plain.
        /// </summary>
        private static List<TextSpan> BuildSpans(string text, string query)
        {
            var list = new List<TextSpan>();
            if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(query))
            {
                if (!string.IsNullOrEmpty(text)) list.Add(new TextSpan(text, false));
                return list;
            }

            string qt = query.Trim().ToLowerInvariant();
            if (qt.Length == 0)
            {
                list.Add(new TextSpan(text, false));
                return list;
            }

            List<KeyValuePair<int, int>> ranges = new List<KeyValuePair<int, int>>();
            AddRanges(ranges, text, qt);

            string[] words = qt.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string w in words)
            {
                if (w.Length == 0) continue;
                AddRanges(ranges, text, w);
            }

            // 双字组合着色
            for (int i = 0; i + 1 < qt.Length; i++)
            {
                char a = qt[i], b = qt[i + 1];
                bool isCjk = IsCjk(a) && IsCjk(b);
                // A pair is highlighted only when both characters are CJK, while the pair bonus in
                // ScoreDescription checks only the first character.
                if (isCjk) AddRanges(ranges, text, qt.Substring(i, 2));
            }
            // 单字独立着色
            for (int i = 0; i < qt.Length; i++)
            {
                if (IsCjk(qt[i]))
                    AddRanges(ranges, text, qt[i].ToString());
            }

            if (ranges.Count == 0)
            {
                list.Add(new TextSpan(text, false));
                return list;
            }

            ranges.Sort((a, b) => a.Key.CompareTo(b.Key));
            List<KeyValuePair<int, int>> merged = new List<KeyValuePair<int, int>>();
            int curS = ranges[0].Key, curE = ranges[0].Value;
            for (int i = 1; i < ranges.Count; i++)
            {
                // A range that starts at or before the current end joins it, so touching ranges
                // such as [0,3) and [3,5) merge into [0,5) and draw as one red run.
                if (ranges[i].Key <= curE) { if (ranges[i].Value > curE) curE = ranges[i].Value; }
                else { merged.Add(new KeyValuePair<int, int>(curS, curE)); curS = ranges[i].Key; curE = ranges[i].Value; }
            }
            merged.Add(new KeyValuePair<int, int>(curS, curE));

            int last = 0;
            foreach (var rg in merged)
            {
                if (rg.Key > last) list.Add(new TextSpan(text.Substring(last, rg.Key - last), false));
                list.Add(new TextSpan(text.Substring(rg.Key, rg.Value - rg.Key), true));
                last = rg.Value;
            }
            if (last < text.Length) list.Add(new TextSpan(text.Substring(last), false));
            return list;
        }

        // 在 text 中查找 word 的所有出现位置（大小写不敏感），逐一添加
        private static void AddRanges(List<KeyValuePair<int, int>> ranges, string text, string word)
        {
            int start = 0;
            // Occurrences are collected without overlap, because the search resumes after each
            // match: "aa" in "aaa" yields only [0,2). The word must be non-empty, since an empty
            // word would be found at the same position again and again; all callers skip empty
            // words.
            while ((start = text.IndexOf(word, start, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                ranges.Add(new KeyValuePair<int, int>(start, start + word.Length));
                start += word.Length;
            }
        }

        // 判断是否为 CJK 统一表意字符
        private static bool IsCjk(char c) => c >= 0x4E00 && c <= 0x9FFF;


        // y 居中公式
        private static float CenterY(Rectangle rect, float textHeight)
        {
            // Example: a rectangle at y 36 that is 36 high, with text 16 high, gives 36 + 10 = 46.
            return rect.Y + (rect.Height - textHeight) / 2f;
        }
        #endregion


        #region 默认 / 消息

        public void SetDefaultMessage()
        {
            SetMessage("输入搜索关键词…");
        }

        public void SetNoResultsMessage()
        {
            SetMessage("没有搜索结果…");
        }

        public void ClearMessage()
        {
            SetMessage(null);
        }

        /// <summary>
        /// Message mode sets the hit panel to exactly one row, and clearing the message restores
        /// the height of the laid-out rows. Either way the window is laid out again and the panel
        /// repainted at once through Refresh.
        /// </summary>
        public void SetMessage(string msg)
        {
            if (string.IsNullOrWhiteSpace(msg))
            {
                // Clearing reads the Regions from the last LayoutHits, so LayoutHits has to run
                // before ClearMessage, as RebuildResults does.
                _message = null;
                // 消息清除时恢复结果列表高度，但不得低于一个空行的高度
                _pnlHits.Height = Math.Max(RowContentHeight + RowSpacing, TotalHitsHeight());
            }
            else
            {
                _message = msg;
                // 消息模式：占据和空结果相同的高度
                _pnlHits.Height = RowContentHeight + RowSpacing;
            }
            LayoutPopup();

            _pnlHits.Refresh();
        }

        // 计算当前命中行的总高度
        private int TotalHitsHeight()
        {
            // Sums the row regions; an empty list still yields one row's height, so the hit area
            // keeps at least that size.
            int h = 0;
            foreach (var hit in _hitList) h += hit.Region.Height;
            return Math.Max(RowContentHeight + RowSpacing, h);
        }

        #endregion
        #region 弹窗定位（高度自适应 + 强制屏幕内）

        // 处理流程：
        //   1) 定位点固定为基准点（搜索框中心），结果区向上展开；
        //   2) 先计算目标高度，再用 SetBounds（位置+尺寸一次生效）；
        //   3) 限制在屏幕工作区内。
        // 强制窗口宽度固定为 FormWidth
        private int _formWidth;

        // 窗口左边 X（首次布局或宽度变化时基于基准点重算）
        private int _startX = int.MinValue;
        /// <summary>
        /// _startX begins at int.MinValue to mark it as not yet computed. Once set, later calls
        /// keep the same left edge, so only the height and top change as results come and go.
        /// </summary>
        private int _lastFormWidth = 0;

        private void LayoutPopup()
        {
            // The window height is the check row plus the search box plus the hit panel; only the
            // hit panel varies.
            int wantedH = ChkRowHeight + SearchBoxHeight + _pnlHits.Height;

            // 首次布局（或窗口宽度变化）时，基于 _basePoint 计算 _startX，使窗口水平居中于基准点
            if (_startX == int.MinValue || _formWidth != _lastFormWidth)
            {
                // Centres the window horizontally on the base point; for example, base X 800 with
                // width 400 gives a left edge of 600.
                _startX = _basePoint.X - _formWidth / 2;
                _lastFormWidth = _formWidth;
            }
            // 搜索框中心固定在基准点
            int baseLocal = _basePoint.Y - SearchBoxHeight / 2;

            // Putting the top this far up places the search box's top half a box above the base
            // point, which centres the box on it. Example: base Y 500, search box 24, hits 36 and
            // check row 26 give baseLocal 488 and a top of 426.
            int wantedTop = baseLocal - _pnlHits.Height - ChkRowHeight;
            try
            {
                // Screen.FromPoint picks the monitor that contains the base point, and its working
                // area bounds the window.
                Point basePt = _basePoint;
                // 用基准点查找所在工作区
                Rectangle wa = Screen.FromPoint(basePt).WorkingArea;

                // 水平方向限制在工作区内
                if (_startX < wa.Left) _startX = wa.Left;
                // Horizontal clamping changes _startX itself, so later calls keep the clamped
                // position. Vertically the top is clamped first, then the bottom, then the top
                // again, so a window taller than the work area is pinned to the top edge and the
                // search box then leaves the base point.
                if (_startX + _formWidth > wa.Right) _startX = wa.Right - _formWidth;
                // 优先校正顶部
                if (wantedTop < wa.Top) wantedTop = wa.Top;
                // 校正底部
                if (wantedTop + wantedH > wa.Bottom) wantedTop = wa.Bottom - wantedH;
                // 再次校正顶部
                if (wantedTop < wa.Top) wantedTop = wa.Top;
            }
            catch { }

            // 仅在位置或尺寸变化时更新
            if (Location.X != _startX || Location.Y != wantedTop || Width != _formWidth || Height != wantedH)
                SetBounds(_startX, wantedTop, _formWidth, wantedH);
        }

        #endregion

        #region 嵌套类型

        // 命中：边界矩形 + 名称/描述高亮区
        private sealed class Hit
        {
            /// <summary>
            /// Region is in hit-panel coordinates and is set by LayoutHits; Weight holds the score
            /// the hit was ranked with.
            /// </summary>
            public Rectangle Region;
            public double    Weight;
            public IGH_ObjectProxy Proxy;

            // 名称宽度（用于确定注释起始位置）
            public float NameWidth;

            // 名称与描述的关键词命中区间（按显示顺序）
            public List<TextSpan> NameSpans;
            /// <summary>
            /// After LayoutHits, NameSpans and MainSpans are lists that may be empty, while
            /// PortSpans is null when port search is off.
            /// </summary>
            public List<TextSpan> MainSpans;
            public List<TextSpan> PortSpans;

            public string Text
            {
                get
                {
                    // The full Name is used both for measuring and for the coloured name text.
                    if (Proxy == null || Proxy.Desc == null) return string.Empty;
                    return Proxy.Desc.Name ?? string.Empty;
                }
            }

            // 结果图标（安全取得 SDK 提供的图标）
            public Bitmap Icon
            {
                get
                {
                    if (Proxy == null) return null;
                    return Proxy.Icon;
                }
            }

            public Guid Guid
            {
                get
                {
                    return Proxy != null ? Proxy.Guid : Guid.Empty;
                }
            }


        }

        // 名称与注释的着色分段
        private sealed class TextSpan
        {
            public readonly string Text;
            public readonly bool Matched;
            /// <summary>
            /// A piece of text plus a flag that tells whether it matched the query.
            /// </summary>
            public TextSpan(string text, bool matched)
            {
                Text    = text;
                Matched = matched;
            }
        }
        #endregion

        #region 特定控件（HitPanel 双缓冲）

        private sealed class HitPanel : Panel
        {
            public HitPanel()
            {
                // UserPaint with AllPaintingInWmPaint and double buffering lets PnlHits_Paint
                // clear and redraw the whole panel off-screen, which avoids flicker on the
                // frequent Refresh calls from mouse moves and key presses.
                DoubleBuffered = true;
                SetStyle(ControlStyles.UserPaint
                       | ControlStyles.AllPaintingInWmPaint
                       | ControlStyles.OptimizedDoubleBuffer, true);
            }
        }

        // 复合搜索模式的勾选开关（自绘）
        private sealed class WbCheckBox : CheckBox
        {
            public WbCheckBox()
            {
                // UserPaint sends all drawing through the OnPaint override below, in place of the
                // standard check box look.
                SetStyle(ControlStyles.UserPaint
                       | ControlStyles.AllPaintingInWmPaint
                       | ControlStyles.OptimizedDoubleBuffer, true);
            }
            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.Clear(BackColor);
                CheckBoxState state = Checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal;
                const int chkSize = 14;
                const int gap = 4;
                Size sz = ClientSize;
                // Centres the 14-pixel box vertically; for example, a control 22 high gives y = 4.
                int y = (sz.Height - chkSize) / 2;
                CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(0, y), state);

                // 文本起始 X 固定在复选框右侧，垂直居中
                int textX = chkSize + gap;
                int hf   = Font.Height; // 文字可见行高（近似值即可）
                // The text starts 18 pixels from the left, after the 14-pixel box and the 4-pixel
                // gap, and is moved 3 pixels below the vertical centre.
                int textY = (sz.Height - hf) / 2 + 3;
                Rectangle textRect = new Rectangle(textX, textY, sz.Width - chkSize - gap, hf);
                TextRenderer.DrawText(e.Graphics, Text, Font, textRect, ForeColor,
                    TextFormatFlags.Default);
            }
        }
        #endregion
    }
}
