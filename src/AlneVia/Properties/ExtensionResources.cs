namespace grasshopperextension.Properties
{
    /// <summary>The tooltip of the wire-thickening factor box, in three pieces around its range.</summary>
    internal static class Resources
    {
        internal static string WireThickenTip1 => "Thickens every wire by this factor (x";

        internal static string WireThickenTip2 => " to x";

        internal static string WireThickenTip3 => ").";
    }
}
