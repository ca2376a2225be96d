namespace WildBoar
{
    /// <summary>
    /// The menu layout file's folder, file and XML names. Their texts are hidden like Module1's,
    /// so each is the same kind of stable token, made from its own name.
    /// </summary>
    internal static class Obfuscation
    {
        internal static readonly string WbCfgDir = Module1.Token(nameof(WbCfgDir));
        internal static readonly string WbCfgSubDir = Module1.Token(nameof(WbCfgSubDir));
        internal static readonly string WbCfgFile = Module1.Token(nameof(WbCfgFile));
        internal static readonly string cfgRoot = Module1.Token(nameof(cfgRoot));
        internal static readonly string cfgVersion = Module1.Token(nameof(cfgVersion));
        internal static readonly string cfgItem = Module1.Token(nameof(cfgItem));
        internal static readonly string cfgId = Module1.Token(nameof(cfgId));
        internal static readonly string cfgVisible = Module1.Token(nameof(cfgVisible));
        internal static readonly string cfgOrder = Module1.Token(nameof(cfgOrder));
        internal static readonly string cfgTrue = Module1.Token(nameof(cfgTrue));
        internal static readonly string cfgFalse = Module1.Token(nameof(cfgFalse));
    }
}
