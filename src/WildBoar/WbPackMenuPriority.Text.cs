using System;

namespace WildBoar
{
    public partial class WbPackMenuPriority
    {
        private static string CombineText(string a, string b)
        {
            return a + b;
        }

        /// <summary>The exception's message, as the messages show it.</summary>
        private static string DescribeException(Exception ex)
        {
            return ex.Message;
        }
    }
}
