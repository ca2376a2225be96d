/*
 * Formats values with invariant culture and reads exception messages, giving empty text for null.
 */
using System;
using System.Globalization;

namespace WildBoar
{
    internal static partial class UpdateClient
    {
        private static string InvariantStr(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        private static string SafeMessage(Exception ex) => ex?.Message ?? string.Empty;
    }
}
