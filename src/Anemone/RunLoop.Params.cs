using System.Diagnostics;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Anemone
{
    public partial class RunLoop
    {
        public RunLoop()
            : base("Out of Core Loop", "Run Loop", "Runs the loop body saved in another file: its Loop Input and Loop Output set this component's ports.", "Anemone", "Anemone Loops")
        {
            _LoopData = new GH_Structure<IGH_Goo>();
            RecordedData = new GH_Structure<IGH_Goo>();
            open = new OpenFileDialog();
            SafeStop = new Stopwatch();
            InputMap = new MappingList();
            OutputMap = new MappingList();
        }

        /// <summary>The outputs are built from the body's Loop Output when a body is opened.</summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>The ports carry the body's nicknames, so nothing is renumbered.</summary>
        public void VariableParameterMaintenance()
        {
        }
    }
}
