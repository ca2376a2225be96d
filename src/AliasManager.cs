/*
 * Keeps Grasshopper component aliases in a text file under the roaming application-data folder,
 * alongside the component server's own alias table. ReadAliasLinesFromFile turns the file into
 * records; SaveAlias and ModifyPGPAliasList write it back. RestoreAliases replays the file into
 * the component server, matching each line to a proxy by GUID or else by a name search.
 * ResolveAliasGuid and LoadAliasEntries report an alias only if it appears in the file, even when
 * the server knows it. Proxies come from a list cached in _allProxies, which is loaded by
 * reflection and cleared by SaveAlias.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using WildBoar;

public static class AliasManager
{
    /// <summary>
    /// One parsed alias line. ComponentName is the text left after the brace block is removed and
    /// outer angle brackets are stripped, and may be empty. ComponentGuid is Guid.Empty when no
    /// braces were found or their contents did not parse.
    /// </summary>
    private class AliasPGPLine
    {
        public string Alias;
        public string ComponentName;
        public Guid ComponentGuid;
    }

    /// <summary>
    /// Combines the roaming application-data folder with two folder segments and a file name, all
    /// three obtained from Module1, so the path is the same on every call.
    /// </summary>
    public static string AliasFilePath
    {
        get
        {
            return Path.Combine(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    Module1.ResolveSearchText<string>(unchecked((1393843195u ^ 1074965379u) + 1425032313u)),
                    Module1.ResolveSeparatorTip<string>(unchecked((639861989u ^ 1816092536u) + 4136719499u))),
                Module1.ResolveSeparatorText<string>(unchecked((2173797411u ^ 915940629u) - 428068836u - 3723004718u)));
        }
    }

    /// <summary>
    /// On first use the file is only created and nothing is applied, so the default file's entries
    /// reach the server only on a later call.
    /// </summary>
    public static void RestoreAliases()
    {
        try
        {
            string path = AliasFilePath;
            if (!File.Exists(path))
            {
                CreateDefaultAliasFile(path);
                return;
            }

            // Read all aliases from file
            var entries = ReadAliasLinesFromFile(path);

            // The try encloses the whole loop, so an exception for one entry also skips every
            // entry after it.
            foreach (var entry in entries)
            {
                // Try to find proxy by GUID first, fallback to name
                IGH_ObjectProxy proxy = null;
                // The stored GUID names the component exactly; the fuzzy name search is used only
                // when no component has that GUID.
                if (entry.ComponentGuid != Guid.Empty)
                {
                    proxy = FindComponentByGuid(entry.ComponentGuid);
                }

                if (proxy == null && !string.IsNullOrEmpty(entry.ComponentName))
                {
                    proxy = FindComponentByName(entry.ComponentName);
                }

                // Entries whose component cannot be found by GUID or by name are skipped without
                // notice.
                if (proxy != null)
                    Instances.ComponentServer.SetAlias(entry.Alias, proxy.Guid);
            }
        }
        catch { }
    }

    // =========================================================
    // Core alias logic
    // =========================================================

    public static Guid? ResolveAliasGuid(string input)
    {
        // Returns null when the input is blank or the alias file does not exist, without
        // consulting the component server.
        if (string.IsNullOrWhiteSpace(input)) return null;
        if (!File.Exists(AliasFilePath)) return null;
        bool rhinoCoreFound = false;
         Guid? result = null;

        // 1. Check for our loaded custom aliases first
        // START custom alias ch
        var entries = ReadAliasLinesFromFile(AliasFilePath);
        foreach (var e in entries)
        {
            // The match ignores case. The reader keeps one line per alias, so at most one entry
            // can match.
            if (e.Alias.Equals(input, StringComparison.OrdinalIgnoreCase))
            {
                rhinoCoreFound = true;
                if (e.ComponentGuid != Guid.Empty) return e.ComponentGuid;
            }
        }
        // An alias absent from the file yields null even if the server has it. A file entry
        // without a GUID falls through to the server lookup below.
        if (rhinoCoreFound == false)
        {
            return null;
        }


        // END custom alias check

        // 2. Ask the component server
        try
        {
            // When the server maps the alias to several components, only the first target is
            // returned.
            var targets = Instances.ComponentServer.AliasTargets(input);
            if (targets != null && targets.Count > 0)
                result = targets[0];
        }
        catch { }

        return result;
    }

    /// <summary>
    /// Reads the alias straight from the component server and ignores the file. Any exception gives
    /// null.
    /// </summary>
    public static string GetAliasForGuid(Guid guid)
    {
        try
        {
            return Instances.ComponentServer.GetAlias(guid);
        }
        catch { return null; }
    }



    // Lists the custom aliases that are active in the component server
    public static List<AliasEntry> LoadAliasEntries()
    {
        var results = new List<AliasEntry>();

        // Holds the aliases named in the file, compared case-insensitively, and filters the
        // server's alias list to them.
        var seenAliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (!File.Exists(AliasFilePath)) return results;

        // 1. Read our custom alias file as source of truth
        var entries = ReadAliasLinesFromFile(AliasFilePath);
        // A missing or empty file gives an empty list, even when the server holds aliases.
        if (entries.Count == 0) return results; // Return empty if no custom aliases

        foreach (var e in entries)
            seenAliases.Add(e.Alias);

        // 2. Also add any active ones from ComponentServer to get Names/Categories
        // This is useful if we want to show names that match the GH DB
        try
        {
            var proxies = GetProxies();
            var aliasesDict = Instances.ComponentServer.Aliases;
            if (aliasesDict != null)
            {
                foreach (var aliasName in aliasesDict)
                {
                    if (string.IsNullOrWhiteSpace(aliasName)) continue;
                    // Keeps only aliases present both in the server and in the file. A file alias
                    // that the server does not know produces no entry.
                    if (!seenAliases.Contains(aliasName)) continue;

                    try
                    {
                        var targetGuids = Instances.ComponentServer.AliasTargets(aliasName);
                        if (targetGuids == null) continue;

                        foreach (var tg in targetGuids)
                        {
                            // The name is looked up by target GUID across all file lines, not only
                            // this alias's line. For example, "fts = <cls> {g}" with the server
                            // mapping fts to g gives the name "cls". When no line matches, the
                            // proxy's Desc.Name is used.
                            var pgp = entries.FirstOrDefault(e => e.ComponentGuid == tg);
                            var proxy = proxies.FirstOrDefault(p => p.Guid == tg);

                            string name = "";
                            if (pgp != null && !string.IsNullOrEmpty(pgp.ComponentName))
                                name = pgp.ComponentName;
                            else if (proxy != null)
                                name = proxy.Desc.Name ?? "";
                            
                            // A component without a loaded proxy gets an empty category; otherwise
                            // the category reads like "Maths > Operators".
                            string cat = (proxy != null) ? (proxy.Desc.Category + " > " + proxy.Desc.SubCategory) : "";

                            results.Add(new AliasEntry
                            {
                                Alias = aliasName,
                                ComponentGuid = tg,
                                ComponentName = name,
                                Category = cat
                            });
                        }
                    }
                    catch { }
                }
            }
        }
        catch { }

        return results;
    }

    /// <summary>
    /// Scans the cached proxy list linearly. An unknown GUID returns three empty strings, and a
    /// location that makes GetFileNameWithoutExtension throw leaves the file name empty.
    /// </summary>
    public static (string Name, string SourceFile, string CategoryPath) DescribeComponent(Guid guid)
    {
        // Find the proxy in the global registry
        foreach (var proxy in GetProxies())
        {
            if (proxy.Guid == guid)
            {
                string filename = "";
                try { filename = Path.GetFileNameWithoutExtension(proxy.Location); } catch { }

                string category = proxy.Desc.Category + " > " + proxy.Desc.SubCategory;
                
                return (proxy.Desc.Name, filename, category);
            }
        }
        return ("", "", "");
    }



    public static void SaveAlias(string alias, Guid componentGuid, string sourceFile)
    {
        if (string.IsNullOrWhiteSpace(alias)) return;
        // The alias is trimmed before use, so " fts " and "fts" name the same alias in the server
        // and in the file.
        alias = alias.Trim();

        // 1. Component server - update and save
        try { Instances.ComponentServer.AddAlias(alias, componentGuid); Instances.ComponentServer.SaveAliases(); } catch { }

        // 2. Custom persistence
        try
        {
            var dir = Path.GetDirectoryName(AliasFilePath);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            // The reader keeps the first line for an alias, so an existing line for it is dropped
            // before the new one is appended.
            if (File.Exists(AliasFilePath) && ReadAliasLinesFromFile(AliasFilePath).Any(e => string.Equals(e.Alias, alias, StringComparison.OrdinalIgnoreCase)))
                ModifyPGPAliasList(src => src.Where(e => !string.Equals(e.Alias, alias, StringComparison.OrdinalIgnoreCase)));
            // Written with no space before the brace, e.g. "fts = <cls>{guid}"; the reader accepts
            // this as well as the spaced form that ModifyPGPAliasList writes.
            string line = alias + " = <" + sourceFile + ">{" + componentGuid.ToString() + "}" + Environment.NewLine;
            File.AppendAllText(AliasFilePath,line, Encoding.UTF8);
        }
        catch { }

        // Alias changed → proxy list is rebuilt on next use
        _allProxies = null;
    }


    public static void RemoveAlias(string alias)
    {
        var state = new { alias };

        try
        {
            // A null target list throws into the catch and skips clearing the server, but the file
            // is still rewritten below.
            var entries = (Instances.ComponentServer.AliasTargets(state.alias) ?? throw new InvalidOperationException()).ToList();

            foreach (Guid guid in entries)
            {
                // Setting an empty alias on each target GUID clears that component's alias in the
                // server.
                Instances.ComponentServer.SetAlias("", guid);
            }
        }
        catch { }

        // Runs even when the file is absent, and in that case creates a file holding only the
        // three header lines.
        ModifyPGPAliasList(src =>
            src.Where(e => !string.Equals(e.Alias, state.alias, StringComparison.OrdinalIgnoreCase))
        );

    }

    public static void ResetAliases()
    {
        try
        {
            // Clears only aliases that LoadAliasEntries returns, those present in both the file
            // and the server. The file is then deleted, so the next RestoreAliases recreates the
            // default file.
            var aliases = LoadAliasEntries() ?? new List<AliasEntry>();

            foreach (var a in aliases)
            {
                Instances.ComponentServer.SetAlias("", a.ComponentGuid);
            }

            if (File.Exists(AliasFilePath))
                File.Delete(AliasFilePath);
        }
        catch { }
    }

    public static void ExportAliases(string path)
    {
        try
        {
            // Three fixed header lines come before the entries. They have no path checks, so an
            // existing file at the path is overwritten.
            var lines = new List<string>
            {
                "Alias Definitions {",
                "(New Format: Alias = {Name} {GUID})",
                "}"
            };

            var entries = LoadAliasEntries() ?? new List<AliasEntry>();
            
            foreach (var e in entries)
            {
                if (e.ComponentGuid != Guid.Empty)
                {
                    lines.Add($"{e.Alias} = <{e.ComponentName}>{{{e.ComponentGuid}}}");
                }
                else
                {
                    // An entry without a GUID is written as "<name" without a closing bracket; the
                    // reader strips the "<" whether or not ">" follows.
                    lines.Add($"{e.Alias} = <{e.ComponentName}");
                }
            }

            File.WriteAllLines(path, lines, Encoding.UTF8);
        }
        catch { }
    }



    // =========================================================
    // Alias file format:
    // alias = <source> {component guid}
    // =========================================================

    private static List<AliasPGPLine> ReadAliasLinesFromFile(string path)
    {
        var list = new List<AliasPGPLine>();

        // Unlike most methods here, this one does not catch, so a read failure propagates to the
        // caller.
        var lines = File.ReadAllLines(path, Encoding.UTF8);
        // inside the file, values (all on the same line) will be aliased like so:
        // fts = <clsRhUtil> {3b45c4ed-4deb-4e37-9a80-8a42d1db971f}
        // fts = testrunner
        // alias name = <source file> {componentguid}
        // or sometimes we don't have the source anymore so its just
        // alias name = {guid}

        var seenAliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        for (int i = 0; i < lines.Length; i++)
        {
            var trimmed = lines[i].Trim();
            if (string.IsNullOrEmpty(trimmed)) continue;
            // Lines beginning with a prefix obtained from Module1 are skipped.
            if (trimmed.StartsWith(Module1.GetLabelText<string>(unchecked(2566331167u - 345277724u - 2868450475u)))) continue;

            // Only the first "=" splits the line, so "a = b = c" gives alias "a" and rest "b = c".
            int eqIndex = trimmed.IndexOf('=');
            if (eqIndex < 0) continue;

            string alias = trimmed.Substring(0, eqIndex).Trim();
            string rest = trimmed.Substring(eqIndex + 1).Trim();

            if (string.IsNullOrEmpty(alias)) continue;
            if (string.IsNullOrEmpty(rest)) continue;

            Guid componentGuid = Guid.Empty;

            // Guid inside braces, name / source outside
            int startBrace = rest.IndexOf('{');
            // Only the first "{" and first "}" are used. The example "fts = testrunner" has no
            // braces, leaving the name "testrunner" and an empty GUID.
            int endBrace = rest.IndexOf('}');

            if (startBrace >= 0 && endBrace > startBrace)
            {
                string guidText = rest.Substring(startBrace + 1, endBrace - startBrace - 1);
                // A failed TryParse leaves componentGuid as Guid.Empty, so the line is kept only
                // if text outside the braces remains.
                Guid.TryParse(guidText, out componentGuid);

                // The brace block is cut out before the name is taken, so "fts = <cls> {guid}"
                // leaves "<cls>", whose "<" and ">" are stripped below.
                rest = rest.Remove(startBrace, endBrace - startBrace + 1).Trim();
            }

            // "<cls>" becomes "cls", and "<cls" also becomes "cls", because one or two characters
            // are dropped depending on the closing ">".
            if (rest.StartsWith("<")) rest = rest.Substring(1, rest.Length - (rest.EndsWith(">") ? 2 : 1)).Trim();

            // Lines with neither a name nor a guid are skipped
            if (string.IsNullOrEmpty(rest) && componentGuid == Guid.Empty) continue;
            // The first line for an alias wins, compared case-insensitively. SaveAlias drops an
            // alias's old line before it appends the new one.
            if (!seenAliases.Add(alias)) continue;

            list.Add(new AliasPGPLine
            {
                Alias = alias,
                ComponentName = rest,
                ComponentGuid = componentGuid,
            });
        }

        return list;
    }

    /// <summary>
    /// Rewrites the whole file by reading the current lines, passing them through the modifier and
    /// writing the result after three header lines. Errors are swallowed, leaving the file as the
    /// failure left it.
    /// </summary>
    private static void ModifyPGPAliasList(
        Func<IEnumerable<AliasPGPLine>, IEnumerable<AliasPGPLine>> modifier)
    {
        try
        {
            var path = AliasFilePath;
            var source = File.Exists(path)
                ? ReadAliasLinesFromFile(path)
                : new List<AliasPGPLine>();

            // The modifier's result is materialized here, before the file is overwritten, because
            // a deferred query would otherwise still depend on the read list.
            var list = modifier(source).ToList();

            var lines = new List<string>
            {
                "Alias Definitions {",
                "(New Format: Alias = <{Source} {Name}> {GUID})",
                "}"
            };

            foreach (var e in list)
            {
                if (e.ComponentGuid != Guid.Empty)
                    lines.Add($"{e.Alias} = <{e.ComponentName}> {{{e.ComponentGuid}}}");
                else
                    lines.Add($"{e.Alias} = <{e.ComponentName}");
            }

            File.WriteAllLines(path, lines, Encoding.UTF8);
        }
        catch { }
    }

    /// <summary>
    /// Creates the folder and writes ten lines, nine obtained from Module1 plus one blank line in
    /// sixth place. Failures are swallowed, so a later read may still find no file.
    /// </summary>
    private static void CreateDefaultAliasFile(string path)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            var lines = new[]
            {
                Module1.njq<string>(2801132675u - 1079273258u),
                Module1.nkg<string>(unchecked(2889929879u - 2911377884u)),
                Module1.ResolveStateKey<string>(unchecked(3295620638u + 1550653997u)),
                Module1.nih<string>(3877973939u ^ 3393012337u),
                Module1.nir<string>(unchecked(2701973308u + 2932881423u + 746917402u)),
                "",
                Module1.njv<string>(unchecked(3834905351u - 1219966548u + 1624125705u)),
                Module1.ResolveLabel<string>(unchecked((346846531u ^ 131387993u) + 1338387898u - 848078203u)),
                Module1.ResolveText<string>(unchecked(728984976u + 1794258033u - 1185142171u + 419796894u)),
                Module1.ResolveAccessibleName<string>(unchecked(3876379877u + 1614626804u))
            };

            File.WriteAllLines(path, lines, Encoding.UTF8);
        }
        catch { }
    }




    // file format: alias<space>=<space>component name<space>GUID
    // for example: fts = <cls> { 12345678-1234-1234-1234-123456789012 }

    // =========================================================
    // PROXY FINDER
    // =========================================================

    private static IGH_ObjectProxy FindComponentByName(string name)
    {
        try
        {
            IGH_ObjectProxy[] proxies = null;
            double[] scores = null;

            // The name is passed as the only search term. The first proxy returned is used, and
            // the scores are ignored.
            Instances.ComponentServer.FindObjects(new[] { name }, 5, ref proxies, ref scores);

            if (proxies != null && proxies.Length > 0)
                return proxies[0];
        }
        catch { }

        return null;
    }

    /// <summary>
    /// Linear search over the cached proxies; returns null when no proxy has the GUID or the lookup
    /// throws.
    /// </summary>
    private static IGH_ObjectProxy FindComponentByGuid(Guid guid)
    {
        try
        {
            foreach (var p in GetProxies())
            {
                if (p.Guid == guid)
                    return p;
            }
        }
        catch { }

        return null;
    }


    // =========================================================
    // PROXY REGISTRY
    // =========================================================

     private static List<IGH_ObjectProxy> _allProxies;

    /// <summary>
    /// _allProxies is null until loaded and again after SaveAlias resets it. This method loads it
    /// on demand and returns the same list to every caller until then.
    /// </summary>
    public static List<IGH_ObjectProxy> GetProxies()
    {
        if (_allProxies != null)
            return _allProxies;

        LoadProxies();
        return _allProxies;
    }



    public static void LoadProxies()
    {
        // The list is assigned before anything can fail, so a failed load leaves an empty,
        // non-null list, and GetProxies will not retry until the cache is reset.
        _allProxies = new List<IGH_ObjectProxy>();

        try
        {
            // Reads the public instance property ObjectProxies through reflection and treats its
            // value as a non-generic sequence. A missing property leaves the list empty.
            var prop = typeof(GH_ComponentServer).GetProperty(
                "ObjectProxies", BindingFlags.Instance | BindingFlags.Public);

            if (prop == null) return;

            var values = prop.GetValue(Instances.ComponentServer) as System.Collections.IEnumerable;
            if (values == null) return;

            // Items that are not IGH_ObjectProxy are skipped, not reported.
            foreach (object o in values)
            {
                var proxy = o as IGH_ObjectProxy;
                if (proxy != null)
                    _allProxies.Add(proxy);
            }
        }
        catch { }
    }
}
