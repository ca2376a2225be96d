namespace WildBoar.Ribbon
{
    /// <summary>Holds the namespace that the plug-in bar's files import; nothing in it is used.</summary>
    internal static class NamespaceMarker
    {
    }
}
