// Stand-in for the host's undo records: each records its name, newest last. Not the host's code.
using System;
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
    public class GH_UndoServer
    {
        private readonly List<string> _names = new List<string>();

        public int UndoCount => _names.Count;
        public IList<string> UndoNames => _names.AsReadOnly();

        public Guid PushUndoRecord(Undo.GH_UndoRecord record) => Push(record.Name);

        internal Guid Push(string name)
        {
            _names.Add(name);
            return Guid.NewGuid();
        }
    }

    public class GH_UndoUtil
    {
        private readonly GH_Document _doc;

        internal GH_UndoUtil(GH_Document doc) { _doc = doc; }

        /// <summary>A record of removing the objects, one action each.</summary>
        public Undo.GH_UndoRecord CreateRemoveObjectEvent(string name, IEnumerable<IGH_DocumentObject> objects)
        {
            var record = new Undo.GH_UndoRecord(name);
            foreach (IGH_DocumentObject o in objects) record.AddAction(new Undo.Actions.GH_RemoveObjectAction(o));
            return record;
        }

        public Guid RecordAddObjectEvent(string name, IGH_DocumentObject obj) => _doc.UndoServer.Push(name);
    }
}
