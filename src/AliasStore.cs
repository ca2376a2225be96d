/*
 * Keeps a case-insensitive in-memory table of command aliases, each mapping an alias to a
 * component Guid and name, and mirrors it to an XML file under the user's application-data folder.
 * The static constructor fills the table once from that file. Register, a successful RemoveAlias
 * and ImportFrom each rewrite the whole file from memory through Save. Reset, Load, Save, ExportTo
 * and ImportFrom catch and discard every exception, so file problems never reach callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WildBoar;

public static class AliasStore
{
    /// <summary>
    /// Keys use OrdinalIgnoreCase, so "Build" and "build" share one slot.
    /// </summary>
    static readonly Dictionary<string, CommandAliasEntry> aliases;
    /// <summary>
    /// Recomputed on each access: three segments under ApplicationData, with the last as the file,
    /// whose parent Save creates.
    /// </summary>
    public static string StoragePath => unchecked(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Module1.nkd<string>(234711189u + 1516266160u), Module1.ResolveLaunchText<string>(2676312853u - 1494234399u - 3089847817u + 3454050226u)), Module1.niq<string>(2131391821u + 156730199u + 3997135640u - 2959834141u ^ 432527608u ^ 432527608u)));
    /// <summary>
    /// ToList copies the values, so a list already returned does not change on later Register or
    /// Remove calls; order follows dictionary enumeration.
    /// </summary>
    public static IReadOnlyList<CommandAliasEntry> AllAliases => aliases.Values.ToList().AsReadOnly();
    /// <summary>
    /// The comparer has to exist before Load adds entries, or loaded keys would be case-sensitive.
    /// </summary>
    static AliasStore()
    {
        aliases = new Dictionary<string, CommandAliasEntry>(StringComparer.OrdinalIgnoreCase);
        Load();
    }

    /// <summary>
    /// Blank or unknown aliases give null; TryGetValue leaves entry null on a miss.
    /// </summary>
    public static CommandAliasEntry GetAlias(string alias)
    {
        if (string.IsNullOrWhiteSpace(alias))
        {
            return null;
        }
        CommandAliasEntry entry;
        aliases.TryGetValue(alias.Trim(), out entry);
        return entry;
    }

    /// <summary>
    /// An exact match wins first, so with "bu" and "build" stored, prefix "bu" returns "bu".
    /// Otherwise the first key in enumeration order that starts with the prefix is returned, so
    /// with "build" and "bump", prefix "b" may give either.
    /// </summary>
    public static CommandAliasEntry FindByPrefix(string prefix)
    {
        if (string.IsNullOrWhiteSpace(prefix))
        {
            return null;
        }
        string key = prefix.Trim();

        CommandAliasEntry exact;
        if (aliases.TryGetValue(key, out exact))
        {
            return exact;
        }

        foreach (var pair in aliases)
        {
            if (pair.Key.StartsWith(key, StringComparison.OrdinalIgnoreCase))
            {
                return pair.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// A blank alias is ignored. An existing entry with the same case-insensitive key is replaced
    /// and stored under the trimmed spelling, then the file is rewritten.
    /// </summary>
    public static void Register(string alias, Guid componentGuid, string componentName)
    {
        if (string.IsNullOrWhiteSpace(alias))
        {
            return;
        }
        string key = alias.Trim();
        aliases[key] = new CommandAliasEntry
        {
            Alias = key,
            ComponentGuid = componentGuid,
            ComponentName = componentName
        };
        Save();
    }

    public static bool RemoveAlias(string alias)
    {
        if (string.IsNullOrWhiteSpace(alias))
        {
            return false;
        }
        // The file is saved only when something was actually removed.
        bool removed = aliases.Remove(alias.Trim());
        if (removed)
        {
            Save();
        }
        return removed;
    }

    /// <summary>
    /// A linear scan that stops at the first entry with this Guid; several aliases may point to the
    /// same component.
    /// </summary>
    public static bool HasComponent(Guid componentGuid)
    {
        string key = null;

        // A query: it only looks for an alias that points to this component and changes nothing.
        foreach (var pair in aliases)
        {
            if (pair.Value.ComponentGuid == componentGuid)
            {
                key = pair.Key;
                break;
            }
        }

        if (key != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Memory is cleared before the delete, so a failed delete still leaves this process with an
    /// empty table, while the next process loads the old file again.
    /// </summary>
    public static void Reset()
    {
        aliases.Clear();
        try
        {
            if (File.Exists(StoragePath))
            {
                File.Delete(StoragePath);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// A missing file or a wrong root name returns early and leaves the table as it is. If an
    /// exception occurs, the entries added before it stay.
    /// </summary>
    static void Load()
    {
        try
        {
            string path = StoragePath;
            if (!File.Exists(path))
            {
                return;
            }
            XElement root = XElement.Load(path);
            if (root == null)
            {
                return;
            }
            if (root.Name != (XName)Module1.njy<string>(unchecked((596221379u ^ 2369098705u) - 437070349u)))
            {
                return;
            }

            foreach (var element in root.Elements((XName)Module1.GetLabelTooltip<string>(unchecked(1347132879u - 4105567274u + 1836429369u - 4099914584u))))
            {
                string alias = (string)element.Attribute((XName)Module1.nit<string>(unchecked(1153855683u + 4175000993u + 944200460u) ^ 3381847457u ^ 3381847457u));
                string guidText = (string)element.Attribute((XName)Module1.ResolveAccessibleName<string>(unchecked(2343347917u - 114284284u - 594097382u)));
                string name = (string)element.Attribute((XName)Module1.ResolveFallbackKey<string>(unchecked(3995119281u - 3859367132u) ^ 2619517569u ^ 505737258u ^ 2339534285u ^ 2339534285u)) ?? "";

                // Entries without an alias or a parsable Guid are skipped; a missing name becomes
                // "".
                if (string.IsNullOrEmpty(alias))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(guidText))
                {
                    continue;
                }
                Guid guid;
                if (!Guid.TryParse(guidText, out guid))
                {
                    continue;
                }
                // A later element with the same alias overwrites an earlier one.
                aliases[alias] = new CommandAliasEntry
                {
                    Alias = alias,
                    ComponentGuid = guid,
                    ComponentName = name
                };
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds a fresh document from every entry in memory and overwrites the file, so the file
    /// matches the table after each save.
    /// </summary>
    public static void Save()
    {
        try
        {
            string directory = Path.GetDirectoryName(StoragePath);
            if (!string.IsNullOrEmpty(directory))
            {
                // CreateDirectory also creates missing parents and does nothing when the folder
                // already exists.
                Directory.CreateDirectory(directory);
            }

            XElement root = new XElement((XName)Module1.njq<string>(unchecked(2894065837u - 3203850520u - 3837522818u)));

            foreach (var entry in aliases.Values)
            {
                root.Add(new XElement((XName)Module1.ResolveSnippetText<string>(unchecked(1128237890u + 2661803860u)),
                    new XAttribute((XName)Module1.ResolveSearchText<string>(unchecked((2939077278u + 718621323u ^ 4028528917u) + 3188243350u)), entry.Alias),
                    new XAttribute((XName)Module1.ResolveSeparatorTip<string>(unchecked(1203023244u + 2455699340u)), entry.ComponentGuid.ToString(Module1.njs<string>(779067217u ^ 3618923201u))),
                    new XAttribute((XName)Module1.njz<string>(unchecked(2070604252u + 2813134366u)), entry.ComponentName ?? "")));
            }

            root.Save(StoragePath);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Copies the stored file byte for byte and overwrites the target; if nothing was ever saved,
    /// the copy fails quietly and nothing is exported.
    /// </summary>
    public static void ExportTo(string path)
    {
        try
        {
            File.Copy(StoragePath, path, true);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Merges another file into the table without replacing current entries, then saves.
    /// </summary>
    public static void ImportFrom(string path)
    {
        try
        {
            if (!File.Exists(path))
            {
                return;
            }
            XElement root = XElement.Load(path);
            if (root == null)
            {
                return;
            }
            if (root.Name != (XName)Module1.niv<string>(2744186482u ^ 438445737u))
            {
                return;
            }

            foreach (var element in root.Elements((XName)Module1.GetDigitsSettingName<string>(unchecked(2138454030u + 241416992u - 2053233133u + 2238781514u) ^ 428114095u ^ 428114095u)))
            {
                string alias = (string)element.Attribute((XName)Module1.niu<string>(unchecked(3165735253u + 327648036u - 3916187120u) ^ 1761383885u ^ 1761383885u));
                string guidText = (string)element.Attribute((XName)Module1.njs<string>(unchecked(636202341u - 519462635u)));
                string name = (string)element.Attribute((XName)Module1.nio<string>(unchecked((1437614827u ^ 2599116781u ^ 3589469813u) + 2274651025u) ^ 2281808811u ^ 2281808811u)) ?? "";

                if (string.IsNullOrEmpty(alias))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(guidText))
                {
                    continue;
                }
                // Existing aliases win: with "build" mapped to A, an imported "BUILD" mapped to B
                // is skipped because the comparer ignores case.
                if (aliases.ContainsKey(alias))
                {
                    continue;
                }
                Guid guid;
                if (!Guid.TryParse(guidText, out guid))
                {
                    continue;
                }
                aliases[alias] = new CommandAliasEntry
                {
                    Alias = alias,
                    ComponentGuid = guid,
                    ComponentName = name
                };
            }

            // This runs whenever the root name matched, even when no entry was added.
            Save();
        }
        catch
        {
        }
    }
}
