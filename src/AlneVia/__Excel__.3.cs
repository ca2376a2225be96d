using Grasshopper.Kernel;
using OfficeOpenXml;
using Rhino.Geometry;

namespace AlneVia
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
            // Input order fixes the indices used below: 0 CutOff, 1 path, 2 data type, 3 start
            // row, 4 column index; reordering these breaks the p[n] lines.
            p.AddBooleanParameter("CutOff", "CO", "是否截断", GH_ParamAccess.item, false);
            p.AddTextParameter("ExcelFilePath", "EP", "文件路径", GH_ParamAccess.item, ""); // 添加文件路径参数

            // 添加数据类型参数
            p.AddTextParameter("DataType", "DT", "数据类型 string数字,int整数,double浮点数", GH_ParamAccess.item, "");
            p.AddTextParameter("StartRow", "SR", "起始行", GH_ParamAccess.item, "");
            p.AddTextParameter("ColumnIndex", "CI", "列索引", GH_ParamAccess.item, "");

            // 将除第一个外的参数设置为可选的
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
            p.AddTextParameter("个数", "个数", "", GH_ParamAccess.item); // 添加个数
            p.AddTextParameter("Debug", "Db", "运行时情况", GH_ParamAccess.item); // 添加运行时长
            p.AddGenericParameter("Data", "D", "", GH_ParamAccess.tree); // 添加数据
        }

        private static Grasshopper.Kernel.Types.IGH_Goo TryGetFirstGoo(object param)
        {
            try
            {
                // Late binding lets any parameter object be passed; a missing member throws at
                // runtime and is turned into null by the catch.
                dynamic val = ((dynamic)param).Value;

                // 如果Value不为空，返回其第一个goo
                if (val != null && !val.IsEmpty)
                {
                    // Volatile data wins over persistent data, so a wired input overrides the
                    // value stored on the component.
                    return (Grasshopper.Kernel.Types.IGH_Goo)val.get_FirstItem(true);
                }

                // 否则从参数自身的数据中获取第一个goo
                if ((int)((dynamic)param).DataCount > 0)
                {
                    // PersistentData is read only after DataCount is positive, so an empty
                    // parameter yields null without touching it.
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
                // Any failure, including a null param, returns null instead of throwing, so
                // callers must handle null.
                return null;
            }
        }
    }
}
