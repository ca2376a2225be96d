// Stand-in for the host's panel (Grasshopper.Kernel.Special.GH_Panel): a note on the canvas
// whose text is also its data. Not the host's code.
using System;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Special
{
    public partial class GH_Panel : GH_Param<GH_String>
    {
        public GH_Panel() : base("Panel", "Panel", "A text note", "Params", "Input", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("a1e6c4f0-5d8b-4b7e-9a3e-2c71f05b9d42");

        public string UserText { get; set; } = "";

        public override void CreateAttributes() => m_attributes = new Attributes.GH_ResizableAttributes<GH_Panel>(this);

        protected override void CollectPersistentData() => m_data.Append(new GH_String(UserText), new GH_Path(0));
    }
}
