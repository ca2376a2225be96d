/*
 * Gives ToolbarManager a recursive search for the first non-empty ToolStrip under a control, plus
 * many one-line wrappers over WinForms, Grasshopper and BCL members. It also holds small nested
 * classes whose fields and methods act as event handlers: EntryHandlers opens the main form,
 * toggles the canvas grid, and runs a debounced re-apply of saved config. MainFormCloser closes a
 * stored form, and DeferredInstaller fires one timer tick before calling DeferredInstall again.
 * HandlerStore keeps static delegate slots. The handlers share ToolbarManager's _gridButton and
 * _debounce fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using AlneVia;

namespace WildBoar
{
    /// <summary>
    /// Installs shortcut icons into the canvas toolbar.
    /// </summary>
    public static partial class ToolbarManager
    {
        /// <summary>
        /// Depth-first, parent-before-children search that returns the first ToolStrip holding at
        /// least one item, or null when the whole tree has none. For example, with root → panel →
        /// strip holding 3 items, the panel is not a strip, so the call on the panel returns that
        /// strip.
        /// </summary>
        private static ToolStrip FindToolStripRecursive(Control root)
        {
            foreach (Control child in root.Controls)
            {
                // MenuStrip and StatusStrip derive from ToolStrip, so without this check the menu
                // bar or status bar could be returned; continue also skips searching inside them.
                if (child is MenuStrip || child is StatusStrip) continue;

                var strip = child as ToolStrip;
                // An empty strip is not returned, but the code falls through and still searches
                // its children below.
                if (strip != null && strip.Items.Count > 0) return strip;

                var nested = FindToolStripRecursive(child);
                if (nested != null) return nested;
            }
            return null;
        }

        private static GH_DocumentEditor GetDocumentEditor()
        {
            return Instances.DocumentEditor;
        }

        /// <summary>
        /// The one-line methods from here on each forward one member access. Apart from
        /// IsNullOrEmptyText and the parameterless factories, they use their first argument
        /// directly, so passing null throws NullReferenceException.
        /// </summary>
        private static void StopTimer(Timer timer)
        {
            timer.Stop();
        }

        private static void DisposeComponent(Component timer)
        {
            timer.Dispose();
        }

        private static void CloseForm(Form form)
        {
            form.Close();
        }

        private static bool IsControlHandleCreated(Control control)
        {
            return control.IsHandleCreated;
        }

        private static bool IsInvokeRequired(Control control)
        {
            return control.InvokeRequired;
        }

        /// <summary>
        /// Control.BeginInvoke queues the delegate on the control's UI thread and returns at once;
        /// it throws InvalidOperationException when the control has no window handle yet, which
        /// IsControlHandleCreated can check beforehand.
        /// </summary>
        private static IAsyncResult BeginInvokeOn(Control control, Delegate method)
        {
            return control.BeginInvoke(method);
        }

        private static ToolStripItemCollection GetToolStripItems(ToolStrip strip)
        {
            return strip.Items;
        }

        private static int CountElements(ArrangedElementCollection elements)
        {
            return elements.Count;
        }

        private static Timer CreateTimer()
        {
            return new Timer();
        }

        private static void SetTimerInterval(Timer timer, int interval)
        {
            timer.Interval = interval;
        }

        private static void AddTimerTick(Timer timer, EventHandler handler)
        {
            timer.Tick += handler;
        }

        private static void StartTimer(Timer timer)
        {
            timer.Start();
        }

        private static ToolStripButton CreateToolStripButton()
        {
            return new ToolStripButton();
        }

        private static void SetItemImage(ToolStripItem item, Image image)
        {
            item.Image = image;
        }

        private static void SetItemImageScaling(ToolStripItem item, ToolStripItemImageScaling image_scaling)
        {
            item.ImageScaling = image_scaling;
        }

        private static void SetItemDisplayStyle(ToolStripItem item, ToolStripItemDisplayStyle style)
        {
            item.DisplayStyle = style;
        }

        private static void SetItemText(ToolStripItem item, string value)
        {
            item.Text = value;
        }

        private static void SetItemToolTipText(ToolStripItem item, string value)
        {
            item.ToolTipText = value;
        }

        private static void AddItemClick(ToolStripItem item, EventHandler handler)
        {
            item.Click += handler;
        }

        /// <summary>
        /// The index must be from 0 to the current Count inclusive; Count appends, and a larger
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        private static void InsertItem(ToolStripItemCollection items, int index, ToolStripItem item)
        {
            items.Insert(index, item);
        }

        private static ToolStripSeparator CreateToolStripSeparator()
        {
            return new ToolStripSeparator();
        }

        private static IEnumerator GetElementEnumerator(ArrangedElementCollection elements)
        {
            return elements.GetEnumerator();
        }

        private static object GetCurrentObject(IEnumerator enumerator)
        {
            return enumerator.Current;
        }

        private static string GetItemToolTipText(ToolStripItem item)
        {
            return item.ToolTipText;
        }

        /// <summary>
        /// ContainsText compares ordinally and case-sensitively, so a case-insensitive match needs
        /// both sides lowered here first; the invariant form gives the same result under any UI
        /// culture.
        /// </summary>
        private static string ToLowerInvariantText(string value)
        {
            return value.ToLowerInvariant();
        }

        private static Type GetObjectType(object value)
        {
            return value.GetType();
        }

        private static string GetTypeFullName(Type type)
        {
            return type.FullName;
        }

        /// <summary>
        /// An empty fragment always matches, and a null fragment throws ArgumentNullException.
        /// </summary>
        private static bool ContainsText(string value, string fragment)
        {
            return value.Contains(fragment);
        }

        private static void SetItemVisible(ToolStripItem item, bool value)
        {
            item.Visible = value;
        }

        private static bool MoveNextElement(IEnumerator enumerator)
        {
            return enumerator.MoveNext();
        }

        private static void DisposeObject(IDisposable value)
        {
            value.Dispose();
        }

        private static GH_Canvas GetActiveCanvas()
        {
            return Instances.ActiveCanvas;
        }

        private static void SetItemTag(ToolStripItem item, object value)
        {
            item.Tag = value;
        }

        private static void SetButtonChecked(ToolStripButton button, bool value)
        {
            button.Checked = value;
        }

        private static string GetMemberName(MemberInfo member)
        {
            return member.Name;
        }

        private static bool IsItemDisposed(ToolStripItem item)
        {
            return item.IsDisposed;
        }

        /// <summary>
        /// Returns -1 when the item is not in the collection.
        /// </summary>
        private static int IndexOfItem(ToolStripItemCollection items, ToolStripItem item)
        {
            return items.IndexOf(item);
        }

        private static bool IsItemVisible(ToolStripItem item)
        {
            return item.Visible;
        }

        private static void RemoveItem(ToolStripItemCollection items, ToolStripItem item)
        {
            items.Remove(item);
        }

        private static object GetResourceObject(ResourceManager resources, string name)
        {
            return resources.GetObject(name);
        }

        private static Bitmap GetIconBitmap(Icon icon)
        {
            return icon.ToBitmap();
        }

        /// <summary>
        /// The only text helper here that accepts null, returning true for both null and "".
        /// </summary>
        private static bool IsNullOrEmptyText(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Adding the same handler twice makes it run twice per event, so each add should be paired
        /// with one matching remove.
        /// </summary>
        private static void AddItemAddedHandler(ToolStrip strip, ToolStripItemEventHandler handler)
        {
            strip.ItemAdded += handler;
        }

        private static void AddItemRemovedHandler(ToolStrip strip, ToolStripItemEventHandler handler)
        {
            strip.ItemRemoved += handler;
        }

        private static void AddDocumentChangedHandler(GH_Canvas canvas, GH_Canvas.DocumentChangedEventHandler handler)
        {
            canvas.DocumentChanged += handler;
        }

        /// <summary>
        /// Removing a delegate that was never attached does nothing and does not throw.
        /// </summary>
        private static void RemoveItemAddedHandler(ToolStrip strip, ToolStripItemEventHandler handler)
        {
            strip.ItemAdded -= handler;
        }

        private static void RemoveItemRemovedHandler(ToolStrip strip, ToolStripItemEventHandler handler)
        {
            strip.ItemRemoved -= handler;
        }

        private static void RemoveDocumentChangedHandler(GH_Canvas canvas, GH_Canvas.DocumentChangedEventHandler handler)
        {
            canvas.DocumentChanged -= handler;
        }

        private static bool ContainsItem(ToolStripItemCollection items, ToolStripItem item)
        {
            return items.Contains(item);
        }

        /// <summary>
        /// Ordinal comparison is case-sensitive and culture-independent, so "Grid" and "grid" count
        /// as different keys.
        /// </summary>
        private static StringComparer GetOrdinalComparer()
        {
            return StringComparer.Ordinal;
        }

        /// <summary>
        /// Returns null for a top-level control such as a form.
        /// </summary>
        private static Control GetParentControl(Control control)
        {
            return control.Parent;
        }

        private static Control.ControlCollection GetControlCollection(Control control)
        {
            return control.Controls;
        }

        /// <summary>
        /// Its static fields are typed to match the instance methods below, and Instance is the one
        /// shared object those methods can be bound to as delegates.
        /// </summary>
        private sealed class EntryHandlers
        {
            public static EventHandler OpenMainFormClickHandler;
            public static EventHandler OpenMainFormHandler;
            public static EventHandler GridToggleHandler;
            public static Action ApplyConfigAction;
            public static EventHandler DebounceTickHandler;
            public static Func<ToolbarLayoutEntry, int> OrderSelector;
            public static readonly EntryHandlers Instance = new EntryHandlers();

            /// <summary>
            /// Ignores sender and args; the click and open handlers below make the identical
            /// OpenMainForm(0) call.
            /// </summary>
            internal void OnOpenMainFormClick(object sender, EventArgs e)
            {
                ToolbarManager.OpenMainForm(0);
            }

            internal void OnOpenMainForm(object sender, EventArgs e)
            {
                ToolbarManager.OpenMainForm(0);
            }

            /// <summary>
            /// Reads the current grid state, inverts it, stores it, then syncs the button. For
            /// example, shown=true gives false, and the button becomes unchecked.
            /// </summary>
            internal void OnGridToggle(object sender, EventArgs e)
            {
                // Any exception is swallowed, so a click never raises an error from the toolbar; a
                // failure after SetShown leaves the new grid state in place with the button
                // unchanged.
                try
                {
                    bool shown = !CanvasGridState.GetShown();
                    CanvasGridState.SetShown(shown);
                    SetGridButtonChecked(ToolbarManager._gridButton, shown);
                }
                catch
                {
                }
            }

            internal void RunApplySavedConfig()
            {
                ToolbarManager.ApplySavedConfig();
            }

            /// <summary>
            /// Stopping the timer first means each start of the debounce timer yields a single
            /// tick; EnsureEntryPinned runs on both sides of ApplySavedConfig, so it acts on the
            /// strip before and after the saved config is applied.
            /// </summary>
            internal void OnDebounceTick(object sender, EventArgs e)
            {
                StopDebounceTimer(ToolbarManager._debounce);
                ToolbarManager.EnsureEntryPinned();
                ToolbarManager.ApplySavedConfig();
                ToolbarManager.EnsureEntryPinned();
            }

            /// <summary>
            /// Matches the Func&lt;ToolbarLayoutEntry, int&gt; shape of the OrderSelector field by
            /// returning the entry's Order value.
            /// </summary>
            internal int GetEntryOrder(ToolbarLayoutEntry entry)
            {
                return entry.Order;
            }

            internal static void SetGridButtonChecked(ToolStripButton button, bool value)
            {
                button.Checked = value;
            }

            internal static void StopDebounceTimer(Timer timer)
            {
                timer.Stop();
            }
        }

        private sealed partial class MainFormCloser
        {
            /// <summary>
            /// Must be assigned before CloseMainFormSafely runs; the method reads it on every call.
            /// </summary>
            public ManagerMainForm form;

            /// <summary>
            /// Skips a form that is already disposed, and swallows any exception from the check or
            /// from Close.
            /// </summary>
            internal void CloseMainFormSafely()
            {
                try
                {
                    if (!IsFormDisposed(form))
                    {
                        CloseWindow(form);
                    }
                }
                catch
                {
                }
            }

            internal static void CloseWindow(Form window)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Carries everything one delayed install attempt needs; editor, attempt and timer must be
        /// set before the tick handler is attached to the timer.
        /// </summary>
        private sealed class DeferredInstaller
        {
            public Control editor;
            public int attempt;
            public Timer timer;

            internal void OnInstallRetry(object sender, EventArgs e)
            {
                // The timer is stopped and disposed before DeferredInstall runs, so each instance
                // triggers one call even if that call schedules another retry; attempt is passed
                // exactly as stored.
                StopRetryTimer(timer);
                DisposeRetryTimer(timer);
                ToolbarManager.DeferredInstall(editor, attempt);
            }

            internal static void StopRetryTimer(Timer retryTimer)
            {
                retryTimer.Stop();
            }

            internal static void DisposeRetryTimer(Component retryTimer)
            {
                retryTimer.Dispose();
            }
        }

        /// <summary>
        /// Event removal detaches only a delegate equal to the one that was added, so keeping
        /// delegates in these fields lets the Remove*Handler methods later detach exactly what was
        /// attached.
        /// </summary>
        private static class HandlerStore
        {
            public static Action ClearCacheAction;
            public static Action ResetAction;
            public static Action RefreshAction;
            public static ToolStripItemEventHandler ItemChangedHandler;
            public static GH_Canvas.DocumentChangedEventHandler DocumentChangedHandler;
        }
    }
}
