// Stand-in for the RhinoUtil helper library's constants, which can't be had here: only what the
// plug-in reads. Not the library's code.
namespace RhinoUtil
{
    public static class Constants
    {
        /// <summary>
        /// Prefixes of numbered parameter nicknames. The plug-in reads only the ninth, which it
        /// puts before a renumbered nickname and strips again (a leading '3') when it renumbers.
        /// </summary>
        public static readonly string[] Input_Prefixes = { "", "", "", "", "", "", "", "", "3" };
    }
}
