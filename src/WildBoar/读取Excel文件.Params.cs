/*
 * Declares the input and output ports of the Excel-reading component and adds a helper that pulls
 * the first item out of a parameter's data. The inputs are a run switch that defaults to false and
 * four text inputs that default to empty strings. The outputs are two single text items and one
 * generic data tree. The helper reads its members late-bound, so it works on any object that
 * exposes matching members, and every failure comes back as null.
 */
using Grasshopper.Kernel;
using OfficeOpenXml;
using Rhino.Geometry;

namespace WildBoar
{
    /// <summary>
    /// 读取Excel文件组件类
    /// </summary>
    public partial class 读取Excel文件 : WB_Component
    {

        /// <summary>
        /// 注册输入参数
        /// </summary>
        /// <param name="p">输入参数管理器</param>
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            // The ports as the solve and the preview read them: run, folder, file, sheet, range.
            p.AddBooleanParameter("Run", "R", "为真时读取", GH_ParamAccess.item, false);
            p.AddTextParameter("Folder", "F", "文件所在目录", GH_ParamAccess.item, "");
            p.AddTextParameter("FileName", "N", "文件名", GH_ParamAccess.item, "");
            p.AddTextParameter("Sheet", "S", "工作表名，留空时为第一张", GH_ParamAccess.item, "");
            p.AddTextParameter("Range", "Rg", "读取范围，如 A1:C5, A10:B15；留空时为整表", GH_ParamAccess.item, "");

            // Indices 1 to 4 are the four text ports, so only Run stays required.
            p[1].Optional = true;
            p[2].Optional = true;
            p[3].Optional = true;
            p[4].Optional = true;
        }

        /// <summary>
        /// 注册输出参数
        /// </summary>
        /// <param name="p">输出参数管理器</param>
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Message", "M", "运行情况", GH_ParamAccess.item);
            p.AddTextParameter("Path", "P", "读取的文件路径", GH_ParamAccess.item);
            // Data uses tree access, while Message and Path each carry a single item.
            p.AddGenericParameter("Data", "D", "", GH_ParamAccess.tree); // 添加数据
        }

        private static Grasshopper.Kernel.Types.IGH_Goo TryGetFirstGoo(object param)
        {
            try
            {
                // Late-bound access means a missing member throws at run time, and the catch below
                // turns that into null.
                dynamic val = ((dynamic)param).Value;

                // 如果Value不为空，返回其第一个goo
                if (val != null && !val.IsEmpty)
                {
                    return (Grasshopper.Kernel.Types.IGH_Goo)val.get_FirstItem(true);
                }

                // 否则从参数自身的数据中获取第一个goo
                if ((int)((dynamic)param).DataCount > 0)
                {
                    // PersistentData is read only when DataCount is above zero. A count of zero
                    // skips it and returns null.
                    dynamic data = ((dynamic)param).PersistentData;
                    if (data != null && !data.IsEmpty)
                    {
                        return (Grasshopper.Kernel.Types.IGH_Goo)data.get_FirstItem(true);
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
