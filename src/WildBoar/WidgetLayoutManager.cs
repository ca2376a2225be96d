/*
 * Keeps the visibility of Grasshopper canvas widgets in line with a saved set of
 * identity-to-visibility pairs. Install hooks canvas events, strips floating-window entries from
 * the saved set, then applies it. Later widget-list or document changes go through a 300 ms
 * debounce timer that reapplies the saved set. GetCurrentStates snapshots the widgets as
 * WidgetItemState items, which callers can edit and pass to ApplyStates or SaveStates, while
 * RestoreDefaults deletes the saved set and shows every widget. All state is static and shared,
 * and nearly every step catches and discards its exceptions, so a failure skips only that step or
 * item.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Widgets;

namespace WildBoar
{
    /// <summary>Enscrive la configuration de visibilité des widgets sur le disque.</summary>
    public static partial class WidgetLayoutManager
    {
        #region État
        /// <summary>
        /// Set before any hooking work, so a failed install is not retried until ResetForGhRestart
        /// clears it.
        /// </summary>
        private static bool _installed;
        /// <summary>
        /// Canvas cached at install; Canvas() falls back to Instances.ActiveCanvas whenever this is
        /// null or disposed.
        /// </summary>
        private static GH_Canvas _canvas;
        /// <summary>
        /// True while an apply is writing visibility; RequestReapply ignores events during that
        /// time so the writes cannot schedule another apply of their own.
        /// </summary>
        private static bool _applying;
        /// <summary>
        /// Created lazily by RequestReapply; stopped, disposed and nulled by ResetForGhRestart.
        /// </summary>
        private static Timer _debounce;
        #endregion

        /// <summary>Branche l'enscryvain sur le canevas, puis réapplique la configuration.</summary>
        public static void Install()
        {
            if (_installed)
            {
                return;
            }
            _installed = true;
            try
            {
                _canvas = Instances.ActiveCanvas;
                // WidgetListCreated is a static event on GH_Canvas, so it is hooked even when no
                // canvas is cached; DocumentChanged is hooked only on a live canvas.
                GH_Canvas.WidgetListCreated += OnWidgetListCreated;
                if (_canvas != null && !IsControlDisposed(_canvas))
                {
                    _canvas.DocumentChanged += OnCanvasDocumentChanged;
                }

                // Runs before ApplySavedConfig so the configuration loaded there no longer holds
                // floating-window entries.
                ReleaseFloatingControls();
                ApplySavedConfig();
                int count = GetCurrentStates().Count;
                // Logs a fixed text from Module1 followed by the number of widgets found on the
                // canvas.
                Log(Module1.nkg<string>(unchecked(1359240056u + 1477401632u + 3143355178u)) + count.ToString());
            }
            catch (Exception ex)
            {
                // Any failure while hooking or applying is logged with its message instead of
                // propagating.
                Log(Module1.njd<string>(3835644506u ^ 316744359u ^ 2059640676u ^ 2059640676u) + ex.Message);
            }
        }

        /// <summary>
        /// Undoes Install's state: unhooks DocumentChanged from the cached canvas, disposes the
        /// debounce timer and clears every flag, so a following Install hooks and applies afresh.
        /// </summary>
        internal static void ResetForGhRestart()
        {
            try
            {
                if (_canvas != null && !IsControlDisposed(_canvas))
                {
                    _canvas.DocumentChanged -= OnCanvasDocumentChanged;
                }
            }
            catch
            {
            }

            // Cleared even if unhooking threw, so Canvas() falls back to the active canvas.
            _canvas = null;
            try
            {
                if (_debounce != null)
                {
                    _debounce.Stop();
                    _debounce.Dispose();
                }
            }
            catch
            {
            }

            _debounce = null;
            _applying = false;
            _installed = false;
        }

        /// <summary>
        /// Retire de la configuration les entrées des fenêtres flottantes et
        /// réaffiche celles qui avaient été masquées.
        /// </summary>
        private static void ReleaseFloatingControls()
        {
            try
            {
                Dictionary<string, bool> dictionary = WidgetLayoutConfig.Load();
                List<KeyValuePair<string, bool>> list = new List<KeyValuePair<string, bool>>();
                bool flag = false;
                foreach (KeyValuePair<string, bool> current in dictionary)
                {
                    // Entries without the Module1 prefix are kept as they are; every prefixed
                    // entry is left out of the rewritten list, whether or not a matching window is
                    // found.
                    if (!current.Key.StartsWith(Module1.nie<string>(3503803394u ^ 2937831693u), StringComparison.Ordinal))
                    {
                        list.Add(current);
                        continue;
                    }

                    // A prefixed entry saved as visible has no window to reshow, so it is just
                    // dropped.
                    if (current.Value)
                    {
                        continue;
                    }

                    try
                    {
                        // After the first four characters the key is split on '|': part 0 must
                        // equal the form's full type name and part 2, when present, its title. For
                        // example, a remainder "N.F|x|T" reshows open forms of type N.F titled T,
                        // while "N.F" alone reshows every open form of that type.
                        string[] array = current.Key.Substring(4).Split(new char[] { '|' });
                        string text = array.Length > 0 ? array[0] : null;
                        string text2 = array.Length > 2 ? array[2] : null;
                        foreach (Form form in System.Windows.Forms.Application.OpenForms)
                        {
                            if (form == null)
                            {
                                continue;
                            }

                            if (form.GetType().FullName != text)
                            {
                                continue;
                            }

                            if (text2 != null && form.Text != text2)
                            {
                                continue;
                            }

                            if (IsControlDisposed(form))
                            {
                                continue;
                            }

                            // Every matching form is shown, not only the first.
                            form.Visible = true;
                            flag = true;
                        }
                    }
                    catch
                    {
                    }
                }

                // The configuration is rewritten only when an entry was dropped or a form was
                // reshown.
                if (list.Count != dictionary.Count || flag)
                {
                    WidgetLayoutConfig.Save(list);
                }
            }
            catch
            {
            }
        }

        private static void Log(string msg)
        {
            // Every log line is built by CombineText from a fixed Module1 text and the message.
            DiagnosticLog.Write(CombineText(Module1.GetResultText<string>(unchecked(650031483u + 3750609369u + 1692840553u)), msg));
        }

        /// <summary>Liste les widgets du canevas GH.</summary>
        public static List<WidgetItemState> GetCurrentStates()
        {
            // Returns an empty list when no canvas or widget list is available.
            List<WidgetItemState> list = new List<WidgetItemState>();
            CollectGhWidgets(list);
            return list;
        }

        private static void CollectGhWidgets(List<WidgetItemState> states)
        {
            try
            {
                GH_Canvas gH_Canvas = Canvas();
                if (gH_Canvas == null)
                {
                    return;
                }

                List<IGH_Widget> widgets = gH_Canvas.Widgets;
                if (widgets == null)
                {
                    return;
                }

                foreach (IGH_Widget widget in widgets)
                {
                    if (widget == null)
                    {
                        continue;
                    }

                    try
                    {
                        string text = SafeName(widget);
                        // Identity is a fixed Module1 text combined with the name, and it serves
                        // as the configuration key. A widget whose properties throw is skipped on
                        // its own.
                        states.Add(new WidgetItemState
                        {
                            Widget = widget,
                            Name = text,
                            TypeName = widget.GetType().Name,
                            Identity = CombineText(Module1.njy<string>(unchecked((3740604618u ^ 1980739022u ^ 1534094671u) - 2726747536u)), text),
                            Visible = widget.Visible
                        });
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        private static GH_Canvas Canvas()
        {
            try
            {
                // Prefers the cached canvas while it is alive, otherwise the active one. Returns
                // null if the lookup throws.
                if (_canvas != null && !IsControlDisposed(_canvas))
                {
                    return _canvas;
                }

                return Instances.ActiveCanvas;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns Name when it is readable and non-empty, otherwise the runtime type name, so each
        /// widget gets a usable name.
        /// </summary>
        private static string SafeName(IGH_Widget w)
        {
            try
            {
                string text = w.Name;
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
            }
            catch
            {
            }

            return w.GetType().Name;
        }

        /// <summary>Applique la visibilité de la liste aux widgets réels.</summary>
        public static void ApplyStates(IList<WidgetItemState> states)
        {
            if (states == null)
            {
                return;
            }

            // Reset in the finally block, so an exception cannot leave event-driven reapplies
            // blocked.
            _applying = true;
            try
            {
                foreach (WidgetItemState wis in states)
                {
                    if (wis == null)
                    {
                        continue;
                    }

                    try
                    {
                        // Writes only where the live visibility differs from the requested value,
                        // leaving unchanged widgets untouched.
                        if (wis.ReadVisible() != wis.Visible)
                        {
                            wis.WriteVisible(wis.Visible);
                        }
                    }
                    catch
                    {
                    }
                }

                try
                {
                    GH_Canvas gH_Canvas = Canvas();
                    if (gH_Canvas != null)
                    {
                        // A single Refresh after all writes redraws the canvas once.
                        gH_Canvas.Refresh();
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
            finally
            {
                _applying = false;
            }
        }

        /// <summary>Applique la liste et l'enscrit sur le disque.</summary>
        public static void SaveStates(IList<WidgetItemState> states)
        {
            // Applies before saving; a null list still reaches Save, as an empty list.
            ApplyStates(states);
            try
            {
                List<KeyValuePair<string, bool>> list = new List<KeyValuePair<string, bool>>();

                if (states != null)
                {
                    foreach (WidgetItemState wis in states)
                    {
                        if (wis == null)
                        {
                            continue;
                        }

                        // Items without an identity are applied but not saved, since they have no
                        // key.
                        if (string.IsNullOrEmpty(wis.Identity))
                        {
                            continue;
                        }

                        list.Add(new KeyValuePair<string, bool>(wis.Identity, wis.Visible));
                    }
                }

                WidgetLayoutConfig.Save(list);
            }
            catch
            {
            }
        }

        /// <summary>Applique l'enscryvage sur le disque aux widgets.</summary>
        public static void ApplySavedConfig()
        {
            try
            {
                Dictionary<string, bool> dictionary = WidgetLayoutConfig.Load();
                // With no saved entries the widgets keep their current visibility.
                if (dictionary == null || dictionary.Count == 0)
                {
                    return;
                }

                _applying = true;
                try
                {
                    foreach (WidgetItemState current in GetCurrentStates())
                    {
                        if (current.Identity == null)
                        {
                            continue;
                        }

                        bool value;
                        // Looks up the full identity first; if absent and the identity starts with
                        // a Module1 prefix, retries with the first four characters removed, so
                        // keys stored either way can match.
                        if (!dictionary.TryGetValue(current.Identity, out value))
                        {
                            if (!current.Identity.StartsWith(Module1.GetIdentifierText<string>(unchecked(2539194127u - 1053638203u + 1483501622u))))
                            {
                                continue;
                            }

                            if (!dictionary.TryGetValue(current.Identity.Substring(4), out value))
                            {
                                continue;
                            }
                        }

                        try
                        {
                            // Written unconditionally, unlike ApplyStates, which skips widgets
                            // already in the requested state.
                            current.WriteVisible(value);
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        GH_Canvas gH_Canvas = Canvas();
                        if (gH_Canvas != null)
                        {
                            gH_Canvas.Refresh();
                        }
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // Always reset, so later document or widget-list events can schedule reapplies
                    // again.
                    _applying = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>Balance la configuration et rend tous les widgets visibles.</summary>
        public static void RestoreDefaults()
        {
            try
            {
                // The saved set is deleted before widgets are shown, so no saved hidden entries
                // remain for a later reapply to restore.
                WidgetLayoutConfig.Delete();
            }
            catch
            {
            }

            _applying = true;
            try
            {
                foreach (WidgetItemState currentState in GetCurrentStates())
                {
                    try
                    {
                        // Each widget is set visible separately; one that throws does not stop the
                        // rest.
                        currentState.WriteVisible(visible: true);
                    }
                    catch
                    {
                    }
                }

                try
                {
                    GH_Canvas gH_Canvas = Canvas();
                    if (gH_Canvas != null)
                    {
                        gH_Canvas.Refresh();
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
            finally
            {
                _applying = false;
            }
        }

        private static void OnWidgetListCreated(object sender, GH_CanvasWidgetListEventArgs e)
        {
            // Widget-list rebuilds can bring back widgets in their default state, so the saved set
            // is scheduled to be reapplied.
            RequestReapply();
        }

        private static void OnCanvasDocumentChanged(object sender, EventArgs e)
        {
            // Routed through the same debounce as widget-list events.
            RequestReapply();
        }

        private static void RequestReapply()
        {
            // Events raised by an apply's own writes or refresh are ignored here.
            if (_applying)
            {
                return;
            }

            try
            {
                if (_debounce == null)
                {
                    // A Windows Forms timer raises Tick on the UI thread, so ApplySavedConfig runs
                    // there alongside the canvas.
                    Timer timer = new Timer();
                    timer.Interval = 300;
                    _debounce = timer;
                    _debounce.Tick += delegate
                    {
                        // Stopped first so each burst of events leads to one apply, not a
                        // repeating one.
                        _debounce.Stop();
                        ApplySavedConfig();
                    };
                }

                // Stopping and starting restarts the 300 ms countdown: events at 0, 100 and 250 ms
                // lead to a single apply at about 550 ms.
                _debounce.Stop();
                _debounce.Start();
            }
            catch
            {
            }
        }
    }
}
