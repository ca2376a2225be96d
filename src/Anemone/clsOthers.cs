using System;
using System.Threading;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using System.Linq;
using System.Drawing;

namespace Anemone
{
    public class TimeBuffer : GH_Component
    {
        public TimeBuffer()
          : base("(De)Buffer", "De|Buffer", "Delay or Start another thread", "Anemone", "Backend")
        {
        }

        #region register in and out puts

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Inputs", "In", "Inputs to Buffer", GH_ParamAccess.list);
            pManager.AddIntegerParameter("ms Time", "ms", "Milliseconds to sleep for", GH_ParamAccess.item, 100);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Outputs", "Out", "Outputs from Buffer", GH_ParamAccess.list);
        }

        #endregion

        #region menu items

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Invoke Buffer Thread", (s, e) =>
            {
                UseThreadSwitch();
            }, true, UseThread);
        }

        // flip between true and false for invoking Thread
        private void UseThreadSwitch()
        {
            UseThread = !UseThread;
            if (!UseThread)
            {
                Message = "";
            }
            OnDisplayExpired(true);
        }
        #endregion

        #region boilerplate IO / Icon 

        public override Guid ComponentGuid => GuidsBase.Anemone04.TimeBuffer;

        protected override System.Drawing.Bitmap Internal_Icon_24x24 => My.Resources.Resources.Buffer;

        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("useThread", UseThread);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            UseThread = reader.GetBoolean("useThread");
            return base.Read(reader);
        }
        #endregion

        #region (de)buffer related 

        // our toggle
        private bool UseThread;

        // track whether or not the buffer thread has come back
        private bool ThreadInvoke;

        // the buffer thread
        private Thread t = null;

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int ms = 0;

            if (!DA.GetData(1, ref ms)) return;

            // convert to timespan for use w Thread.Sleep
            var ts = TimeSpan.FromMilliseconds(ms);

            var previousExecutionTime = OnPingDocument().ObjectSpan;

            // if no buffer thread, sleep
            if (!UseThread)
            {
                // remove the time the document took to compute
                ts -= previousExecutionTime;

                // sleep if there's leftover buffer time
                if (ts > TimeSpan.Zero) Thread.Sleep(ts);

                Message = "";

                Params.Output[0].ClearData();
                Params.Output[0].AddVolatileDataTree(Params.Input[0].VolatileData);
                return;
            }

            // the buffer thread has come back, pass the inputs on
            if (ThreadInvoke)
            {
                ThreadInvoke = false;
                t = null;

                Params.Output[0].ClearData();
                Params.Output[0].AddVolatileDataTree(Params.Input[0].VolatileData);
                return;
            }

            // or if the thread hasn't been created, create it and start it
            if (t == null)
            {
                ts -= previousExecutionTime;

                // message for UI
                Message = "Thread Buffer: " + ms.ToString() + "ms";

                // wipe component outputs
                Params.Output[0].ClearData();

                t = new Thread(new ParameterizedThreadStart(delegate (object data)
                {
                    // our timespan
                    TimeSpan timespan = default;

                    BufferThread(data != null ? (TimeSpan)data : timespan);
                }));

                t.Start(ts);
            }
        }

        public void BufferThread(TimeSpan ms)
        {
            // The expiry runs whatever the delay, so a delay of 0 also passes the data on.
            Action act = new Action(ExpireComponent);
            if (ms > TimeSpan.Zero)
            {
                Thread.Sleep(ms);
            }

            ThreadInvoke = true;

            // we don't want to expire the component from a side thread
            RhinoApp.MainApplicationWindow.Invoke(act);
        }

        private void ExpireComponent()
        {
            ExpireSolution(true);
        }
        #endregion
    }

    #region undo 
    public partial class UndoAssign : GH_IO.GH_ISerializable, IGH_UndoAction
    {
        public bool ExpiresDisplay => false;

        public bool ExpiresSolution => false;

        public GH_UndoState State => GH_UndoState.undo;

        public bool Read(GH_IReader reader)
        {
            return false;
        }

        public bool Write(GH_IWriter writer)
        {
            return false;
        }
    }
    #endregion
}

namespace Anemone.My
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "11.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.ApplicationBase
    {
    }
}

namespace Anemone.My
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "11.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal class MyComputer : global::Microsoft.VisualBasic.Devices.Computer
    {
        [global::System.Diagnostics.DebuggerHidden]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public MyComputer()
          : base()
        {
        }
    }
}
