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

        /// <summary>Collects and computes every object, each after the objects its inputs are wired to.</summary>
        /// <summary>How long the objects took to solve in the last solution.</summary>
        public System.TimeSpan ObjectSpan { get; private set; }

        public void NewSolution(bool expireAllObjects)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            try { Solve(); } finally { ObjectSpan = watch.Elapsed; }
        }

        private void Solve()
        {
            foreach (GH_ActiveObject obj in SolveOrder().Where(o => !o.Locked))
            {
                obj.CollectData();
                obj.ComputeData();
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
