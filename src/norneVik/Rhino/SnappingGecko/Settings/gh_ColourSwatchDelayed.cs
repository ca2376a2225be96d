/*
 * Shows a colour on a Grasshopper panel and lets the user change it in three ways. A left click
 * with no movement opens a drop-down holding Grasshopper's colour picker. A left drag of more than
 * 10 pixels exports the colour as XML text from a loose chunk. Dropping such text onto the panel
 * imports its "Colour" item. Every change goes through the Colour property, which raises
 * ColourChanged and repaints only when the value differs, while ColourPickerClosed fires once when
 * the picker drop-down closes.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace norneVik.Rhino.SnappingGecko.Settings
{
    public class GH_ColourSwatchDelayed : GH_DoubleBufferedPanel
    {

        public delegate void ColourChangedEventHandler(object sender, GH_ColourSwatchEventArgs e);
        public delegate void ColourPickerClosedEventHandler(object sender, GH_ColourSwatchEventArgs e);

        private ColourChangedEventHandler ColourChangedEvent;
        private ColourPickerClosedEventHandler ColourPickerClosedEvent;
        /// <summary>
        /// Location of the last left or right press; MouseUp compares it to tell a click from a
        /// drag, and MouseMove measures drag distance from it.
        /// </summary>
        private Point m_mouseDownPoint;

        private Color m_colour = Color.HotPink;
        public Color Colour
        {
            get
            {
                return m_colour;
            }
            set
            {
                // The handler is read into a local once, so the null check and the invocation see
                // the same delegate snapshot.
                var colourChangedEvent = ColourChangedEvent;
                // Equal values return early with no event and no repaint; dropping the same colour
                // twice raises ColourChanged only once.
                if (m_colour == value)
                    return;
                m_colour = value;
                colourChangedEvent?.Invoke(this, new GH_ColourSwatchEventArgs(value));
                Invalidate();
            }
        }

        /// <summary>
        /// Each accessor combines the handler with a snapshot, and CompareExchange stores the
        /// result only if the field still holds that snapshot; otherwise it retries with the
        /// returned value, so concurrent subscriptions are not lost.
        /// </summary>
        public event ColourChangedEventHandler ColourChanged
        {
            add
            {
                ColourChangedEventHandler colourChangedEventHandler = ColourChangedEvent;
                ColourChangedEventHandler comparand;
                do
                {
                    comparand = colourChangedEventHandler;
                    colourChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref ColourChangedEvent, (ColourChangedEventHandler)Delegate.Combine(comparand, value), comparand);
                }
                while (colourChangedEventHandler != comparand);
            }
            remove
            {
                ColourChangedEventHandler colourChangedEventHandler = ColourChangedEvent;
                ColourChangedEventHandler comparand;
                do
                {
                    comparand = colourChangedEventHandler;
                    colourChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref ColourChangedEvent, (ColourChangedEventHandler)Delegate.Remove(comparand, value), comparand);
                }
                while (colourChangedEventHandler != comparand);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap loop as ColourChanged.
        /// </summary>
        public event ColourPickerClosedEventHandler ColourPickerClosed
        {
            add
            {
                ColourPickerClosedEventHandler pickerClosedEventHandler = ColourPickerClosedEvent;
                ColourPickerClosedEventHandler comparand;
                do
                {
                    comparand = pickerClosedEventHandler;
                    pickerClosedEventHandler = System.Threading.Interlocked.CompareExchange(ref ColourPickerClosedEvent, (ColourPickerClosedEventHandler)Delegate.Combine(comparand, value), comparand);
                }
                while (pickerClosedEventHandler != comparand);
            }
            remove
            {
                ColourPickerClosedEventHandler pickerClosedEventHandler = ColourPickerClosedEvent;
                ColourPickerClosedEventHandler comparand;
                do
                {
                    comparand = pickerClosedEventHandler;
                    pickerClosedEventHandler = System.Threading.Interlocked.CompareExchange(ref ColourPickerClosedEvent, (ColourPickerClosedEventHandler)Delegate.Remove(comparand, value), comparand);
                }
                while (pickerClosedEventHandler != comparand);
            }
        }

        public GH_ColourSwatchDelayed()
        {
            MouseDown += GH_ColourSwatchDelayed_MouseDown;
            MouseUp += GH_ColourSwatchDelayed_MouseUp;
            DragDrop += GH_MaterialPreviewControl_DragDrop;
            MouseMove += GH_MaterialPreviewControl_MouseMove;
            DragEnter += GH_MaterialPreviewControl_DragEnter;
            // Without AllowDrop the DragEnter and DragDrop handlers never fire.
            AllowDrop = true;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // A zero-width or zero-height panel has no area to draw into, so painting is skipped.
            if (Width < 1 || Height < 1)
                return;
            Rectangle clientRectangle = ClientRectangle;
            try
            {
                // Colour is the only input to the drawing, so the Invalidate in the Colour setter
                // is what makes a new colour visible.
                GH_GraphicsUtil.RenderColourIcon(e.Graphics, clientRectangle, Colour);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Left and right presses both record the point; other buttons leave the previous point in
        /// place.
        /// </summary>
        private void GH_ColourSwatchDelayed_MouseDown(object sender, MouseEventArgs e)
        {
            MouseButtons button = e.Button;
            if (button == MouseButtons.Left)
            {
                m_mouseDownPoint = e.Location;
            }
            else
            {
                if (button != MouseButtons.Right)
                    return;
                m_mouseDownPoint = e.Location;
            }
        }

        private void GH_ColourSwatchDelayed_MouseUp(object sender, MouseEventArgs e)
        {
            MouseButtons button = e.Button;
            if (button == MouseButtons.Left)
            {
                // Position equality is exact, so any movement between press and release suppresses
                // the menu. A move of 1 to 10 pixels therefore neither opens the picker nor starts
                // a drag.
                if (!(m_mouseDownPoint == e.Location))
                    return;
                ToolStripDropDown toolStrip = new ToolStripDropDown();
                GH_DocumentObject.Menu_AppendItem(toolStrip, "Colour Picker");
                // The picker reports each change through MenuColourChanged, so ColourChanged fires
                // live while the drop-down is open.
                GH_DocumentObject.Menu_AppendColourPicker(toolStrip, Colour, new GH_DocumentObject.ColourEventHandler(MenuColourChanged));
                // Closing the drop-down raises ColourPickerClosed with whatever colour is current
                // at that moment.
                toolStrip.Closed += (Menu_Closed);
                toolStrip.Show(this, e.Location);
            }
            else
            {
                if (button != MouseButtons.Right)
                    return;
            }
        }

        private void Menu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            ColourPickerClosedEventHandler pickerClosedEventHandler = ColourPickerClosedEvent;
            pickerClosedEventHandler?.Invoke(this, new GH_ColourSwatchEventArgs(Colour));
        }

        private void GH_MaterialPreviewControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            try
            {
                // With a press at (20,20), moving to (31,25) gives dx=11, which starts a drag.
                // Moving to (30,30) gives dx=10 and dy=10, which returns.
                int num = Math.Abs(e.X - m_mouseDownPoint.X);
                int val2 = Math.Abs(e.Y - m_mouseDownPoint.Y);
                if (num <= 10 && val2 <= 10)
                    return;
                GH_IO.Serialization.GH_LooseChunk ghLooseChunk = new GH_IO.Serialization.GH_LooseChunk("MaterialPreview");
                ghLooseChunk.SetDrawingColor("Colour", Colour);
                // The XML is passed as a string, which WinForms offers as text, the format
                // DragEnter and DragDrop read.
                DoDragDrop(ghLooseChunk.Serialize_Xml(), DragDropEffects.Copy);
            }
            catch (Exception ex)
            {
            }
        }

        private void GH_MaterialPreviewControl_DragEnter(object sender, DragEventArgs e)
        {
            // Data without a text format leaves Effect unchanged, so the drop is not accepted.
            if (!e.Data.GetDataPresent(DataFormats.Text))
                return;
            try
            {
                string text = (string)e.Data.GetData(DataFormats.Text);
                GH_IO.Serialization.GH_LooseChunk ghLooseChunk = new GH_IO.Serialization.GH_LooseChunk("Foo");
                ghLooseChunk.Deserialize_Xml(text);
                // Acceptance depends only on whether a "Colour" item exists; the chunk name given
                // here plays no part in the check.
                if (ghLooseChunk.ItemExists("Colour"))
                    e.Effect = DragDropEffects.Copy;
                else
                    e.Effect = DragDropEffects.None;
            }
            catch (Exception ex)
            {
            }
        }

        private void GH_MaterialPreviewControl_DragDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.Text))
                return;
            try
            {
                string text = (string)e.Data.GetData(DataFormats.Text);
                GH_IO.Serialization.GH_LooseChunk ghLooseChunk = new GH_IO.Serialization.GH_LooseChunk("MaterialPreview");
                ghLooseChunk.Deserialize_Xml(text);
                if (!ghLooseChunk.ItemExists("Colour"))
                    return;
                // Assigning through the property raises ColourChanged and repaints when the
                // dropped colour differs.
                Colour = ghLooseChunk.GetDrawingColor("Colour");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Called by the picker for each colour it reports while open.
        /// </summary>
        private void MenuColourChanged(GH_ColourPicker sender, GH_ColourPickerEventArgs e) => Colour = e.Colour;
    }
}
