using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper;
using Rhino.Display;
using Rhino.Geometry;
using System.Windows.Media.Media3D;
using Grasshopper.Kernel.Types;
using Rhino.Input;
using System.Collections.Concurrent;
using Rhino.DocObjects;
using Rhino.Render;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Controls;
using Grasshopper.Kernel.Special;
using RGB = System.Windows.Media.Color;
using Color = System.Drawing.Color;
using OfficeOpenXml;
using OfficeOpenXml.Table;
using OfficeOpenXml.Table.PivotTable;

#pragma warning disable
namespace WildBoar
{
    public partial class 写入Excel文件 : WB_Component
    {
    }
}
#pragma warning restore
