using System;
using System.IO;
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
            // Null or empty means no folder part, e.g. a bare file name, so there is nothing to
            // create and the file goes beside the working directory.
            if (string.IsNullOrEmpty(dir)) return;
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
        }
        /// <summary>
        /// Menu handlers only forward to the action methods.
        /// </summary>
        private void OnPreviewClicked(object s, EventArgs e) { DoPreview(); }
        private void OnPickFileClicked(object s, EventArgs e) { PickFile(); }
        private void OnPickFolderClicked(object s, EventArgs e) { PickFolder(); }
        private void OnClearClicked(object s, EventArgs e) { ClearPathSelection(); }

    }
}
