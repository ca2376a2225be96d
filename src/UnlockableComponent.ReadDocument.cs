/*
 * Rebuilds a Grasshopper document from serialized bytes: the bytes fill a loose chunk, the chunk
 * is read into a new document, then a non-public document method found by reflection is called
 * with a fresh Guid; any failure returns null.
 */
using System;
using System.ComponentModel.Design;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using WildBoar;

public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
	private GH_Document ReadDocument(byte[] data)
	{
		GH_Document document = null;
		try
		{
			GH_LooseChunk chunk = CreateLooseChunk(Module1.nin<string>(unchecked(450510111u + 3292529759u - 1199423994u)));
			DeserializeChunk(chunk, data);
			document = CreateDocument();
			if (!ReadDocument(document, chunk))
			{
				// A document that failed to read is disposed before null is returned.
				DisposeDocument(document);
				return null;
			}
			// Errors in the reflective step are swallowed, so a successfully read document is
			// still returned.
			try
			{
				MethodInfo method = FindMethod(TypeFromHandle(typeof(GH_Document).TypeHandle), Module1.niz<string>(1837362667u ^ 2534776442u), BindingFlags.Instance | BindingFlags.NonPublic);
				if (MethodsDiffer(method, null))
				{
					InvokeMethod(method, document, new object[1] { Guid.NewGuid() });
				}
			}
			catch
			{
			}
			return document;
		}
		catch
		{
			return null;
		}
	}
}
