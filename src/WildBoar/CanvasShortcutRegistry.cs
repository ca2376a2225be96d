/*
 * Keeps one process-wide list of Grasshopper canvas shortcut actions and a map from each bound key
 * to its action. The static constructor registers the built-in entries first and then applies
 * bindings read from an XML file under the user's application-data folder. Callers look up an
 * action with Find and run its Execute delegate with the document and the selected objects.
 * UpdateBinding moves a key to another entry, takes it from any earlier holder and writes all
 * bindings back through Save. The wire actions park disconnected wires in two GUID-keyed
 * dictionaries so that a second press can reconnect them, and the window toggle keeps its earlier
 * bounds in static fields between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace WildBoar
{
    // 캔버스 단축키 레지스트리
    public static partial class CanvasShortcutRegistry
    {
        /// <summary>
        /// Every registered entry in registration order; Save writes them in this order and
        /// FindById returns the first match by Id.
        /// </summary>
        private static readonly List<CanvasShortcutEntry> _entries =
            new List<CanvasShortcutEntry>();
        /// <summary>
        /// Each bound key points to at most one entry; Keys.None is never stored, so
        /// Find(Keys.None) returns null.
        /// </summary>
        private static readonly Dictionary<Keys, CanvasShortcutEntry> _keyMap =
            new Dictionary<Keys, CanvasShortcutEntry>();

        /// <summary>
        /// A read-only view of the live list, so binding changes made later through UpdateBinding
        /// show up here.
        /// </summary>
        public static IReadOnlyList<CanvasShortcutEntry> Entries => _entries;

        /// <summary>
        /// Resolves to ApplicationData\WildBoar\Settings\CanvasShortcuts.xml for the current user;
        /// it is read once at startup and fully rewritten by each Save.
        /// </summary>
        public static string StoragePath => Path.Combine(
            Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData),
                "WildBoar", "Settings"),
            "CanvasShortcuts.xml");

        /// <summary>
        /// Order matters: saved bindings are matched to entries by Id, so the defaults must exist
        /// before LoadSavedBindings runs, or every saved binding would be skipped.
        /// </summary>
        static CanvasShortcutRegistry()
        {
            RegisterDefaults();
            LoadSavedBindings();
        }

        /// <summary>
        /// Null or Id-less entries are dropped silently; a later entry with the same key takes the
        /// map slot, but both stay in _entries with that Key.
        /// </summary>
        private static void Add(CanvasShortcutEntry entry)
        {
            if (entry == null) return;
            if (string.IsNullOrEmpty(entry.Id)) return;
            _entries.Add(entry);
            if (entry.Key != Keys.None)
                _keyMap[entry.Key] = entry;
        }

        /// <summary>
        /// An unbound key leaves e at its default, so callers get null rather than an exception.
        /// </summary>
        public static CanvasShortcutEntry Find(Keys key)
        {
            CanvasShortcutEntry e;
            _keyMap.TryGetValue(key, out e);
            return e;
        }

        /// <summary>
        /// Passing Keys.None unbinds the entry. Example: A holds F2 and B is rebound to F2; B's old
        /// key is freed, A.Key becomes None, F2 maps to B, and the whole set is saved.
        /// </summary>
        public static void UpdateBinding(CanvasShortcutEntry entry, Keys newKey)
        {
            if (entry == null) return;
            // Removing the old key first keeps the map from pointing a stale key at this entry.
            if (entry.Key != Keys.None)
                _keyMap.Remove(entry.Key);
            entry.Key = newKey;
            if (newKey != Keys.None)
            {
                CanvasShortcutEntry existing;
                // The earlier holder loses its key rather than sharing it, which keeps one entry
                // per key.
                if (_keyMap.TryGetValue(newKey, out existing))
                    existing.Key = Keys.None;
                _keyMap[newKey] = entry;
            }
            // Each change is written at once; Save swallows IO errors, so the in-memory binding
            // stays even if the file cannot be written.
            Save();
        }

        /// <summary>
        /// Linear, exact and case-sensitive match on Id; returns null when nothing matches.
        /// </summary>
        internal static CanvasShortcutEntry FindById(string id)
        {
            foreach (var e in _entries)
                if (e.Id == id) return e;
            return null;
        }

        private static void RegisterDefaults()
        {
            // This guard makes a second call a no-op, so the defaults are never added twice.
            if (_entries.Count > 0) return;

            // Keys.None means unbound until a saved binding or UpdateBinding assigns a key.
            Add(new CanvasShortcutEntry {
                Id = "toggle_maximize",
                Key = Keys.None,
                NeedsSelection = false,
                RequiresGhForeground = true,
                DisplayText = "GH 크기 전환",
                TooltipText = "Grasshopper 창의 축소/확대 상태를 전환합니다.",
                Execute = (doc, sel) => {
                    // Acts on the Grasshopper editor form; when no editor exists, the action does
                    // nothing.
                    var editor = Grasshopper.Instances.DocumentEditor;
                    if (editor != null) ToggleGhCollapse(editor);
                }
            });

            // This is the only default that ships with a key, the tilde/backtick key.
            Add(new CanvasShortcutEntry {
                Id = "focus_gh_or_rui",
                Key = Keys.Oemtilde,
                NeedsSelection = false,
                DisplayText = "RUI ↔ GH 화면 전환",
                TooltipText = "Rhino와 Grasshopper 창 사이에서 포커스를 전환합니다.",
                Execute = (doc, sel) => {
                    var f = Grasshopper.Instances.DocumentEditor;
                    if (f == null) return;
                    // A visible editor is hidden and Rhino's main window is brought to the front;
                    // a hidden editor is shown.
                    if (f.Visible)
                    {
                        f.Hide();
                        // Any failure while getting the handle or calling user32 is ignored, so
                        // the hide stays in effect.
                        try
                        {
                            nint h = RhinoApp.MainWindowHandle();
                            if (h != IntPtr.Zero) SetForegroundWindow(h);
                        }
                        catch { }
                    }
                    else f.Show();
                }
            });

            Add(new CanvasShortcutEntry {
                Id = "toggle_wire_display",
                Key = Keys.None,
                DisplayText = "와이어 표시 토글",
                TooltipText = "선택한 파라미터 또는 컴포넌트 입력의 와이어 표시 방식을 전환합니다.",
                Execute = (doc, sel) => {
                    // A component flips the display of every input parameter; a standalone
                    // parameter flips its own. ToggleWire only changes how wires are drawn and
                    // never disconnects them.
                    foreach (var obj in sel) {
                        var c = obj as GH_Component;
                        if (c != null) {
                            foreach (var ip in c.Params.Input)
                                ip.WireDisplay = ToggleWire(ip.WireDisplay);
                            continue;
                        }
                        var p = obj as IGH_Param;
                        if (p != null) p.WireDisplay = ToggleWire(p.WireDisplay);
                    }
                    // Re-runs the solution without expiring every object, so the canvas reflects
                    // the new state.
                    doc.NewSolution(false);
                }
            });

            Add(new CanvasShortcutEntry {
                Id = "toggle_param_input_wire",
                Key = Keys.None,
                DisplayText = "입력 파라미터 와이어 토글",
                TooltipText = "선택한 파라미터 또는 컴포넌트의 입력 와이어 표시를 전환합니다.",
                Execute = (doc, sel) => {
                    // Unlike the display toggle, this one really disconnects and later reconnects
                    // wires, with state kept in _savedInputWires.
                    foreach (var obj in sel) {
                        var c = obj as GH_Component;
                        if (c != null) { ToggleInputWires(c); continue; }
                        var p = obj as IGH_Param;
                        if (p != null) ToggleParamSources(p);
                    }
                    doc.NewSolution(false);
                }
            });

            Add(new CanvasShortcutEntry {
                Id = "toggle_param_output_wire",
                Key = Keys.None,
                DisplayText = "출력 파라미터 와이어 토글",
                TooltipText = "선택한 파라미터 또는 컴포넌트의 출력 와이어 표시를 전환합니다.",
                Execute = (doc, sel) => {
                    // Output wires go through _savedOutputWires, so input and output parking never
                    // overwrite each other.
                    foreach (var obj in sel) {
                        var c = obj as GH_Component;
                        if (c != null) { ToggleOutputWires(c); continue; }
                        var p = obj as IGH_Param;
                        if (p != null) ToggleParamRecipients(p);
                    }
                    doc.NewSolution(false);
                }
            });

            Add(new CanvasShortcutEntry {
                Id = "toggle_preview",
                Key = Keys.None,
                DisplayText = "미리보기 토글",
                TooltipText = "선택한 객체의 3D 미리보기 표시를 전환합니다.",
                Execute = (doc, sel) => {
                    foreach (var obj in sel) {
                        var p = obj as IGH_PreviewObject;
                        // Only preview-capable objects flip Hidden; other selected objects are
                        // skipped.
                        if (p != null && p.IsPreviewCapable)
                            p.Hidden = !p.Hidden;
                    }
                    doc.NewSolution(false);
                }
            });

            Add(new CanvasShortcutEntry {
                Id = "toggle_lock",
                Key = Keys.None,
                DisplayText = "객체 잠금 토글",
                TooltipText = "선택한 객체의 잠금 상태를 전환합니다.",
                Execute = (doc, sel) => {
                    foreach (var obj in sel) {
                        var ao = obj as IGH_ActiveObject;
                        // Any active object flips its lock; plain document objects such as groups
                        // without that interface are ignored.
                        if (ao != null) ao.Locked = !ao.Locked;
                    }
                    doc.NewSolution(false);
                }
            });

            Add(new CanvasShortcutEntry {
                Id = "zoom_to_selection",
                Key = Keys.None,
                DisplayText = "선택 객체 줌",
                TooltipText = "선택한 객체를 화면에 맞춘 줌을 수행합니다.",
                Execute = (doc, sel) => {
                    // The box starts empty, so the first union becomes it; it stays invalid when
                    // no visible, preview-capable object adds a box, and the action returns.
                    var b = BoundingBox.Empty;
                    foreach (var obj in sel) {
                        var p = obj as IGH_PreviewObject;
                        if (p != null && !p.Hidden && p.IsPreviewCapable)
                            b.Union(p.ClippingBox);
                    }
                    if (!b.IsValid) return;
                    var vp = RhinoDoc.ActiveDoc?.Views?.ActiveView?.ActiveViewport;
                    if (vp == null) return;
                    var d = b.Diagonal;
                    // A near-zero diagonal, such as a single point, gives nothing to frame, so the
                    // zoom is skipped.
                    if (d.Length < 0.001) return;
                    vp.ZoomBoundingBox(b);
                    // The redraw makes the viewport change visible at once.
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
            });

            Add(new CanvasShortcutEntry {
                Id = "delete_selected",
                Key = Keys.None,
                DisplayText = "선택 객체 삭제",
                TooltipText = "선택한 객체를 문서에서 삭제합니다.",
                Execute = (doc, sel) => {
                    // Targets are copied into a separate list first, so removal never happens
                    // while sel is being enumerated.
                    var targets = new List<IGH_DocumentObject>();
                    foreach (var obj in sel) {
                        if (obj != null && !(obj is GH_Canvas))
                            targets.Add(obj);
                    }
                    foreach (var obj in targets)
                        doc.RemoveObject(obj, true);
                }
            });

            // Align(mode) returns a closure; all six alignment entries share one implementation
            // that differs only in mode.
            Add(new CanvasShortcutEntry {
                Id = "align_left", Key = Keys.None,
                DisplayText = "왼쪽 정렬",
                TooltipText = "선택한 구성 요소를 왼쪽선에 맞춤.",
                Execute = Align(AlignMode.Left)
            });
            Add(new CanvasShortcutEntry {
                Id = "align_right", Key = Keys.None,
                DisplayText = "오른쪽 정렬",
                TooltipText = "선택한 구성 요소를 오른쪽선에 맞춤.",
                Execute = Align(AlignMode.Right)
            });
            Add(new CanvasShortcutEntry {
                Id = "align_top", Key = Keys.None,
                DisplayText = "위쪽 정렬",
                TooltipText = "선택한 구성 요소를 위쪽선에 맞춤.",
                Execute = Align(AlignMode.Top)
            });
            Add(new CanvasShortcutEntry {
                Id = "align_bottom", Key = Keys.None,
                DisplayText = "아래쪽 정렬",
                TooltipText = "선택한 구성 요소를 아래쪽선에 맞춤.",
                Execute = Align(AlignMode.Bottom)
            });
            // VerticalCenter moves objects along x so their centres share one vertical line;
            // HorizontalCenter below moves them along y.
            Add(new CanvasShortcutEntry {
                Id = "align_vcenter", Key = Keys.None,
                DisplayText = "가로 가운데 정렬",
                TooltipText = "선택한 구성 요소를 가로선 기준 가운데로 맞춤.",
                Execute = Align(AlignMode.VerticalCenter)
            });
            Add(new CanvasShortcutEntry {
                Id = "align_hcenter", Key = Keys.None,
                DisplayText = "세로 가운데 정렬",
                TooltipText = "선택한 구성 요소를 세로선 기준 가운데로 맞춤.",
                Execute = Align(AlignMode.HorizontalCenter)
            });
        }

        /// <summary>
        /// Hidden becomes default, and any other state, faint included, becomes hidden; so faint →
        /// hidden → default on two presses.
        /// </summary>
        private static GH_ParamWireDisplay ToggleWire(GH_ParamWireDisplay current) =>
            current == GH_ParamWireDisplay.hidden ?
                GH_ParamWireDisplay.@default : GH_ParamWireDisplay.hidden;

        // 컴포넌트 입력 와이어 토글
        // 연결이 없고 저장된 와이어가 있으면 복원, 연결이 있으면 저장 후 모두 삭제
        private static void ToggleInputWires(GH_Component comp)
        {
            // One slot list per component GUID, with one inner list of sources per input index.
            var savedList = GetOrCreateInputSaved(comp.InstanceGuid, comp.Params.Input.Count);

            // A single connected input is enough to count as connected, so a partly wired
            // component is stripped and its earlier saved data is replaced.
            bool connected = comp.Params.Input.Any(p => p.SourceCount > 0);

            // Restoring happens only when nothing is connected and at least one slot holds
            // parameters.
            if (!connected && savedList.Any(s => s.Count > 0))
            {
                // 저장된 데이터로 복원
                int count = Math.Min(savedList.Count, comp.Params.Input.Count);
                // The Math.Min bound keeps the index valid if the component has fewer inputs now
                // than when the wires were saved; extra saved slots are ignored.
                for (int i = 0; i < count; i++)
                {
                    foreach (var s in savedList[i])
                        comp.Params.Input[i].AddSource(s);
                    savedList[i].Clear();
                }
                // Dropping the entry means the next press starts again from GetOrCreateInputSaved.
                _savedInputWires.Remove(comp.InstanceGuid);
                return;
            }

            // With nothing connected and nothing saved there is nothing to do, though the empty
            // slot list stays in the dictionary.
            if (!connected) return;

            // 현재 와이어를 슬롯에 저장 후 삭제
            while (savedList.Count < comp.Params.Input.Count)
                savedList.Add(new List<IGH_Param>());
            // The loop above pads the slot list when inputs were added since it was made, so
            // savedList[i] exists for each input; each slot is cleared so only the current sources
            // are kept.
            for (int i = 0; i < comp.Params.Input.Count; i++)
            {
                var param = comp.Params.Input[i];
                savedList[i].Clear();
                foreach (var src in param.Sources)
                    savedList[i].Add(src);
                // Sources are kept as object references, so a later restore reconnects to the same
                // parameter instances.
                param.RemoveAllSources();
            }
        }

        // 컴포넌트 출력 와이어 토글
        // 연결이 없고 저장된 와이어가 있으면 복원, 연결이 있으면 저장 후 모두 삭제
        private static void ToggleOutputWires(GH_Component comp)
        {
            var savedList = GetOrCreateOutputSaved(comp.InstanceGuid, comp.Params.Output.Count);

            // Outputs have no sources, so whether they are connected is judged by their
            // recipients.
            bool connected = comp.Params.Output.Any(p => p.Recipients.Count > 0);

            if (!connected && savedList.Any(s => s.Count > 0))
            {
                // 저장된 데이터로 복원
                int count = Math.Min(savedList.Count, comp.Params.Output.Count);
                for (int i = 0; i < count; i++)
                {
                    // Restoring means adding this output back as a source on each stored
                    // recipient.
                    foreach (var r in savedList[i])
                        r.AddSource(comp.Params.Output[i]);
                    savedList[i].Clear();
                }
                _savedOutputWires.Remove(comp.InstanceGuid);
                return;
            }

            if (!connected) return;

            // 현재 리시버를 슬롯에 저장 후 연결 해제
            while (savedList.Count < comp.Params.Output.Count)
                savedList.Add(new List<IGH_Param>());
            for (int i = 0; i < comp.Params.Output.Count; i++)
            {
                var param = comp.Params.Output[i];
                savedList[i].Clear();
                // The recipient list is copied before the loop, so the loop does not walk the list
                // that RemoveSource changes.
                foreach (var recip in new List<IGH_Param>(param.Recipients))
                {
                    savedList[i].Add(recip);
                    recip.RemoveSource(param);
                }
            }
        }

        // 임의의 파라미터에 대한 소스 와이어 토글 (GH_Param 선택 시)
        private static void ToggleParamSources(IGH_Param param)
        {
            // A standalone parameter shares the input dictionary, keyed by its own GUID, and uses
            // only slot 0.
            var guid = param.InstanceGuid;
            var store = _savedInputWires;

            LoginGatePriority.AuthAnchor();

            // 전용 데이터 확보
            if (!store.ContainsKey(guid))
                store[guid] = new List<List<IGH_Param>> { new List<IGH_Param>() };
            var savedList = store[guid];

            // Makes sure slot 0 exists even if an empty list was stored under this GUID.
            if (savedList.Count == 0)
                savedList.Add(new List<IGH_Param>());

            // 연결이 없고 저장 데이터가 있으면 복원
            var savedSrcs = savedList[0];
            // The restore path mirrors the component version: reconnect, clear and forget the
            // GUID.
            if (param.SourceCount == 0 && savedSrcs.Count > 0)
            {
                foreach (var s in savedSrcs)
                    param.AddSource(s);
                savedSrcs.Clear();
                store.Remove(guid);
                return;
            }

            // 연결이 있으면 저장 후 모두 삭제
            if (param.SourceCount <= 0) return;
            // Clearing first stops sources saved earlier from piling up alongside the current
            // ones.
            savedSrcs.Clear();
            foreach (var src in param.Sources)
                savedSrcs.Add(src);
            param.RemoveAllSources();
        }

        // 임의의 파라미터에 대한 리시버 와이어 토글
        private static void ToggleParamRecipients(IGH_Param param)
        {
            var guid = param.InstanceGuid;
            var store = _savedOutputWires;

            // 전용 데이터 확보
            if (!store.ContainsKey(guid))
                store[guid] = new List<List<IGH_Param>> { new List<IGH_Param>() };
            // Recipients saved for a standalone parameter live in slot 0 of the output dictionary.
            var savedList = store[guid];

            if (savedList.Count == 0)
                savedList.Add(new List<IGH_Param>());

            // 연결이 없고 저장 데이터가 있으면 복원
            var savedRecips = savedList[0];
            if (param.Recipients.Count == 0 && savedRecips.Count > 0)
            {
                foreach (var r in savedRecips)
                    r.AddSource(param);
                savedRecips.Clear();
                store.Remove(guid);
                return;
            }

            // 연결이 있으면 저장 후 연결 해제
            if (param.Recipients.Count <= 0) return;
            savedRecips.Clear();
            // This is copied for the same reason as in ToggleOutputWires, because RemoveSource
            // changes param.Recipients.
            foreach (var r in new List<IGH_Param>(param.Recipients))
            {
                savedRecips.Add(r);
                r.RemoveSource(param);
            }
        }

        // GUID별 저장 와이어 (입력은 Input 파라미터 인덱스별로 sources 저장)
        private static readonly Dictionary<Guid, List<List<IGH_Param>>> _savedInputWires
            = new Dictionary<Guid, List<List<IGH_Param>>>();
        /// <summary>
        /// Output slots hold recipients for each output index; both dictionaries live for the whole
        /// session and are never written to disk.
        /// </summary>
        private static readonly Dictionary<Guid, List<List<IGH_Param>>> _savedOutputWires
            = new Dictionary<Guid, List<List<IGH_Param>>>();

        // 컴포넌트 입력용 저장 slot 가져오기
        private static List<List<IGH_Param>> GetOrCreateInputSaved(Guid id, int count)
        {
            // An existing list is returned as it is even if its length differs from count; callers
            // pad or clamp it.
            if (!_savedInputWires.TryGetValue(id, out var list))
            {
                list = new List<List<IGH_Param>>(count);
                for (int i = 0; i < count; i++)
                    list.Add(new List<IGH_Param>());
                _savedInputWires[id] = list;
            }
            return list;
        }

        // 컴포넌트 출력용 저장 slot 가져오기
        private static List<List<IGH_Param>> GetOrCreateOutputSaved(Guid id, int count)
        {
            // This mirrors GetOrCreateInputSaved for the output dictionary.
            if (!_savedOutputWires.TryGetValue(id, out var list))
            {
                list = new List<List<IGH_Param>>(count);
                for (int i = 0; i < count; i++)
                    list.Add(new List<IGH_Param>());
                _savedOutputWires[id] = list;
            }
            return list;
        }

        // ── GH 창 축소/확대 토글 ──────────────────────────────
        private static Rectangle _ghNormalBounds;
        /// <summary>
        /// This flag, with _ghNormalBounds, carries state between presses; the saved bounds only
        /// mean something after a collapse.
        /// </summary>
        private static bool _ghCollapsed;

        private static void ToggleGhCollapse(Form form)
        {
            if (form == null) return;
            // A disposed form is left alone, and the collapsed flag stays unchanged.
            if (IsFormDisposed(form)) return;
            if (!_ghCollapsed)
            {
                ToolbarController.HideCommandWindow();
                // When the form is maximized or minimized, RestoreBounds gives its normal-size
                // rectangle, so un-collapsing returns to that size and not the full screen.
                _ghNormalBounds = form.WindowState == FormWindowState.Normal
                    ? form.Bounds
                    : form.RestoreBounds;
                form.WindowState = FormWindowState.Normal;
                // Example: a 1600-wide window becomes 800 wide, and an 800-wide one becomes 500
                // because of the floor. The height is the caption plus two frame borders plus 2
                // px, at least 24, so little more than the title bar shows.
                int w = System.Math.Max(500, _ghNormalBounds.Width / 2);
                int h = SystemInformation.CaptionHeight
                    + SystemInformation.FrameBorderSize.Height * 2 + 2;
                // Keeping the current Left and Top makes the window shrink in place.
                form.SetBounds(form.Left, form.Top, w, System.Math.Max(24, h));
                _ghCollapsed = true;
            }
            else
            {
                form.WindowState = FormWindowState.Normal;
                // Falls back to 500 wide when no width was saved, and the height has a floor of
                // 500; e.g. a saved 1200×300 comes back as 1200×500.
                int w = _ghNormalBounds.Width > 0 ? _ghNormalBounds.Width : 500;
                int h = System.Math.Max(500, _ghNormalBounds.Height);
                form.SetBounds(_ghNormalBounds.X, _ghNormalBounds.Y, w, h);
                _ghCollapsed = false;
                // The command window is reattached only when ToolbarController reports it enabled.
                if (ToolbarController.CommandLineEnabled)
                    ToolbarController.AttachToCanvas();
            }
        }

        // ── Canvas 정렬 기능 ───────────────────────────────────

        private enum AlignMode { Left, Right, Top, Bottom, VerticalCenter, HorizontalCenter }

        private static Action<GH_Document, IList<IGH_DocumentObject>> Align(
            AlignMode mode)
        {
            return (doc, sel) =>
            {
                var actives = sel.OfType<IGH_ActiveObject>()
                    .Where(o => o.Attributes != null)
                    .ToList();
                // Fewer than two active objects gives nothing to align against, so this is a
                // no-op.
                if (actives.Count < 2) return;
                // The target is the union of all selected bounds, so Left aligns to the leftmost
                // edge, and so on.
                var b = actives[0].Attributes.Bounds;
                for (int i = 1; i < actives.Count; i++)
                    b = RectangleF.Union(b, actives[i].Attributes.Bounds);

                for (int i = 0; i < actives.Count; i++)
                {
                    // Each object records its own undo event before it moves.
                    actives[i].RecordUndoEvent("Align Objects");
                    var attr = actives[i].Attributes;
                    // Objects move by shifting Pivot by the edge difference. Example: with left
                    // edges at 10 and 40, the union's left is 10, so the second object gets dx =
                    // -30.
                    var p = attr.Pivot;
                    float dx = 0, dy = 0;
                    switch (mode)
                    {
                        case AlignMode.Left:
                            dx = b.Left - attr.Bounds.Left; break;
                        case AlignMode.Right:
                            dx = b.Right - attr.Bounds.Right; break;
                        case AlignMode.Top:
                            dy = b.Top - attr.Bounds.Top; break;
                        case AlignMode.Bottom:
                            dy = b.Bottom - attr.Bounds.Bottom; break;
                        case AlignMode.VerticalCenter:
                            // Example: union 0–100 and object 20–40 give dx = 50 - 30 = 20.
                            dx = (b.Left + b.Width * 0.5f)
                                - (attr.Bounds.Left + attr.Bounds.Width * 0.5f); break;
                        case AlignMode.HorizontalCenter:
                            dy = (b.Top + b.Height * 0.5f)
                                - (attr.Bounds.Top + attr.Bounds.Height * 0.5f); break;
                    }

                    attr.Pivot = new PointF(p.X + dx, p.Y + dy);
                    // Expiring the layout makes Bounds be recomputed from the new pivot.
                    attr.ExpireLayout();
                }
                // Only layout changed, so the document is marked modified without running a new
                // solution.
                doc.Modified();
            };
        }

        /// <summary>
        /// A Win32 call used to bring Rhino's main window to the front.
        /// </summary>
        [DllImport("user32.dll")] private static extern bool SetForegroundWindow(nint hWnd);

        private static void LoadSavedBindings()
        {
            try
            {
                string path = StoragePath;

                if (!File.Exists(path)) return;
                // A missing or malformed file throws into the catch below; bindings applied before
                // an exception stay applied.
                var doc = XElement.Load(path);
                if (doc == null) return;
                // A root with any other name is ignored, leaving the defaults in place.
                if (doc.Name != "CanvasShortcuts") return;
                foreach (var el in doc.Elements("Binding"))
                {
                    string id = (string)el.Attribute("entryId");
                    if (string.IsNullOrEmpty(id)) continue;
                    var entry = FindById(id);
                    if (entry == null) continue;
                    // Fixed entries keep the key set in code whatever the file says.
                    if (entry.IsFixed) continue;
                    string keyStr = (string)el.Attribute("key");
                    // Unparseable keys are skipped; "None" parses, so a saved unbinding is
                    // restored.
                    if (!Enum.TryParse<Keys>(keyStr, out Keys k)) continue;
                    if (entry.Key != Keys.None)
                        _keyMap.Remove(entry.Key);
                    if (k != Keys.None)
                    {
                        CanvasShortcutEntry existing;
                        if (_keyMap.TryGetValue(k, out existing))
                        {
                            // A key held by a fixed entry is not taken; this entry keeps its Key
                            // value, and the pass below may map it again.
                            if (existing.IsFixed) continue;
                            // A non-fixed holder loses the key, the same way UpdateBinding does
                            // it.
                            existing.Key = Keys.None;
                        }
                    }
                    entry.Key = k;
                    if (k != Keys.None)
                        _keyMap[k] = entry;
                }

                // The last pass maps any entry whose Key is set but missing from the map; when two
                // entries share a key, the earlier one in registration order wins.
                foreach (var e in _entries)
                {
                    if (e.Key != Keys.None && !_keyMap.ContainsKey(e.Key))
                        _keyMap[e.Key] = e;
                }
            }
            catch { }
        }

        /// <summary>
        /// Every entry is written, unbound ones as "None", so a reload restores unbindings too; the
        /// directory is created first and the file is replaced as a whole.
        /// </summary>
        public static void Save()
        {
            try
            {
                string path = StoragePath;
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);

                var doc = new XElement("CanvasShortcuts");
                foreach (var entry in _entries)
                {
                    doc.Add(new XElement("Binding",
                        new XAttribute("entryId", entry.Id ?? ""),
                        new XAttribute("key", entry.Key.ToString())));
                }
                // Write errors are swallowed by the catch, leaving the previous file as it was.
                doc.Save(path);
            }
            catch { }
        }
    }
}
