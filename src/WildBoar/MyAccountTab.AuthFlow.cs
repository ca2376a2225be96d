/*
 * Runs the account tab's sign-in check as a resumable step function: each entry either starts a
 * check or resumes after the authentication request finishes. A tab-wide busy flag stops
 * overlapping checks. The saved session is validated against its server, and the tab is filled
 * from the reply, from cached session data, or reset. The busy flag is held across the await and
 * cleared only once the run finishes. Completion or failure is reported through the builder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace WildBoar
{
    public partial class MyAccountTab : UserControl, IManagerTab
    {
        private partial struct AuthFlowMachine : IAsyncStateMachine
        {
            /// <summary>
            /// Entered once to start and once more after the awaited request completes. The field
            /// sub tells the two apart: 0 means resuming after the await, -2 means finished.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int state = sub;
                MyAccountTab owner = Owner;
                try
                {
                    if (state != 0)
                    {
                        // A second start while a check is running finishes at once without doing
                        // anything. It returns before the inner finally, so the running check
                        // keeps the flag.
                        if (owner._busyMe)
                        {
                            sub = -2;
                            Builder.SetResult();
                            return;
                        }

                        // Skipped when resuming, because the flag was already set by the run that
                        // suspended.
                        owner._busyMe = true;
                    }

                    try
                    {
                        try
                        {
                            TaskAwaiter<AuthResult> awaiter = default(TaskAwaiter<AuthResult>);
                            bool hasResult = true;
                            if (state != 0)
                            {
                                // Kept in a field rather than a local so the same session data is
                                // still available after the method resumes.
                                SessionData = Logger.tui();
                                if (MyAccountTab.IsLoggedIn(SessionData))
                                {
                                    // Shows a gray status text on the source label while the
                                    // request is pending.
                                    SetControlText(owner._lblSource, Module1.GetFormatPrefix<string>(unchecked(1868790085u - 221222477u) ^ 2960121946u ^ 3119810812u ^ 1647477353u ^ 1647477353u));
                                    SetControlForeColor(owner._lblSource, Color.Gray);

                                    // A blank or whitespace server URL falls back to Logger.tts.
                                    string serverUrl = IsBlank(SessionData.ServerUrl) ? Logger.tts : SessionData.ServerUrl;
                                    awaiter = AuthClient2.tik(serverUrl, SessionData.Token, Logger.tug()).GetAwaiter();
                                    // If the request is still pending, state 0 is recorded and the
                                    // awaiter stored, and the method returns. Because state is now
                                    // 0, the finally leaves the busy flag set.
                                    if (!awaiter.IsCompleted)
                                    {
                                        state = 0;
                                        sub = 0;
                                        Awaiter = awaiter;
                                        Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                        return;
                                    }
                                }
                                else
                                {
                                    // With no logged-in session, a message is logged and the tab
                                    // refreshed. Setting hasResult false skips result handling.
                                    Logger.tus(Module1.ResolveSeparatorTip<string>(unchecked(187549909u + 713970350u - 1473117432u - 3775456430u) ^ 2727671104u ^ 2727671104u));
                                    owner.RefreshState();
                                    hasResult = false;
                                }
                            }
                            else
                            {
                                // On resume, the stored awaiter is taken back and the field
                                // cleared, and the state is set to -1 so the finally will release
                                // the busy flag.
                                awaiter = Awaiter;
                                Awaiter = default(TaskAwaiter<AuthResult>);
                                state = -1;
                                sub = -1;
                            }

                            if (hasResult)
                            {
                                // GetResult rethrows any failure of the request, which the catch
                                // below handles.
                                AuthResult authResult = awaiter.GetResult();
                                if (authResult.Status == AuthStatus.Success)
                                {
                                    owner.FillFromMe(authResult);
                                    Logger.tus(suj(Module1.nki<string>(unchecked(2438986941u - 2207497525u + 2321185268u - 258924570u)), authResult.Username));
                                }
                                else
                                {
                                    Logger.tus(ConcatStrings(unchecked(new string[]
                                    {
                                        Module1.ResolveSwitchKey<string>(1928957114u + 1819815634u ^ 1271714652u ^ 2817853139u),
                                        authResult.Status.ToString(),
                                        Module1.nif<string>((857969248u ^ 678945605u) - 278875534u ^ 3166724706u),
                                        authResult.ErrorMessage,
                                        Module1.nir<string>((1216437985u ^ 196628636u) + 286650588u)
                                    })));

                                    // A network error keeps showing the cached session. Any other
                                    // non-success status calls Logger.tum and then refreshes the
                                    // tab.
                                    if (authResult.Status == AuthStatus.NetworkError)
                                    {
                                        owner.FillFromCache(SessionData, true);
                                    }
                                    else
                                    {
                                        Logger.tum();
                                        owner.RefreshState();
                                    }
                                }
                            }

                            // Drops the session reference once it is no longer needed.
                            SessionData = null;
                        }
                        catch (Exception ex)
                        {
                            // An exception logs its detail and tries to show cached data from a
                            // fresh session read. Any error during that fallback is ignored, so
                            // the builder still completes normally.
                            Logger.tus(suj(Module1.ResolveAccessibleName<string>(unchecked(1044783575u + 3634497123u) ^ 1312517658u ^ 1312517658u), sul(ex)));
                            try
                            {
                                owner.FillFromCache(Logger.tui(), true);
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        // Only a negative state releases the flag. A run that is suspended at the
                        // await (state 0) still owns it.
                        if (state < 0)
                        {
                            owner._busyMe = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown outside the inner catch reach here, and they fault
                    // the task.
                    sub = -2;
                    Builder.SetException(ex);
                    return;
                }

                sub = -2;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }

            internal static void SetControlText(Control control, string text)
            {
                control.Text = text;
            }

            internal static void SetControlForeColor(Control control, Color color)
            {
                control.ForeColor = color;
            }

            /// <summary>
            /// Treats null, empty and whitespace-only strings alike.
            /// </summary>
            internal static bool IsBlank(string value)
            {
                return string.IsNullOrWhiteSpace(value);
            }

            internal static string ConcatStrings(string[] parts)
            {
                return string.Concat(parts);
            }
        }
    }
}
