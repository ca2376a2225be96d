using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace WildBoar
{
    public partial class 写入Excel文件 : WB_Component
    {
        /// <summary>
        /// Replaces the input's stored default with a single string on branch {0}, so the port
        /// shows that value when nothing is wired in.
        /// </summary>
        private void SetParamDisplay(int index, string value)
        {
            object param = Params.Input[index];
            // Reached through dynamic because the parameter is held as an object; the call fails
            // at run time if the parameter has no PersistentData.
            dynamic data = ((dynamic)param).PersistentData;
            data.Clear();
            data.Append(new GH_String(value), new GH_Path(0));
        }
        private void RefreshPortDisplay(params int[] indices)
        {
            // Toggling Locked on and off leaves the state unchanged but forces a redraw before the
            // new solution is scheduled.
            Locked = true;
            Locked = false;
            var doc = OnPingDocument();
            doc?.NewSolution(false);
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("CleanFile", "CF", "是否清空当前xlsx文件, 第一次写文件的时候建议开启", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("CleanSpreadsheet", "CS", "是否清空当前xlsx文件文件中，同名的SPREADSHEET", GH_ParamAccess.item, false);
            pManager.AddTextParameter("Path", "P", "文件路径", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Row", "RW", "文件起始写入行，如果从空白表开始即为3(最好不要小于等于标题所在的行)", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Column", "CM", "文件起始写入列，如果从空白表开始即为2", GH_ParamAccess.item, "");
            pManager.AddTextParameter("BoldHead", "BH", "标题是否加粗", GH_ParamAccess.item, "True");
            pManager.AddTextParameter("DataName", "DN", "写入页名", GH_ParamAccess.list);
            var num = pManager.AddTextParameter("Data", "D", "要写入的数据，第一行为标题", GH_ParamAccess.tree);
            dynamic dataParam = pManager[num];
            // Seeds the data tree with one empty string on branch {0} instead of leaving it empty.
            dataParam.PersistentData.Clear();
            dataParam.PersistentData.Append(new GH_String(""), new GH_Path(0));
            // Only inputs 1 to 5 are optional, so CleanFile, DataName and Data must be supplied.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Msg", "M", "返回的字符串列表", GH_ParamAccess.item);
            pManager.AddTextParameter("Val", "V", "是否填写成功", GH_ParamAccess.item);
        }
    }
}
