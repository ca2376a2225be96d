/*
 * Lets the user choose an Excel file or a folder through Windows dialogs and writes the choice
 * into the component's inputs. PickFile fills input 1 with the file's directory, input 2 with its
 * name without extension, and input 3 with a worksheet name read through EPPlus. PickFolder fills
 * only input 1. Before each input gets its value, its wired sources are removed and InvokeOnMember
 * calls a method, found by name at runtime, on one of its members. Both pickers end with
 * RefreshDisplay, and a cancelled dialog changes nothing.
 */
namespace WildBoar
{
    using Grasshopper.Kernel;
    using Microsoft.CSharp.RuntimeBinder;
    using OfficeOpenXml;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public partial class 读取Excel文件 : WB_Component
    {
        private void PickFile()
        {
            // Only set when the user confirms the dialog.
            string strfile = null;
            using (OpenFileDialog openFileDialog1 = new OpenFileDialog {
                Filter = "Excel文件(*.xls;*.xlsx;*.xlx;*.xlsm)|*.xls;*.xlsx;*.xlx;*.xlsm"
            })
            {
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    strfile = openFileDialog1.FileName;
                    // Wired sources are dropped before the input's displayed value is replaced.
                    this.Params.Input[1].RemoveAllSources();
                    InvokeOnMember(this.Params.Input[1], Module1.ResolveLogSuffix<string>(1278355452u), Module1.GetUnknownTokenMessage<string>(1164649731u));
                    this.SetParamDisplay(1, Path.GetDirectoryName(strfile));
                    this.Params.Input[2].RemoveAllSources();
                    InvokeOnMember(this.Params.Input[2], Module1.ResolveStateKey<string>(2688399076u), Module1.ResolveLaunchText<string>(3983777110u));
                    this.SetParamDisplay(2, Path.GetFileNameWithoutExtension(strfile));

                    // Any failure to open or read the workbook is swallowed, so the folder and
                    // name stay set and RefreshDisplay still runs.
                    try
                    {
                        using (ExcelPackage package = new ExcelPackage(new FileInfo(strfile)))
                        {
                            // Each sheet overwrites input 3, so a workbook with sheets A and B
                            // leaves B; a workbook with no sheets leaves input 3 as it was.
                            foreach (ExcelWorksheet worksheet in package.Workbook.Worksheets)
                            {
                                this.SetParamDisplay(3, worksheet.Name);
                            }
                        }
                    }
                    catch
                    {
                    }
                    this.RefreshDisplay();
                }
            }
        }

        /// <summary>
        /// Same flow as PickFile, but only for input 1, and with no workbook read.
        /// </summary>
        private void PickFolder()
        {
            using (FolderBrowserDialog openFileDialog1 = new FolderBrowserDialog())
            {
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    this.Params.Input[1].RemoveAllSources();
                    InvokeOnMember(this.Params.Input[1], Module1.GetDigitsSettingName<string>(2791015843u), Module1.ResolveFallbackKey<string>(3769288866u));
                    this.SetParamDisplay(1, openFileDialog1.SelectedPath);
                    this.RefreshDisplay();
                }
            }
        }

        /// <summary>
        /// Reads the member named memberName on target, then calls the parameterless method
        /// methodName on the returned value and discards any result.
        /// </summary>
        private static void InvokeOnMember(object target, string memberName, string methodName)
        {
            // Binding happens at run time, with this class as the access context, so a wrong name
            // throws RuntimeBinderException.
            CallSite<Func<CallSite, object, object>> getSite = CallSite<Func<CallSite, object, object>>.Create(
                Binder.GetMember(CSharpBinderFlags.None, memberName, typeof(读取Excel文件),
                    new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            CallSite<Action<CallSite, object>> invokeSite = CallSite<Action<CallSite, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, methodName, null, typeof(读取Excel文件),
                    new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            // The member read runs first, and its value is the receiver for the invoke.
            invokeSite.Target(invokeSite, getSite.Target(getSite, target));
        }
    }
}
