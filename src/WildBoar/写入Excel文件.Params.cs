/*
 * Declares the eight input and two output ports of a Grasshopper component that writes data to an
 * Excel sheet, with defaults that let most inputs stay unconnected. Two helpers let the rest of
 * the class replace an input's stored default text and then ask the document to solve again so the
 * change shows.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace WildBoar
{
    public partial class 写入Excel文件 : WB_Component
    {
        private void SetParamDisplay(int index, string value)
        {
            // Goes through dynamic because PersistentData belongs to the typed parameter class,
            // not the shared input base; clearing first leaves exactly one value at path {0}.
            object param = Params.Input[index];
            dynamic data = ((dynamic)param).PersistentData;
            data.Clear();
            data.Append(new GH_String(value), new GH_Path(0));
        }
        private void RefreshPortDisplay(params int[] indices)
        {
            // Setting Locked on and then off leaves the component unlocked, whatever state it
            // started in.
            Locked = true;
            Locked = false;
            var doc = OnPingDocument();
            // Passing false re-solves only expired objects; the null check skips components not
            // placed on a document.
            doc?.NewSolution(false);
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The ports as the solve, RefreshPendingState, PickFolder and TryReadDataTree read them.
            pManager.AddBooleanParameter("Run", "R", "为真时写入", GH_ParamAccess.item, false);
            pManager.AddTextParameter("Folder", "F", "保存目录，留空时为桌面", GH_ParamAccess.item, "");
            pManager.AddTextParameter("FileName", "N", "文件名", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Sheet", "S", "写入页名", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Headers", "H", "标题行", GH_ParamAccess.list);
            pManager.AddTextParameter("StartCell", "SC", "起始单元格，如 B3", GH_ParamAccess.item, "");
            // The tree overload takes no default value, so one empty string is stored at path {0}
            // by hand.
            var num = pManager.AddTextParameter("Data", "D", "要写入的数据，第一行为标题", GH_ParamAccess.tree);
            dynamic dataParam = pManager[num];
            dataParam.PersistentData.Clear();
            dataParam.PersistentData.Append(new GH_String(""), new GH_Path(0));
            pManager.AddBooleanParameter("Clear", "C", "写入前清空工作表", GH_ParamAccess.item, false);
            // Everything but the run switch and the data may be left unconnected.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[7].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Msg", "M", "返回的字符串列表", GH_ParamAccess.item);
            pManager.AddTextParameter("Path", "P", "写入的文件路径", GH_ParamAccess.item);
        }
    }
}
