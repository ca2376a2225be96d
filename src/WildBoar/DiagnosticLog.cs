/*
 * Builds the path of a log file under the user's roaming application-data folder and opens it. It
 * first hands the path straight to Process.Start, and if that throws, it launches a helper program
 * with either the file selected or its folder. LogPath and OpenInDefaultApp reach the file system
 * and process APIs through the small internal wrappers below.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace WildBoar {
    public static partial class DiagnosticLog {
        public static string LogPath {
            get {
                // Recomputed on every read as ApplicationData, then WildBoar, then a segment from
                // Module1's label table, then nfvlr.log; nothing here creates the folders.
                return CombinePaths(CombineThreePaths(GetSpecialFolderPath(Environment.SpecialFolder.ApplicationData), "WildBoar", Module1.GetLabelText<string>(696142763u ^ 3556210249u)), "nfvlr.log");
            }
        }
        
        public static void OpenInDefaultApp() {
            // Resolved outside both try blocks, so a failure building the path reaches the caller,
            // while every launch failure below is swallowed.
            string path = LogPath;
            try {
                if (!FileExists(path))
                {
                    Write("^");
                }
                StartProcess(path);
            } catch {
                try {
                    if (FileExists(path))
                    {
                        // Reached only when the direct launch threw; quoting the path after
                        // /select keeps paths with spaces as one argument.
                        StartProcessWithArguments(Module1.njp<string>(unchecked((1944843779u ^ 1405408476u ^ 916656241u) + 1918170250u)), "/select,\"" + path + "\"");
                    }
                    else
                    {
                        StartProcessWithArguments(Module1.GetIdentifierText<string>(unchecked(927174021u + 1490870188u) ^ 2430411930u), "\"" + GetParentDirectory(path) + "\"");
                    }
                } catch {
                }
            }
        }
        
        internal static string GetSpecialFolderPath(Environment.SpecialFolder a) {
            return Environment.GetFolderPath(a);
        }
        
        internal static string CombineThreePaths(string a, string b, string c) {
            return Path.Combine(a, b, c);
        }
        
        internal static string CombinePaths(string a, string b) {
            return Path.Combine(a, b);
        }
        
        internal static bool FileExists(string a) {
            return File.Exists(a);
        }
        
        internal static Process StartProcess(string a) {
            return Process.Start(a);
        }
        
        internal static Process StartProcessWithArguments(string a, string b) {
            return Process.Start(a, b);
        }
        
        internal static string GetParentDirectory(string a) {
            return Path.GetDirectoryName(a);
        }
    }
}
