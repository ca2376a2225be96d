// Stand-in for the host's canvas interactions, validators and canvas events
// (Grasshopper.GUI.Canvas): what holds the mouse while a gesture lasts, what may veto the canvas
// menu, and what the canvas tells of its document. Not the host's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas.Interaction
{
    public interface IGH_MouseInteraction
    {
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e);
        void Destroy();
    }

    /// <summary>A gesture under way: while it is the canvas's active interaction it gets the mouse first.</summary>
    public abstract class GH_AbstractInteraction : IGH_MouseInteraction
    {
        protected GH_AbstractInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e, bool deleteOnMouseUp)
        {
            Canvas = canvas;
            DeleteOnMouseUp = deleteOnMouseUp;
        }

        public GH_Canvas Canvas { get; }
        public bool DeleteOnMouseUp { get; }

        /// <summary>Called when the canvas lets go of the gesture.</summary>
        public virtual void Destroy() { }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }

    /// <summary>Drags the view: the canvas origin follows the mouse from where it was pressed.</summary>
    public class GH_PanInteraction : GH_AbstractInteraction
    {
        protected bool m_active;
        protected bool m_preventUpdate;
        protected bool m_newCursor;
        protected Point m_control_mousedown;
        protected Point m_panStart;
        protected Point m_originalTarget;

        public GH_PanInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e) : base(canvas, e, true)
        {
            m_control_mousedown = m_panStart = new Point(e.ControlX, e.ControlY);
            m_originalTarget = new Point(canvas.Viewport.Tx, canvas.Viewport.Ty);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            m_active = true;
            sender.Viewport.Tx = m_originalTarget.X + e.ControlX - m_panStart.X;
            sender.Viewport.Ty = m_originalTarget.Y + e.ControlY - m_panStart.Y;
            sender.Refresh();
            sender.OnViewportChanged();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Release;

        /// <summary>The pointer stays where it is; the stand-in canvas has no edge to wrap it round.</summary>
        protected void WrapCursor() { }
    }

    /// <summary>The canvas's radial menu, opened where the mouse was pressed.</summary>
    public class GH_RadialMenuInteraction : GH_AbstractInteraction
    {
        public GH_RadialMenuInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e) : base(canvas, e, true)
        {
            Location = e.CanvasLocation;
        }

        public PointF Location { get; }

        /// <summary>The menu stays open after the click that opened it and closes with the next press.</summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Handled;

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Release;
    }
}

namespace Grasshopper.GUI.Canvas
{
    /// <summary>A validator that answers the canvas's questions; every answer allows by default.</summary>
    public abstract class GH_CanvasValidator : IGH_CanvasValidator
    {
        public GH_Canvas Canvas { get; internal set; }
        public GH_Document Document => Canvas?.Document;

        public virtual bool CanShowCanvasMenu(PointF pt) => true;
        public virtual bool CanShowComponentSearchBox(PointF pt) => true;
    }

    public class GH_CanvasDocumentChangedEventArgs : EventArgs
    {
        public GH_CanvasDocumentChangedEventArgs(GH_Document oldDocument, GH_Document newDocument)
        {
            OldDocument = oldDocument;
            NewDocument = newDocument;
        }

        public GH_Document OldDocument { get; }
        public GH_Document NewDocument { get; }
    }
}

namespace Grasshopper.Kernel
{
    public class GH_DocObjectEventArgs : EventArgs
    {
        public GH_DocObjectEventArgs(GH_Document document, IList<IGH_DocumentObject> objects)
        {
            Document = document;
            Objects = objects;
        }

        public GH_Document Document { get; }
        public IList<IGH_DocumentObject> Objects { get; }
        public int ObjectCount => Objects.Count;
    }
}

namespace Grasshopper.Kernel.Special
{
    /// <summary>A relay: a dot on a wire that passes its data on unchanged.</summary>
    public class GH_Relay : Parameters.Param_GenericObject
    {
        public GH_Relay() { Name = "Relay"; NickName = "Relay"; Description = "A wire relay"; }

        public override Guid ComponentGuid => new Guid("3c6a2e91-0b7d-4f15-8e4a-d2f98b6c1a57");
    }
}
