/*
 * Holds one process-wide tray NotifyIcon, which gets its tooltip text and stop icon when the type
 * is first touched; SetupInterruptIcon later makes it visible and shows an info balloon, but only
 * while the icon is still hidden, so repeated calls do not stack balloons.
 */
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Anemone
{
    internal static class GlobalSettings
    {
        private static NotifyIcon _InterruptIcon;
        public static NotifyIcon InterruptIcon
        {
            get
            {
                return _InterruptIcon;
            }
            // Synchronized on a static accessor locks on the GlobalSettings type, so concurrent
            // assignments run one at a time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _InterruptIcon = value;
            }
        }

        public const string InvisibleNickName = "<hidden>";

        static GlobalSettings()
        {
            InterruptIcon = new NotifyIcon();
            InterruptIcon.Text = Module1.nji<string>(unchecked(1665815374u - 3466683557u) ^ 2275289871u);
            InterruptIcon.Icon = global::Anemone.My.Resources.Resources.stopena;
        }

        public static void SetupInterruptIcon()
        {
            if (!InterruptIcon.Visible)
            {
                InterruptIcon.Visible = true;
                InterruptIcon.BalloonTipIcon = ToolTipIcon.Info;

                InterruptIcon.BalloonTipText = Module1.nij<string>(unchecked(4130878958u + 1395804079u) ^ 3900485507u);
                InterruptIcon.BalloonTipTitle = Module1.njp<string>(4171691970u ^ 1335932687u ^ 2029582700u);
                // The timeout is in milliseconds, so three seconds.
                InterruptIcon.ShowBalloonTip(3000);
            }
        }
    }
}
