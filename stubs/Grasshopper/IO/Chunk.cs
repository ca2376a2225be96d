// Stand-in for the host's archive chunks (GH_IO.Serialization): named values an object writes
// when its document is saved and reads back when it is opened. Not the host's code.
using System;
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetInt32(string name, int value);
        void SetBoolean(string name, bool value);
        void SetString(string name, string value);
        void SetDouble(string name, double value);
    }

    public interface GH_IReader
    {
        bool ItemExists(string name);
        int GetInt32(string name);
        bool GetBoolean(string name);
        string GetString(string name);
        double GetDouble(string name);
        bool TryGetInt32(string name, ref int value);
        bool TryGetBoolean(string name, ref bool value);
        bool TryGetString(string name, ref string value);
        bool TryGetDouble(string name, ref double value);
    }

    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        public GH_Chunk(string name) { Name = name; }

        public string Name { get; }

        public void SetInt32(string name, int value) => _items[name] = value;
        public void SetBoolean(string name, bool value) => _items[name] = value;
        public void SetString(string name, string value) => _items[name] = value;
        public void SetDouble(string name, double value) => _items[name] = value;

        public bool ItemExists(string name) => _items.ContainsKey(name);

        private T Get<T>(string name)
        {
            if (_items.TryGetValue(name, out object v) && v is T t) return t;
            throw new KeyNotFoundException("No " + typeof(T).Name + " item named " + name + " in chunk " + Name);
        }

        public int GetInt32(string name) => Get<int>(name);
        public bool GetBoolean(string name) => Get<bool>(name);
        public string GetString(string name) => Get<string>(name);
        public double GetDouble(string name) => Get<double>(name);

        private bool TryGet<T>(string name, ref T value)
        {
            if (!(_items.TryGetValue(name, out object v) && v is T t)) return false;
            value = t;
            return true;
        }

        public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
        public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
        public bool TryGetString(string name, ref string value) => TryGet(name, ref value);
        public bool TryGetDouble(string name, ref double value) => TryGet(name, ref value);
    }
}
