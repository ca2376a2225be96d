/*
 * Keeps style records (thick, hidden, colour) for Grasshopper wires, each keyed by its source and
 * target parameters, and writes them to one XML file in the user's AppData that is shared by all
 * documents. Each setter finds or creates a record, changes one flag, drops the record once no
 * style is left, rebuilds the grip-coordinate index and saves. The index maps a string made from
 * the target's input grip and the source's output grip to a record, so callers that hold only two
 * points can use Query and IsHiddenEffective. LoadForDocument replaces all in-memory state for one
 * document. Grips are read only when RefreshCoords runs, so point lookups match positions from
 * that moment.
 */
namespace WildBoar
{
    public static class WireStyleRegistry
    {
        /// <summary>
        /// Width multiplier that Query reports for a thick wire; every other indexed wire reports
        /// 1.
        /// </summary>
        public const float ThickFactor = 3f;

        /// <summary>
        /// Looks the pair up by parameter reference or instance GUID, so the answer does not depend
        /// on grip positions; returns false when the pair has no record.
        /// </summary>
        public static bool IsThick(Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target)
        {
            Entry entry;
            entry = null;

            entry = FindByParams(source, target);

            if (entry != null)
                return entry.Thick;

            return false;
        }

        public static bool HasColor(Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target)
        {
            Entry entry;
            entry = null;

            entry = FindByParams(source, target);

            if (entry != null)
                return entry.Color != System.Drawing.Color.Empty;

            return false;
        }

        // --- Hidden wire support ---

        public static bool IsHidden(Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target)
        {
            Entry entry;
            entry = null;

            entry = FindByParams(source, target);

            if (entry != null)
                return entry.Hidden;

            return false;
        }

        /// <summary>
        /// Setting hidden creates the record if needed. Clearing it removes the whole record once
        /// it is also not thick and has no colour, so the list never keeps styleless records. A
        /// null source, a null target or missing attributes make the call do nothing.
        /// </summary>
        public static void SetHidden(Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target, bool hidden)
        {
            Entry entry;
            entry = null;

            if (source != null)
            {
                if (source.Attributes == null || target == null || target.Attributes == null)
                    return;
                entry = FindByParams(source, target);
                if (hidden)
                {
                    if (entry == null)
                    {
                        entry = new Entry { Src = source, Tgt = target };
                        _entries.Add(entry);
                    }
                    entry.Hidden = true;
                    // The index is rebuilt before saving so that a newly added record gets a grip
                    // key and becomes visible to point lookups.
                    RefreshCoords();
                    SaveToFile();
                }
                else
                {
                    if (entry == null)
                        return;
                    entry.Hidden = false;
                    if (!entry.Thick && entry.Color == System.Drawing.Color.Empty)
                    {
                        RemoveEntry(entry);
                    }
                    RefreshCoords();
                    SaveToFile();
                }
            }
        }

        /// <summary>
        /// A hidden wire is drawn again while the top-level object at either end is selected, so
        /// selecting a component reveals its hidden wires. The grips must round to the same tenths
        /// as they did at the last RefreshCoords, or the wire is treated as not hidden.
        /// </summary>
        public static bool IsHiddenEffective(System.Drawing.PointF inGrip, System.Drawing.PointF outGrip)
        {
            Entry entry = null;
            // Argument order matters: the key puts the input grip first, matching how
            // RefreshCoords builds it.
            if (_coordIndex.TryGetValue(MakeKey(inGrip, outGrip), out entry))
            {
                if (!entry.Hidden)
                    return false;
                if (entry.Src != null && entry.Src.Attributes != null && entry.Src.Attributes.GetTopLevel.Selected)
                    return false;
                if (entry.Tgt != null && entry.Tgt.Attributes != null && entry.Tgt.Attributes.GetTopLevel.Selected)
                    return false;
                return true;
            }
            return false;
        }

        // --- Thick wire support ---

        public static void SetThick(Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target, bool thick)
        {
            Entry entry;
            entry = null;

            if (source != null)
            {
                if (source.Attributes == null || target == null || target.Attributes == null)
                    return;
                entry = FindByParams(source, target);
                if (thick)
                {
                    if (entry == null)
                    {
                        entry = new Entry { Src = source, Tgt = target };
                        _entries.Add(entry);
                    }
                    entry.Thick = true;
                    RefreshCoords();
                    SaveToFile();
                }
                else
                {
                    if (entry == null)
                        return;
                    entry.Thick = false;
                    if (!entry.Hidden && entry.Color == System.Drawing.Color.Empty)
                    {
                        RemoveEntry(entry);
                    }
                    RefreshCoords();
                    SaveToFile();
                }
            }
        }

        // --- Wire color support ---

        public static void SetColor(Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target, System.Drawing.Color color)
        {
            Entry entry;
            entry = null;

            if (source != null)
            {
                if (source.Attributes == null || target == null || target.Attributes == null)
                    return;
                entry = FindByParams(source, target);
                if (entry == null)
                {
                    entry = new Entry { Src = source, Tgt = target };
                    _entries.Add(entry);
                }
                entry.Color = color;
                RefreshCoords();
                SaveToFile();
            }
        }

        public static void ResetColor(Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target)
        {
            Entry entry;
            entry = null;

            if (source != null)
            {
                if (source.Attributes == null || target == null || target.Attributes == null)
                    return;
                entry = FindByParams(source, target);
                if (entry != null)
                {
                    entry.Color = System.Drawing.Color.Empty;
                    if (!entry.Thick && !entry.Hidden)
                    {
                        RemoveEntry(entry);
                    }
                    RefreshCoords();
                    SaveToFile();
                }
            }
        }

        /// <summary>
        /// Unlike the setters, this does not check attributes, and it drops the record whatever
        /// flags it holds.
        /// </summary>
        public static void Remove(Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target)
        {
            Entry entry;
            entry = null;

            if (source != null)
            {
                if (target == null)
                    return;
                entry = FindByParams(source, target);
                if (entry == null)
                    return;
                RemoveEntry(entry);
                RefreshCoords();
                SaveToFile();
            }
        }

        /// <summary>
        /// Reads the current grip positions of both ends of every record and re-keys the index. A
        /// record whose end has no attributes keeps its old grips but is left out of the index. If
        /// two records share a key, the later one in the list wins.
        /// </summary>
        public static void RefreshCoords()
        {
            Entry entry;
            if (_entries.Count == 0)
            {
                return;
            }
            _coordIndex.Clear();
            foreach (Entry entry_a in _entries)
            {
                entry = entry_a;
                if (entry.Src != null && entry.Src.Attributes != null && entry.Tgt != null && entry.Tgt.Attributes != null)
                {
                    entry.OutGrip = entry.Src.Attributes.OutputGrip;
                    entry.InGrip = entry.Tgt.Attributes.InputGrip;
                    _coordIndex[MakeKey(entry.InGrip, entry.OutGrip)] = entry;
                }
            }

        }

        /// <summary>
        /// Returns true for any indexed wire, including one that is only hidden, which then reports
        /// factor 1 and Color.Empty; the caller decides what to draw. When it returns false, the
        /// out values keep those same defaults.
        /// </summary>
        public static bool Query(System.Drawing.PointF inGrip, System.Drawing.PointF outGrip, out float widthFactor, out System.Drawing.Color color)
        {
            Entry entry;

            widthFactor = 1.0f;
            color = System.Drawing.Color.Empty;

            if (!_coordIndex.TryGetValue(MakeKey(inGrip, outGrip), out entry))
                return false;
            if (entry.Thick)
                widthFactor = ThickFactor;
            color = entry.Color;
            return true;
        }

        static WireStyleRegistry()
        {
            // Both collections are created once and only cleared afterwards, which is why the
            // fields can be readonly.
            _entries = new System.Collections.Generic.List<Entry>();
            _coordIndex = new System.Collections.Generic.Dictionary<string, Entry>();
        }

        /// <summary>
        /// One record per source/target pair. OutGrip and InGrip are the grips at the last
        /// RefreshCoords, and RemoveEntry also uses them to rebuild the record's index key.
        /// </summary>
        private sealed class Entry
        {
            public Grasshopper.Kernel.IGH_Param Src;
            public Grasshopper.Kernel.IGH_Param Tgt;
            public bool Thick;
            public bool Hidden;
            public System.Drawing.PointF OutGrip;
            public System.Drawing.PointF InGrip;
            public System.Drawing.Color Color = System.Drawing.Color.Empty;
        }

        /// <summary>
        /// The setters look a pair up before adding, so each pair appears at most once through
        /// them.
        /// </summary>
        private static readonly System.Collections.Generic.List<Entry> _entries;

        /// <summary>
        /// Keys come from MakeKey; the dictionary is rebuilt by RefreshCoords and trimmed by
        /// RemoveEntry and RemoveByGuid.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Entry> _coordIndex;

        /// <summary>
        /// Linear scan that returns the first match. It first compares references, then instance
        /// GUIDs, so a different parameter object carrying the same InstanceGuid still finds the
        /// record.
        /// </summary>
        private static Entry FindByParams(Grasshopper.Kernel.IGH_Param source, Grasshopper.Kernel.IGH_Param target)
        {
            if (source == null)
                return null;
            if (target == null)
                return null;
            foreach (Entry item in _entries)
            {
                if (item.Src == source && item.Tgt == target)
                    return item;
                if (item.Src != null && item.Tgt != null && item.Src.InstanceGuid == source.InstanceGuid && item.Tgt.InstanceGuid == target.InstanceGuid)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Removes the index key built from the cached grips; the setters then call RefreshCoords,
        /// which rebuilds the whole index from the list.
        /// </summary>
        private static void RemoveEntry(Entry e)
        {
            _entries.Remove(e);
            _coordIndex.Remove(MakeKey(e.InGrip, e.OutGrip));
        }

        /// <summary>
        /// Formats each coordinate with one decimal in the current culture, so points closer than
        /// about 0.05 share a key. Example: a=(12.34, 5) and b=(100, 20.06) give
        /// "12.3,5.0;100.0,20.1" in an invariant-style culture.
        /// </summary>
        private static string MakeKey(System.Drawing.PointF a, System.Drawing.PointF b)
        {
            return a.X.ToString("F1") + "," + a.Y.ToString("F1") + ";" + b.X.ToString("F1") + "," + b.Y.ToString("F1");
        }

        // --- File-based persistence (AppData survives process restarts) ---

        private static string StylePath
        {
            get
            {
                // The roaming AppData folder of the current user; the path is built again on each
                // access.
                string a = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                return System.IO.Path.Combine(a, "WildBoar", "WireStyles", "wirestyles.xml");
            }
        }

        /// <summary>The document whose styles are loaded.</summary>
        private static Grasshopper.Kernel.GH_Document _doc;

        /// <summary>
        /// Writes every record to one shared file, beside the records of other documents. Records
        /// lacking a source or target are skipped. Any I/O or XML failure is swallowed, so styling
        /// calls never throw because of the disk.
        /// </summary>
        private static void SaveToFile()
        {
            try
            {
                // The new root replaces the whole file when it is saved below.
                var root = new System.Xml.Linq.XElement("WireStyles");
                // Entries of other documents stay in the shared file.
                if (System.IO.File.Exists(StylePath))
                    foreach (System.Xml.Linq.XElement old in System.Xml.Linq.XElement.Load(StylePath).Elements("Entry"))
                    {
                        // A value that cannot be parsed becomes Guid.Empty, for which FindParam
                        // returns null, so such records are carried over unchanged.
                        System.Guid.TryParse((string)old.Attribute("Src"), out System.Guid oldSrc);
                        System.Guid.TryParse((string)old.Attribute("Tgt"), out System.Guid oldTgt);
                        // An old record is copied only when its source is not a parameter of the
                        // loaded document (or no document is loaded) and no in-memory record has
                        // the same pair. Records that belong to the current document but are no
                        // longer in memory are therefore dropped, which is how removals persist.
                        // Example: after Remove(a,b) in document D, the file record for a→b is not
                        // copied, because a is found in D.
                        if ((_doc == null || FindParam(_doc, oldSrc) == null)
                            && !_entries.Exists(e => e.Src != null && e.Tgt != null && e.Src.InstanceGuid == oldSrc && e.Tgt.InstanceGuid == oldTgt))
                            root.Add(new System.Xml.Linq.XElement(old));
                    }
                // The colour is written as the decimal value of ToArgb, or as an empty string when
                // it is unset. Flags are written as "1" or "0".
                foreach (Entry e in _entries)
                {
                    if (e.Src == null || e.Tgt == null)
                        continue;
                    root.Add(new System.Xml.Linq.XElement("Entry",
                        new System.Xml.Linq.XAttribute("Src", e.Src.InstanceGuid),
                        new System.Xml.Linq.XAttribute("Tgt", e.Tgt.InstanceGuid),
                        new System.Xml.Linq.XAttribute("Thick", e.Thick ? "1" : "0"),
                        new System.Xml.Linq.XAttribute("Hidden", e.Hidden ? "1" : "0"),
                        new System.Xml.Linq.XAttribute("Color", e.Color != System.Drawing.Color.Empty ? e.Color.ToArgb().ToString() : "")));
                }
                // The folder chain is created on first save; Save then overwrites the file.
                string dir = System.IO.Path.GetDirectoryName(StylePath);
                if (!string.IsNullOrEmpty(dir))
                {
                    System.IO.Directory.CreateDirectory(dir);
                }
                root.Save(StylePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the list and index and stores doc before any check, so a null document or a
        /// missing file leaves an empty registry. Records whose parameters are not found in doc are
        /// skipped here but are kept in the file by SaveToFile, because their source is not in this
        /// document. File or XML errors are swallowed.
        /// </summary>
        public static void LoadForDocument(Grasshopper.Kernel.GH_Document doc)
        {
            try
            {
                _entries.Clear();
                _coordIndex.Clear();
                _doc = doc;
                if (doc == null)
                    return;
                if (!System.IO.File.Exists(StylePath))
                    return;
                System.Xml.Linq.XElement root = System.Xml.Linq.XElement.Load(StylePath);
                foreach (System.Xml.Linq.XElement el in root.Elements("Entry"))
                {
                    System.Xml.Linq.XAttribute srcAttr = el.Attribute("Src");
                    System.Xml.Linq.XAttribute tgtAttr = el.Attribute("Tgt");
                    if (srcAttr == null || tgtAttr == null)
                        continue;

                    System.Guid srcId, tgtId;
                    if (!System.Guid.TryParse(srcAttr.Value, out srcId))
                        continue;
                    if (!System.Guid.TryParse(tgtAttr.Value, out tgtId))
                        continue;
                    // FindParam scans the whole document for each lookup, so loading costs grow
                    // with both the record count and the document size.
                    Grasshopper.Kernel.IGH_Param srcParam = FindParam(doc, srcId);
                    Grasshopper.Kernel.IGH_Param tgtParam = FindParam(doc, tgtId);
                    if (srcParam == null || tgtParam == null)
                        continue;
                    if (srcParam.Attributes == null || tgtParam.Attributes == null)
                        continue;
                    // A record whose source and target are the same parameter is ignored.
                    if (srcParam.InstanceGuid == tgtParam.InstanceGuid)
                        continue;

                    System.Xml.Linq.XAttribute thickAttr = el.Attribute("Thick");
                    System.Xml.Linq.XAttribute hiddenAttr = el.Attribute("Hidden");
                    System.Xml.Linq.XAttribute colorAttr = el.Attribute("Color");

                    Entry entry = new Entry
                    {
                        Src = srcParam,
                        Tgt = tgtParam,
                        Thick = thickAttr != null && thickAttr.Value == "1",
                        Hidden = hiddenAttr != null && hiddenAttr.Value == "1"
                    };

                    int pc;
                    // Reverses the ToArgb encoding; for example -65536 becomes opaque red via
                    // FromArgb. An empty or non-numeric value leaves the colour unset.
                    if (colorAttr != null && !string.IsNullOrEmpty(colorAttr.Value) && int.TryParse(colorAttr.Value, out pc))
                        entry.Color = System.Drawing.Color.FromArgb(pc);
                    // Records with no style at all are discarded, so the same rule holds as for
                    // the setters.
                    if (entry.Thick || entry.Hidden || entry.Color != System.Drawing.Color.Empty)
                        _entries.Add(entry);
                }
                // Grips are read here, once the document's attributes exist, so point lookups work
                // right after loading.
                RefreshCoords();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Searches only component inputs and outputs and top-level parameter objects, returning
        /// the first parameter with that GUID. Guid.Empty and a null document give null.
        /// </summary>
        private static Grasshopper.Kernel.IGH_Param FindParam(Grasshopper.Kernel.GH_Document doc, System.Guid id)
        {
            if (doc == null)
                return null;
            if (id == System.Guid.Empty)
                return null;
            foreach (Grasshopper.Kernel.IGH_DocumentObject obj in doc.Objects)
            {
                Grasshopper.Kernel.IGH_Component comp = obj as Grasshopper.Kernel.IGH_Component;
                if (comp != null)
                {
                    foreach (Grasshopper.Kernel.IGH_Param p2 in comp.Params.Input)
                    {
                        if (p2.InstanceGuid == id)
                            return p2;
                    }
                    foreach (Grasshopper.Kernel.IGH_Param p2 in comp.Params.Output)
                    {
                        if (p2.InstanceGuid == id)
                            return p2;
                    }
                }
                else
                {
                    Grasshopper.Kernel.IGH_Param param = obj as Grasshopper.Kernel.IGH_Param;
                    if (param != null && param.InstanceGuid == id)
                        return param;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the style of a wire that a relay was placed on onto the two wires that now run through the relay.
        /// </summary>
        public static void MigrateRelayStyles(Grasshopper.Kernel.GH_Document doc, Grasshopper.Kernel.Special.GH_Relay relay)
        {
            bool changed;
            Grasshopper.Kernel.IGH_Param tgt;
            Entry oldEntry;
            tgt = null;

            try
            {
                if (doc == null)
                    return;

                if (relay == null)
                    return;

                if (relay.Attributes == null)
                    return;

                if (relay.SourceCount == 0)
                    return;

                // Finds the first input parameter in the document that lists the relay among its
                // sources. Only that one downstream parameter is used as the old wire's target.
                tgt = null;
                foreach (Grasshopper.Kernel.IGH_DocumentObject obj in doc.Objects)
                {
                    if (tgt != null)
                        break;
                    Grasshopper.Kernel.IGH_Component comp = obj as Grasshopper.Kernel.IGH_Component;
                    if (comp != null)
                    {
                        foreach (Grasshopper.Kernel.IGH_Param p in comp.Params.Input)
                        {
                            if (ContainsSource(p, relay))
                            {
                                tgt = p;
                                break;
                            }
                        }
                    }
                    else
                    {
                        Grasshopper.Kernel.IGH_Param par = obj as Grasshopper.Kernel.IGH_Param;
                        // No break is needed here; the check at the top of the loop stops the scan
                        // once a target is found.
                        if (ContainsSource(par, relay))
                            tgt = par;
                    }
                }

                if (tgt == null)
                    return;

                if (tgt.Attributes == null)
                    return;

                changed = false;
                // The relay may have several sources. Each source whose direct wire to tgt had a
                // style is moved separately.
                foreach (Grasshopper.Kernel.IGH_Param src in relay.Sources)
                {
                    if (src == null || src.Attributes == null)
                        continue;

                    // The wire the relay was placed on ran straight from src to tgt
                    oldEntry = FindByParams(src, tgt);
                    if (oldEntry == null)
                        continue;
                    if (!oldEntry.Thick && !oldEntry.Hidden && oldEntry.Color == System.Drawing.Color.Empty)
                        continue;

                    // The style goes to both new wires, source→relay and relay→tgt, and then the
                    // old direct record is dropped.
                    CopyStyle(oldEntry, src, relay);
                    CopyStyle(oldEntry, relay, tgt);
                    RemoveEntry(oldEntry);
                    changed = true;
                }

                // The index is rebuilt and the file saved only when at least one style moved;
                // otherwise the call changes nothing. Any exception is swallowed.
                if (changed)
                {
                    RefreshCoords();
                    SaveToFile();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Compares by reference, so only the relay object itself counts as a source.
        /// </summary>
        private static bool ContainsSource(Grasshopper.Kernel.IGH_Param p, Grasshopper.Kernel.IGH_Param relay)
        {
            if (p == null)
                return false;
            if (p.SourceCount == 0)
                return false;
            foreach (Grasshopper.Kernel.IGH_Param src in p.Sources)
            {
                if (src == relay)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Merges rather than replaces: flags are only turned on, and the colour is overwritten
        /// only when the old record has one, so a style already on the new wire is kept. It neither
        /// rebuilds the index nor saves; the caller does both.
        /// </summary>
        private static void CopyStyle(Entry source, Grasshopper.Kernel.IGH_Param newSrc, Grasshopper.Kernel.IGH_Param newTgt)
        {
            Entry ne;

            if (newSrc != null)
            {
                if (newSrc.Attributes == null)
                    return;

                if (newTgt == null || newTgt.Attributes == null)
                    return;

                ne = FindByParams(newSrc, newTgt);
                if (ne == null)
                {
                    ne = new Entry { Src = newSrc, Tgt = newTgt };
                    _entries.Add(ne);
                }
                if (source.Thick)
                    ne.Thick = true;
                if (source.Hidden)
                    ne.Hidden = true;
                if (source.Color != System.Drawing.Color.Empty)
                    ne.Color = source.Color;
            }
        }

        /// <summary>
        /// Drops every record with the given parameter at either end. It does not call
        /// RefreshCoords; index keys are removed by the cached grips. The file is saved only if
        /// something was removed.
        /// </summary>
        public static void RemoveByGuid(System.Guid id)
        {
            bool found = false;
            int i;
            try
            {
                if (id == System.Guid.Empty)
                    return;

                // Walks backwards so that RemoveAt does not shift the items still to be visited.
                i = _entries.Count - 1;
                while (i >= 0)
                {
                    Entry entry = _entries[i];
                    if ((entry.Src != null && entry.Src.InstanceGuid == id) || (entry.Tgt != null && entry.Tgt.InstanceGuid == id))
                    {
                        _entries.RemoveAt(i);
                        _coordIndex.Remove(MakeKey(entry.InGrip, entry.OutGrip));
                        found = true;
                    }
                    i--;
                }

                if (found)
                {
                    SaveToFile();
                }
            }
            catch
            {
            }
        }
    }
}
