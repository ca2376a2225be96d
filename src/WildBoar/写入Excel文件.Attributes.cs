using System;
using System.IO;
using System.Linq;
using System.Data;
using OfficeOpenXml;
using Grasshopper.Kernel;
using System.Windows.Forms;
using System.Collections.Generic;

namespace WildBoar
{
    public partial class 写入Excel文件 : WB_Component
    {
        private DataTable _datatable;
        private bool _asRows;
        private string _pendingFullPath;
        private string _pendingStartCell;
        private bool _pendingClear;
        private List<string> _pendingHeaders;
        /// <summary>
        /// Set only on a write request; a plain solve refreshes the pending fields without writing.
        /// </summary>
        private bool _writeTriggered;
        private bool _userProvidedHeaders;
        private string _pendingTitle;
        private bool _startCellSetFromPreview;

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButtonAttr(this, Module1.njo<string>(3860402199u ^ 2947922679u), new Action(DoPreview),
                Module1.njy<string>(unchecked((1681425444u ^ 3402174917u) + 2675678705u) ^ 4059905365u), new Action(DoWrite));
        }

        /// <summary>
        /// The preview reuses the data grid menu handler, passing no sender.
        /// </summary>
        private void DoPreview() => Menu_Datagrid(null, EventArgs.Empty);

        // Read raw Grasshopper inputs (File Path, File Name, toggles, title, etc.)
        // into temporary pending fields.
        private void RefreshPendingState()
        {
            // File inputs: read directly from the component's input params so that
            // changes propagate on every Grasshopper solve.
            string fileName = ReadParamItem(2) ?? "";
            string dir = ReadParamItem(1) ?? "";

            // Validate and sanitize file name.
            var sf = ValidateAndSanitizeFileName(fileName, DateTime.Now.ToString(Module1.njp<string>(unchecked(1331506266u + 2455455900u - 1843319830u))));
            var sanitizedFileName = sf.Item1;

            // If filename is currently empty/whitespace, mark pending full path unavailable.
            if (string.IsNullOrWhiteSpace(sanitizedFileName))
            {
                // A null path marks the write target as unavailable until a usable file name
                // arrives.
                _pendingFullPath = null;
            }
            else
            {
                _pendingFullPath = ResolveFullPath(dir, sanitizedFileName, false);
            }

            // Clear flag
            _pendingClear = Params.Input[7].SourceCount > 0 && ReadParamBool(7);

            // Headers
            _pendingHeaders = new List<string>();
            ReadParamList(4, _pendingHeaders);
            if (Params.Input[4].SourceCount > 0)
            {
                // With a wire connected, any item counts as user-provided, even blank text;
                // without a wire, at least one non-blank entry is required.
                _userProvidedHeaders = _pendingHeaders.Count > 0;
            }
            else
            {
                _userProvidedHeaders = _pendingHeaders.Exists(h => !string.IsNullOrWhiteSpace(h));
            }

            // Start cell: read directly from input param 5.
            _pendingStartCell = ReadParamItem(5) ?? "";
            // Table title: read directly from input param 3.
            _pendingTitle = ReadParamItem(3) ?? "";
            if (string.IsNullOrWhiteSpace(_pendingTitle))
            {
                _pendingTitle = Module1.njy<string>(unchecked(2334487340u - 4200279486u));
            }

            // The table is rebuilt on every refresh so the preview and the write use the headers
            // and title just read.
            RebuildDataTable();
        }

        private string ReadParamItem(int index)
        {
            var p = Params.Input[index];
            // Only the first item of the volatile data is used; an empty input yields null, which
            // callers turn into an empty string.
            object data = p.VolatileData.AllData(false).FirstOrDefault();
            return data?.ToString();
        }

        private bool ReadParamBool(int index)
        {
            var p = Params.Input[index];
            object data = p.VolatileData.AllData(false).FirstOrDefault();
            // Accept GH_Boolean, otherwise parse the value's text.
            if (data is Grasshopper.Kernel.Types.GH_Boolean gb) return gb.Value;
            // A missing or unparsable value leaves result false, so the clear option defaults to
            // off.
            bool.TryParse(data?.ToString(), out bool result);
            return result;
        }
    }
}
