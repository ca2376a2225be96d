/*
 * Lets the user choose where the component writes its output, using Windows file or folder
 * dialogs, or clear that choice. After a successful pick, the chosen folder goes into input 1 and,
 * for files, the name without extension goes into input 2. The affected inputs are then detached
 * from wired sources and a dynamically bound call runs on each one. Every path ends by refreshing
 * the port display and pending state and expiring the solution. The dynamic call sites live in
 * static holders, are created on first use and are shared by every instance; ReadParamItem reads
 * an input back as a string the same way.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Microsoft.CSharp.RuntimeBinder;

namespace WildBoar
{
    public partial class TextWriter : WB_Component
    {
        /// <summary>
        /// Nothing changes if the dialog is cancelled; only the OK branch touches inputs, display
        /// or solution state.
        /// </summary>
        private void PickFile()
        {
            // Stays null unless the dialog returns OK.
            string fileName = null;
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                // The filter text comes from a Module1 lookup rather than a literal.
                openFileDialog.Filter = Module1.nih<string>(unchecked((4045545216u - 1367627732u ^ 4184827466u) - 1760863086u) ^ 2317101722u ^ 2317101722u);

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    fileName = openFileDialog.FileName;
                    // For a picked file named report.txt, input 2 shows "report" and input 1 shows
                    // whatever GetParentFolder returns for the full path.
                    SetParamDisplay(1, GetParentFolder(fileName));
                    SetParamDisplay(2, Path.GetFileNameWithoutExtension(fileName));

                    // Disconnecting wires means input 1 no longer takes its data from upstream
                    // components.
                    Params.Input[1].RemoveAllSources();
                    // Each site is built only when its static field is still null, so the binder
                    // runs once and later picks reuse the cached delegate. The member name comes
                    // from a Module1 lookup.
                    if (TextWriter.DynamicCallSitesA.SetObjectSite == null)
                    {
                        TextWriter.DynamicCallSitesA.SetObjectSite = CallSite<Action<CallSite, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, Module1.njj<string>(unchecked(3359850735u - 502057990u - 2274215880u)), null, typeof(TextWriter), new[]
                        {
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                        }));
                    }
                    if (TextWriter.DynamicCallSitesA.GetObjectSite == null)
                    {
                        TextWriter.DynamicCallSitesA.GetObjectSite = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, Module1.GetInputTooltip<string>(unchecked(4206093254u + 3243140758u - 4082339423u + 239488529u)), typeof(TextWriter), new[]
                        {
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                        }));
                    }
                    // The inner site reads a member of input 1, and the outer site calls a
                    // parameterless method on the object that member returns, discarding the
                    // result.
                    TextWriter.DynamicCallSitesA.SetObjectSite.Target(TextWriter.DynamicCallSitesA.SetObjectSite, TextWriter.DynamicCallSitesA.GetObjectSite.Target(TextWriter.DynamicCallSitesA.GetObjectSite, Params.Input[1]));

                    // Input 2 repeats the same detach-then-invoke pattern with its own separately
                    // cached pair of sites.
                    Params.Input[2].RemoveAllSources();
                    if (TextWriter.DynamicCallSitesA.SetObjectSiteAlt == null)
                    {
                        TextWriter.DynamicCallSitesA.SetObjectSiteAlt = CallSite<Action<CallSite, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, Module1.niq<string>(unchecked(3769219852u + 3592034839u + 1406462853u)), null, typeof(TextWriter), new[]
                        {
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                        }));
                    }
                    if (TextWriter.DynamicCallSitesA.GetObjectSiteAlt == null)
                    {
                        TextWriter.DynamicCallSitesA.GetObjectSiteAlt = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, Module1.njq<string>(unchecked(3789802637u + 1874787619u)), typeof(TextWriter), new[]
                        {
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                        }));
                    }
                    TextWriter.DynamicCallSitesA.SetObjectSiteAlt.Target(TextWriter.DynamicCallSitesA.SetObjectSiteAlt, TextWriter.DynamicCallSitesA.GetObjectSiteAlt.Target(TextWriter.DynamicCallSitesA.GetObjectSiteAlt, Params.Input[2]));

                    // Only ports 1 and 2 are redrawn, since no other input changed.
                    RefreshPortDisplay(new int[]
                    {
                        1,
                        2
                    });
                    RefreshPendingState();
                    // In Grasshopper, passing false marks the component expired without asking for
                    // an immediate recompute.
                    ExpireSolution(false);
                }
            }
        }

        /// <summary>
        /// Sets only the folder in input 1; any file name already in input 2 is left as it was.
        /// </summary>
        private void PickFolder()
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    SetParamDisplay(1, folderBrowserDialog.SelectedPath);

                    Params.Input[1].RemoveAllSources();
                    if (TextWriter.DynamicCallSitesB.SetObjectSiteB == null)
                    {
                        TextWriter.DynamicCallSitesB.SetObjectSiteB = CallSite<Action<CallSite, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, Module1.ResolveLaunchText<string>(unchecked((2236628912u ^ 1684275590u) + 205479712u)), null, typeof(TextWriter), new[]
                        {
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                        }));
                    }
                    if (TextWriter.DynamicCallSitesB.GetObjectSiteB == null)
                    {
                        TextWriter.DynamicCallSitesB.GetObjectSiteB = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, Module1.nio<string>(unchecked(743933747u - 3684601529u + 2599707904u + 2581473260u) ^ 1942339931u ^ 1942339931u), typeof(TextWriter), new[]
                        {
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                        }));
                    }
                    // Reads a member of input 1, then calls a no-argument method on its result,
                    // using the B-group sites that are independent of the PickFile ones.
                    TextWriter.DynamicCallSitesB.SetObjectSiteB.Target(TextWriter.DynamicCallSitesB.SetObjectSiteB, TextWriter.DynamicCallSitesB.GetObjectSiteB.Target(TextWriter.DynamicCallSitesB.GetObjectSiteB, Params.Input[1]));

                    RefreshPortDisplay(new int[]
                    {
                        1
                    });
                    RefreshPendingState();
                    ExpireSolution(false);
                }
            }
        }

        /// <summary>
        /// Unlike the pick methods, this opens no dialog and leaves wired sources attached. It only
        /// resets the stored path and blanks the displayed text of both inputs.
        /// </summary>
        private void ClearPathSelection()
        {
            _pendingFullPath = null;
            SetParamDisplay(1, string.Empty);
            SetParamDisplay(2, string.Empty);
            RefreshPortDisplay(new int[]
            {
                1,
                2
            });
            RefreshPendingState();
            ExpireSolution(false);
        }

        /// <summary>
        /// Reads a string from input number index in three dynamic steps. It calls a method on this
        /// with the input as the argument, calls a parameterless method on that result, then
        /// converts the outcome to string. A null from the first step yields a null string.
        /// </summary>
        private string ReadParamItem(int index)
        {
            object item = Params.Input[index];

            if (TextWriter.DynamicCallSitesC.GetTextSiteWithWriter == null)
            {
                // UseCompileTimeType binds the receiver as TextWriter, so the simple-name call
                // resolves against this component's own members.
                TextWriter.DynamicCallSitesC.GetTextSiteWithWriter = CallSite<Func<CallSite, TextWriter, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.InvokeSimpleName, Module1.nit<string>(2941515336u ^ 2382945497u), null, typeof(TextWriter), new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
            }
            if (TextWriter.DynamicCallSitesC.GetStringSite == null)
            {
                TextWriter.DynamicCallSitesC.GetStringSite = CallSite<Func<CallSite, object, string>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(string), typeof(TextWriter)));
            }

            object value = TextWriter.DynamicCallSitesC.GetTextSiteWithWriter.Target(TextWriter.DynamicCallSitesC.GetTextSiteWithWriter, this, item);

            object text;
            // This check keeps the second dynamic call from binding against null, which would
            // throw a RuntimeBinderException.
            if (value == null)
            {
                text = null;
            }
            else
            {
                if (TextWriter.DynamicCallSitesC.GetObjectSiteC == null)
                {
                    TextWriter.DynamicCallSitesC.GetObjectSiteC = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, Module1.nki<string>(2599966222u ^ 629316112u), null, typeof(TextWriter), new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
                }
                text = TextWriter.DynamicCallSitesC.GetObjectSiteC.Target(TextWriter.DynamicCallSitesC.GetObjectSiteC, value);
            }
            // A dynamic conversion of null gives a null string. A non-null value that cannot
            // convert to string makes the binder throw at runtime.
            return TextWriter.DynamicCallSitesC.GetStringSite.Target(TextWriter.DynamicCallSitesC.GetStringSite, text);
        }
    }
}
