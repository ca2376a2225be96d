namespace WildBoar
{
    internal static class Settings
    {
        /// <summary>The name dialog titles carry.</summary>
        internal const string APP_NAME = "WildBoar";
    }
}
