/*
 * Blanks and reads stored input values: ClearPath sets inputs 1 to 4 to empty strings via
 * SetParamDisplay, then RefreshDisplay expires the component and asks its document for a new
 * solution.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using System;
using System.Linq;
using System.Windows.Forms;
using Attribute = System.Attribute;

namespace WildBoar
{
    public partial class 读取Excel文件 : WB_Component
    {
        private void ClearPath()
        {
            SetParamDisplay(1, "");
            SetParamDisplay(2, "");
            SetParamDisplay(3, "");
            SetParamDisplay(4, "");
            RefreshDisplay();
        }
        private void RefreshDisplay()
        {
            Locked = true;
            Locked = false;
            ExpireSolution(false);
            GH_Document ghDocument = OnPingDocument();
            // Outside a document, only the component's own expiry happens.
            if (ghDocument == null)
                return;
            ghDocument.NewSolution(false);
        }
        private void SetParamDisplay(int index, string value)
        {
            // dynamic binds PersistentData, Clear and Append at run time rather than at compile
            // time.
            dynamic param = Params.Input[index];
            dynamic data = param.PersistentData;
            // Clearing first leaves exactly one string, on path {0}.
            data.Clear();
            data.Append(new GH_String(value), new GH_Path(0));
        }
        private string ReadParamItem(int index)
        {
            dynamic param = Params.Input[index];
            object obj = GetParamValue(param);
            // A null value gives null, not an empty string.
            return ((obj == null) ? null : obj.ToString());
        }
    }
}
