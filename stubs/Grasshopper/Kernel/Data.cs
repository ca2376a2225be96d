// Stand-in for the host's data trees (Grasshopper.Kernel.Data and Grasshopper.DataTree): branches
// of items keyed by paths, kept in the order they were first added. Not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
    {
        private readonly int[] _indices;

        public GH_Path(params int[] indices) { _indices = (int[])(indices ?? new int[0]).Clone(); }

        public GH_Path(GH_Path other) : this(other._indices) { }

        public int get_Dimension(int index) => _indices[index];

        public GH_Path PrependElement(int index) => new GH_Path(new[] { index }.Concat(_indices).ToArray());

        public GH_Path CullFirstElement() => new GH_Path(_indices.Skip(1).ToArray());

        public int[] Indices => (int[])_indices.Clone();
        public int Length => _indices.Length;
        public int this[int index] => _indices[index];

        public GH_Path AppendElement(int index) => new GH_Path(_indices.Concat(new[] { index }).ToArray());

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
                if (_indices[i] != other._indices[i]) return _indices[i].CompareTo(other._indices[i]);
            return Length.CompareTo(other.Length);
        }

        public bool Equals(GH_Path other) => other != null && _indices.SequenceEqual(other._indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => _indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", _indices) + "}";
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        IList get_Branch(GH_Path path);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Clear();
    }

    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly List<GH_Path> _paths = new List<GH_Path>();
        private readonly Dictionary<GH_Path, List<T>> _branches = new Dictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _paths.AsReadOnly();
        public int PathCount => _paths.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public IList<List<T>> Branches => _paths.Select(p => _branches[p]).ToList();
        public bool IsEmpty => DataCount == 0;

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out List<T> branch))
            {
                branch = new List<T>();
                _branches[path] = branch;
                _paths.Add(path);
            }
            return branch;
        }

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        /// <summary>Appends to the last branch, or to {0} when there is none.</summary>
        public void Append(T data) => Append(data, _paths.Count > 0 ? _paths[_paths.Count - 1] : new GH_Path(0));
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
        public List<T> get_DataList(int index) => _branches[_paths[index]];
        public List<T> get_DataList(GH_Path path) => get_Branch(path);
        public List<T> get_Branch(GH_Path path) => _branches.TryGetValue(path, out List<T> b) ? b : null;
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

        public IEnumerable<T> FlattenData() => _paths.SelectMany(p => _branches[p]);
        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => FlattenData().Cast<IGH_Goo>().Where(g => !skipNulls || g != null);

        public void Clear() { _paths.Clear(); _branches.Clear(); }

        public bool PathExists(GH_Path path) => _branches.ContainsKey(path);

        /// <summary>Appends every branch of the other tree to the branch of the same path.</summary>
        public void MergeStructure(GH_Structure<T> other)
        {
            foreach (GH_Path p in other.Paths) AppendRange(other.get_Branch(p), p);
        }

        /// <summary>A copy with the same paths and the items duplicated.</summary>
        public GH_Structure<T> Duplicate()
        {
            var copy = new GH_Structure<T>();
            foreach (GH_Path p in _paths)
                copy.AppendRange(_branches[p].Select(item => item == null ? item : (T)item.Duplicate()), p);
            return copy;
        }
        /// <summary>
        /// In this stub ClearData is the same as Clear, so the paths are removed along with the
        /// items. Grasshopper's ClearData empties the branches but keeps their paths.
        /// </summary>
        public void ClearData() => Clear();

        public IGH_Goo get_FirstItem(bool skipNulls) => AllData(skipNulls).FirstOrDefault();

        public override string ToString() => string.Join(Environment.NewLine,
            _paths.Select(p => p + " (N = " + _branches[p].Count + ")"));
    }
}

namespace Grasshopper.Kernel.Data
{
    /// <summary>A tree of plain values, as scripts and components build it.</summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList Branch(GH_Path path);
    }
}

namespace Grasshopper
{
    using Grasshopper.Kernel.Data;

    public class DataTree<T> : IGH_DataTree
    {
        private readonly List<GH_Path> _paths = new List<GH_Path>();
        private readonly Dictionary<GH_Path, List<T>> _branches = new Dictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _paths.AsReadOnly();
        public int BranchCount => _paths.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);

        public void Add(T data, GH_Path path)
        {
            if (!_branches.TryGetValue(path, out List<T> branch))
            {
                branch = new List<T>();
                _branches[path] = branch;
                _paths.Add(path);
            }
            branch.Add(data);
        }

        public List<T> Branch(GH_Path path) => _branches.TryGetValue(path, out List<T> b) ? b : null;
        IList IGH_DataTree.Branch(GH_Path path) => Branch(path);
    }
}
