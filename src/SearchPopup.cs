/*
 * A borderless form with no taskbar entry sits over the bottom centre of the Grasshopper canvas
 * and pairs a one-line text input with a history list above it. Space or Return trims the typed
 * text, passes it to CanvasInteractionDumper.DumpCanvasInteraction and inserts an entry built from
 * the text, plus any non-empty result, at the top of the history. A grip along the top lets the
 * user drag the history list taller or shorter. When a document editor exists, the popup
 * repositions itself as the editor moves or resizes, follows its visibility, and drops those
 * handlers when disposed.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using System;
using System.Drawing;
using System.Windows.Forms;

public class SearchPopup : Form
{
    private const int PopupWidth = 400;
    private const int InputHeight = 32;
    private const int BorderThickness = 0;
    private const int MaxHistoryHeight = 300;

    private readonly GH_Canvas canvas;
    private readonly Panel resizeGrip;
    private readonly TextBox searchBox;
    private readonly ListBox historyList;
    private readonly Panel inputBar;
    /// <summary>
    /// Drag state for the grip. MouseDown sets all three, MouseMove reads them only while resizing
    /// is true, and MouseUp clears the flag. dragStartY is a screen coordinate, not a client one.
    /// </summary>
    private bool resizing;
    private int dragStartY;
    private int dragStartHeight;

    public SearchPopup(GH_Canvas a)
    {
        // The link object holds both the editor and the popup, so its visibility handler can reach
        // both. The Disposed lambda below captures it to unhook the same delegates.
        EditorLink b = new EditorLink();
        b.Popup = this;
        canvas = a;
        DoubleBuffered = true;
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.Manual;
        ShowInTaskbar = false;
        Width = 400;
        Height = 32;
        MinimumSize = new Size(100, 32);
        // The 332 limit is the 300 px history cap plus the 32 px input bar. The 32 px minimum
        // height leaves room for the input bar alone.
        MaximumSize = new Size(400, 332);
        BackColor = Color.FromArgb(48, 180, 160);
        ForeColor = Color.White;
        this.Font = new Font(Module1.ResolveSearchText<string>(unchecked((2011049000u ^ 3563363263u ^ 1114250973u) + 1248564227u)), 10f);
        Padding = new Padding(0);
        Icon = ToolbarController.ToolbarIcon;

        resizeGrip = new Panel
        {
            Dock = DockStyle.Top,
            Height = 6,
            Cursor = Cursors.SizeNS,
            BackColor = Color.FromArgb(50, 50, 52)
        };

        resizeGrip.MouseDown += new MouseEventHandler(OnGripMouseDown);
        resizeGrip.MouseMove += new MouseEventHandler(OnGripMouseMove);
        resizeGrip.MouseUp += new MouseEventHandler(OnGripMouseUp);

        searchBox = new TextBox
        {
            Dock = DockStyle.Fill,
            BackColor = Color.FromArgb(48, 180, 160),
            ForeColor = Color.White,
            BorderStyle = BorderStyle.None,
            Font = new Font(Module1.njv<string>(unchecked((3680362945u + 2890896898u ^ 1966967937u) - 43220397u)), 11f),
            ImeMode = ImeMode.Disable
        };

        // KeyPress filters which characters reach the text. KeyDown handles the command keys and
        // suppresses their characters.
        searchBox.KeyPress += new KeyPressEventHandler(OnSearchKeyPress);
        searchBox.KeyDown += new KeyEventHandler(OnSearchKeyDown);

        // The list starts at zero height, so only the input bar shows until the grip is dragged.
        historyList = new ListBox
        {
            Dock = DockStyle.Top,
            Height = 0,
            BackColor = Color.FromArgb(37, 37, 38),
            ForeColor = Color.FromArgb(200, 200, 200),
            BorderStyle = BorderStyle.None,
            Font = new Font(Module1.ResolveStateKey<string>(unchecked((2671538538u + 514610561u ^ 1615599288u) - 3148934688u)), 9f),
            IntegralHeight = false
        };

        historyList.MouseDoubleClick += new MouseEventHandler(OnHistoryDoubleClick);

        Label label = new Label
        {
            Text = Module1.njo<string>(unchecked((4161325944u ^ 2672087340u) + 113060589u)),
            Dock = DockStyle.Left,
            AutoSize = true,
            ForeColor = Color.White,
            Font = new Font(Module1.ResolveLabel<string>(unchecked(2379592195u + 850230352u)), 11f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleLeft
        };

        inputBar = new Panel
        {
            Dock = DockStyle.Bottom,
            Height = 32,
            BackColor = Color.FromArgb(48, 180, 160),
            Padding = new Padding(6, 4, 6, 4)
        };

        // WinForms docks controls in reverse order of addition. The grip, added last, takes the
        // top edge first, the history docks beneath it, and the input bar takes the bottom. Inside
        // the bar, the label takes the left edge and the text box fills the rest.
        inputBar.Controls.Add(searchBox);
        inputBar.Controls.Add(label);
        Controls.Add(inputBar);
        Controls.Add(historyList);
        Controls.Add(resizeGrip);

        b.editor = Instances.DocumentEditor;
        if (!(b.editor is null))
        {
            // Making the editor the owner keeps the popup above the editor window and ties it to
            // the editor's minimising.
            Owner = b.editor;
            b.editor.Move += new EventHandler(OnEditorMove);
            b.editor.Resize += new EventHandler(OnEditorResize);
            b.editor.VisibleChanged += new EventHandler(b.OnEditorVisibleChanged);
            // The editor outlives the popup, so the popup takes its handlers off when it goes.
            Disposed += (s, e) => { b.editor.VisibleChanged -= b.OnEditorVisibleChanged; b.editor.Move -= OnEditorMove; b.editor.Resize -= OnEditorResize; };
        }

        PositionNearEditor();
    }

    /// <summary>
    /// The width is the canvas width minus 20, capped at 400 and floored at 200. The popup is
    /// centred horizontally and sits 12 px above the canvas bottom, clamped to the virtual screen's
    /// left and top. For a canvas 300 px wide at screen x 100 with its bottom at 800, the width is
    /// 280, x is 110 and y is 800 − 32 − 12 = 756. Any exception leaves the popup where it is.
    /// </summary>
    public void PositionNearEditor()
    {
        try
        {
            if (!(canvas is null))
            {
                GH_DocumentEditor a = Instances.DocumentEditor;
                if (a == null || a.IsDisposed || canvas.IsDisposed)
                {
                    return;
                }
                Rectangle b = canvas.RectangleToScreen(canvas.ClientRectangle);
                int c = Math.Min(400, b.Width - 20);
                if (c < 200)
                {
                    c = 200;
                }
                // MaximumSize is narrowed before Width is set because a form clamps its width to
                // MaximumSize. The height limit is carried over unchanged.
                Size maximumSize = MaximumSize;
                MaximumSize = new Size(c, maximumSize.Height);
                if (Width != c)
                {
                    Width = c;
                }
                Rectangle virtualScreen = SystemInformation.VirtualScreen;
                int d = b.Left + ((b.Width - c) / 2);
                int e = b.Bottom - Height - 12;
                if (d < virtualScreen.Left)
                {
                    d = virtualScreen.Left;
                }
                if (e < virtualScreen.Top)
                {
                    e = virtualScreen.Top;
                }
                Location = new Point(d, e);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The newest entry goes to index 0. Entries are trimmed from the end until at most 50 remain,
    /// so the oldest are dropped first.
    /// </summary>
    public void AddHistoryItem(string a)
    {
        historyList.Items.Insert(0, a);
        while (historyList.Items.Count > 50)
        {
            historyList.Items.RemoveAt(historyList.Items.Count - 1);
        }
    }

    private void OnGripMouseDown(object a, MouseEventArgs b)
    {
        if (b.Button == MouseButtons.Left)
        {
            resizing = true;
            dragStartY = Cursor.Position.Y;
            dragStartHeight = historyList.Height;
        }
    }
    private void OnGripMouseMove(object a, MouseEventArgs b)
    {
        if (!resizing)
        {
            return;
        }
        // Moving the cursor up raises the height. For example, a grab at y 500 with the list at
        // 100 px, followed by a move to y 440, gives 160. The result is clamped to 0–300.
        int num = dragStartHeight + (dragStartY - Cursor.Position.Y);
        if (num > 300)
        {
            num = 300;
        }
        if (num < 0)
        {
            num = 0;
        }
        historyList.Height = num;
        // The form height is the list height plus the 32 px input bar and the grip's height, so
        // the input bar keeps its size.
        Height = num + 32 + resizeGrip.Height;
    }
    private void OnGripMouseUp(object a, MouseEventArgs b)
    {
        resizing = false;
    }
    private void OnSearchKeyPress(object a, KeyPressEventArgs b)
    {
        // Only printable ASCII (space through tilde) and backspace pass through. Other characters,
        // including non-ASCII ones, are swallowed.
        if (b.KeyChar >= ' ' && b.KeyChar <= '~')
        {
            return;
        }
        if (b.KeyChar == '\b')
        {
            return;
        }
        b.Handled = true;
    }
    private void OnSearchKeyDown(object a, KeyEventArgs b)
    {
        if (b.KeyCode == Keys.Escape)
        {
            searchBox.Clear();
            b.SuppressKeyPress = true;
        }
        else if (b.KeyCode == Keys.Space)
        {
            CommitSearchText();
            b.SuppressKeyPress = true;
        }
        else if (b.KeyCode == Keys.Return)
        {
            CommitSearchText();
            b.SuppressKeyPress = true;
        }
        else if (b.KeyCode == Keys.Back && searchBox.Text.Length <= 1)
        {
            searchBox.Clear();
            b.SuppressKeyPress = true;
        }
    }
    public void AppendChar(char a)
    {
        try
        {
            if (IsDisposed)
            {
                return;
            }

            // The character is lower-cased and added at the end. The caret then moves to the end
            // so further typing continues after it.
            searchBox.Text += char.ToLowerInvariant(a);
            searchBox.Focus();
            searchBox.SelectionStart = searchBox.Text.Length;
        }
        catch
        {
        }
    }
    public void ClearSearch()
    {
        try
        {
            if (IsDisposed)
            {
                return;
            }

            searchBox.Clear();
        }
        catch
        {
        }
    }
    /// <summary>
    /// This returns false, leaving the history untouched, when the form is disposed or the trimmed
    /// text is empty. On success, the history entry uses one form when the dump result is non-empty
    /// and another when it is empty. If an exception occurs, the method returns false and the text
    /// stays in the box, since clearing comes after recording.
    /// </summary>
    public bool CommitSearchText()
    {
        try
        {
            if (IsDisposed)
            {
                return false;
            }
            string a = searchBox.Text.Trim();
            if (a.Length == 0)
            {
                return false;
            }
            string b = CanvasInteractionDumper.DumpCanvasInteraction(a);
            if (b.Length > 0)
            {
                AddHistoryItem(Module1.nkf<string>(unchecked(2962236238u - 2307231596u)) + a + Module1.njo<string>(544926585u ^ 3374768326u) + b);
            }
            else
            {
                AddHistoryItem(Module1.nka<string>(2889873834u ^ 2426488251u) + a);
            }
            searchBox.Clear();
            return true;
        }
        catch
        {
            return false;
        }
    }
    private void OnHistoryDoubleClick(object a, MouseEventArgs b)
    {
        if (historyList.SelectedIndex >= 0)
        {
            // The whole history entry, including any text added around the original input, is
            // copied into the box and selected, so typing replaces it.
            searchBox.Text = historyList.SelectedItem.ToString();
            searchBox.Focus();
            searchBox.SelectAll();
        }
    }
    private void OnEditorResize(object a, EventArgs b)
    {
        try
        {
            // Repositioning is posted rather than run at once, so it happens after the editor's
            // current move or resize handling. If posting throws, for instance before this form
            // has a window handle, the popup is repositioned directly.
            BeginInvoke(new Action(PositionNearEditor));
        }
        catch
        {
            PositionNearEditor();
        }
    }
    private void OnEditorMove(object a, EventArgs b)
    {
        try
        {
            BeginInvoke(new Action(PositionNearEditor));
        }
        catch
        {
            PositionNearEditor();
        }
    }
    private sealed class EditorLink
    {
        public GH_DocumentEditor editor;
        public SearchPopup Popup;

        /// <summary>
        /// The popup is shown and repositioned only when the editor is visible and the command line
        /// is enabled. In every other case it is hidden.
        /// </summary>
        internal void OnEditorVisibleChanged(object s, EventArgs e)
        {
            if (IsControlVisible(editor) && ToolbarController.CommandLineEnabled)
            {
                ShowControl(Popup);
                Popup.PositionNearEditor();
            }
            else
            {
                HideControl(Popup);
            }
        }

        internal static bool IsControlVisible(Control a)
        {
            return a.Visible;
        }

        internal static void ShowControl(Control a)
        {
            a.Show();
        }

        internal static void HideControl(Control a)
        {
            a.Hide();
        }
    }
}
