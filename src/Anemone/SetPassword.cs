/*
 * Component that keeps its single text input in the pass field. The field is refreshed on each
 * solve, and it is saved and loaded with the document, so the value persists between sessions.
 * When placed in a document, it shows an error if another component with the same ComponentGuid is
 * already there.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace Anemone
{
    public class SetPassword : GH_Component
    {
        /// <summary>
        /// Null until Read or SolveInstance assigns it.
        /// </summary>
        internal string pass;

        public SetPassword()
            : base("Set Password", "Password", "Sets the password that opening the out-of-core loop's body asks for.", "Anemone", "Anemone Loops")
        {
        }

        public override Guid ComponentGuid => GuidsBase.Anemone04.OutOfCorePassword;

        protected override Bitmap Internal_Icon_24x24 => My.Resources.Resources.Lock_Loop;

        public override void AddedToDocument(GH_Document document)
        {
            GH_Component GhComponent = null;
            // One error is added to this newly placed component for each other instance with this
            // ComponentGuid; the components already on the canvas get no message.
            foreach (IGH_DocumentObject current in document.Objects)
            {
                GhComponent = current as GH_Component;
                if (GhComponent != null
                    && GhComponent.ComponentGuid == GuidsBase.Anemone04.OutOfCorePassword
                    && GhComponent.InstanceGuid != this.InstanceGuid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Module1.GetLabelText<string>(unchecked(1756121608u ^ 350824270u)));
                }
            }
            base.AddedToDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Single item-access text input whose name, nickname and description strings all come
            // from Module1 lookups.
            pManager.AddTextParameter(
                Module1.GetInputTooltip<string>(unchecked((933179128u - 3624231144u ^ 3080563742u) + 385746468u)),
                Module1.nit<string>(unchecked((3929257783u - 2687204235u ^ 3619193820u) + 1167365824u)),
                Module1.GetDigitsSettingName<string>(unchecked((452249838u - 1900787663u ^ 1986163799u) - 4125950633u)),
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        public override bool Read(GH_IReader reader)
        {
            // Read and Write use the same computed key, so the stored value round-trips with the
            // saved document.
            pass = reader.GetString(Module1.GetCopyCheckText<string>(unchecked((3422118218u ^ 3769997483u ^ 4291042527u) + 2212077251u)));
            return base.Read(reader);
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetString(Module1.GetCopyCheckText<string>(unchecked((3422118218u ^ 3769997483u ^ 4291042527u) + 2212077251u)), pass);
            return base.Write(writer);
        }

        /// <summary>
        /// The component has no outputs; solving only copies input 0 into pass.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA) => DA.GetData<string>(0, ref pass);
    }
}
