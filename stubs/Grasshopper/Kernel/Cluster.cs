// Stand-in for the host's cluster parts (Grasshopper.Kernel.Special): the input and output hooks
// a packed definition talks to the outside through, documents owned by an object, copy and paste
// of objects through a clipboard, and undo records of added, removed and moved objects. Not the
// host's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    /// <summary>An object that owns a document of its own, such as a cluster's inner definition.</summary>
    public interface IGH_DocumentOwner
    {
        void DocumentModified(GH_Document document);
        GH_Document OwnerDocument();
    }

    /// <summary>An object that keeps ids of other objects and follows them when they change.</summary>
    public interface IGH_InstanceGuidDependent
    {
        void InstanceGuidsChanged(SortedDictionary<Guid, Guid> map);
    }

    public enum GH_DocumentContext { None, Loaded, Open, Close, Unloaded }

    public enum GH_ClipboardType { Global, Local }

    public partial class GH_Document
    {
        /// <summary>A document that does not solve: a nested one is enabled only while its owner solves it.</summary>
        public bool Enabled { get; set; } = true;

        public Guid DocumentID { get; internal set; } = Guid.NewGuid();

        public IGH_DocumentOwner Owner { get; set; }

        /// <summary>Whether the document lives inside an object instead of on its own.</summary>
        public bool IsNested { get; set; }

        public GH_DocumentContext Context { get; private set; }

        public void NewContext(GH_DocumentContext context) => Context = context;

        /// <summary>The attributes of every object and of every component's parameters.</summary>
        public IEnumerable<IGH_Attributes> Attributes =>
            _objects.SelectMany(o => new[] { o.Attributes }.Concat(o is IGH_Component c ? c.Params.Input.Concat(c.Params.Output).Select(p => p.Attributes) : Enumerable.Empty<IGH_Attributes>()));

        public T FindObject<T>(Guid id, bool topLevelOnly) where T : class, IGH_DocumentObject => FindObject(id, topLevelOnly) as T;

        public IGH_Param FindParameter(Guid id) => FindObject(id, false) as IGH_Param;

        /// <summary>The union of the objects' laid-out boxes.</summary>
        public RectangleF BoundingBox(bool includeLimits)
        {
            if (_objects.Count == 0) return RectangleF.Empty;
            return _objects.Select(o => { o.Attributes.PerformLayout(); return o.Attributes.Bounds; }).Aggregate(RectangleF.Union);
        }

        public void TranslateObjects(Size offset, bool selectionOnly)
        {
            foreach (IGH_DocumentObject o in _objects.Where(o => !selectionOnly || o.Attributes.Selected))
                o.Attributes.Pivot = new PointF(o.Attributes.Pivot.X + offset.Width, o.Attributes.Pivot.Y + offset.Height);
        }

        /// <summary>Removes the selected objects and their wires.</summary>
        public void RemoveSelection(bool update)
        {
            foreach (IGH_DocumentObject o in SelectedObjects())
            {
                (o as GH_DocumentObject)?.IsolateObject();
                RemoveObject(o, false);
            }
            if (update) NewSolution(false);
        }

        /// <summary>Gives every object and parameter a new id; objects that keep ids are told the new ones.</summary>
        public void MutateAllIds()
        {
            var map = new SortedDictionary<Guid, Guid>();
            foreach (IGH_DocumentObject o in _objects)
            {
                var ids = new List<IGH_DocumentObject> { o };
                if (o is IGH_Component c) ids.AddRange(c.Params.Input.Concat(c.Params.Output));
                foreach (GH_DocumentObject x in ids)
                {
                    map[x.InstanceGuid] = Guid.NewGuid();
                    x.InstanceGuid = map[x.InstanceGuid];
                }
            }
            foreach (IGH_InstanceGuidDependent d in _objects.OfType<IGH_InstanceGuidDependent>()) d.InstanceGuidsChanged(map);
        }

        /// <summary>Writes only the given objects, as Write writes them all.</summary>
        internal void WriteObjects(GH_IWriter writer, IList<IGH_DocumentObject> objects)
        {
            List<IGH_DocumentObject> all = _objects.ToList();
            _objects.Clear();
            _objects.AddRange(objects);
            try { Write(writer); } finally { _objects.Clear(); _objects.AddRange(all); }
        }
    }

    public abstract partial class GH_DocumentObject
    {
        /// <summary>Takes off every wire into and out of the object.</summary>
        public void IsolateObject()
        {
            IEnumerable<IGH_Param> ps = this is IGH_Component c ? c.Params.Input.Concat(c.Params.Output) : this is IGH_Param self ? new[] { self } : new IGH_Param[0];
            foreach (IGH_Param p in ps.ToList())
            {
                p.RemoveAllSources();
                foreach (IGH_Param r in p.Recipients.ToList()) r.RemoveSource(p);
            }
        }
    }

    /// <summary>Copies objects out of a document and pastes them into a new one; the copies keep their ids.</summary>
    public class GH_DocumentIO
    {
        private static readonly Dictionary<GH_ClipboardType, GH_LooseChunk> Clipboards = new Dictionary<GH_ClipboardType, GH_LooseChunk>();

        public GH_DocumentIO(GH_Document document) { Document = document; }

        public GH_Document Document { get; private set; }

        public bool Copy(GH_ClipboardType type, bool selectionOnly) =>
            Copy(type, Document.Objects.Where(o => !selectionOnly || o.Attributes.Selected).Select(o => o.InstanceGuid));

        public bool Copy(GH_ClipboardType type, IEnumerable<Guid> ids)
        {
            var chunk = new GH_LooseChunk("Clipboard");
            Document.WriteObjects(chunk, ids.Select(id => Document.FindObject(id, true)).Where(o => o != null).ToList());
            Clipboards[type] = chunk;
            return true;
        }

        /// <summary>The pasted objects make up a new document, which takes Document's place.</summary>
        public bool Paste(GH_ClipboardType type)
        {
            if (!Clipboards.TryGetValue(type, out GH_LooseChunk chunk)) return false;
            var doc = new GH_Document();
            if (!doc.Read(chunk)) return false;
            Document = doc;
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Special
{
    /// <summary>
    /// Where data enters a packed definition. It feeds the parameter it was made for; with no
    /// source of its own it gives the data handed to it as its placeholder.
    /// </summary>
    public class GH_ClusterInputHook : GH_Param<IGH_Goo>
    {
        private readonly GH_Structure<IGH_Goo> _placeholder = new GH_Structure<IGH_Goo>();

        public GH_ClusterInputHook() : base("Cluster Input", "Input", "Data entering the cluster", "Params", "Util", GH_ParamAccess.tree) { }

        public GH_ClusterInputHook(IGH_Param recipient) : this()
        {
            Name = recipient.Name;
            NickName = recipient.NickName;
            recipient.AddSource(this);
            PointF grip = recipient.Attributes.InputGrip; // it stands left of the input it feeds
            Attributes.Pivot = new PointF(grip.X - 150, grip.Y - 25);
        }

        public static Guid HookID => new Guid("5c7b1c59-4f1d-4b1e-8d67-3f2a7e0c9a11");

        public override Guid ComponentGuid => HookID;

        public void SetPlaceholderData(IGH_Structure data)
        {
            _placeholder.Clear();
            foreach (GH_Path path in data.Paths)
                foreach (object item in data.get_Branch(path)) _placeholder.Append(item as IGH_Goo ?? new GH_ObjectWrapper(item), path);
        }

        public void ClearPlaceholderData() => _placeholder.Clear();

        protected override void CollectPersistentData() => AddVolatileDataTree(_placeholder);
    }

    /// <summary>Where data leaves a packed definition: it takes the data of the parameter it was made for.</summary>
    public class GH_ClusterOutputHook : GH_Param<IGH_Goo>
    {
        public GH_ClusterOutputHook() : base("Cluster Output", "Output", "Data leaving the cluster", "Params", "Util", GH_ParamAccess.tree) { }

        public GH_ClusterOutputHook(IGH_Param source) : this()
        {
            Name = source.Name;
            NickName = source.NickName;
            AddSource(source);
            PointF grip = source.Attributes.OutputGrip; // and this one right of the output it takes
            Attributes.Pivot = new PointF(grip.X + 50, grip.Y - 25);
        }

        public static Guid HookID => new Guid("8a2d5e44-93c0-4f6a-b1e2-0d7c6b3f5e28");

        public override Guid ComponentGuid => HookID;
    }

    /// <summary>A group of objects; only its id is used here.</summary>
    public static class GH_Group
    {
        public static Guid GroupID => new Guid("c552a431-af5b-46a9-a8a4-0fcbc27ef596");
    }
}

namespace Grasshopper.Kernel.Undo
{
    /// <summary>One step of the undo list, made of actions.</summary>
    public class GH_UndoRecord
    {
        public GH_UndoRecord(string name) { Name = name; }

        public string Name { get; }

        public List<IGH_UndoAction> Actions { get; } = new List<IGH_UndoAction>();

        public void AddAction(IGH_UndoAction action) => Actions.Add(action);
    }

    public abstract class GH_ObjectAction : IGH_UndoAction
    {
        protected GH_ObjectAction(IGH_DocumentObject obj) { Object = obj; }

        public IGH_DocumentObject Object { get; }
        public bool ExpiresSolution => true;
        public bool ExpiresDisplay => true;
        public GH_UndoState State { get; protected set; }
        public abstract void Undo(GH_Document doc);
        public abstract void Redo(GH_Document doc);
    }
}

namespace Grasshopper.Kernel.Undo.Actions
{
    public class GH_AddObjectAction : GH_ObjectAction
    {
        public GH_AddObjectAction(IGH_DocumentObject obj) : base(obj) { }

        public override void Undo(GH_Document doc) { doc.RemoveObject(Object, false); State = GH_UndoState.redo; }

        public override void Redo(GH_Document doc) { doc.AddObject(Object, false); State = GH_UndoState.undo; }
    }

    public class GH_RemoveObjectAction : GH_ObjectAction
    {
        public GH_RemoveObjectAction(IGH_DocumentObject obj) : base(obj) { }

        public override void Undo(GH_Document doc) { doc.AddObject(Object, false); State = GH_UndoState.redo; }

        public override void Redo(GH_Document doc) { doc.RemoveObject(Object, false); State = GH_UndoState.undo; }
    }

    public class GH_PivotAction : GH_ObjectAction
    {
        private readonly PointF _pivot;

        public GH_PivotAction(IGH_DocumentObject obj) : base(obj) { _pivot = obj.Attributes.Pivot; }

        public override void Undo(GH_Document doc) => Object.Attributes.Pivot = _pivot;

        public override void Redo(GH_Document doc) { }
    }

    /// <summary>Records an object as it was; undo reads that back into it.</summary>
    public class GH_GenericObjectAction : GH_ObjectAction
    {
        private readonly GH_LooseChunk _state = new GH_LooseChunk("Object");

        public GH_GenericObjectAction(IGH_DocumentObject obj) : base(obj) { ((GH_DocumentObject)obj).Write(_state); }

        public override void Undo(GH_Document doc) => ((GH_DocumentObject)Object).Read(_state);

        public override void Redo(GH_Document doc) { }
    }
}
