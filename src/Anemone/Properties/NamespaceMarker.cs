namespace Anemone.Properties
{
    /// <summary>Holds the namespace that the attribute files import; nothing in it is used.</summary>
    internal static class NamespaceMarker
    {
    }
}
