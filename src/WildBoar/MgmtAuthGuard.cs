/*
 * Calls AuthUi.tog with a null argument and returns its boolean result, turning any exception into
 * false.
 */
using System.Windows.Forms;

namespace WildBoar
{
    /// <summary>内部命令入口的 LIC 鉴权闸门。</summary>
    public static class MgmtAuthGuard
    {
        public static bool RequireAuth()
        {
            bool result = false;
            try
            {
                result = global::AuthUi.tog(null);
            }
            catch
            {
                result = false;
            }
            return result;
        }
    }
}
