// Stand-in for the host's component base (Grasshopper.Kernel.GH_Component) and its solution
// step: one SolveInstance call per iteration over the item inputs (the longest list sets the
// count, shorter ones repeat their last item); list and tree inputs are handed whole.
// Not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Gives a component its parameter lists and its solution loop. The constructor fills
    /// Params.Input and Params.Output through the two parameter managers and then creates the
    /// attributes. ComputeData clears the outputs and stops with a warning if a required input
    /// holds no data. It then calls the solve step once per iteration with a SolveAccess, which
    /// reads each input's item for that iteration (repeating the last one) and appends results
    /// straight to the output parameters. GH_ComponentParamServer owns both lists; EmitSyncObject
    /// and Sync record the wires before a change of parameters and drop the wires of any parameter
    /// that was removed.
    /// </summary>
    public interface IGH_DataAccess
    {
        int Iteration { get; }
        void DisableGapLogic();
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : class, IGH_Goo;
        bool SetData(int index, object data);
        bool SetData(string name, object data);
        bool SetDataList(string name, IEnumerable data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
        bool SetDataTree(int index, IGH_DataTree tree);
    }

    public interface IGH_Component : IGH_DocumentObject
    {
        GH_ComponentParamServer Params { get; }
    }

    public class GH_ComponentParamServer
    {
        private readonly GH_Component _owner;

        internal GH_ComponentParamServer(GH_Component owner) { _owner = owner; }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        private IGH_Param Own(IGH_Param param)
        {
            if (param is ISolvedParam solved) solved.Owner = _owner;
            return param;
        }

        public bool RegisterInputParam(IGH_Param param) { Input.Add(Own(param)); return true; }
        public bool RegisterOutputParam(IGH_Param param) { Output.Add(Own(param)); return true; }
        public bool RegisterInputParam(IGH_Param param, int index) { Input.Insert(index, Own(param)); return true; }
        public bool RegisterOutputParam(IGH_Param param, int index) { Output.Insert(index, Own(param)); return true; }
        public bool UnregisterInputParameter(IGH_Param param) => Input.Remove(param);
        public bool UnregisterOutputParameter(IGH_Param param) => Output.Remove(param);

        /// <summary>With isolate, the parameter's wires are taken off as well.</summary>
        public bool UnregisterInputParameter(IGH_Param param, bool isolate)
        {
            if (isolate) param.RemoveAllSources();
            return Input.Remove(param);
        }

        public bool UnregisterOutputParameter(IGH_Param param, bool isolate)
        {
            if (isolate) foreach (IGH_Param r in param.Recipients.ToList()) r.Sources.Remove(param);
            if (isolate) param.Recipients.Clear();
            return Output.Remove(param);
        }

        /// <summary>What a sync object holds: the wires of each parameter, by id.</summary>
        public interface IGH_SyncObject { }

        private sealed class SyncObject : IGH_SyncObject
        {
            internal readonly Dictionary<IGH_Param, List<IGH_Param>> Sources = new Dictionary<IGH_Param, List<IGH_Param>>();
            internal readonly Dictionary<IGH_Param, List<IGH_Param>> Recipients = new Dictionary<IGH_Param, List<IGH_Param>>();
        }

        /// <summary>Records the wires of the parameters now registered.</summary>
        public IGH_SyncObject EmitSyncObject()
        {
            var sync = new SyncObject();
            foreach (IGH_Param p in Input.Concat(Output))
            {
                sync.Sources[p] = p.Sources.ToList();
                sync.Recipients[p] = p.Recipients.ToList();
            }
            return sync;
        }

        /// <summary>Drops the wires of recorded parameters that are no longer registered; those still here keep theirs.</summary>
        public void Sync(IGH_SyncObject sync)
        {
            var s = (SyncObject)sync;
            foreach (IGH_Param gone in s.Sources.Keys.Where(p => !Input.Contains(p) && !Output.Contains(p)))
            {
                foreach (IGH_Param source in s.Sources[gone]) gone.RemoveSource(source);
                foreach (IGH_Param r in s.Recipients[gone]) r.RemoveSource(gone);
            }
        }

        /// <summary>Tells the canvas that parameters were added or removed.</summary>
        public void OnParametersChanged()
        {
            _owner.Attributes.ExpireLayout();
            Instances.RedrawCanvas();
        }
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component, IGH_PreviewObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this, Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(this, Params.Output));
            CreateAttributes();
        }

        public override void CreateAttributes() => m_attributes = new Attributes.GH_ComponentAttributes(this);

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);

        protected virtual void BeforeSolveInstance() { }

        protected virtual void AfterSolveInstance() { }

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        /// <summary>The active document's absolute tolerance.</summary>
        public static double DocumentTolerance() => Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;

        /// <summary>The active document's angle tolerance, in radians.</summary>
        public static double DocumentAngleTolerance() => Math.PI / 180;

        /// <summary>The box the component's preview needs.</summary>
        public virtual Rhino.Geometry.BoundingBox ClippingBox => Rhino.Geometry.BoundingBox.Empty;

        /// <summary>Whether the preview is turned off.</summary>
        public bool Hidden { get; set; }

        /// <summary>A component previews when it has something to draw.</summary>
        public virtual bool IsPreviewCapable => ClippingBox.IsValid;

        /// <summary>
        /// Draws nothing in this stub, unlike the host, whose component draws the preview geometry
        /// of its output parameters by default.
        /// </summary>
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }

        /// <summary>
        /// Bakes nothing in this stub, unlike the host, whose component bakes the geometry of its
        /// output parameters into the Rhino document by default.
        /// </summary>
        public virtual void BakeGeometry(Rhino.RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, List<Guid> obj_ids) { }

        public GH_ComponentParamServer Params { get; }

        /// <summary>The text shown under the component.</summary>
        public string Message { get; set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public override void ClearData()
        {
            base.ClearData();
            foreach (IGH_Param p in Params.Output) p.ClearData();
        }

        public override void CollectData()
        {
            foreach (IGH_Param p in Params.Input) p.CollectData();
        }

        public override void ComputeData() => ComputeData(SolveInstance);

        /// <summary>
        /// Runs the iterations of one solution with the given solve step. The host passes its own
        /// SolveInstance; this stand-in lets a test hand in the step a component runs behind it.
        /// </summary>
        public void ComputeData(Action<IGH_DataAccess> solve)
        {
            ClearData();
            foreach (IGH_Param p in Params.Input)
            {
                if (!p.Optional && p.VolatileData.DataCount == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + p.NickName + " failed to collect data");
                    return;
                }
            }
            int iterations = Params.Input.Where(p => p.Access == GH_ParamAccess.item)
                .Select(p => p.VolatileData.DataCount).DefaultIfEmpty(1).Max();
            BeforeSolveInstance();
            for (int i = 0; i < iterations; i++)
                solve(new SolveAccess(this, i, iterations));
            AfterSolveInstance();
        }

        public abstract class GH_ParamManager
        {
            private readonly GH_Component _owner;
            private readonly List<IGH_Param> _list;

            internal GH_ParamManager(GH_Component owner, List<IGH_Param> list) { _owner = owner; _list = list; }

            public int ParamCount => _list.Count;

            /// <summary>Turns the parameter's own preview off.</summary>
            public void HideParameter(int index) => HiddenPreviews.Add(index);

            /// <summary>
            /// HideParameter only adds the index to this set, and no parameter's own preview flag
            /// changes; the host turns off that parameter's preview.
            /// </summary>
            public HashSet<int> HiddenPreviews { get; } = new HashSet<int>();
            public IGH_Param this[int index] => _list[index];

            /// <summary>Registers a parameter made elsewhere, with its own names.</summary>
            public int AddParameter(IGH_Param param)
            {
                if (param is ISolvedParam solved) solved.Owner = _owner;
                _list.Add(param);
                return _list.Count - 1;
            }

            public void AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name; param.NickName = nickname; param.Description = description;
                param.Access = access;
                AddParameter(param);
            }

            protected int Add<T>(GH_PersistentParam<T> param, string name, string nickname, string description, GH_ParamAccess access, object[] defaults)
                where T : class, IGH_Goo
            {
                param.Name = name; param.NickName = nickname; param.Description = description;
                param.Access = access;
                param.Owner = _owner;
                if (defaults.Length > 0) param.SetPersistentData(defaults);
                _list.Add(param);
                return _list.Count - 1;
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_GenericObject(), name, nickname, description, access, new object[0]);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Integer(), name, nickname, description, access, new object[0]);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Number(), name, nickname, description, access, new object[0]);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Boolean(), name, nickname, description, access, new object[0]);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_String(), name, nickname, description, access, new object[0]);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Point(), name, nickname, description, access, new object[0]);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Curve(), name, nickname, description, access, new object[0]);
            public int AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Surface(), name, nickname, description, access, new object[0]);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Brep(), name, nickname, description, access, new object[0]);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Plane(), name, nickname, description, access, new object[0]);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Colour(), name, nickname, description, access, new object[0]);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Geometry(), name, nickname, description, access, new object[0]);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner, List<IGH_Param> list) : base(owner, list) { }

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) =>
                Add(new Param_Integer(), name, nickname, description, access, new object[] { defaultValue });
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) =>
                Add(new Param_Number(), name, nickname, description, access, new object[] { defaultValue });
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) =>
                Add(new Param_Boolean(), name, nickname, description, access, new object[] { defaultValue });
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string defaultValue) =>
                Add(new Param_String(), name, nickname, description, access, new object[] { defaultValue });
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<string> defaultValues) =>
                Add(new Param_String(), name, nickname, description, access, defaultValues.Cast<object>().ToArray());
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Rhino.Geometry.Plane defaultValue) =>
                Add(new Param_Plane(), name, nickname, description, access, new object[] { defaultValue });
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, System.Drawing.Color defaultValue) =>
                Add(new Param_Colour(), name, nickname, description, access, new object[] { defaultValue });
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner, List<IGH_Param> list) : base(owner, list) { }

            public void Register_GenericParam(string name, string nickname, string description) =>
                AddGenericParameter(name, nickname, description, GH_ParamAccess.list);
            public int AddBrepParameter(string name, string nickname, string description) => AddBrepParameter(name, nickname, description, GH_ParamAccess.item);
            public int AddIntegerParameter(string name, string nickname, string description) => AddIntegerParameter(name, nickname, description, GH_ParamAccess.item);
            public int AddNumberParameter(string name, string nickname, string description) => AddNumberParameter(name, nickname, description, GH_ParamAccess.item);
        }

        /// <summary>What SolveInstance sees of one iteration.</summary>
        private sealed class SolveAccess : IGH_DataAccess
        {
            private readonly GH_Component _owner;
            private readonly int _count;

            public SolveAccess(GH_Component owner, int iteration, int count) { _owner = owner; Iteration = iteration; _count = count; }

            public int Iteration { get; }

            /// <summary>The host fills gaps between the branches of a solution; this stand-in leaves none.</summary>
            public void DisableGapLogic() { }

            private List<IGH_Goo> Items(int index) => _owner.Params.Input[index].VolatileData.AllData(false).ToList();

            private static bool Cast<T>(IGH_Goo item, out T value)
            {
                value = default(T);
                if (item == null) return false;
                if (item is T same) { value = same; return true; }
                if (item.CastTo(ref value)) return true;
                if (item.ScriptVariable() is T plain) { value = plain; return true; }
                return false;
            }

            public bool GetData<T>(int index, ref T destination)
            {
                List<IGH_Goo> items = Items(index);
                if (items.Count == 0) return false;
                if (!Cast(items[Math.Min(Iteration, items.Count - 1)], out T value)) return false;
                destination = value;
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                List<IGH_Goo> items = Items(index);
                if (items.Count == 0) return false;
                foreach (IGH_Goo item in items)
                {
                    if (item == null) { list.Add(default(T)); continue; }
                    if (Cast(item, out T value)) list.Add(value);
                }
                return true;
            }

            private void Append(int index, GH_Path path, object item) =>
                ((ISolvedParam)_owner.Params.Output[index]).AppendVolatile(path, item);

            /// <summary>
            /// Every item lands in branch {0}, whatever the iteration or the inputs' paths, so
            /// three iterations give one branch of three items. The host instead puts item outputs
            /// in branches that follow the structure of the inputs.
            /// </summary>
            public bool SetData(int index, object data)
            {
                Append(index, new GH_Path(0), data);
                return true;
            }

            public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : class, IGH_Goo
            {
                IGH_Structure data = _owner.Params.Input[index].VolatileData;
                tree = new GH_Structure<T>();
                foreach (GH_Path path in data.Paths)
                    foreach (IGH_Goo item in data.get_Branch(path))
                    {
                        T value = item as T;
                        if (value == null && item != null && !Cast(item, out value))
                        {
                            value = (T)Activator.CreateInstance(typeof(T));
                            if (!value.CastFrom(item)) value = null;
                        }
                        tree.Append(value, path);
                    }
                return true;
            }

            private int InputIndex(string name) => _owner.Params.Input.FindIndex(p => p.Name == name);

            public bool GetData<T>(string name, ref T destination) => GetData(InputIndex(name), ref destination);

            public bool GetDataList<T>(string name, List<T> list) => GetDataList(InputIndex(name), list);

            private int OutputIndex(string name) => _owner.Params.Output.FindIndex(p => p.Name == name);

            public bool SetData(string name, object data) => SetData(OutputIndex(name), data);

            public bool SetDataList(string name, IEnumerable data) => SetDataList(OutputIndex(name), data);

            public bool SetDataList(int index, IEnumerable data)
            {
                GH_Path path = _count > 1 ? new GH_Path(0, Iteration) : new GH_Path(0);
                foreach (object item in data) Append(index, path, item);
                return true;
            }

            public bool SetDataTree(int index, IGH_Structure tree)
            {
                if (index < 0 || index >= _owner.Params.Output.Count) return false;
                foreach (GH_Path path in tree.Paths)
                    foreach (object item in tree.get_Branch(path)) Append(index, path, item);
                return true;
            }

            public bool SetDataTree(int index, IGH_DataTree tree)
            {
                foreach (GH_Path path in tree.Paths)
                    foreach (object item in tree.Branch(path)) Append(index, path, item);
                return true;
            }
        }
    }
}
