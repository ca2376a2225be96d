using System;
using System.IO;
using System.Reflection;

namespace WildBoar
{
   // Applies a staged update despite the .NET loader's file lock: copy the running .gha to the backup,
   // rename every .gha in the libraries folder to .gha.old (renaming a loaded file is allowed),
   // move the staged .gha to the target path, then flag restart.
   // Orphan libraries are cleaned on the next startup (CleanupOnStartup).
   internal static partial class UpdateInstaller
   {
      private const string BackupFileName = "WildBoar.gha.bak";

      private static string TargetPath
      {
         get
         {
            // With no known version the target is WildBoar.gha; with version "1.2.0" it becomes
            // WildBoar-1.2.0.gha in the libraries folder.
            string file = string.IsNullOrEmpty(UpdateState.LatestVersion) ? "WildBoar.gha" : Concat("WildBoar-", UpdateState.LatestVersion, ".gha");
            return Path.Combine(UpdateClient.LibrariesDir, file);
         }
      }

      internal static Tuple<bool, string> Apply()
      {
         try
         {
            string staged = UpdateClient.StagingPath;
            string libDir = UpdateClient.LibrariesDir;
            if (!File.Exists(staged))
               return Tuple.Create<bool, string>(false, "No staged update found.");

            Directory.CreateDirectory(libDir);

            string backupPath = Path.Combine(libDir, BackupFileName);

            // Back up whichever .gha is actually running. Loading by path (LoadFrom) locks that file
            // itself, which after an earlier update can be WildBoar-<oldversion>.gha.
            string running = FindCurrentGha(libDir);
            if (running != null)
            {
               // The backup overwrites the previous one. A failed copy does not stop the update.
               try { File.Copy(running, backupPath, true); } catch { }
            }

            // Rename every .gha aside so the target path is free for the staged copy.
            var others = Directory.GetFiles(libDir, "*.gha");
            var renamed = new bool[others.Length];
            for (int i = 0; i < others.Length; i++)
            {
               string candidate = others[i];
               // A failed rename is ignored here. That file keeps its .gha name and is loaded
               // again on the next start.
               try { File.Move(candidate, Concat(candidate, ".old")); renamed[i] = true; } catch { }
            }

            // File.Move throws if the target still exists, so this relies on the renames above. If
            // one failed silently on the target path, the exception is reported through the catch
            // below and the staged file stays in place.
            try
            {
               File.Move(staged, TargetPath);
            }
            catch
            {
               // Put the renamed libraries back so the current install keeps loading.
               for (int i = 0; i < others.Length; i++)
               {
                  if (renamed[i]) { try { File.Move(Concat(others[i], ".old"), others[i]); } catch { } }
               }
               throw;
            }
            // Reached only after the move succeeded, so the restart flag never points at a missing
            // library.
            UpdateState.SetReadyToApply();
            return Tuple.Create<bool, string>(true, "Update installed — restart Rhino to load it.");
         }
         catch (Exception ex)
         {
            return Tuple.Create<bool, string>(false, Concat("Update failed: ", GetErrorMessage(ex)));
         }
      }

      // The .gha currently loaded from libDir (its recorded Location), matched case-insensitively.
      private static string FindCurrentGha(string libDir)
      {
         try
         {
            var files = Directory.GetFiles(libDir, "*.gha");
            for (int i = 0; i < files.Length; i++)
            {
               // Only an exact path match counts, apart from case. A differently formed Location
               // yields null and no backup is made.
               if (string.Equals(files[i], Assembly.GetExecutingAssembly().Location, StringComparison.OrdinalIgnoreCase))
                  return files[i];
            }
         }
         catch { }
         return null;
      }

      // Startup cleanup: delete orphan libraries and any leftover staged download.
      internal static void CleanupOnStartup()
      {
         try
         {
            // Load the state first so the flags set by Apply() are present for ResetIfCaughtUp().
            UpdateState.Load();

            string libDir = UpdateClient.LibrariesDir;
            // Nothing to clean up, but the state reset still runs.
            if (!Directory.Exists(libDir))
            {
               UpdateState.ResetIfCaughtUp();
               return;
            }
            // Deleted at startup, before these files are loaded again. A file still locked stays
            // until a later start.
            var orphans = Directory.GetFiles(libDir, "*.gha.old");
            for (int i = 0; i < orphans.Length; i++)
            {
               string f = orphans[i];
               try { File.Delete(f); } catch { }
            }
            string staged = UpdateClient.StagingPath;
            // A download left staged (e.g. after a failed Apply) is discarded rather than
            // installed.
            if (File.Exists(staged)) { try { File.Delete(staged); } catch { } }
            UpdateState.ResetIfCaughtUp();
         }
         catch { }
      }

      internal static bool IsBlank(string value)
      {
         return string.IsNullOrEmpty(value);
      }

      internal static string CombinePath(string first, string second)
      {
         return Path.Combine(first, second);
      }

      internal static bool FileExists(string path)
      {
         return File.Exists(path);
      }

      internal static DirectoryInfo CreateDirectory(string path)
      {
         return Directory.CreateDirectory(path);
      }

      internal static void CopyFile(string source, string destination, bool overwrite)
      {
         File.Copy(source, destination, overwrite);
      }

      internal static string[] ListFiles(string directory, string pattern)
      {
         return Directory.GetFiles(directory, pattern);
      }

      internal static void MoveFile(string source, string destination)
      {
         File.Move(source, destination);
      }

      internal static bool DirectoryExists(string path)
      {
         return Directory.Exists(path);
      }

      internal static void DeleteFile(string path)
      {
         File.Delete(path);
      }
   }
}
