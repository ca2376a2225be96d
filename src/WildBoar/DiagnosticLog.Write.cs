using System;
using System.IO;

namespace WildBoar
{
    public static partial class DiagnosticLog
    {
        /// <summary>Appends one time-stamped line to the log file, creating its folder; a failed write is dropped.</summary>
        public static void Write(string message)
        {
            try
            {
                string path = LogPath;
                Directory.CreateDirectory(GetParentDirectory(path));
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
