// Stand-in for the host's parameters (Grasshopper.Kernel.Parameters): each holds the data it
// collected from its sources or, with none, from its own persistent data. Not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Grasshopper.Kernel
{
    public enum GH_SolutionPhase { Blank, Collecting, Collected, Computing, Computed, Failed }

    public enum GH_ParamWireDisplay { @default, faint, hidden }

    public interface IGH_Param : IGH_DocumentObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        IGH_Structure VolatileData { get; }
        GH_SolutionPhase Phase { get; }
        GH_ParamWireDisplay WireDisplay { get; set; }
        bool MutableNickName { get; set; }
        void AddSource(IGH_Param source);
        void AddVolatileDataTree(IGH_Structure tree);
        void RemoveAllSources();
        void RemoveSource(IGH_Param source);
        void ReplaceSource(IGH_Param oldSource, IGH_Param newSource);
        void RecordUndoEvent(string name);
        void CollectData();
        void ClearData();
    }

    /// <summary>What the solution needs of a parameter, whatever its data type.</summary>
    internal interface ISolvedParam
    {
        GH_Component Owner { get; set; }
        void AppendVolatile(GH_Path path, object item);
        void WritePersistent(GH_IO.Serialization.GH_IWriter writer);
        void ReadPersistent(GH_IO.Serialization.GH_IReader reader);
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, ISolvedParam where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> _sources = new List<IGH_Param>();
        private readonly List<IGH_Param> _recipients = new List<IGH_Param>();

        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory) { Access = access; }

        protected GH_Param(IGH_InstanceDescription tag)
            : this(tag.Name, tag.NickName, ((GH_InstanceDescription)tag).Description, tag.Category, tag.SubCategory, GH_ParamAccess.item) { }

        /// <summary>Blank while the object that fills the parameter waits to be solved.</summary>
        public GH_SolutionPhase Phase => ((GH_ActiveObject)Owner ?? this).Expired ? GH_SolutionPhase.Blank : GH_SolutionPhase.Computed;

        public GH_ParamWireDisplay WireDisplay { get; set; }

        /// <summary>Whether the user may rename the parameter.</summary>
        public bool MutableNickName { get; set; } = true;

        public void Menu_AppendDisconnectWires(ToolStripDropDown menu) =>
            Menu_AppendItem(menu, "Disconnect", (s, e) => { RemoveAllSources(); ExpireSolution(true); }, SourceCount > 0);

        public void Menu_AppendWireDisplay(ToolStripDropDown menu)
        {
            ToolStripMenuItem wires = Menu_AppendItem(menu, "Wire Display");
            foreach (GH_ParamWireDisplay display in new[] { GH_ParamWireDisplay.@default, GH_ParamWireDisplay.faint, GH_ParamWireDisplay.hidden })
                Menu_AppendItem(wires.DropDown, display.ToString(), (s, e) => { WireDisplay = display; Instances.RedrawCanvas(); }, true, WireDisplay == display);
        }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public IList<IGH_Param> Sources => _sources;
        public IList<IGH_Param> Recipients => _recipients;
        public int SourceCount => _sources.Count;
        public IGH_Structure VolatileData => m_data;

        /// <summary>The component this parameter belongs to; null for a free-standing one.</summary>
        public GH_Component Owner { get; set; }

        /// <summary>A component's parameter belongs to the component's document.</summary>
        public override GH_Document OnPingDocument() => Owner?.OnPingDocument() ?? base.OnPingDocument();

        public void AddSource(IGH_Param source)
        {
            _sources.Add(source);
            source.Recipients.Add(this);
        }

        public void RemoveSource(IGH_Param source)
        {
            if (_sources.Remove(source)) source.Recipients.Remove(this);
        }

        public void ReplaceSource(IGH_Param oldSource, IGH_Param newSource)
        {
            int at = _sources.IndexOf(oldSource);
            if (at < 0) return;
            oldSource.Recipients.Remove(this);
            _sources[at] = newSource;
            newSource.Recipients.Add(this);
        }

        public void RemoveAllSources()
        {
            foreach (IGH_Param source in _sources) source.Recipients.Remove(this);
            _sources.Clear();
        }

        public int VolatileDataCount => m_data.DataCount;

        public override void ClearData()
        {
            base.ClearData();
            m_data.Clear();
        }

        public override void CollectData()
        {
            ClearData();
            if (_sources.Count == 0) { CollectPersistentData(); return; }
            // A source still waiting to be solved is solved first, with what feeds it.
            foreach (IGH_Param source in _sources)
                ((GH_ActiveObject)(source as ISolvedParam)?.Owner ?? (GH_ActiveObject)source).SolveIfExpired();
            foreach (IGH_Param source in _sources)
                foreach (GH_Path path in source.VolatileData.Paths)
                    foreach (object item in source.VolatileData.get_Branch(path))
                        AppendVolatile(path, item);
        }

        public override void ComputeData() { }

        protected virtual void CollectPersistentData() { }

        public virtual void WritePersistent(GH_IO.Serialization.GH_IWriter writer) { }

        public virtual void ReadPersistent(GH_IO.Serialization.GH_IReader reader) { }

        public void AppendVolatile(GH_Path path, object item) => m_data.Append(Convert(item), path);

        public void AddVolatileDataTree(IGH_Structure tree)
        {
            foreach (GH_Path path in tree.Paths)
                foreach (object item in tree.get_Branch(path)) AppendVolatile(path, item);
        }

        /// <summary>Turns any value into this parameter's data type; null when it can't.</summary>
        protected virtual T Convert(object item)
        {
            if (item == null) return null;
            if (item is T same) return same;
            T goo = (T)Activator.CreateInstance(typeof(T));
            if (goo.CastFrom(item)) return goo;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " +
                (item is IGH_Goo g ? g.TypeName : item.GetType().Name) + " to " + goo.TypeName);
            return null;
        }
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory, access) { }

        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();

        /// <summary>Replaces the persistent data with the given values, each cast to this type.</summary>
        public bool SetPersistentData(params object[] values)
        {
            PersistentData.Clear();
            bool ok = true;
            foreach (object value in values)
            {
                T goo = Convert(value);
                ok &= goo != null;
                PersistentData.Append(goo, new GH_Path(0));
            }
            return ok;
        }

        /// <summary>Each item's path and its plain value: a number, text or true/false.</summary>
        public override void WritePersistent(GH_IO.Serialization.GH_IWriter writer)
        {
            var items = PersistentData.Paths.SelectMany(p => PersistentData.get_Branch(p).Select(item => (p, item?.ScriptVariable()))).ToList();
            writer.SetInt32("PersistentCount", items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                writer.SetString("PersistentPath" + i, string.Join(";", items[i].p.Indices));
                switch (items[i].Item2)
                {
                    case int n: writer.SetInt32("Persistent" + i, n); break;
                    case double d: writer.SetDouble("Persistent" + i, d); break;
                    case bool b: writer.SetBoolean("Persistent" + i, b); break;
                    case string s: writer.SetString("Persistent" + i, s); break;
                }
            }
        }

        public override void ReadPersistent(GH_IO.Serialization.GH_IReader reader)
        {
            int count = 0;
            if (!reader.TryGetInt32("PersistentCount", ref count)) return;
            PersistentData.Clear();
            for (int i = 0; i < count; i++)
            {
                int n = 0; double d = 0; bool b = false; string s = null;
                object value = reader.TryGetInt32("Persistent" + i, ref n) ? n : reader.TryGetDouble("Persistent" + i, ref d) ? d
                    : reader.TryGetBoolean("Persistent" + i, ref b) ? b : reader.TryGetString("Persistent" + i, ref s) ? (object)s : null;
                int[] path = reader.GetString("PersistentPath" + i).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                PersistentData.Append(Convert(value), new GH_Path(path));
            }
        }

        protected override void CollectPersistentData()
        {
            foreach (GH_Path path in PersistentData.Paths)
                m_data.AppendRange(PersistentData.get_Branch(path), path);
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Data", "D", "Generic data", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("2d22d8b3-79ab-427f-be31-16c52eb51880");

        protected override IGH_Goo Convert(object item)
        {
            switch (item)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case string s: return new GH_String(s);
                case int i: return new GH_Integer(i);
                case double d: return new GH_Number(d);
                case bool b: return new GH_Boolean(b);
                case Point3d p: return new GH_Point(p);
                case Brep b: return new GH_Brep(b);
                case Curve c: return new GH_Curve(c);
                default: return new GH_ObjectWrapper(item);
            }
        }
    }

    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Integer numbers", "Params", "Primitive", GH_ParamAccess.item) { }

        /// <summary>Names for values, offered in the parameter's menu.</summary>
        public System.Collections.Generic.Dictionary<int, string> NamedValues { get; } = new System.Collections.Generic.Dictionary<int, string>();

        public void AddNamedValue(string name, int value) => NamedValues[value] = name;
        public override Guid ComponentGuid => new Guid("1814436c-3840-4622-b329-37c21adbe248");
    }

    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Floating point numbers", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("74036c8a-fb89-4dfa-86a9-05555a278c10");
    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Boolean values", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("d102fcff-5f6a-44c5-aee4-af0b1faff95a");
    }

    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Text", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("c4733230-406f-46ad-b0d8-ecbb885b0bdd");
    }

    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Planes", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("0e3bb8d1-52c6-4f3d-a6d0-1c24b5f0e8a2");
    }

    public class Param_Colour : GH_PersistentParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Colours", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("5d7a1b3e-9c04-4e8f-b2a6-7f13c8d94e51");
    }

    /// <summary>Any geometry; data of other kinds is refused.</summary>
    public class Param_Geometry : GH_PersistentParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base("Geometry", "Geo", "Geometry", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("8a4f2c61-3e7b-4d95-a0c8-61b2e94f7d13");

        /// <summary>
        /// Only values that already are geometric goo pass. A raw RhinoCommon Curve or Brep is
        /// refused with an error, whereas Grasshopper's geometry parameter wraps raw geometry in
        /// the matching goo.
        /// </summary>
        protected override IGH_GeometricGoo Convert(object item)
        {
            if (item == null || item is IGH_GeometricGoo) return (IGH_GeometricGoo)item;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + (item is IGH_Goo g ? g.TypeName : item.GetType().Name) + " to Geometry");
            return null;
        }
    }

    public class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "Curves", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("b2d6f7a3-41c8-4e0a-9f35-0c7e1d2a8b64");
    }

    public class Param_Surface : GH_PersistentParam<GH_Surface>
    {
        public Param_Surface() : base("Surface", "Srf", "Surfaces", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("f2c7a9e1-0d34-4b6a-8e51-3a9c6d0b7f28");
    }

    public class Param_Brep : GH_PersistentParam<GH_Brep>
    {
        public Param_Brep() : base("Brep", "B", "Breps", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("e4a9c2d8-6b13-4f7e-8d20-95b3f1c6a7e2");
    }

    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Points", "Params", "Geometry", GH_ParamAccess.item) { }
        /// <summary>The id the plug-in names for the point parameter.</summary>
        public override Guid ComponentGuid => new Guid("fbac3e32-f100-4292-8692-77240a42fd1a");
    }
}
