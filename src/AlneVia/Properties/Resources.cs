// Placeholder art: each image is a blank one, kept in the embedded AlneVia.Properties.Resources.resources.
namespace AlneVia.Properties
{
    /// <summary>
    /// Typed image accessors over the embedded resources, all sharing one lazily made resource
    /// manager.
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Made on first use, then reused; a base name not matching the embedded resource
                // makes the first lookup throw MissingManifestResourceException.
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("AlneVia.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Each property fetches the resource keyed by its own name and casts it to Bitmap; an
        /// absent key yields null.
        /// </summary>
        internal static global::System.Drawing.Bitmap 按长度分析曲线 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("按长度分析曲线");

        internal static global::System.Drawing.Bitmap 优化多重曲面 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("优化多重曲面");

        internal static global::System.Drawing.Bitmap 生成闭合轮廓线 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("生成闭合轮廓线");

        internal static global::System.Drawing.Bitmap 搜索重复字符串 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("搜索重复字符串");
    }
}
