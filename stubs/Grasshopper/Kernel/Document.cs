// Stand-in for the host's document (Grasshopper.Kernel.GH_Document): it holds objects and the
// wires between their parameters, and solves them in wire order. Not the host's code.
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();

        public IList<IGH_DocumentObject> Objects => _objects.AsReadOnly();
        public int ObjectCount => _objects.Count;

        public bool AddObject(IGH_DocumentObject obj, bool update, int index = -1)
        {
            if (obj == null || _objects.Contains(obj)) return false;
            if (index < 0 || index > _objects.Count) _objects.Add(obj); else _objects.Insert(index, obj);
            if (obj is GH_DocumentObject own) { own.Document = this; own.AddedToDocument(this); }
            if (update) NewSolution(false);
            return true;
        }

        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!_objects.Remove(obj)) return false;
            if (obj is GH_DocumentObject own) { own.RemovedFromDocument(this); own.Document = null; }
            if (update) NewSolution(false);
            return true;
        }

        public GH_UndoUtil UndoUtil => new GH_UndoUtil(this);
        public GH_UndoServer UndoServer { get; } = new GH_UndoServer();

        /// <summary>How long the objects took to solve in the last solution.</summary>
        public System.TimeSpan ObjectSpan { get; private set; }

        private bool _solving, _again;

        /// <summary>
        /// Collects and computes the expired objects, each after the objects its inputs are wired
        /// to. Asked for while a solution runs, it runs again once the current one has ended.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects)
                foreach (GH_ActiveObject o in _objects.OfType<GH_ActiveObject>()) o.Expired = true;
            if (_solving) { _again = true; return; }
            var watch = System.Diagnostics.Stopwatch.StartNew();
            _solving = true;
            try
            {
                do
                {
                    _again = false;
                    foreach (GH_ActiveObject obj in SolveOrder().Where(o => o.Expired && !o.Locked))
                    {
                        obj.Expired = false;
                        obj.CollectData();
                        obj.ComputeData();
                    }
                } while (_again);
            }
            finally
            {
                _solving = false;
                ObjectSpan = watch.Elapsed;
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
