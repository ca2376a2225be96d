/*
 * Keeps a one-way table from each parameter's InstanceGuid to the InstanceGuid of the object it is
 * hooked to, with lookups by parameter and saving to and loading from Grasshopper chunks. Write
 * and Read are a pair: Write emits one "Mapping" chunk per entry, indexed from zero, and Read
 * rebuilds the table from those indexed chunks, replacing whatever it held before.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using GH_IO.Serialization;

namespace WildBoar
{
    /// <summary>
    /// 参数ID → 挂接对象(参数/组件) ID映射
    /// </summary>
    internal sealed class WbHookMap
    {
        // 唯一的数据字段：参数 InstanceGuid → 挂接对象 InstanceGuid。
        // 直接驱动查表和 Write/Read；其余一切视图查询都基于本字典。
        private readonly Dictionary<Guid, Guid> _paramToHook = new Dictionary<Guid, Guid>();

        // 参数 ID → 挂接对象 ID 的视图。
        internal IEnumerable<KeyValuePair<Guid, Guid>> ParamToHook
        {
            // Returns the dictionary itself behind an enumerable type, not a copy.
            get { return _paramToHook; }
        }

        internal int Count
        {
            get { return _paramToHook.Count; }
        }

        internal void Clear()
        {
            _paramToHook.Clear();
        }

        internal void AddMapping(Guid paramId, Guid hookId)
        {
            // Assignment through the indexer overwrites, so mapping the same parameter twice keeps
            // only the last hook and a parameter has at most one hook.
            _paramToHook[paramId] = hookId;
        }

        /// <summary>
        /// 建立或覆盖「参数 → 挂接对象」映射。
        /// param 为空或 hook 为空时不做任何事。
        /// </summary>
        internal void AddMapping(IGH_Param param, IGH_DocumentObject hook)
        {
            if (param == null || hook == null) { return; }
            _paramToHook[param.InstanceGuid] = hook.InstanceGuid;
        }

        /// <summary>
        /// 取参数挂接的挂接对象 InstanceGuid；未挂接(或 param 为空)返回 Guid.Empty。
        /// </summary>
        internal Guid GetHook(IGH_Param param)
        {
            if (param == null) { return Guid.Empty; }
            Guid hookId;
            // Guid.Empty also means "not hooked" here, so a stored empty hook id reads the same as
            // a missing entry; IsParameter tells the two apart.
            if (_paramToHook.TryGetValue(param.InstanceGuid, out hookId)) { return hookId; }
            return Guid.Empty;
        }

        /// <summary>
        /// 按 InstanceGuid 判断参数是否已挂接。
        /// </summary>
        internal bool IsParameter(IGH_Param param)
        {
            if (param == null) { return false; }
            return _paramToHook.ContainsKey(param.InstanceGuid);
        }

        internal bool Write(GH_IWriter writer)
        {
            int i = 0;
            foreach (KeyValuePair<Guid, Guid> pair in _paramToHook)
            {
                GH_IWriter chunk = writer.CreateChunk("Mapping", i);
                chunk.SetGuid("ParamId", pair.Key);
                chunk.SetGuid("HookId", pair.Value);
                i++;
            }
            return true;
        }

        internal bool Read(GH_IReader reader)
        {
            // The map is cleared before the null check, so a null reader also leaves it empty.
            _paramToHook.Clear();
            if (reader == null) { return false; }
            for (int i = 0; i < reader.ChunkCount; i++)
            {
                GH_IReader chunk = reader.FindChunk("Mapping", i);
                // A missing chunk at any index stops loading with false and keeps the entries read
                // so far.
                if (chunk == null) { return false; }

                Guid paramId = chunk.GetGuid("ParamId");
                Guid hookId = chunk.GetGuid("HookId");
                _paramToHook[paramId] = hookId;
            }
            return true;
        }
    }
}
