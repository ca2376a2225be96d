// Placeholder art: each image is a blank one, kept in the embedded norneVik.Rhino.SnappingGecko.Properties.Resources.resources.
namespace norneVik.Rhino.SnappingGecko.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// Null until ResourceManager is first read, then kept for every later lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Built once, reading the embedded resource set that bears this class's full name
                // from this class's own assembly.
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("norneVik.Rhino.SnappingGecko.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Null when the set has no SG_Icon entry; the cast throws if the entry is not a bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SG_Icon => (global::System.Drawing.Bitmap)ResourceManager.GetObject("SG_Icon");
    }
}
