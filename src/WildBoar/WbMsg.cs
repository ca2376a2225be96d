namespace WildBoar
{
    /// <summary>Log lines of the plug-in bar.</summary>
    internal static class WbMsg
    {
        internal static string Hook(string exceptionType) => "ribbon paint hook failed: " + exceptionType;
    }
}
