/*
 * Small text, error and font helpers for the account tab, and the fields of a struct-based async
 * state machine for its sign-in: the owning tab, the builder, the pending awaiter and the session.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace WildBoar
{
    public partial class MyAccountTab : UserControl, IManagerTab
    {
        private static string JoinText(string first, string second) => first + second;

        /// <summary>
        /// Gives e.g. "IOException: message", so the kind of failure shows with its text.
        /// </summary>
        private static string DescribeException(Exception ex) => ex.GetType().Name + ": " + ex.Message;

        /// <summary>
        /// The caller owns the returned Font and must dispose it.
        /// </summary>
        private static Font CreateFont(string family, float size) => new Font(family, size);

        private static string spv(string first, string second) => first + second;

        private static string spu(Exception ex) => ex.Message;

        private partial struct AuthFlowMachine
        {
            /// <summary>Where the machine is: -1 running, 0 waiting on the server, -2 done.</summary>
            public int sub;
            public MyAccountTab Owner;
            public AsyncVoidMethodBuilder Builder;
            public TaskAwaiter<AuthResult> Awaiter;
            public AuthSessionData SessionData;

            internal static string suj(string first, string second) => first + second;

            internal static string sul(Exception ex) => ex.Message;
        }
    }
}
