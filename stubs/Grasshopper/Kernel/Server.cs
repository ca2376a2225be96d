// Stand-in for the host's component server (Grasshopper.Kernel.GH_ComponentServer): the object
// types found in loaded plug-ins, the search over their names, the aliases typed on the canvas
// (kept in a file beside the settings) and user objects (.ghuser files in the user-object folder,
// offered like components). Not the host's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    public partial interface IGH_ObjectProxy
    {
        GH_Exposure Exposure { get; set; }
        bool Obsolete { get; }
        bool SDKCompliant { get; }
        /// <summary>The file the type was loaded from.</summary>
        string Location { get; }
        Bitmap Icon { get; }
        Type Type { get; }
        /// <summary>The id of the plug-in (its GH_AssemblyInfo) the type comes from.</summary>
        Guid LibraryGuid { get; }
        IGH_DocumentObject CreateInstance();
    }

    /// <summary>An object type of a loaded assembly, described by one instance made when it was found.</summary>
    public class GH_ObjectProxy : IGH_ObjectProxy
    {
        public GH_ObjectProxy(Type type)
        {
            Type = type;
            var sample = (GH_DocumentObject)Activator.CreateInstance(type);
            Guid = sample.ComponentGuid;
            Desc = new GH_InstanceDescription(sample.Name, sample.NickName, sample.Description, sample.Category, sample.SubCategory);
            Exposure = sample.Exposure;
            Icon = sample.Icon_24x24;
            Obsolete = type.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length > 0;
        }

        public Guid Guid { get; }
        public IGH_InstanceDescription Desc { get; }
        public GH_Exposure Exposure { get; set; }
        public bool Obsolete { get; }
        public bool SDKCompliant => true;
        public string Location => Type.Assembly.Location;
        public Bitmap Icon { get; }
        public Type Type { get; }
        public Guid LibraryGuid => GH_ComponentServer.AssemblyInfoOf(Type.Assembly)?.Id ?? Guid.Empty;

        public IGH_DocumentObject CreateInstance() => (IGH_DocumentObject)Activator.CreateInstance(Type);
    }

    public partial class GH_ComponentServer
    {
        private readonly Dictionary<string, List<Guid>> _aliases = new Dictionary<string, List<Guid>>(StringComparer.OrdinalIgnoreCase);

        private static string AliasFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "aliases.txt");

        /// <summary>The host's own object types and the user objects are offered from the start; the aliases saved last time are read.</summary>
        public GH_ComponentServer()
        {
            LoadAssembly(typeof(GH_ComponentServer).Assembly);
            LoadUserObjects();
            if (!File.Exists(AliasFile)) return;
            foreach (string line in File.ReadAllLines(AliasFile))
            {
                int eq = line.LastIndexOf('=');
                if (eq > 0 && Guid.TryParse(line.Substring(eq + 1), out Guid id)) AddAlias(line.Substring(0, eq), id);
            }
        }

        /// <summary>What the host does when it loads a plug-in: one proxy per public object type it can make.</summary>
        public void LoadAssembly(Assembly assembly)
        {
            foreach (Type t in LoadableTypes(assembly))
            {
                if (t.IsAbstract || !t.IsPublic || !typeof(GH_DocumentObject).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null) continue;
                try
                {
                    var proxy = new GH_ObjectProxy(t);
                    if (ObjectProxies.All(p => p.Guid != proxy.Guid)) ObjectProxies.Add(proxy);
                }
                catch (Exception e) // a type that can't be made is left out and named, as the host does
                {
                    Exception cause = e.InnerException ?? e;
                    Console.Error.WriteLine(t.FullName + " not loaded: " + cause.GetType().Name + ": " + cause.Message);
                }
            }
        }

        /// <summary>The assembly's types that load here; those built on a framework this machine lacks (WPF under Mono) are left out.</summary>
        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>The plug-in's own description: the first GH_AssemblyInfo type in the assembly.</summary>
        internal static GH_AssemblyInfo AssemblyInfoOf(Assembly assembly)
        {
            Type info = LoadableTypes(assembly).FirstOrDefault(t => !t.IsAbstract && typeof(GH_AssemblyInfo).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
            return info == null ? null : (GH_AssemblyInfo)Activator.CreateInstance(info);
        }

        public GH_AssemblyInfo FindAssemblyInfo(Guid id) =>
            ObjectProxies.Select(p => p.Type?.Assembly).Where(a => a != null).Distinct().Select(AssemblyInfoOf).FirstOrDefault(i => i != null && i.Id == id);

        public IGH_ObjectProxy EmitObjectProxy(Guid id) => ObjectProxies.FirstOrDefault(p => p.Guid == id);

        public IGH_DocumentObject EmitObject(Guid id) => EmitObjectProxy(id)?.CreateInstance();

        /// <summary>
        /// The proxies whose name, nickname or alias holds every key, best first: a whole nickname
        /// or alias scores 3, a name starting with a key 2, any other hit 1, summed over the keys.
        /// </summary>
        public void FindObjects(string[] keys, int limit, ref IGH_ObjectProxy[] results, ref double[] weights)
        {
            var ranked = new List<KeyValuePair<IGH_ObjectProxy, double>>();
            foreach (IGH_ObjectProxy p in ObjectProxies)
            {
                double score = 0;
                string alias = GetAlias(p.Guid);
                foreach (string key in keys)
                {
                    string k = key.Trim();
                    if (k.Length == 0) continue;
                    if (string.Equals(p.Desc.NickName, k, StringComparison.OrdinalIgnoreCase) || string.Equals(alias, k, StringComparison.OrdinalIgnoreCase)) score += 3;
                    else if ((p.Desc.Name ?? "").StartsWith(k, StringComparison.OrdinalIgnoreCase)) score += 2;
                    else if ((p.Desc.Name ?? "").IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0 || (p.Desc.NickName ?? "").IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0) score += 1;
                    else { score = 0; break; }
                }
                if (score > 0) ranked.Add(new KeyValuePair<IGH_ObjectProxy, double>(p, score));
            }
            var best = ranked.OrderByDescending(r => r.Value).Take(Math.Max(0, limit)).ToList();
            results = best.Select(r => r.Key).ToArray();
            weights = best.Select(r => r.Value).ToArray();
        }

        /// <summary>Every alias that has a target.</summary>
        public IList<string> Aliases => _aliases.Keys.ToList();

        /// <summary>The components an alias names; null when it names none.</summary>
        public List<Guid> AliasTargets(string alias) => alias != null && _aliases.TryGetValue(alias.Trim(), out List<Guid> ids) ? ids.ToList() : null;

        /// <summary>The alias typed on the canvas for the component with that id; empty when none is set.</summary>
        public string GetAlias(Guid id) => _aliases.FirstOrDefault(a => a.Value.Contains(id)).Key ?? "";

        public bool AddAlias(string alias, Guid id)
        {
            if (string.IsNullOrWhiteSpace(alias)) return false;
            if (!_aliases.TryGetValue(alias.Trim(), out List<Guid> ids)) _aliases[alias.Trim()] = ids = new List<Guid>();
            if (!ids.Contains(id)) ids.Add(id);
            return true;
        }

        /// <summary>Gives the component this one alias; an empty alias takes its alias away.</summary>
        public bool SetAlias(string alias, Guid id)
        {
            foreach (string key in _aliases.Keys.ToList())
                if (_aliases[key].Remove(id) && _aliases[key].Count == 0) _aliases.Remove(key);
            return string.IsNullOrEmpty(alias) || AddAlias(alias, id);
        }

        public void SaveAliases()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(AliasFile));
            File.WriteAllLines(AliasFile, _aliases.SelectMany(a => a.Value.Select(id => a.Key + "=" + id)));
        }

        private static string UserObjectFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "UserObjects");

        /// <summary>Offers each .ghuser file of the user-object folder that reads; one that doesn't is left out.</summary>
        private void LoadUserObjects()
        {
            if (!Directory.Exists(UserObjectFolder)) return;
            foreach (string file in Directory.GetFiles(UserObjectFolder, "*.ghuser", SearchOption.AllDirectories))
            {
                var uo = new GH_UserObject { Path = file };
                try { if (uo.ReadFromFile() && uo.Description != null && ObjectProxies.All(p => p.Guid != uo.Guid)) ObjectProxies.Add(new GH_UserObjectProxy(uo)); }
                catch (Exception) { }
            }
        }

        /// <summary>Drops the user objects whose files are gone and reads the folder again, so new and edited ones are offered as they are now.</summary>
        public void ClearStaleUserObjects()
        {
            ObjectProxies.RemoveAll(p => p is GH_UserObjectProxy);
            LoadUserObjects();
        }

        public event EventHandler RibbonChanged;

        /// <summary>Asks the ribbon to show the component types again.</summary>
        public static void UpdateRibbonUI() => Instances.ComponentServer.RibbonChanged?.Invoke(Instances.ComponentServer, EventArgs.Empty);
    }

    /// <summary>A user object as the component server offers it: the .ghuser file it was read from.</summary>
    public class GH_UserObjectProxy : IGH_ObjectProxy
    {
        public GH_UserObjectProxy(GH_UserObject uo) { Location = uo.Path; Desc = uo.Description; Guid = uo.Guid; }

        public Guid Guid { get; }
        public IGH_InstanceDescription Desc { get; }
        public GH_Exposure Exposure { get; set; } = GH_Exposure.primary;
        public bool Obsolete => false;
        public bool SDKCompliant => true;
        public string Location { get; }
        public Bitmap Icon => null;
        public Type Type => null;
        public Guid LibraryGuid => Guid.Empty;
        /// <summary>The object the user object's file holds now.</summary>
        public IGH_DocumentObject CreateInstance()
        {
            var uo = new GH_UserObject { Path = Location };
            return uo.ReadFromFile() ? uo.InstantiateObject() : null;
        }
    }

    /// <summary>A user object file: its description, an id and the id of the object type it places, in the stand-in's archive layout.</summary>
    public class GH_UserObject
    {
        public string Path { get; set; }
        public GH_InstanceDescription Description { get; set; }
        public Guid Guid { get; set; } = Guid.NewGuid();
        public Guid BaseGuid { get; set; }

        /// <summary>A new object of the type the user object places, with the user object's nickname; null when that type isn't loaded.</summary>
        public IGH_DocumentObject InstantiateObject()
        {
            IGH_DocumentObject obj = Instances.ComponentServer.EmitObject(BaseGuid);
            if (obj != null && Description != null) obj.NickName = Description.NickName;
            return obj;
        }

        public bool ReadFromFile()
        {
            var archive = new GH_Archive();
            if (!archive.ReadFromFile(Path)) return false;
            var holder = new Holder();
            if (!archive.ExtractObject(holder, "UserObject")) return false;
            Description = holder.Description;
            Guid = holder.Id;
            BaseGuid = holder.BaseId;
            return true;
        }

        public bool SaveToFile()
        {
            var archive = new GH_Archive();
            archive.AppendObject(new Holder { Description = Description, Id = Guid, BaseId = BaseGuid }, "UserObject");
            return archive.WriteToFile(Path, true, false);
        }

        private sealed class Holder : GH_IO.GH_ISerializable
        {
            public GH_InstanceDescription Description;
            public Guid Id, BaseId;

            public bool Write(GH_IWriter w)
            {
                w.SetString("Id", Id.ToString());
                w.SetString("BaseId", BaseId.ToString());
                if (Description == null) return true;
                w.SetString("Name", Description.Name ?? ""); w.SetString("NickName", Description.NickName ?? "");
                w.SetString("Description", Description.Description ?? ""); w.SetString("Category", Description.Category ?? "");
                w.SetString("SubCategory", Description.SubCategory ?? "");
                return true;
            }

            public bool Read(GH_IReader r)
            {
                Id = new Guid(r.GetString("Id"));
                if (r.ItemExists("BaseId")) BaseId = new Guid(r.GetString("BaseId"));
                if (r.ItemExists("Name"))
                    Description = new GH_InstanceDescription(r.GetString("Name"), r.GetString("NickName"), r.GetString("Description"), r.GetString("Category"), r.GetString("SubCategory"));
                return true;
            }
        }
    }
}
