using System;
using System.Drawing;
using Grasshopper.GUI.Canvas;

namespace WildBoar
{
    /// <summary>
    /// The stopwatch on the canvas: the running duration in the body and the start, stop, reset
    /// and "output history to a panel" buttons under it.
    /// </summary>
    public class TimerComponentAttributes : ComponentButtonAttr
    {
        private readonly TimerComponent _timer;

        public TimerComponentAttributes(TimerComponent owner)
            : base(owner, new[] { "开始", "停止", "重置", "输出到面板" },
                  new Action[] { owner.StartTiming, owner.StopTiming, owner.ResetTiming, owner.OutputPanel })
        {
            _timer = owner;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
                graphics.DrawString(_timer.CurrentDurationText(), SystemFonts.DefaultFont, Brushes.Black, Body.X + 4, Body.Bottom - 16);
        }
    }
}
