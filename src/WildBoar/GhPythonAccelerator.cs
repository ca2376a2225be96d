/*
 * Switches a file in a subfolder beside the Grasshopper kernel assembly on or off by renaming it
 * to and from the same name with OffSuffix appended. ComponentsDir finds the folder, ActivePath
 * and OffPath build both names from it, IsIsolated reports whether the off name exists, and
 * SetIsolated does the rename. The small wrappers at the end forward to System.IO and reflection
 * calls.
 */
using System;
using System.IO;
using System.Reflection;

namespace WildBoar
{
	public static class GhPythonAccelerator
	{
		private const string FileName = "GhPython.gha";

		private const string OffSuffix = ".off";

		/// <summary>
		/// Returns true only when the off-named file exists; a missing folder or any exception
		/// gives false.
		/// </summary>
		public static bool IsIsolated()
		{
		    try
		    {
		        string offPath = OffPath();
		        if (offPath != null && FileExists(offPath))
		        {
		            return true;
		        }
		    }
		    catch
		    {
		    }
		    return false;
		}

		/// <summary>
		/// Returns true when the file ends up switched off. For example, asking to isolate when the
		/// off name already exists returns true without moving anything.
		/// </summary>
		public static bool SetIsolated(bool isolate)
		{
		    try
		    {
		        string text = ActivePath();
		        string text2 = OffPath();
		        if (text == null || text2 == null)
		        {
		            return false;
		        }
		        if (isolate)
		        {
		            if (FileExists(text2))
		            {
		                return true;
		            }
		            if (!FileExists(text))
		            {
		                return false;
		            }
		            MoveFile(text, text2);
		            return true;
		        }
		        if (!FileExists(text2))
		        {
		            return false;
		        }
		        // Both names exist while restoring, so the off copy is deleted and the active file
		        // is kept; errors from the delete are ignored.
		        if (FileExists(text))
		        {
		            try
		            {
		                DeleteFile(text2);
		            }
		            catch
		            {
		            }
		            return false;
		        }
		        MoveFile(text2, text);
		        return false;
		    }
		    catch (Exception ex)
		    {
		        // On any failure it logs the message and reports the actual state on disk rather
		        // than the requested one.
		        DiagnosticLog.Write(Module1.njz<string>(3434846823u) + ex.Message);
		        return IsIsolated();
		    }
		}

		private static string ActivePath()
		{
			string text = ComponentsDir();
			if (text != null)
			{
				return CombinePath(text, Module1.ResolveLaunchText<string>(unchecked((566577475u ^ 1056783933u) - 358352267u)));
			}
			return null;
		}

		/// <summary>The switched-off file is the active one with OffSuffix added.</summary>
		private static string OffPath()
		{
			string text = ActivePath();
			if (text != null)
			{
				return text + OffSuffix;
			}
			return null;
		}

		private static string ComponentsDir()
		{
		    try
		    {
		        // The folder is found relative to the location the assembly holding
		        // GH_ComponentServer was loaded from. The method returns null if that location is
		        // empty or the subfolder does not exist.
		        string location = GetDirectoryName(GetAssemblyLocation(GetAssembly(GetTypeFromHandle(typeof(Grasshopper.Kernel.GH_ComponentServer).TypeHandle))));
		        if (IsEmpty(location))
		        {
		            return null;
		        }
		        string text = CombinePath(location, Module1.nki<string>(unchecked(3330353845u + 1774312265u + 3994428575u) ^ 1815274817u));
		        if (DirectoryExists(text))
		        {
		            return text;
		        }
		    }
		    catch
		    {
		    }
		    return null;
		}
		internal static bool FileExists(string a) 
		{ 
			return System.IO.File.Exists(a); 
		}
		internal static void MoveFile(string a, string b) 
		{ 
			System.IO.File.Move(a, b); 
		}
		internal static void DeleteFile(string a) 
		{ 
			System.IO.File.Delete(a); 
		}
		internal static string CombinePath(string a, string b) 
		{ 
			return System.IO.Path.Combine(a, b); 
		}
		internal static System.Type GetTypeFromHandle(System.RuntimeTypeHandle a) 
		{ 
			return System.Type.GetTypeFromHandle(a); 
		}
		internal static System.Reflection.Assembly GetAssembly(System.Type a) 
		{ 
			return a.Assembly; 
		}
		internal static string GetAssemblyLocation(System.Reflection.Assembly a) 
		{ 
			return a.Location; 
		}
		internal static string GetDirectoryName(string a) 
		{ 
			return System.IO.Path.GetDirectoryName(a); 
		}
		internal static bool IsEmpty(string a) 
		{ 
			return string.IsNullOrEmpty(a); 
		}
		internal static bool DirectoryExists(string a) 
		{ 
			return System.IO.Directory.Exists(a); 
		}
	}
}
