/*
 * Private one-line helpers for the Excel-reading component over the host's API: reading an input's
 * first value, setting an output string, cutting a path down to its file name, reading and writing
 * named booleans and the base state, and adding menu items. Each helper only forwards its
 * arguments and adds no checks of its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;

namespace WildBoar
{
    public partial class 读取Excel文件
    {
        public 读取Excel文件()
            : base("读取Excel文件", "ReadExcel", "读取工作簿的整表或所列范围为数据树", "WildBoar", "Excel") { }

        /// <summary>The input's first value: what it collected, else what it holds itself.</summary>
        private static object GetParamValue(IGH_Param param)
        {
            // The tree is flattened, so this is the first item of the first branch that has one.
            // It is null when nothing reached the input.
            object value = param.VolatileData.AllData(true).FirstOrDefault();
            // The fallback applies only to string inputs. A text typed into the parameter itself
            // is used when no wire supplies a value. Other parameter types stay null when empty.
            if (value == null && param is GH_PersistentParam<Grasshopper.Kernel.Types.GH_String> text)
                value = text.PersistentData.AllData(true).FirstOrDefault();
            return value;
        }

        private static void SetParamData(IGH_DataAccess DA, int index, string text) => DA.SetData(index, text);

        private static string GetFileNameOnly(string path) => Path.GetFileName(path);

        private static void WriteBoolean(GH_IWriter writer, string name, bool value) => writer.SetBoolean(name, value);

        private static bool TryReadBoolean(GH_IReader reader, string name, ref bool value) => reader.TryGetBoolean(name, ref value);

        private bool WriteComponentState(GH_IWriter writer) => base.Write(writer);

        private bool ReadComponentState(GH_IReader reader) => base.Read(reader);

        private static void AppendMenuItem(ToolStripDropDown menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click);

        private static void AppendMenuSeparator(ToolStripDropDown menu) => Menu_AppendSeparator(menu);

        private static void AppendMenuItemWithFlags(ToolStripDropDown menu, string text, EventHandler click, bool enabled, bool @checked) =>
            Menu_AppendItem(menu, text, click, enabled, @checked);
    }
}
