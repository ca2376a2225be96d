using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Timers;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using WildBoarComponentMetadata;
using System.Security.Cryptography;
namespace WildBoar
{
    public partial class 写入Excel文件: WB_Component
    {
        private void DoWrite()
        {
            // The flag is set before ExpireSolution so the re-solve triggered here can tell it was
            // asked to write, not just recompute.
            _writeTriggered = true;
            ExpireSolution(true);
        }

        // Try to read the data tree from Param index 6.
        // Expected to be a GH_Structure<GH_String>. Returns null if not found / invalid.
        private GH_Structure<GH_String> TryReadDataTree()
        {
            try
            {
                // Any failure reading input 6, or a value that is not a string tree, yields null;
                // callers must treat null as no data.
                object v = Params.Input[6].VolatileData;
                var gStr6 = v as GH_Structure<GH_String>;
                if (gStr6 != null)
                    return gStr6;
            }
            catch { }
            return null;
        }

        // Rebuild _datatable from pending headers + data tree
        private void RebuildDataTable()
        {
            // Read data
            var data = TryReadDataTree();

            // Calculate column count
            int colCount = data == null ? 0 : CalcDataColumnCount(data, _asRows);

            // Work with pending headers list
            var headers = new List<string>(_pendingHeaders ?? new List<string>());

            // Without data, start from empty default headers
            if (data == null || data.DataCount == 0)
            {
                // With no data the pending headers are discarded and replaced by colCount blanks,
                // so stale headers never reach an empty table.
                headers = new List<string>();
                for (int i = 0; i < colCount; i++)
                    headers.Add("");
            }

            // Ensure headers list length matches colCount ONLY for default headers
            // When user provides headers, preserve them intact
            if (!_userProvidedHeaders)
            {
                while (headers.Count < colCount)
                    headers.Add("");
                // Trim only default headers; headers the user supplied are kept even when they
                // outnumber the data columns.
                if (headers.Count > colCount)
                    headers = headers.GetRange(0, colCount);
            }

            string title = _pendingTitle ?? string.Empty;

            // Build table using helper
            var util = new GrasshopperDatasetUtils();
            // The helper takes title, headers, data and layout by ref and may change them, which
            // is why headers is stored back afterwards.
            _datatable = util.GhTreeToTable(ref title, ref headers, ref data, ref _asRows);

            // Store headers back
            _pendingHeaders = headers;
        }

        public override Guid ComponentGuid => new Guid(ComponentMetadata.ExcelExport);

        protected override System.Drawing.Bitmap Icon => WildBoar.Properties.Resources.ExcelWrite;

        public override bool Write(GH_IWriter writer)
        {
            // Only the row/column layout is persisted with the document; title, headers and paths
            // are not written here.
            writer.SetBoolean("AsRows", _asRows);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // TryGetBoolean leaves _asRows unchanged when the key is absent, so older documents
            // keep the current default.
            reader.TryGetBoolean("AsRows", ref _asRows);
            return base.Read(reader);
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "预览表格", OnPreviewRequested);

            Menu_AppendItem(menu, "选择保存路径", PickFile);

            Menu_AppendSeparator(menu);

            // SetAsRows / SetAsColumns 互斥
            Menu_AppendItem(menu, "数据按行写入", SetAsRows, true, _asRows);
            // The two layout items are checked from the same flag, so exactly one of them is ever
            // shown checked.
            Menu_AppendItem(menu, "数据按列写入", SetAsColumns, true, !_asRows);
            Menu_AppendItem(menu, "清空已选择的文件", ClearPathSelection);

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "(仅Office版本可用)将文件导出到指定文件夹", PickFolder);
        }
    }
}
