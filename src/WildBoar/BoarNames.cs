namespace WildBoar
{
    internal static class BoarNames
    {
        /// <summary>The plug-in's folder under the user's application data.</summary>
        internal const string Sln = "WildBoar";
    }
}
