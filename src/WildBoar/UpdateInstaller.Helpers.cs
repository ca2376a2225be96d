/*
 * Joins strings, treating null parts as empty, and reads exception messages.
 */
using System;

namespace WildBoar
{
    internal static partial class UpdateInstaller
    {
        private static string Concat(params string[] parts) => string.Concat(parts);

        private static string GetErrorMessage(Exception ex) => ex.Message;
    }
}
