using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using AlneVia;
using WildBoar;

public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
	/// <summary>
	/// Opens this component's embedded definition in the editor and fills its input hooks from the
	/// current input data.
	/// </summary>
	internal void OpenDefinition()
	{
		GH_Canvas canvas;
		GH_Document ownerDocument;
		GH_Document clone;
		Rectangle screenPort;
		Rectangle bounds;
		GH_Document openDocument;
		IGH_Param param;
		GH_ClusterInputHook hook;
		GH_Structure<IGH_Goo> data;
		int pathIndex;
		GH_Path path;
		IGH_Goo goo;

		if (IsBusy())
			return;

		if (IsFlagEnabled())
			return;

		if (ValidateName(Module1.GetInputTooltip<string>(unchecked(1525363945u + 1321754313u + 3167450320u + 1020024711u))))
			return;

		if (RegisterKey(Module1.GetFormatPrefix<string>(3996021730u ^ 1307836541u ^ 2320861251u ^ 2320861251u)))
			return;

		if (document == null)
			return;

		if (!GetFlag(this))
			return;

		canvas = GetActiveCanvas();
		if (canvas == null)
			return;

		ownerDocument = PingOwnerDocument();

		IEnumerator documents = GetServerEnumerator(GetDocumentServer());
		try
		{
			while (AdvanceEnumerator(documents))
			{
				openDocument = (GH_Document)GetCurrentItem(documents);
				if (GetDocumentId(openDocument) != GetDocumentId(document))
					continue;

				// Skip the document that contains this component, so a copy is never confused with
				// the editor already showing it.
				if (openDocument == ownerDocument)
					continue;

				// A copy owned by another object is left alone. An unowned copy with the same id
				// is claimed and reused.
				if (GetDocumentOwner(openDocument) != this)
				{
					if (GetDocumentOwner(openDocument) != null)
						continue;

					SetDocumentOwner(openDocument, this);
				}

				// Reusing an open copy only focuses and recomputes it. Its input hooks keep
				// whatever data they were given when it was opened.
				AssignCanvasDocument(canvas, openDocument);
				StartNewSolution(openDocument, false);
				return;
			}
		}
		finally
		{
			// The finally block disposes the enumerator even when the loop returns early after
			// focusing a copy.
			IDisposable disposable = documents as IDisposable;
			if (disposable != null)
				DisposeObject(disposable);
		}

		clone = CloneDocument(document);
		if (clone == null)
			return;

		// The owner is set before the clone is registered, so the search above finds and reuses
		// this copy on a later open.
		SetDocumentOwner(clone, this);

		foreach (KeyValuePair<Guid, Guid> hookPair in GetParamHookPairs(hookMap))
		{
			// Map entries whose parameter or hook no longer exists are skipped silently, and that
			// hook keeps its own data.
			if ((param = FindParamById(GetComponentParams(), hookPair.Key)) == null)
				continue;

			if ((hook = clone.FindObject<GH_ClusterInputHook>(hookPair.Value, true)) == null)
				continue;

			// A fresh tree per hook copies every branch under its original path. A parameter with
			// no data gives an empty placeholder.
			data = new GH_Structure<IGH_Goo>();
			for (pathIndex = 0; pathIndex < GetPathCount(GetVolatileData(param)); pathIndex++)
			{
				path = GetStructurePath(GetVolatileData(param), pathIndex);
				IEnumerator items = GetEnumeratorOf(GetStructureBranch(GetVolatileData(param), pathIndex));
				try
				{
					while (AdvanceEnumerator(items))
					{
						goo = (IGH_Goo)GetCurrentItem(items);
						data.Append(goo, path);
					}
				}
				finally
				{
					IDisposable disposable = items as IDisposable;
					if (disposable != null)
						DisposeObject(disposable);
				}
			}

			SetClusterPlaceholder(hook, data);
		}

		AddServerDocument(GetDocumentServer(), clone);
		AssignCanvasDocument(canvas, clone);
		screenPort = GetViewportScreenPort(GetCanvasViewport(canvas));
		// The screen port shrinks by 5 pixels on each side and the bounds grow by 5. For example,
		// an 800x600 port becomes 790x590 with a margin around the content.
		screenPort.Inflate(-5, -5);
		bounds = ToIntRectangle(GetDocumentBounds(clone, false));
		bounds.Inflate(5, 5);
		System.Drawing.RectangleF rectangleF = new System.Drawing.RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height);
		// Zoom to the clone with a 250 ms transition before recomputing it.
		new GH_NamedView(screenPort, rectangleF).SetToViewport(canvas, 250);
		clone.NewSolution(false);
	}

	/// <summary>
	/// Can insert parameter.
	/// </summary>
	/// <param name="side">The direction of the parameterthat the user wants to insert.</param>
	/// <param name="index">The index of the parameter thatthe user wants to insert.</param>
	/// <returns>True if the position is valid or false otherwise.
	/// Usually everything is allowed here.</returns>
	public bool CanInsertParameter(GH_ParameterSide side, int index)
	{
		// The parameter list is fixed, so every insert, remove, create and destroy request is
		// refused.
		return false;
	}

	/// <summary>
	/// Can remove param.
	/// </summary>
	/// <param name="side">The direction of the prameter that the usar wants to destroy.</param>
	/// <param name="index">The index of the parameter thatthe user wants to destroy.</param>
	/// <returns>False to prevent destruction.</returns>
	public bool CanRemoveParameter(GH_ParameterSide side, int index)
	{
		return false;
	}

	/// <summary>
	/// Create an instance of a parameter.  This function will beinvoked by the <see cref="Grasshopper.Kernel.GH_Component"/> class and will therefore always run on the main thread.
	/// </summary>
	/// <param name="side">The direction of the parameter to be created.</param>
	/// <param name="index">The index of the parameter to be created.</param>
	/// <returns>An instance of IGH_Param or null on failure.</returns>
	/// <remarks>Creation of a parameter is subject to the CanInsertParameter test.</remarks>
	public IGH_Param CreateParameter(GH_ParameterSide side, int index)
	{
		return null;
	}

	/// <summary>
	/// Destroy an instance of a parameter.  This function will be invoked by the <see cref="Grasshopper.Kernel.GH_Component"/> class and will therefore always run on the main thread.
	/// </summary>
	/// <param name="side">The direction of the parameter to be destroyed.</param>
	/// <param name="index">The index of the parameter to be destroyed.</param>
	/// <returns>True on success or false on failure.</returns>
	/// <remarks>Destruction of a parameter is subject to the CanRemoveParameter test.</remarks>
	public bool DestroyParameter(GH_ParameterSide side, int index)
	{
		return false;
	}
}
