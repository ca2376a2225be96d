/*
 * Rewrites the keys of hookMap when the host reassigns instance ids, so each hook stays attached
 * to its parameter under the new id. Pairs are first copied into a separate map, then hookMap is
 * cleared and refilled from that copy.
 */
using System;
using System.Collections.Generic;
using AlneVia;

public partial class UnlockableComponent : WildBoar.WB_Component, Grasshopper.Kernel.IGH_VariableParameterComponent, Grasshopper.Kernel.IGH_DocumentOwner, Grasshopper.Kernel.IGH_InstanceGuidDependent {
   public void InstanceGuidsChanged(System.Collections.Generic.SortedDictionary<System.Guid, System.Guid> map) {
      var remapped = CreateHookMap();
      var pairs = GetParamHookPairs(hookMap).GetEnumerator();
      try {
         while (AdvanceEnumerator(pairs)) {
            System.Collections.Generic.KeyValuePair<System.Guid, System.Guid> pair = pairs.Current;
            System.Guid paramId = pair.Key;
            System.Guid newId;
            // Ids missing from map keep their old value. For example, with map A→B, the pair (A,
            // h) becomes (B, h), while (C, h) stays as it is.
            if (map.TryGetValue(paramId, out newId)) {
               paramId = newId;
            }
            AddHookMapping(remapped, paramId, pair.Value);
         }
      } finally {
         if (pairs != null) {
            DisposeObject(pairs);
         }
      }
      // hookMap is cleared only after every pair has been copied into remapped, so no hook is
      // lost.
      ClearHookMap(hookMap);
      pairs = GetParamHookPairs(remapped).GetEnumerator();
      try {
         while (AdvanceEnumerator(pairs)) {
            System.Collections.Generic.KeyValuePair<System.Guid, System.Guid> pair = pairs.Current;
            AddHookMapping(hookMap, pair.Key, pair.Value);
         }
      } finally {
         if (pairs != null) {
            DisposeObject(pairs);
         }
      }
   }
}
