/*
 * Appends the text of one input parameter's items to the caller's list. It uses data arriving
 * through wires first, and falls back to values stored on the parameter only when nothing is
 * connected.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using OfficeOpenXml;

namespace WildBoar
{
    public partial class 写入Excel文件 : WB_Component 
    {
        private void ReadParamList(int index,List<string> list)
        {
            // dynamic lets the same code read VolatileData and PersistentData of any parameter
            // type without casting.
            dynamic param = Params.Input[index];

            dynamic paramList = param.VolatileData;
            if ((paramList != null) && !paramList.IsEmpty)
            {
                foreach (var varToIterate in paramList.AllData(true))
                {
                    list.Add(varToIterate?.ToString() ?? "");
                }
                return;
            }

            // A wired input that produced no data leaves the list unchanged instead of using
            // stored values.
            if ((int)param.SourceCount > 0)
            {
                return;
            }

            dynamic persistentList = param.PersistentData;
            if ((persistentList != null) && !persistentList.IsEmpty)
            {
                foreach (var varToIterate in persistentList.AllData(true))
                {
                    list.Add(varToIterate?.ToString() ?? "");
                }
            }
            
        }
    }
}
