/*
 * Builds a loose chunk from the component's document and returns its serialized bytes, or null if
 * any step throws.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;

public partial class UnlockableComponent : WildBoar.WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
	private byte[] BuildChunkBytes()
	{
		byte[] result;
		try
		{
			GH_LooseChunk data = this.CreateLooseChunk(Module1.njj<string>(3209978470U));
			// Fills the chunk before serialization, so the bytes reflect the current document.
			this.WriteDocument(this.document, data);
			result = this.SerializeChunk(data);
		}
		catch
		{
			// Callers must expect null rather than an exception.
			result = null;
		}
		return result;
	}
}
