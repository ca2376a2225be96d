// Stand-in for the host's document objects (Grasshopper.Kernel): names, ids, runtime messages.
// Not the host's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    public enum GH_LoadingInstruction { Proceed, Abort }

    public enum GH_ProcessStep { PreProcess, Process, PostProcess }

    /// <summary>Where a component shows in its ribbon panel.</summary>
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16 }

    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
        Guid ComponentGuid { get; }
        Guid InstanceGuid { get; }
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        IGH_Attributes Attributes { get; }
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        bool AppendMenuItems(ToolStripDropDown menu);
    }

    /// <summary>The names and place on the ribbon of an object type.</summary>
    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }

        public Guid InstanceGuid { get; internal set; } = Guid.NewGuid();
    }

    public class GH_SolutionExpiredEventArgs : EventArgs
    {
        public GH_SolutionExpiredEventArgs(bool recompute) { Recompute = recompute; }
        public bool Recompute { get; }
    }

    public delegate void SolutionExpiredEventHandler(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e);

    public abstract partial class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public abstract Guid ComponentGuid { get; }
        public void NewInstanceGuid() => InstanceGuid = Guid.NewGuid();

        /// <summary>Only objects that take part in solutions have one to expire.</summary>
        public virtual void ExpireSolution(bool recompute) { }

        protected virtual Bitmap Icon => null;
        protected virtual Bitmap Internal_Icon_24x24 => Icon;
        public Bitmap Icon_24x24 => Internal_Icon_24x24;
        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        internal GH_Document Document { get; set; }
        public virtual GH_Document OnPingDocument() => Document;

        protected IGH_Attributes m_attributes;

        public IGH_Attributes Attributes
        {
            get { if (m_attributes == null) CreateAttributes(); return m_attributes; }
            set => m_attributes = value;
        }

        public virtual void CreateAttributes() => m_attributes = new GH_Attributes<IGH_DocumentObject>(this);

        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }

        /// <summary>Asks for the object to be drawn again.</summary>
        public void OnDisplayExpired(bool redraw)
        {
            if (redraw) Instances.RedrawCanvas();
        }

        /// <summary>Records an undo step of that name in the object's document.</summary>
        public void RecordUndoEvent(string name) => OnPingDocument()?.UndoServer.Push(name);

        /// <summary>What the object keeps in a saved document: its names and where it stands.</summary>
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetString("Name", Name ?? "");
            writer.SetString("NickName", NickName ?? "");
            GH_IWriter place = writer.CreateChunk("Attributes", 0);
            place.SetDouble("PivotX", Attributes.Pivot.X);
            place.SetDouble("PivotY", Attributes.Pivot.Y);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            string text = null;
            if (reader.TryGetString("NickName", ref text)) NickName = text;
            GH_IReader place = reader.FindChunk("Attributes", 0);
            if (place != null) Attributes.Pivot = new PointF((float)place.GetDouble("PivotX"), (float)place.GetDouble("PivotY"));
            return true;
        }

        /// <summary>Fills the object's context menu.</summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            // This stub adds only the object's own items; the host's menu also adds its standard
            // items, such as the name box, around them.
            AppendAdditionalMenuItems(menu);
            return true;
        }

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripTextBox Menu_AppendTextItem(ToolStrip menu, string text, GUI.GH_MenuTextBox.KeyDownEventHandler keyDown,
            GUI.GH_MenuTextBox.TextChangedEventHandler textChanged, bool lockOnFocus)
        {
            var box = new GUI.GH_MenuTextBox((ToolStripDropDown)menu, text, lockOnFocus);
            if (keyDown != null) box.KeyDown += keyDown;
            if (textChanged != null) box.TextChanged += textChanged;
            return box.TextBox;
        }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon)
        {
            ToolStripMenuItem item = Menu_AppendItem(menu, text, click, true, false);
            item.Image = icon;
            return item;
        }

        /// <summary>A text box holding the object's nickname; typing renames it.</summary>
        public void Menu_AppendObjectName(ToolStripDropDown menu)
        {
            Menu_AppendTextItem(menu, NickName, null, (box, text) => NickName = text, true);
        }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, enabled, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            _messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            _messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        public GH_RuntimeMessageLevel RuntimeMessageLevel =>
            _messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : _messages.Max(m => m.Key);

        public void ClearRuntimeMessages() => _messages.Clear();

        /// <summary>One disabled item per runtime message.</summary>
        public void Menu_AppendRuntimeMessages(ToolStripDropDown menu)
        {
            foreach (KeyValuePair<GH_RuntimeMessageLevel, string> m in _messages)
                Menu_AppendItem(menu, m.Key + ": " + m.Value, null, false);
        }

        /// <summary>Raised when the object's solution is expired.</summary>
        public event SolutionExpiredEventHandler SolutionExpired;

        /// <summary>A locked object is left out of solutions.</summary>
        public bool Locked { get; set; }

        public virtual void ClearData() => ClearRuntimeMessages();

        /// <summary>Whether the object waits to be solved; new objects do.</summary>
        internal bool Expired { get; set; } = true;

        /// <summary>Drops the solved data of this object and all downstream of it; with recompute, the document solves again.</summary>
        public override void ExpireSolution(bool recompute)
        {
            GH_Document doc = OnPingDocument();
            if (doc != null) doc.ExpireDownstream(this);
            else { Expired = true; ClearData(); OnSolutionExpired(recompute); }
            if (recompute) doc?.NewSolution(false);
        }

        internal void OnSolutionExpired(bool recompute) => SolutionExpired?.Invoke(this, new GH_SolutionExpiredEventArgs(recompute));

        /// <summary>Solves the object now if it waits to be solved, as the solution does.</summary>
        internal void SolveIfExpired()
        {
            if (!Expired || Locked) return;
            Expired = false;
            CollectData();
            ComputeData();
        }
        public abstract void CollectData();
        public abstract void ComputeData();
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>What the component server tells of a component type without making one.</summary>
    public partial interface IGH_InstanceDescription
    {
        string Name { get; }
        string NickName { get; }
        string Category { get; }
        string SubCategory { get; }
        string Description { get; }
        Guid InstanceGuid { get; }
    }

    /// <summary>One component type the component server offers.</summary>
    public partial interface IGH_ObjectProxy
    {
        Guid Guid { get; }
        IGH_InstanceDescription Desc { get; }
    }

    /// <summary>The component types loaded from plug-ins.</summary>
    public partial class GH_ComponentServer
    {
        private readonly Dictionary<string, Bitmap> _categoryIcons = new Dictionary<string, Bitmap>();

        public List<IGH_ObjectProxy> ObjectProxies { get; } = new List<IGH_ObjectProxy>();

        public void AddCategoryIcon(string category, Bitmap icon) => _categoryIcons[category] = icon;

        public Bitmap GetCategoryIcon(string category) => _categoryIcons.TryGetValue(category, out Bitmap icon) ? icon : null;

    }
}

namespace Grasshopper.Kernel
{
    public enum GH_LibraryLicense { unset, opensource, free, commercial, developer }

    /// <summary>What a plug-in tells about itself.</summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => AssemblyVersion;
        public virtual GH_LibraryLicense License => GH_LibraryLicense.unset;
        public virtual string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }

    public enum GH_ParameterSide { Input, Output }

    /// <summary>A component whose parameters the user may add and remove.</summary>
    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }
}

namespace Grasshopper.Kernel.Undo
{
    public enum GH_UndoState { undo, redo }

    public interface IGH_UndoAction
    {
        bool ExpiresSolution { get; }
        bool ExpiresDisplay { get; }
        GH_UndoState State { get; }
        void Undo(GH_Document doc);
        void Redo(GH_Document doc);
    }
}

namespace GH_IO
{
    public interface GH_ISerializable
    {
        bool Write(Serialization.GH_IWriter writer);
        bool Read(Serialization.GH_IReader reader);
    }
}
