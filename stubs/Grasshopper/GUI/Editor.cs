// Stand-in for the host's editor window (Grasshopper.GUI): a Form with the main menu, a ribbon,
// the canvas toolbar and the canvas, which announces its canvas as the host does. Not the
// host's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    public partial class GH_Canvas : Control
    {
        public GH_Canvas()
        {
            BackColor = Color.FromArgb(212, 208, 200);
            DoubleBuffered = true;
            Viewport = new GH_Viewport { Owner = this };
        }

        private GH_Document _document;
        private readonly List<IGH_CanvasValidator> _validators = new List<IGH_CanvasValidator>();

        public delegate void DocumentChangedEventHandler(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e);
        public delegate void CanvasPaintEventHandler(GH_Canvas sender);
        public delegate void DocumentObjectsEventHandler(GH_Document sender, GH_DocObjectEventArgs e);

        public event DocumentChangedEventHandler DocumentChanged;
        public event CanvasPaintEventHandler CanvasPaintBegin;
        /// <summary>Raised once the objects are drawn, while the graphics is still in canvas units.</summary>
        public event CanvasPaintEventHandler CanvasPostPaintObjects;
        public event DocumentObjectsEventHandler Document_ObjectsAdded;
        public event DocumentObjectsEventHandler Document_ObjectsDeleted;

        /// <summary>The document shown; setting another one tells DocumentChanged.</summary>
        public GH_Document Document
        {
            get => _document;
            set
            {
                if (value == _document) return;
                GH_Document old = _document;
                if (old != null) { old.ObjectsAdded -= OnObjectsAdded; old.ObjectsDeleted -= OnObjectsDeleted; }
                _document = value;
                if (value != null) { value.ObjectsAdded += OnObjectsAdded; value.ObjectsDeleted += OnObjectsDeleted; }
                DocumentChanged?.Invoke(this, new GH_CanvasDocumentChangedEventArgs(old, value));
                Invalidate();
            }
        }

        public bool IsDocument => _document != null;

        private void OnObjectsAdded(GH_Document doc, GH_DocObjectEventArgs e) => Document_ObjectsAdded?.Invoke(doc, e);
        private void OnObjectsDeleted(GH_Document doc, GH_DocObjectEventArgs e) => Document_ObjectsDeleted?.Invoke(doc, e);

        public GH_Viewport Viewport { get; }

        public GH_Painter Painter => new GH_Painter(this);

        /// <summary>The gesture that gets the mouse before the objects do.</summary>
        public Interaction.IGH_MouseInteraction ActiveInteraction { get; set; }

        public event EventHandler ViewportChanged;

        /// <summary>Tells that the view moved or zoomed.</summary>
        public void OnViewportChanged() => ViewportChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>The object under the mouse that the canvas talks to.</summary>
        public IGH_DocumentObject ActiveObject { get; set; }

        public void AddValidator(IGH_CanvasValidator validator)
        {
            if (validator is GH_CanvasValidator v) v.Canvas = this;
            _validators.Add(validator);
        }

        public void RemoveValidator(IGH_CanvasValidator validator) => _validators.Remove(validator);

        /// <summary>The graphics of the paint pass under way.</summary>
        public Graphics Graphics { get; private set; }

        /// <summary>Draws the wires, then the objects, then the overlay, in canvas units.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Document == null) return;
            CanvasPaintBegin?.Invoke(this);
            Graphics = e.Graphics;
            Graphics.TranslateTransform(Viewport.Tx, Viewport.Ty);
            Graphics.ScaleTransform(Viewport.Zoom, Viewport.Zoom);
            if (GH_Skin.canvas_grid.A > 0)
                using (var pen = new Pen(GH_Skin.canvas_grid))
                {
                    RectangleF seen = new RectangleF(Viewport.UnprojectPoint(PointF.Empty), new SizeF(Width / Viewport.Zoom, Height / Viewport.Zoom));
                    for (float x = (float)Math.Floor(seen.Left / 50) * 50; x < seen.Right; x += 50) Graphics.DrawLine(pen, x, seen.Top, x, seen.Bottom);
                    for (float y = (float)Math.Floor(seen.Top / 50) * 50; y < seen.Bottom; y += 50) Graphics.DrawLine(pen, seen.Left, y, seen.Right, y);
                }
            foreach (GH_CanvasChannel channel in new[] { GH_CanvasChannel.Wires, GH_CanvasChannel.Objects, GH_CanvasChannel.Overlay })
                foreach (IGH_DocumentObject obj in Document.Objects)
                    obj.Attributes.RenderToCanvas(this, channel);
            CanvasPostPaintObjects?.Invoke(this);
            Graphics.ResetTransform();
            Graphics = null;
        }

        /// <summary>The active interaction answers first; one that lets go is destroyed.</summary>
        private GH_ObjectResponse ToInteraction(Func<Interaction.IGH_MouseInteraction, GH_CanvasMouseEvent, GH_ObjectResponse> respond, MouseEventArgs e)
        {
            Interaction.IGH_MouseInteraction active = ActiveInteraction;
            if (active == null) return GH_ObjectResponse.Ignore;
            GH_ObjectResponse response = respond(active, new GH_CanvasMouseEvent(Viewport, e));
            if (response == GH_ObjectResponse.Release)
            {
                active.Destroy();
                if (ActiveInteraction == active) ActiveInteraction = null;
            }
            return response;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (Document == null) return;
            if (ToInteraction((i, ev) => i.RespondToMouseDown(this, ev), e) != GH_ObjectResponse.Ignore) return;
            var ev2 = new GH_CanvasMouseEvent(Viewport, e);
            Interaction.IGH_MouseInteraction passed = ActiveInteraction;
            foreach (IGH_DocumentObject obj in Document.Objects.Reverse())
                if (obj.Attributes.Bounds.Contains(ev2.CanvasLocation) && obj.Attributes.RespondToMouseDown(this, ev2) != GH_ObjectResponse.Ignore)
                {
                    // An interaction that let the press through ends when an object takes it.
                    if (passed != null && ActiveInteraction == passed) { passed.Destroy(); ActiveInteraction = null; }
                    Invalidate();
                    return;
                }
            // Pressing an object that did not answer starts the host's own drag, unless an interaction is on.
            if (e.Button == MouseButtons.Left && ActiveInteraction == null && Document.Objects.Any(o => o.Attributes.Bounds.Contains(ev2.CanvasLocation)))
                ActiveInteraction = new Interaction.GH_DragInteraction(this, ev2);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // A hovered object sized by its edges is the one the canvas talks to while the mouse is at an edge.
            if (e.Button == MouseButtons.None && ActiveInteraction == null && Document != null)
            {
                PointF at = Viewport.UnprojectPoint(e.Location);
                ActiveObject = Document.Objects.LastOrDefault(o => o.Attributes is Kernel.Attributes.IGH_Sizable s && s.InSizingZone(at));
            }
            ToInteraction((i, ev) => i.RespondToMouseMove(this, ev), e);
        }

        /// <summary>A right click on the canvas opens the canvas menu unless a validator refuses it.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (ToInteraction((i, ev) => i.RespondToMouseUp(this, ev), e) != GH_ObjectResponse.Ignore) return;
            if (e.Button != MouseButtons.Right || Document == null) return;
            PointF pt = Viewport.UnprojectPoint(e.Location);
            if (_validators.OfType<GH_CanvasValidator>().All(v => v.CanShowCanvasMenu(pt)))
            {
                CanvasMenu = new ContextMenuStrip();
                CanvasMenu.Items.Add(new ToolStripMenuItem("Canvas") { Enabled = false });
                CanvasMenu.Show(this, e.Location);
            }
        }

        /// <summary>The canvas menu last opened.</summary>
        public ContextMenuStrip CanvasMenu { get; private set; }
    }
}

namespace Grasshopper.GUI.Ribbon
{
    public partial class GH_Ribbon : UserControl
    {
        public GH_Ribbon() { Height = 96; BackColor = SystemColors.Control; }
    }
}

namespace Grasshopper.GUI
{
    public partial class GH_DocumentEditor : Form
    {
        public GH_DocumentEditor()
        {
            Text = "Grasshopper";
            Size = new Size(1000, 700);
            Canvas = new GH_Canvas { Dock = DockStyle.Fill, Document = new GH_Document() };
            Ribbon = new GH_Ribbon { Dock = DockStyle.Top };
            CanvasToolbar = new ToolStrip { Name = "canvasToolbar", Dock = DockStyle.Top };
            CanvasToolbar.Items.Add(new ToolStripButton("Open") { Name = "openFile", ToolTipText = "Open a file" });
            CanvasToolbar.Items.Add(new ToolStripButton("Save") { Name = "saveFile", ToolTipText = "Save the file" });
            CanvasToolbar.Items.Add(new ToolStripSeparator());
            CanvasToolbar.Items.Add(new ToolStripComboBox { Name = "zoomTarget", Text = "100%", Width = 60 });
            CanvasToolbar.Items.Add(new ToolStripButton("Preview") { Name = "previewMode", ToolTipText = "Preview mode" });
            var menu = new MenuStrip { Dock = DockStyle.Top };
            foreach (string title in new[] { "&File", "&Edit", "&View", "&Display", "&Solution", "&Help" })
                menu.Items.Add(new ToolStripMenuItem(title) { Name = title });
            menu.Items.Insert(5, new ToolStripMenuItem("E&xtensions") { Name = "extensionsToolStripMenuItem" });
            var display = (ToolStripMenuItem)menu.Items[3];
            foreach (string item in new[] { "Canvas Widgets", "Draw Icons", "Show Tooltip", "Draw Fancy Wires", "Canvas Preview" })
                display.DropDownItems.Add(new ToolStripMenuItem(item) { Name = item, CheckOnClick = true, Checked = true });
            // Docked controls stack from the last added: the menu on top, then ribbon, then toolbar.
            // The canvas sits in a panel of its own, as the host's does.
            var canvasPanel = new Panel { Dock = DockStyle.Fill };
            canvasPanel.Controls.Add(Canvas);
            Controls.Add(canvasPanel);
            Controls.Add(CanvasToolbar);
            Controls.Add(Ribbon);
            Controls.Add(menu);
            MainMenuStrip = menu;
            Ribbon.PopulateRibbon();
            Instances.ComponentServer.RibbonChanged += (s, e) => Ribbon.PopulateRibbon();
            Instances.DocumentEditor = this;
            Instances.ActiveCanvas = Canvas;
            Instances.OnCanvasCreated(Canvas);
        }

        public GH_Canvas Canvas { get; }
        public GH_Ribbon Ribbon { get; }
        public ToolStrip CanvasToolbar { get; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Instances.OnCanvasDestroyed(Canvas);
            if (Instances.DocumentEditor == this) { Instances.DocumentEditor = null; Instances.ActiveCanvas = null; }
            // Mono's tool strip leaves the controls its items host undisposed, and finalizing one
            // at exit can crash: they go with the editor.
            foreach (ToolStripControlHost host in CanvasToolbar.Items.OfType<ToolStripControlHost>().ToList())
                host.Control.Dispose();
        }
    }
}

namespace Grasshopper
{
    public static partial class Instances
    {
        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);
        public delegate void CanvasDestroyedEventHandler(GH_Canvas canvas);

        public static event CanvasCreatedEventHandler CanvasCreated;
        public static event CanvasDestroyedEventHandler CanvasDestroyed;

        public static GUI.GH_DocumentEditor DocumentEditor { get; internal set; }
        public static GH_Canvas ActiveCanvas { get; internal set; }
        public static GH_SettingsServer Settings { get; } = new GH_SettingsServer("grasshopper_kernel");
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
        public static GH_DocumentServer DocumentServer { get; } = new GH_DocumentServer();

        public static void RedrawCanvas() => ActiveCanvas?.Invalidate();

        internal static void OnCanvasCreated(GH_Canvas canvas) => CanvasCreated?.Invoke(canvas);
        internal static void OnCanvasDestroyed(GH_Canvas canvas) => CanvasDestroyed?.Invoke(canvas);
    }
}

namespace Grasshopper.GUI.Canvas
{
    /// <summary>Something the canvas asks before it acts; plug-ins register their own.</summary>
    public interface IGH_CanvasValidator { }
}
