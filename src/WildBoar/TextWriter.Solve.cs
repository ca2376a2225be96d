/*
 * Flattens a text data tree into lines and writes them to a file resolved from the folder and
 * file-name inputs, in one of three ways chosen by the mode string: appending, calling
 * WritePrepend, or overwriting. The path and mode are kept in fields shared with the rest of the
 * class, and a write happens only when the enable input is true or the `_writeTriggered` flag is
 * set. Results and errors go to output 0 as status text, and output 1 receives the written path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace WildBoar
{
    public partial class TextWriter : WB_Component
    {
        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            bool enable = false; DA.GetData(0, ref enable);
            string folder = null; DA.GetData(1, ref folder);
            string file = null;  DA.GetData(2, ref file);

            GH_Structure<GH_String> treeText = new GH_Structure<GH_String>(); DA.GetDataTree(3, out treeText);
            string mode = null; DA.GetData(4, ref mode);
            // The mode falls back first to ReadParamItem(4), then to a value from Module1, so an
            // empty input still selects a mode.
            if (IsNullOrWhiteSpace(mode)) mode = ReadParamItem(4) ?? "";
            if (IsNullOrWhiteSpace(mode)) mode = Module1.ResolveStateKey<string>(1211999482u ^ 4121438525u);

            List<string> lines = new List<string>();
            // Branches are read in order and flattened into one list, so the tree's structure is
            // lost. A null item becomes an empty line rather than being skipped.
            for (int i = 0; i < treeText.Branches.Count; i++)
            {
                var rows = treeText.get_DataList(i);
                for (int j = 0; j < rows.Count; j++)
                    lines.Add(rows[j] == null ? "" : rows[j].Value ?? "");
            }

            // The preview is built before validation, so it updates even when writing is skipped
            // or the name is rejected.
            _lastPreview = 表格预览窗口.JoinStrings(GetNewLine(), lines);

            DateTime now = DateTime.Now;
            // The current time, formatted by a Module1 string, is passed alongside the file name.
            // A non-null error ends the solve with only that message set.
            var (sanitizedFile, error) = 写入Excel文件.ValidateAndSanitizeFileName(file, now.ToString(Module1.nit<string>(2921139676u ^ 3505092124u)));
            if (error != null)
            {
                DA.SetData(0, error);
                return;
            }

            var resolved = 写入Excel文件.ResolveFullPath(folder, sanitizedFile, true);
            // An unresolvable path ends the solve silently, with no outputs set.
            if (string.IsNullOrEmpty(resolved))
            {
                return;
            }

            // The path and mode are stored before the enable check, so they are kept even when
            // nothing is written.
            _pendingFullPath = resolved;
            _pendingMode = mode;

            // Write when enabled or when a write was requested from the menu.
            bool write = enable || _writeTriggered;
            // The flag is cleared at once, so one menu request causes at most one write.
            _writeTriggered = false;
            if (!write)
            {
                DA.SetData(0, Module1.nij<string>(unchecked((3002677313u ^ 288298816u) - 3571759295u)));
                return;
            }

            try
            {
                Encoding encoding = DetectWriteEncoding(resolved);
                if (mode == Module1.nie<string>(unchecked(1129266009u - 1720785993u) ^ 2399581817u ^ 2399581817u))
                {
                    EnsureDirectory(Path.GetDirectoryName(resolved));
                    using (StreamWriter writer = new StreamWriter(resolved, true, encoding))
                    {
                        // The length reflects content from before this write. A separator line is
                        // added only when the file already had data, so an empty file gets none.
                        if (File.Exists(resolved) && new FileInfo(resolved).Length > 0L)
                            writer.Write(Environment.NewLine);
                        foreach (string line in lines)
                            writer.WriteLine(line);
                    }
                }
                else if (mode == Module1.njs<string>(unchecked(3955394727u + 583845672u)))
                {
                    EnsureDirectory(Path.GetDirectoryName(resolved));
                    WritePrepend(resolved, lines, encoding);
                }
                else
                {
                    EnsureDirectory(Path.GetDirectoryName(resolved));
                    using (StreamWriter writer = new StreamWriter(resolved, false, encoding))
                    {
                        foreach (string line in lines)
                            writer.WriteLine(line);
                    }
                }

                DA.SetData(0, Module1.GetFormatPrefix<string>(unchecked(3101685780u - 1479290010u)));
                DA.SetData(1, resolved);
            }
            catch (UnauthorizedAccessException)
            {
                DA.SetData(0, Module1.njd<string>(unchecked(3942469651u - 1225995714u + 2300200772u - 2366445411u)));
            }
            catch (IOException)
            {
                DA.SetData(0, Module1.GetDigitsSettingName<string>(unchecked(1290703307u + 3365478351u)));
            }
            catch (EncoderFallbackException)
            {
                DA.SetData(0, Module1.nkd<string>(unchecked(4093313051u - 3113108903u - 2886956117u) ^ 2833377546u));
            }
            catch (Exception ex)
            {
                DA.SetData(0, Module1.GetErrorText<string>(unchecked(3817983790u - 3677299315u) ^ 1384887007u ^ 3940488269u ^ 3940488269u) + ex.Message);
            }
        }
    }
}
