using Grasshopper.Kernel;
using AlneVia;
using WildBoar;

public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
}
