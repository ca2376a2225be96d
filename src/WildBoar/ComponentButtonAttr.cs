/*
 * Draws a column of buttons under a Grasshopper component and runs the matching action on a left
 * click. Layout takes the body size from the base class, stacks one rectangle per label below it
 * and enlarges Bounds to cover them. Render and the mouse handler both use those rectangles.
 * Labels and actions pair by index, so both arrays must be equally long.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace WildBoar
{
    /// <summary>
    /// Component attributes with buttons under the component body, one row each; a left click on
    /// a button runs its action.
    /// </summary>
    public class ComponentButtonAttr : GH_ComponentAttributes
    {
        private const float ButtonHeight = 22f;
        private readonly string[] _labels;
        private readonly Action[] _actions;
        private RectangleF[] _buttons;

        public ComponentButtonAttr(GH_Component owner, string label1, Action action1, string label2, Action action2)
            : this(owner, new[] { label1, label2 }, new[] { action1, action2 }) { }

        protected ComponentButtonAttr(GH_Component owner, string[] labels, Action[] actions) : base(owner)
        {
            _labels = labels;
            _actions = actions;
        }

        /// <summary>The component body, above the buttons.</summary>
        protected RectangleF Body { get; private set; }

        protected override void Layout()
        {
            base.Layout();
            // Body keeps the base size before Bounds grows, so the buttons, and subclasses drawing
            // in the body, can place themselves against it.
            Body = Bounds;
            _buttons = new RectangleF[_labels.Length];
            for (int i = 0; i < _buttons.Length; i++)
                _buttons[i] = new RectangleF(Body.X + 2, Body.Bottom + 2 + i * (ButtonHeight + 2), Body.Width - 4, ButtonHeight);
            // Each row adds 22 plus a 2 gap, and a final 2 closes the strip: four buttons grow the
            // height by 4 × 24 + 2 = 98.
            Bounds = new RectangleF(Body.X, Body.Y, Body.Width, Body.Height + _buttons.Length * (ButtonHeight + 2) + 2);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel != GH_CanvasChannel.Objects)
                return;
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                for (int i = 0; i < _buttons.Length; i++)
                {
                    graphics.FillRectangle(Brushes.DimGray, _buttons[i]);
                    graphics.DrawString(_labels[i], SystemFonts.DefaultFont, Brushes.White, _buttons[i], format);
                }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // A click can come before any layout, when _buttons is still null.
            if (_buttons == null)
                PerformLayout();
            if (e.Button == MouseButtons.Left)
                for (int i = 0; i < _buttons.Length; i++)
                    if (_buttons[i].Contains(e.CanvasLocation))
                    {
                        _actions[i]();
                        return GH_ObjectResponse.Handled;
                    }
            // Right clicks and clicks outside the rows go to the base handling.
            return base.RespondToMouseDown(sender, e);
        }
    }
}
