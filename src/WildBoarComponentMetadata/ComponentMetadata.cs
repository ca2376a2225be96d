namespace WildBoarComponentMetadata
{
    /// <summary>Ids of components whose classes read them from here.</summary>
    internal static class ComponentMetadata
    {
        internal const string ExcelExport = "b7e2c5a4-3f61-4d0e-9a8b-52c1d7e8f903";
    }
}
