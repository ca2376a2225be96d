/*
 * Keeps a per-user on/off switch as a marker file named .disabled under the roaming application
 * data folder, where the file's presence means disabled. IsDisabled checks the file once and
 * caches the answer in _cached, while Disable and Enable write or delete the file and then update
 * that cache. Both swallow any exception before the cache is touched, so a failed write or delete
 * leaves IsDisabled as it was.
 */
using System;
using System.IO;

namespace WildBoar
{
    public static class WildBoarDisableFlag
    {
        /// <summary>
        /// Null until the first read or change; after that the file is not checked again, so
        /// changes made to it outside this class go unseen.
        /// </summary>
        private static bool? _cached;

        public static bool IsDisabled
        {
            get
            {
                if (!_cached.HasValue)
                {
                    _cached = FlagFileExists(FlagPath);
                }
                return _cached.Value;
            }
        }

        public static void Disable()
        {
            try
            {
                // GetDirectoryName yields the WildBoarPlugins folder; Directory.CreateDirectory
                // also creates the WildBoar parent if it is missing.
                string dir = GetFlagDirectory(FlagPath);
                if (!DirectoryExists(dir))
                {
                    CreateDirectory(dir);
                }
                // Stores the local time in round-trip format; this class only ever checks that the
                // file exists.
                File.WriteAllText(FlagPath, DateTime.Now.ToString("o"));
                _cached = true;
            }
            catch
            {
            }
        }

        public static void Enable()
        {
            try
            {
                if (FlagFileExists(FlagPath))
                {
                    DeleteFile(FlagPath);
                }
                // The cache becomes false even when there was no file to delete.
                _cached = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resolves to ApplicationData\WildBoar\WildBoarPlugins\.disabled; if GetFolderPath returns
        /// an empty string, Path.Combine yields the relative path
        /// WildBoar\WildBoarPlugins\.disabled instead.
        /// </summary>
        private static readonly string FlagPath = CombinePaths(
            GetSpecialFolderPath(Environment.SpecialFolder.ApplicationData),
            "WildBoar", "WildBoarPlugins", ".disabled");

        internal static bool FlagFileExists(string path)
        {
            return File.Exists(path);
        }

        internal static string GetFlagDirectory(string path)
        {
            return Path.GetDirectoryName(path);
        }

        internal static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        internal static DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        internal static void DeleteFile(string path)
        {
            File.Delete(path);
        }

        internal static string GetSpecialFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }

        internal static string CombinePaths(string first, string second, string third, string fourth)
        {
            return Path.Combine(first, second, third, fourth);
        }
    }
}
