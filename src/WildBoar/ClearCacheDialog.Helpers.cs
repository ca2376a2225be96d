/*
 * Joins two strings; a null operand counts as empty.
 */
namespace WildBoar
{
    public sealed partial class ClearCacheDialog
    {
        private static string ConcatStrings(string first, string second) => first + second;
    }
}
