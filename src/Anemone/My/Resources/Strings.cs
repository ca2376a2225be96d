/*
 * Fixed English texts for the out-of-core loop component: its count input's name, nickname and
 * description, its menu items, its timeout labels and the message about what the body file must
 * contain.
 */
namespace Anemone.My.Resources
{
    /// <summary>The out-of-core loop's texts.</summary>
    internal static class Strings
    {
        internal static string run_Count_Name => "Loop Count";
        internal static string run_Count_NickName => "N";
        internal static string run_Count_Desc => "How many times the body runs after its first pass";
        internal static string run_OpenInGH_Name => "Open body in Grasshopper";
        internal static string run_OpenGrasshopper_Name => "Open Grasshopper file…";
        internal static string run_Record_Name => "Record Data";
        internal static string run_Timeout_Name => "Terminate after x milliseconds";
        /// <summary>
        /// Per the label, 0 means no timeout.
        /// </summary>
        internal static string run_Msg_Timeout_Name => "Timeout (ms), 0 for none";
        internal static string run_Msg_MinInOut_Desc => "The file needs one Loop Input and one Loop Output";
    }
}
