// Stand-in for the host's data types (Grasshopper.Kernel.Types): plain wrappers that cast
// between one another the way the solution needs. Not the host's code.
using System;
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<Q>(ref Q target);
        object ScriptVariable();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        public T m_value;

        protected GH_Goo() { }
        protected GH_Goo(T value) { m_value = value; }

        public virtual T Value { get => m_value; set => m_value = value; }
        /// <summary>
        /// Any value that is not null counts as valid in this stub, unlike Grasshopper, where
        /// IsValid is abstract in GH_Goo and each type decides it.
        /// </summary>
        public virtual bool IsValid => m_value != null;
        /// <summary>
        /// TypeName and TypeDescription come from the class name in this stub, so GH_Integer
        /// reports "Integer", unlike Grasshopper, where both are abstract in GH_Goo and each type
        /// supplies its own.
        /// </summary>
        public virtual string TypeName => GetType().Name.Replace("GH_", "");
        public virtual string TypeDescription => TypeName;
        public abstract IGH_Goo Duplicate();
        public virtual object ScriptVariable() => m_value;

        public virtual bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            if (source is T t) { m_value = t; return true; }
            return source is string text && Parse(text.Trim());
        }

        /// <summary>Reads the value from text; false when the text does not hold one.</summary>
        protected virtual bool Parse(string text) => false;

        public virtual bool CastTo<Q>(ref Q target)
        {
            object value = m_value;
            if (value is Q q) { target = q; return true; }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(Q)) && typeof(Q) != typeof(string))
            {
                try { target = (Q)Convert.ChangeType(value, typeof(Q), CultureInfo.InvariantCulture); return true; }
                catch (Exception) { }
            }
            if (typeof(Q) == typeof(string) && value != null) { target = (Q)(object)ToString(); return true; }
            return false;
        }

        public override string ToString() => m_value == null ? "Null" : Convert.ToString(m_value, CultureInfo.InvariantCulture);
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) : base(value) { }
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
        protected override bool Parse(string text)
        {
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) || d != Math.Round(d)) return false;
            m_value = (int)d;
            return true;
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
        public override bool IsValid => !double.IsNaN(m_value) && !double.IsInfinity(m_value);
        protected override bool Parse(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out m_value);
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
        protected override bool Parse(string text)
        {
            if (bool.TryParse(text, out m_value)) return true;
            if (text == "1" || text == "0") { m_value = text == "1"; return true; }
            return false;
        }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string value) : base(value) { }
        public override IGH_Goo Duplicate() => new GH_String(m_value);
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            if (source == null) return false;
            m_value = source as string ?? Convert.ToString(source, CultureInfo.InvariantCulture);
            return true;
        }
        public override string ToString() => m_value ?? "";
    }

    public class GH_Point : GH_GeometricGoo<Point3d>
    {
        public GH_Point() { m_value = Point3d.Unset; }
        public GH_Point(Point3d value) : base(value) { }
        public override IGH_Goo Duplicate() => new GH_Point(m_value);
        public override BoundingBox Boundingbox => new BoundingBox(m_value, m_value);
        public override bool IsValid => m_value.IsValid;
        protected override bool Parse(string text) => Point3d.TryParse(text, out m_value);
        public override string ToString() => m_value.ToString();
    }

    /// <summary>Holds any value that has no wrapper of its own.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) : base(value) { }
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
        public override bool CastFrom(object source)
        {
            m_value = source is IGH_Goo goo ? goo.ScriptVariable() : source;
            return true;
        }
    }
}
