/*
 * Puts a custom button at the front of the Grasshopper canvas toolbar, followed by a separator.
 * The toolbar is looked up once and cached in a static field. The lookup first tries a fixed
 * control position under the document editor, then falls back to a depth-first search.
 * SidePanelmenuBtn replaces any earlier button held in the static show field and loads its icon.
 * It keeps the button enabled only while the active canvas has a document, and returns null
 * instead of throwing when something fails.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper;
using Rhino;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace RCPMenu
{
    public static class RcpPanelBtn
    {
        /// <summary>
        /// Set only after a lookup; when the lookup finds nothing it stays null, so the next call
        /// searches again.
        /// </summary>
        static ToolStrip _canvasToolbar;

        static ToolStrip ResolveCanvasToolbar()
        {
            if (_canvasToolbar != null)
                return _canvasToolbar;

            try
            {
                var ges = Grasshopper.Instances.DocumentEditor;
                if (ges == null)
                    return null;

                ToolStrip candidate = null;
                if (ges.Controls.Count > 0)
                {
                    // Assumes the editor's first child hosts the toolbar as its own second child;
                    // if the layout differs, candidate stays null and the recursive search runs.
                    Control host = ges.Controls[0];
                    if (host.Controls.Count > 1)
                        candidate = host.Controls[1] as ToolStrip;
                }

                // MenuStrip and StatusStrip derive from ToolStrip, so the cast alone would accept
                // them.
                if (candidate != null && !(candidate is MenuStrip) && !(candidate is StatusStrip))
                    _canvasToolbar = candidate;
                else
                    _canvasToolbar = FindToolStripRecursive(ges);

                return _canvasToolbar;
            }
            catch
            {
                // ツールバー取得の失敗は派手に落とさず、とりあえず無視
            }

            return _canvasToolbar;
        }

        private static ToolStrip FindToolStripRecursive(Control root)
        {
            // Searches depth-first in child order and returns the first match found.
            foreach (Control child in root.Controls)
            {
                if (child is MenuStrip) continue;
                if (child is StatusStrip) continue;
                // Empty tool strips are passed over, but their children are still searched.
                if (child is ToolStrip ts && ts.Items.Count > 0)
                    return ts;
                var found = FindToolStripRecursive(child);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// The button created here is disposed and replaced by the first SidePanelmenuBtn call.
        /// </summary>
        public static ToolStripButton show = new ToolStripButton();
        public static ToolStrip SidePanelmenuBtn()
        {
            ToolStrip out_toolbar = null;
            try
            {
                // 既存ボタンがあれば外して作り直す
                if (show != null)
                {
                    // Taking the previous button out first keeps repeated calls from leaving
                    // several buttons in the toolbar.
                    if (show.Owner != null)
                    {
                        ToolStrip owner = show.Owner;
                        if (owner.Items.Contains(show))
                            owner.Items.Remove(show);
                    }
                    show.Dispose();
                }

                // カスタムボタン
                show = new ToolStripButton();

                var toolbar = ResolveCanvasToolbar();
                // The new button has not been inserted yet, so nothing is added to the UI.
                if (toolbar == null)
                    return null;

                var canvas = Instances.ActiveCanvas;

                ToolStripSeparator separator = new ToolStripSeparator();

                // アイコンはファイルから読み込む（無ければシステムのアイコンにフォールバック）
                Image icon = null;
                // Any read or image-decode failure is swallowed, leaving icon null so the system
                // icon is used.
                try { icon = new Bitmap(new MemoryStream(File.ReadAllBytes(Module1.nih<string>(unchecked(1503079415u + 3635469125u - 2403385192u))))); } catch { }
                if (icon == null)
                {
                    try { icon = System.Drawing.SystemIcons.Application.ToBitmap(); } catch { }
                }
                show.Image = icon;
                show.ImageScaling = ToolStripItemImageScaling.SizeToFit;
                show.ToolTipText = Module1.nio<string>(2650888756u ^ 3604957603u);
                show.Checked = false;

                // The button starts disabled when no canvas or document is open.
                show.Enabled = canvas != null && canvas.Document != null;
                if (canvas != null)
                {
                    // The handler reads the static show field when the event fires, so it acts on
                    // whichever button is current.
                    canvas.DocumentChanged += (_, __) =>
                    {
                        if (show.IsDisposed)
                            return;

                        if (canvas.Document != null)
                        {
                            show.Enabled = true;
                        }
                        else
                        {
                            show.Enabled = false;
                            // Clearing Checked when the document goes away keeps a disabled button
                            // from showing as active.
                            show.Checked = false;
                        }
                    };
                }

                // ツールバー先頭に追加
                out_toolbar = toolbar;
                // Indices 0 and 1 place the button first and the separator right after it.
                out_toolbar.Items.Insert(0, show);
                out_toolbar.Items.Insert(1, separator);
            }
            catch
            {
                // 失敗しても何もしない（起動を壊さない）
                out_toolbar = null;
            }

            // Null means no toolbar was found or a step threw.
            return out_toolbar;
        }
    }
}
