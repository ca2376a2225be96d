/*
 * Holds the component's file actions. Button handlers route to preview, file picking, folder
 * picking and clearing the path. The preview refreshes pending state, then gives a dialog a
 * function that rebuilds the would-be file text for any file name in the pending folder. Helpers
 * create folders and put new lines ahead of a file's old text, and static holder classes keep
 * dynamic call sites for reuse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Microsoft.CSharp.RuntimeBinder;

namespace WildBoar
{
    public partial class TextWriter : WB_Component
    {
        private static void EnsureDirectory(string dir)
        {
            if (string.IsNullOrEmpty(dir)) return;
            // CreateDirectory also builds any missing parent folders, so a\b\c is made in full
            // even when only a exists.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
        }
        private void OnPreviewClicked(object s, EventArgs e) { DoPreview(); }
        private void OnPickFileClicked(object s, EventArgs e) { PickFile(); }
        private void OnPickFolderClicked(object s, EventArgs e) { PickFolder(); }
        private void OnClearClicked(object s, EventArgs e) { ClearPathSelection(); }

        /// <summary>
        /// Shows the file as the write in the current mode would leave it; nothing is written.
        /// </summary>
        private void DoPreview()
        {
            // Called before _pendingFullPath and _pendingMode are read, so whatever it updates is
            // in place for the lines below.
            RefreshPendingState();
            string folder = GetParentFolder(_pendingFullPath) ?? "";
            string file = Path.GetFileName(_pendingFullPath ?? "");
            string content = BuildPreviewText();
            // The lambda reads _pendingMode when it is invoked, not when it is built. It goes to
            // the dialog along with its first result for file.
            Func<string, string> preview = f => BuildWritePreview(f, folder, content, _pendingMode);
            using (var wb = new 文本预览窗口(preview(file), null, file, folder, preview))
                wb.ShowDialog();
        }

        /// <summary>
        /// The new lines go first, then the file's earlier text, all in one encoding.
        /// </summary>
        private static void WritePrepend(string path, List<string> lines, Encoding enc)
        {
            // The old text is read in full before the writer opens, because opening with append
            // set to false truncates the file. A missing file counts as empty.
            string existing = File.Exists(path) ? File.ReadAllText(path, enc) : "";
            using (StreamWriter writer = new StreamWriter(path, false, enc))
            {
                foreach (string line in lines)
                    writer.WriteLine(line);
                // Each new line ends with the writer's newline and the old text follows unchanged,
                // so lines a and b written over old text c give a, b and c on three lines.
                writer.Write(existing);
            }
        }

        private static string GetParentFolder(string path)
        {
            // For example, C:\data\out.txt gives C:\data, and a root path such as C:\ gives null
            // from GetDirectoryName.
            return string.IsNullOrEmpty(path) ? null : Path.GetDirectoryName(path);
        }

        private static bool IsNullOrWhiteSpace(string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// The same line break the previews join with.
        /// </summary>
        private static string GetNewLine()
        {
            // This is a fixed CRLF on every platform, unlike Environment.NewLine.
            return "\r\n";
        }

        /// <summary>
        /// Call sites of PickFile (A), PickFolder (B) and ReadParamItem (C), made at first use.
        /// </summary>
        private static class DynamicCallSitesA
        {
            public static CallSite<Action<CallSite, object>> SetObjectSite, SetObjectSiteAlt;
            public static CallSite<Func<CallSite, object, object>> GetObjectSite, GetObjectSiteAlt;
        }

        private static class DynamicCallSitesB
        {
            public static CallSite<Action<CallSite, object>> SetObjectSiteB;
            public static CallSite<Func<CallSite, object, object>> GetObjectSiteB;
        }

        private static class DynamicCallSitesC
        {
            public static CallSite<Func<CallSite, TextWriter, object, object>> GetTextSiteWithWriter;
            public static CallSite<Func<CallSite, object, string>> GetStringSite;
            public static CallSite<Func<CallSite, object, object>> GetObjectSiteC;
        }
    }
}
