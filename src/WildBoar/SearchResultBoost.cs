using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;

namespace WildBoar
{
    /// <summary>
    /// Boosts the number of results the component search shows by writing
    /// <c>CentralSettings.CanvasMaxSearchResults</c>. The user's count is kept in the
    /// Grasshopper settings and is clamped between <see cref="MinValue"/> and <see cref="GhHardCap"/>.
    /// </summary>
    public static class SearchResultBoost
    {
        /// <summary>Grasshopper's stock maximum search result count; restored when the boost is off.</summary>
        public const int GhDefault = 12;

        /// <summary>Highest count the boost accepts, and the count used until the user sets one.</summary>
        public const int GhHardCap = 30;

        /// <summary>Lowest count the boost accepts.</summary>
        public const int MinValue = 3;

        /// <summary>Settings key owned by this plugin (GH settings survive restarts).</summary>
        private const string DesiredKey = "WildBoar:SearchBoostCount";

        /// <summary>
        /// The user's stored count, clamped. Falls back to <see cref="GhHardCap"/> if the
        /// settings cannot be read.
        /// </summary>
        public static int DesiredCount()
        {
            int num = default;
            try
            {
                // The stored value is clamped again on read, so a settings entry edited outside
                // this class still ends up between 3 and 30.
                num = ClampCount(ReadSettingValue(GetSettingsServer(), Module1.ResolveSeparatorText<string>(unchecked((2373714423u ^ 3808268613u) - 975723845u)), GhHardCap));
            }
            catch
            {
                // If the settings cannot be read, the count falls back to the maximum rather than
                // the minimum, so an active boost still raises the cap.
                num = GhHardCap;
            }
            return num;
        }

        /// <summary>True if the cap currently seen by search is above 12.</summary>
        public static bool IsBoosted()
        {
            bool flag = default;
            try
            {
                // A cap at or below 12 counts as not boosted, even when the user stored a count
                // below 12.
                flag = ReadMaxSearchResults() > GhDefault;
            }
            catch
            {
                // A failed read reports not boosted, so CommitBoxValue then leaves the live cap
                // unchanged.
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Apply or restore the search result cap.
        /// </summary>
        /// <param name="boost"> False restores the
        /// cap to 12; True writes the user's desired count.</param>
        public static void SetBoosted(bool boost)
        {
            try
            {
                int num;
                if (boost)
                {
                    // Enabling the boost always writes the clamped stored count, never a value
                    // taken straight from the box.
                    num = DesiredCount();
                }
                else
                {
                    num = GhDefault;
                }
                // Any exception while writing is swallowed, so a failed write leaves the previous
                // cap in place and no error is shown.
                WriteMaxSearchResults(num);
            }
            catch
            {
            }
        }

        /// <summary>
        /// An editable panel box holding the desired count. The value is committed on Enter
        /// and when the box loses focus.
        /// </summary>
        public static Control CreateCountBox()
        {
            var a = new CountBoxHandlers();

            TextBox textBox = CreateTextBox();
            SetControlHeight(textBox, 24);
            textBox.Text = DesiredCount().ToString();
            textBox.Font = new Font(Module1.njz<string>(unchecked(3557562015u + 3088897343u) ^ 512247567u), 9f);
            textBox.TextAlign = HorizontalAlignment.Center;
            a.box = textBox;

            ToolTip toolTip = new ToolTip();
            TextBox textBox2 = a.box;
            string[] obj = new string[7]
            {
                Module1.ResolveSeparatorTip<string>(unchecked(2879658879u + 79575272u + 1658568924u - 2686355696u)),
                MinValue.ToString(),
                Module1.ResolveAccessibleName<string>(unchecked(2423470441u - 4173540506u + 763962290u + 3491261246u)),
                GhHardCap.ToString(),
                Module1.GetUnknownTokenMessage<string>(unchecked(3753819281u + 3112735012u - 3400970311u)),
                GhHardCap.ToString(),
                Module1.ResolveSwitchKey<string>(unchecked(3448328256u - 1063825535u - 287366335u))
            };
            // The tooltip text is built by joining the fixed parts with the limits, so changing
            // MinValue or GhHardCap updates the hint automatically.
            toolTip.SetToolTip(textBox2, string.Concat(obj));

            // The handlers go through this delegate, so Enter and focus loss share one commit
            // path.
            a.apply = new Action(a.CommitBoxValue);
            a.box.KeyDown += new KeyEventHandler(a.OnBoxKeyDown);
            a.box.Leave += new EventHandler(a.OnBoxLeave);

            return a.box;
        }

        /// <summary>
        /// Clamps to the range 3 to 30: for example 0 becomes 3, 45 becomes 30 and 12 stays 12.
        /// </summary>
        private static int ClampCount(int n)
        {
            if (n < MinValue)
            {
                return MinValue;
            }
            if (n > GhHardCap)
            {
                return GhHardCap;
            }
            return n;
        }

        internal static Grasshopper.Kernel.GH_SettingsServer GetSettingsServer()
        {
            return Instances.Settings;
        }

        internal static int ReadSettingValue(Grasshopper.Kernel.GH_SettingsServer a, string b, int c)
        {
            return a.GetValue(b, c);
        }

        internal static int ReadMaxSearchResults()
        {
            return CentralSettings.CanvasMaxSearchResults;
        }

        internal static void WriteMaxSearchResults(int a)
        {
            CentralSettings.CanvasMaxSearchResults = a;
        }

        internal static TextBox CreateTextBox()
        {
            return new TextBox();
        }

        internal static void SetControlHeight(Control a, int b)
        {
            a.Height = b;
        }

        private sealed class CountBoxHandlers
        {
            public TextBox box;

            public Action apply;

            internal void CommitBoxValue()
            {
                try
                {
                    if (int.TryParse(TrimText(GetControlText(box)), out var result))
                    {
                        result = ClampCount(result);
                        // Writes the clamped number back so the box shows what was actually saved,
                        // for example " 7 " becomes "7".
                        box.Text = result.ToString();
                        // Stores the clamped value, so a typed 50 is saved as 30 and a typed 1 as
                        // 3; the key must match the one DesiredCount reads or the saved count is
                        // never seen again.
                        Instances.Settings.SetValue(Module1.ResolveSeparatorText<string>(unchecked(32232611u + 3529061087u + 2514827048u - 886115133u)), result);
                        // The live cap is updated only while boosted, so editing the count with
                        // the boost off keeps Grasshopper at 12 until SetBoosted(true) is called.
                        if (SearchResultBoost.IsBoosted())
                        {
                            CentralSettings.CanvasMaxSearchResults = result;
                        }
                    }
                    else
                    {
                        // Text that does not parse as an integer, including an empty box, is
                        // thrown away and the box reverts to the stored count; nothing is saved.
                        box.Text = DesiredCount().ToString();
                    }
                }
                catch
                {
                }
            }

            internal void OnBoxKeyDown(object s, KeyEventArgs e)
            {
                if (GetKeyCode(e) == Keys.Return)
                {
                    // Suppressing the key press stops the Return from reaching the single-line
                    // TextBox, which would otherwise beep.
                    SetSuppressKeyPress(e, true);
                    apply();
                }
            }

            internal void OnBoxLeave(object s, EventArgs e)
            {
                // Leaving the box commits as well, so a value typed without pressing Enter is
                // still saved; pressing Enter and then leaving commits the same value twice, which
                // is harmless.
                apply();
            }

            internal static string GetControlText(Control a)
            {
                return a.Text;
            }

            internal static string TrimText(string a)
            {
                return a.Trim();
            }

            internal static Keys GetKeyCode(KeyEventArgs a)
            {
                return a.KeyCode;
            }

            internal static void SetSuppressKeyPress(KeyEventArgs a, bool b)
            {
                a.SuppressKeyPress = b;
            }
        }
    }

    /// <summary>
    /// The canvas <b>mesh preview edges</b> toggle, backed by <c>CentralSettings.PreviewMeshEdges</c>.
    /// </summary>
    public static class PreviewTweaks
    {
        /// <summary>Current canvas state. A failed read reports false.</summary>
        public static bool MeshEdgesEnabled
        {
            get
            {
                bool flag = default;
                try
                {
                    flag = ReadPreviewMeshEdges();
                }
                catch
                {
                    flag = false;
                }
                return flag;
            }
        }

        /// <summary>Write the flag to the canvas settings. A failed write changes nothing.</summary>
        public static void SetMeshEdges(bool enabled)
        {
            try
            {
                WritePreviewMeshEdges(enabled);
            }
            catch
            {
            }
        }

        internal static bool ReadPreviewMeshEdges()
        {
            return CentralSettings.PreviewMeshEdges;
        }

        internal static void WritePreviewMeshEdges(bool a)
        {
            CentralSettings.PreviewMeshEdges = a;
        }
    }
}
