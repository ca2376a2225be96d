// Stand-in for the host's archive chunks (GH_IO.Serialization): named values an object writes
// when its document is saved and reads back when it is opened, nested chunks, and an archive
// that holds them in a file in this stand-in's own binary layout. Not the host's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetInt32(string name, int value);
        void SetInt64(string name, long value);
        void SetByte(string name, byte value);
        void SetByteArray(string name, byte[] value);
        void SetBoolean(string name, bool value);
        void SetString(string name, string value);
        void SetDouble(string name, double value);
        GH_IWriter CreateChunk(string name, int index);
        void SetGuid(string name, Guid value);
    }

    public interface GH_IReader
    {
        bool ItemExists(string name);
        int GetInt32(string name);
        long GetInt64(string name);
        byte GetByte(string name);
        byte[] GetByteArray(string name);
        bool GetBoolean(string name);
        string GetString(string name);
        double GetDouble(string name);
        bool TryGetInt32(string name, ref int value);
        bool TryGetBoolean(string name, ref bool value);
        bool TryGetString(string name, ref string value);
        bool TryGetDouble(string name, ref double value);
        GH_IReader FindChunk(string name, int index);
        Guid GetGuid(string name);
        int ChunkCount { get; }
    }

    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();
        private readonly Dictionary<string, GH_Chunk> _chunks = new Dictionary<string, GH_Chunk>();

        public GH_Chunk(string name) { Name = name; }

        public string Name { get; }

        public void SetInt32(string name, int value) => _items[name] = value;
        public void SetInt64(string name, long value) => _items[name] = value;
        public void SetByte(string name, byte value) => _items[name] = value;
        public void SetByteArray(string name, byte[] value) => _items[name] = value;
        public void SetBoolean(string name, bool value) => _items[name] = value;
        public void SetString(string name, string value) => _items[name] = value;
        public void SetDouble(string name, double value) => _items[name] = value;

        public GH_IWriter CreateChunk(string name, int index) => _chunks[name + "#" + index] = new GH_Chunk(name);

        public GH_IReader FindChunk(string name, int index) => _chunks.TryGetValue(name + "#" + index, out GH_Chunk c) ? c : null;

        public bool ItemExists(string name) => _items.ContainsKey(name);

        /// <summary>
        /// The Guid is stored as its text in this stub, so GetString also reads it; GH_IO keeps a
        /// Guid as an item kind of its own.
        /// </summary>
        public void SetGuid(string name, Guid value) => _items[name] = value.ToString();
        public Guid GetGuid(string name) => new Guid(GetString(name));
        public int ChunkCount => _chunks.Count;

        private T Get<T>(string name)
        {
            if (_items.TryGetValue(name, out object v) && v is T t) return t;
            throw new KeyNotFoundException("No " + typeof(T).Name + " item named " + name + " in chunk " + Name);
        }

        public int GetInt32(string name) => Get<int>(name);
        public long GetInt64(string name) => Get<long>(name);
        public byte GetByte(string name) => Get<byte>(name);
        public byte[] GetByteArray(string name) => Get<byte[]>(name);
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

        private static readonly Type[] Kinds = { typeof(int), typeof(long), typeof(byte), typeof(byte[]), typeof(bool), typeof(string), typeof(double) };

        /// <summary>Each item as name, kind and value, then each nested chunk as its key and contents.</summary>
        internal void Save(BinaryWriter w)
        {
            w.Write(_items.Count);
            foreach (KeyValuePair<string, object> item in _items)
            {
                w.Write(item.Key);
                w.Write(item.Value == null ? -1 : Array.IndexOf(Kinds, item.Value.GetType()));
                switch (item.Value)
                {
                    case null: break;
                    case int i: w.Write(i); break;
                    case long l: w.Write(l); break;
                    case byte b: w.Write(b); break;
                    case byte[] bytes: w.Write(bytes.Length); w.Write(bytes); break;
                    case bool b: w.Write(b); break;
                    case string s: w.Write(s); break;
                    case double d: w.Write(d); break;
                }
            }
            w.Write(_chunks.Count);
            foreach (KeyValuePair<string, GH_Chunk> chunk in _chunks)
            {
                w.Write(chunk.Key);
                w.Write(chunk.Value.Name);
                chunk.Value.Save(w);
            }
        }

        protected void CopyFrom(GH_Chunk other)
        {
            foreach (KeyValuePair<string, object> item in other._items) _items[item.Key] = item.Value;
            foreach (KeyValuePair<string, GH_Chunk> chunk in other._chunks) _chunks[chunk.Key] = chunk.Value;
        }

        internal static GH_Chunk Load(BinaryReader r, string name)
        {
            var chunk = new GH_Chunk(name);
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                string key = r.ReadString();
                switch (r.ReadInt32())
                {
                    case -1: chunk._items[key] = null; break;
                    case 0: chunk._items[key] = r.ReadInt32(); break;
                    case 1: chunk._items[key] = r.ReadInt64(); break;
                    case 2: chunk._items[key] = r.ReadByte(); break;
                    case 3: chunk._items[key] = r.ReadBytes(r.ReadInt32()); break;
                    case 4: chunk._items[key] = r.ReadBoolean(); break;
                    case 5: chunk._items[key] = r.ReadString(); break;
                    case 6: chunk._items[key] = r.ReadDouble(); break;
                    default: throw new InvalidDataException("Unknown item kind in chunk " + name);
                }
            }
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                string key = r.ReadString();
                chunk._chunks[key] = Load(r, r.ReadString());
            }
            return chunk;
        }
    }

    /// <summary>A chunk of its own, outside any archive, written as XML text and read back from it.</summary>
    public class GH_LooseChunk : GH_Chunk
    {
        public GH_LooseChunk(string name) : base(name) { }

        /// <summary>
        /// The colour is stored as its ARGB Int32 in this stub, so GetInt32 also reads it; GH_IO
        /// keeps a drawing colour as an item kind of its own.
        /// </summary>
        public void SetDrawingColor(string name, System.Drawing.Color value) => SetInt32(name, value.ToArgb());
        public System.Drawing.Color GetDrawingColor(string name) => System.Drawing.Color.FromArgb(GetInt32(name));

        /// <summary>The chunk's items in the stand-in's binary layout, as base-64 text in one element.</summary>
        public string Serialize_Xml()
        {
            var bytes = new MemoryStream();
            using (var w = new BinaryWriter(bytes)) Save(w);
            return new System.Xml.Linq.XElement("chunk", new System.Xml.Linq.XAttribute("name", Name), Convert.ToBase64String(bytes.ToArray())).ToString();
        }

        public byte[] Serialize_Binary()
        {
            var bytes = new MemoryStream();
            using (var w = new BinaryWriter(bytes)) Save(w);
            return bytes.ToArray();
        }

        public void Deserialize_Binary(byte[] data)
        {
            using (var r = new BinaryReader(new MemoryStream(data))) CopyFrom(Load(r, Name));
        }

        public void Deserialize_Xml(string xml)
        {
            byte[] bytes = Convert.FromBase64String(System.Xml.Linq.XElement.Parse(xml).Value);
            using (var r = new BinaryReader(new MemoryStream(bytes))) CopyFrom(Load(r, Name));
        }
    }

    /// <summary>Objects written into named chunks, kept in memory, as bytes or in a file.</summary>
    public class GH_Archive
    {
        private static readonly byte[] Magic = { (byte)'G', (byte)'H', (byte)'S', (byte)'1' };
        private GH_Chunk _root = new GH_Chunk("Archive");

        public bool AppendObject(GH_ISerializable obj, string name)
        {
            return obj.Write(_root.CreateChunk(name, 0));
        }

        public bool ExtractObject(GH_ISerializable obj, string name)
        {
            GH_IReader chunk = _root.FindChunk(name, 0);
            return chunk != null && obj.Read(chunk);
        }

        public byte[] Serialize_Binary()
        {
            using (var stream = new MemoryStream())
            using (var w = new BinaryWriter(stream))
            {
                w.Write(Magic);
                _root.Save(w);
                w.Flush();
                return stream.ToArray();
            }
        }

        public bool Deserialize_Binary(byte[] data)
        {
            if (data == null || data.Length < Magic.Length || !data.Take(Magic.Length).SequenceEqual(Magic)) return false;
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                r.ReadBytes(Magic.Length);
                _root = GH_Chunk.Load(r, "Archive");
            }
            return true;
        }

        /// <summary>
        /// This stub ignores createBackup and overwrites the old file outright; GH_IO's archive
        /// backs up the file it replaces when createBackup is true.
        /// </summary>
        public bool WriteToFile(string path, bool overwrite, bool createBackup)
        {
            if (File.Exists(path) && !overwrite) return false;
            File.WriteAllBytes(path, Serialize_Binary());
            return true;
        }

        public bool ReadFromFile(string path) => File.Exists(path) && Deserialize_Binary(File.ReadAllBytes(path));
    }
}
