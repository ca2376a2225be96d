// Stand-in for the host's document (Grasshopper.Kernel.GH_Document): it holds objects and the
// wires between their parameters, and solves them in wire order. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    public partial class GH_Document : GH_IO.GH_ISerializable, IDisposable
    {
        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();

        public IList<IGH_DocumentObject> Objects => _objects.AsReadOnly();
        public int ObjectCount => _objects.Count;

        public bool AddObject(IGH_DocumentObject obj, bool update, int index = -1)
        {
            if (obj == null || _objects.Contains(obj)) return false;
            if (index < 0 || index > _objects.Count) _objects.Add(obj); else _objects.Insert(index, obj);
            if (obj is GH_DocumentObject own) { own.Document = this; own.AddedToDocument(this); }
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { obj }));
            if (update) NewSolution(false);
            return true;
        }

        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!_objects.Remove(obj)) return false;
            if (obj is GH_DocumentObject own) { own.RemovedFromDocument(this); own.Document = null; }
            ObjectsDeleted?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { obj }));
            if (update) NewSolution(false);
            return true;
        }

        /// <summary>The file the document was opened from or saved to; null for a new one.</summary>
        public string FilePath { get; set; }

        public bool IsModified { get; set; }

        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly) =>
            _objects.FirstOrDefault(o => o.InstanceGuid == id) ?? (topLevelOnly ? null :
                _objects.OfType<IGH_Component>().SelectMany(c => c.Params.Input.Concat(c.Params.Output)).FirstOrDefault(p => p.InstanceGuid == id));

        /// <summary>Placeholders for objects of unknown types; this stand-in leaves those out when it reads a file, so none are kept.</summary>
        public void DestroyProxySources() { }

        /// <summary>Expires every object and solves the document again.</summary>
        public void ExpireSolution()
        {
            foreach (GH_ActiveObject o in _objects.OfType<GH_ActiveObject>()) ExpireDownstream(o);
            NewSolution(false);
        }

        public void Dispose()
        {
            foreach (IGH_DocumentObject o in _objects.ToList()) RemoveObject(o, false);
        }

        /// <summary>A copy made by writing the document and reading it back; the objects keep their ids.</summary>
        public static GH_Document DuplicateDocument(GH_Document doc)
        {
            var archive = new GH_Archive();
            archive.AppendObject(doc, "document");
            var copy = new GH_Document();
            archive.ExtractObject(copy, "document");
            copy.DocumentID = doc.DocumentID;
            return copy;
        }

        /// <summary>
        /// Each object: its type, id and what it writes; a component also its parameters, and
        /// every parameter its type, id, names, access, persistent data and the ids of its sources.
        /// </summary>
        public bool Write(GH_IWriter writer)
        {
            writer.SetInt32("ObjectCount", _objects.Count);
            for (int i = 0; i < _objects.Count; i++)
            {
                GH_IWriter chunk = writer.CreateChunk("Object", i);
                WriteHeader(chunk, _objects[i]);
                ((GH_DocumentObject)_objects[i]).Write(chunk.CreateChunk("Container", 0));
                if (_objects[i] is IGH_Component c)
                {
                    chunk.SetInt32("InputCount", c.Params.Input.Count);
                    chunk.SetInt32("OutputCount", c.Params.Output.Count);
                    for (int k = 0; k < c.Params.Input.Count; k++) WriteParam(chunk.CreateChunk("Input", k), c.Params.Input[k]);
                    for (int k = 0; k < c.Params.Output.Count; k++) WriteParam(chunk.CreateChunk("Output", k), c.Params.Output[k]);
                }
                else if (_objects[i] is IGH_Param p) WriteParam(chunk, p);
            }
            return true;
        }

        private static void WriteHeader(GH_IWriter chunk, IGH_DocumentObject obj)
        {
            chunk.SetString("TypeName", obj.GetType().FullName);
            chunk.SetString("Assembly", obj.GetType().Assembly.GetName().Name);
            chunk.SetString("InstanceGuid", obj.InstanceGuid.ToString());
        }

        private static void WriteParam(GH_IWriter chunk, IGH_Param p)
        {
            WriteHeader(chunk, p);
            chunk.SetString("Name", p.Name ?? "");
            chunk.SetString("NickName", p.NickName ?? "");
            chunk.SetString("Description", p.Description ?? "");
            chunk.SetInt32("Access", (int)p.Access);
            chunk.SetBoolean("Optional", p.Optional);
            chunk.SetString("Sources", string.Join(";", p.Sources.Select(s => s.InstanceGuid)));
            (p as ISolvedParam)?.WritePersistent(chunk);
        }

        public bool Read(GH_IReader reader)
        {
            var sources = new Dictionary<IGH_Param, string>();
            for (int i = 0; i < reader.GetInt32("ObjectCount"); i++)
            {
                GH_IReader chunk = reader.FindChunk("Object", i);
                if (!(Create(chunk) is GH_DocumentObject obj)) continue; // a type that isn't loaded
                obj.Read(chunk.FindChunk("Container", 0));
                if (obj is GH_Component c)
                {
                    ReadParams(chunk, "Input", c.Params.Input, c, sources);
                    ReadParams(chunk, "Output", c.Params.Output, c, sources);
                }
                else if (obj is IGH_Param p) ReadParam(chunk, p, sources);
                AddObject(obj, false);
            }
            foreach (KeyValuePair<IGH_Param, string> wire in sources)
                foreach (string id in wire.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    if (FindObject(new Guid(id), false) is IGH_Param source) wire.Key.AddSource(source);
            return true;
        }

        private static object Create(GH_IReader chunk)
        {
            string typeName = chunk.GetString("TypeName"), assembly = chunk.GetString("Assembly");
            Type type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == assembly)
                .Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type == null) return null;
            var obj = (GH_DocumentObject)Activator.CreateInstance(type);
            obj.InstanceGuid = new Guid(chunk.GetString("InstanceGuid"));
            return obj;
        }

        /// <summary>Parameters a component added after it was made are made again from their types.</summary>
        private static void ReadParams(GH_IReader chunk, string side, List<IGH_Param> list, GH_Component owner, Dictionary<IGH_Param, string> sources)
        {
            int count = chunk.GetInt32(side + "Count");
            var changed = new SortedDictionary<Guid, Guid>(); // the ids the parameters were made with, and those read
            while (list.Count > count) list.RemoveAt(list.Count - 1);
            for (int k = 0; k < count; k++)
            {
                GH_IReader pc = chunk.FindChunk(side, k);
                if (k == list.Count || list[k].GetType().FullName != pc.GetString("TypeName"))
                {
                    if (!(Create(pc) is IGH_Param made)) continue;
                    if (k < list.Count) list[k] = made; else list.Add(made);
                }
                ((ISolvedParam)list[k]).Owner = owner;
                Guid madeId = list[k].InstanceGuid;
                ReadParam(pc, list[k], sources);
                if (madeId != list[k].InstanceGuid) changed[madeId] = list[k].InstanceGuid;
            }
            if (changed.Count > 0) (owner as IGH_InstanceGuidDependent)?.InstanceGuidsChanged(changed);
        }

        private static void ReadParam(GH_IReader chunk, IGH_Param p, Dictionary<IGH_Param, string> sources)
        {
            ((GH_DocumentObject)p).InstanceGuid = new Guid(chunk.GetString("InstanceGuid"));
            p.Name = chunk.GetString("Name");
            p.NickName = chunk.GetString("NickName");
            p.Description = chunk.GetString("Description");
            p.Access = (GH_ParamAccess)chunk.GetInt32("Access");
            p.Optional = chunk.GetBoolean("Optional");
            sources[p] = chunk.GetString("Sources");
            (p as ISolvedParam)?.ReadPersistent(chunk);
        }

        public event GUI.Canvas.GH_Canvas.DocumentObjectsEventHandler ObjectsAdded;
        public event GUI.Canvas.GH_Canvas.DocumentObjectsEventHandler ObjectsDeleted;

        public GH_UndoUtil UndoUtil => new GH_UndoUtil(this);
        public GH_UndoServer UndoServer { get; } = new GH_UndoServer();

        /// <summary>
        /// How long the objects took to solve in the last solution; while an object solves, its own
        /// time is left out.
        /// </summary>
        public System.TimeSpan ObjectSpan => new System.TimeSpan(_spans.Where(p => p.Key != _solvingNow).Sum(p => p.Value.Ticks));

        private Dictionary<GH_ActiveObject, System.TimeSpan> _spans = new Dictionary<GH_ActiveObject, System.TimeSpan>();
        private GH_ActiveObject _solvingNow;
        private bool _solving, _again;

        /// <summary>Process while a solution runs.</summary>
        public GH_ProcessStep SolutionState => _solving ? GH_ProcessStep.Process : GH_ProcessStep.PostProcess;

        /// <summary>
        /// Collects and computes the expired objects, each after the objects its inputs are wired
        /// to. Asked for while a solution runs, it runs again once the current one has ended.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects)
                foreach (GH_ActiveObject o in _objects.OfType<GH_ActiveObject>()) o.Expired = true;
            if (_solving) { _again = true; return; }
            if (!Enabled) return;
            var spans = new Dictionary<GH_ActiveObject, System.TimeSpan>();
            _solving = true;
            try
            {
                do
                {
                    _again = false;
                    foreach (GH_ActiveObject obj in SolveOrder())
                    {
                        var watch = System.Diagnostics.Stopwatch.StartNew();
                        _solvingNow = obj;
                        obj.SolveIfExpired();
                        spans[obj] = (spans.TryGetValue(obj, out System.TimeSpan before) ? before : System.TimeSpan.Zero) + watch.Elapsed;
                    }
                } while (_again);
            }
            finally
            {
                _solving = false;
                _solvingNow = null;
                _spans = spans;
            }
        }

        /// <summary>Expires the object and everything wired downstream of it.</summary>
        internal void ExpireDownstream(GH_ActiveObject obj)
        {
            var todo = new Stack<GH_ActiveObject>(new[] { obj });
            var seen = new HashSet<GH_ActiveObject>();
            while (todo.Count > 0)
            {
                GH_ActiveObject o = todo.Pop();
                if (!seen.Add(o)) continue;
                o.Expired = true;
                o.ClearData();
                o.OnSolutionExpired(false);
                IEnumerable<IGH_Param> outputs = o is GH_Component c ? c.Params.Output : o is IGH_Param p ? new[] { p } : new IGH_Param[0];
                foreach (IGH_Param r in outputs.SelectMany(x => x.Recipients))
                    todo.Push((GH_ActiveObject)(r as ISolvedParam)?.Owner ?? (GH_ActiveObject)r);
            }
        }

        private IEnumerable<GH_ActiveObject> SolveOrder()
        {
            var done = new HashSet<IGH_DocumentObject>();
            var order = new List<GH_ActiveObject>();
            var pending = _objects.OfType<GH_ActiveObject>().ToList();
            while (pending.Count > 0)
            {
                GH_ActiveObject next = pending.FirstOrDefault(o => Upstream(o).All(u => done.Contains(u) || !_objects.Contains(u)))
                    ?? pending[0]; // a loop of wires: solve in document order
                pending.Remove(next);
                done.Add(next);
                order.Add(next);
            }
            return order;
        }

        private static IEnumerable<IGH_DocumentObject> Upstream(GH_ActiveObject obj)
        {
            IEnumerable<IGH_Param> inputs = obj is GH_Component c ? c.Params.Input : obj is IGH_Param p ? new[] { p } : new IGH_Param[0];
            return inputs.SelectMany(i => i.Sources).Select(s => (IGH_DocumentObject)(s as ISolvedParam)?.Owner ?? s);
        }

    }
}

namespace Grasshopper.Kernel
{
    /// <summary>The documents open in the editor.</summary>
    public class GH_DocumentServer : IEnumerable<GH_Document>
    {
        private readonly List<GH_Document> _documents = new List<GH_Document>();

        public int DocumentCount => _documents.Count;
        public GH_Document this[int index] => _documents[index];

        public void AddDocument(GH_Document doc)
        {
            if (!_documents.Contains(doc)) _documents.Add(doc);
        }

        public IEnumerator<GH_Document> GetEnumerator() => _documents.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
