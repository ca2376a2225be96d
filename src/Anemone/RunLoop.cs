/*
 * Runs an embedded Grasshopper document over and over as a loop, driven by a single component. The
 * user picks a .gh file, which is loaded, stored as bytes with this component, and searched for
 * one loop-input and one loop-output component. Their extra outputs and inputs become this
 * component's inputs and outputs through two mapping lists. Each solve fills the loop data from
 * the inputs, then repeatedly hands the counter and data to the loop input, re-solves the embedded
 * document and copies back what the loop output computed, recording each iteration if asked. In
 * timer mode each solve advances one iteration using TimerCounter, which RestartLoop sets back to
 * zero.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using System.Windows.Forms;
using Grasshopper;
using System.IO;
using Grasshopper.GUI;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Diagnostics;

namespace Anemone
{
    public partial class RunLoop : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Data carried from one iteration to the next: each iteration gives a duplicate to the
        /// loop input, then replaces this with a duplicate of the loop output's data.
        /// </summary>
        GH_Structure<IGH_Goo> _LoopData;
        /// <summary>
        /// Per-iteration snapshots collected while RecordData is on; they are sent to the outputs
        /// instead of the final LoopData.
        /// </summary>
        GH_Structure<IGH_Goo> RecordedData;
        bool RecordData;
        bool UseTimer;
        /// <summary>
        /// Index of the next iteration in timer mode; zero means the next solve clears the loop
        /// state and seeds it from the inputs again.
        /// </summary>
        internal int TimerCounter;
        OpenFileDialog open;
        string filepath;
        /// <summary>
        /// The first loop-input and loop-output components found in doc; SolveInstance only warns
        /// and returns while either is null.
        /// </summary>
        LoopInput ls;
        LoopOutput le;
        /// <summary>
        /// InputMap pairs an own input index with a loop-input output index, using -1 as the own
        /// index where no input was made; OutputMap pairs a loop-output input index with an own
        /// output index, using -1 where no output was made.
        /// </summary>
        MappingList InputMap;
        MappingList OutputMap;
        GH_Document doc;
        /// <summary>
        /// Binary archive of the loaded document, written with this component so Read can rebuild
        /// doc without the original file.
        /// </summary>
        byte[] docBytes;
        /// <summary>
        /// Timeout in milliseconds for one solve; zero turns the check off.
        /// </summary>
        long TimeOutVal;
        Stopwatch SafeStop;

        public override Guid ComponentGuid
        {
            get
            {
                return GuidsBase.Anemone04.OutOfCoreLoop;
            }
        }
        protected override Bitmap Internal_Icon_24x24
        {
            get
            {
                return My.Resources.Resources.Run_Loop;
            }
        }
        internal GH_Structure<IGH_Goo> LoopData
        {
            get
            {
                return _LoopData;
            }
            set
            {
                _LoopData = value;
            }
        }

        public override void CreateAttributes()
        {
            m_attributes = new RunLoopAttributes(this);
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("timer", UseTimer);
            while (true)
            {
                writer.SetString("inputMap", InputMap.Serialize());
                writer.SetString("outputMap", OutputMap.Serialize());
                writer.SetBoolean("record", RecordData);
                writer.SetInt64("timeout", TimeOutVal);

                // The flag stored under "notdocument" is 1 when the document bytes follow and 0
                // when there are none; Read checks it before asking for the byte array.
                if (docBytes != null)
                {
                    writer.SetByte("notdocument", 1);
                    writer.SetByteArray("document", docBytes);
                }
                else
                {
                    writer.SetByte("notdocument", 0);
                }

                return base.Write(writer);
            }
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // The mapping lists are restored from text, so the existing input and output
            // parameters line up with the loop components again without being rebuilt.
            InputMap = MappingList.FromString(reader.GetString("inputMap"));
            OutputMap = MappingList.FromString(reader.GetString("outputMap"));

            if (reader.GetByte("notdocument") == 1)
            {
                docBytes = reader.GetByteArray("document");

                if (docBytes != null && docBytes.Length != 0)
                {
                    GH_Archive a = new GH_Archive();
                    a.Deserialize_Binary(docBytes);

                    GH_Document pdoc = new GH_Document();
                    // Counts how many of the two loop components have been found, so the scan can
                    // stop as soon as both are set.
                    int i = 0;

                    if (a.ExtractObject(pdoc, "document"))
                    {
                        doc = pdoc;
                    }

                    // If extraction fails, doc keeps whatever it held before, so this warning only
                    // appears when no document is held at all.
                    if (doc != null)
                    {
                        ls = null;
                        le = null;

                        foreach (IGH_DocumentObject obj in doc.Objects)
                        {
                            if (obj is GH_Component)
                            {
                                GH_Component comp = (GH_Component)obj;
                                // The null tests keep the first match of each kind; any later
                                // duplicates are ignored.
                                if (comp.ComponentGuid == GuidsBase.Anemone04.OutOfCoreInput & ls == null)
                                {
                                    ls = (LoopInput)comp;
                                    i++;
                                }
                                if (comp.ComponentGuid == GuidsBase.Anemone04.OutOfCoreOutput & le == null)
                                {
                                    le = (LoopOutput)comp;
                                    i++;
                                }
                            }
                            if (ls != null & le != null & i == 2) break;
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unable to find loop components in your file. Maybe the file location changed?");
                    }
                }
            }

            TimeOutVal = reader.GetInt64("timeout");
            RecordData = reader.GetBoolean("record");
            UseTimer = reader.GetBoolean("timer");
            // Called after the flags are restored so the label under the component matches them.
            UpdateMessage();

            return base.Read(reader);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            while (true)
            {
                // Input 0 is the iteration count N, default 0; it is the only input kept when the
                // mapped inputs are rebuilt.
                pManager.AddIntegerParameter(My.Resources.Strings.run_Count_Name, My.Resources.Strings.run_Count_NickName, My.Resources.Strings.run_Count_Desc, GH_ParamAccess.item, 0);
                break;
            }
        }
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            while (true)
            {
                base.AppendAdditionalComponentMenuItems(menu);

                // Opening the embedded document is only enabled when one is loaded.
                Menu_AppendItem(menu, My.Resources.Strings.run_OpenInGH_Name, new EventHandler((a, b) => OpenInGH()), doc != null);
                Menu_AppendItem(menu, My.Resources.Strings.run_OpenGrasshopper_Name, new EventHandler((a, b) => OpenFile()));
                Menu_AppendSeparator(menu);
                Menu_AppendItem(menu, My.Resources.Strings.run_Record_Name, new EventHandler((a, b) => RecordSwitch()), true, RecordData);
                ToolStripMenuItem item2 = Menu_AppendItem(menu, My.Resources.Strings.run_Timeout_Name, null, My.Resources.Resources.stop20x20morph);
                Menu_AppendItem(item2.DropDown, My.Resources.Strings.run_Msg_Timeout_Name, null, false, false);
                // Text box for TimeOutVal; keystrokes are filtered by TimeKeyDown and the text is
                // parsed by TimeTextChange.
                Menu_AppendTextItem(item2.DropDown, TimeOutVal.ToString(), new GH_MenuTextBox.KeyDownEventHandler(TimeKeyDown), new GH_MenuTextBox.TextChangedEventHandler(TimeTextChange), true);
                Menu_AppendItem(menu, My.Resources.Strings.run_Msg_Timeout_Name, new EventHandler((a, b) => TimerSwitch()), true, UseTimer);
                Menu_AppendSeparator(menu);

                break;
            }
        }
        private void TimeKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is suppressed unless it is a top-row digit, a numpad digit or Backspace.
            bool suppress = true;
            while (true)
            {
                if (e.KeyData >= Keys.D0 && e.KeyData <= Keys.D9)
                {
                    suppress = false;
                }
                if (e.KeyData >= Keys.NumPad0 && e.KeyData <= Keys.NumPad9)
                {
                    suppress = false;
                }
                if (e.KeyData == Keys.Back)
                {
                    suppress = false;
                }

                e.SuppressKeyPress = suppress;
                break;
            }
        }
        private void TimeTextChange(GH_MenuTextBox sender, string text)
        {
            long time = 0;
            while (true)
            {
                // Text that doesn't parse as a long, including an empty box, sets the timeout to
                // 0, which turns the check off.
                if (!long.TryParse(text, out time))
                    TimeOutVal = 0;
                else
                    TimeOutVal = time;
                break;
            }
        }
        internal void OpenFromFilepath()
        {
            int OutCount;
            GH_IO.Serialization.GH_Archive a;

            // Refuses to embed the file that is currently open on the active canvas.
            if (Grasshopper.Instances.ActiveCanvas.Document != null)
            {
                if (Grasshopper.Instances.ActiveCanvas.Document.FilePath != null && Grasshopper.Instances.ActiveCanvas.Document.FilePath == filepath)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "File already open");
                    OnDisplayExpired(true);
                    return;
                }
            }

            GH_Document ndoc = new GH_Document();
            bool loaded = false;
            OutCount = 0;
            // The path is needed while loading and is cleared again before the document is
            // archived into docBytes.
            ndoc.FilePath = filepath;

            try
            {
                a = new GH_IO.Serialization.GH_Archive();
                if (a.ReadFromFile(filepath) && a.ExtractObject(ndoc, "document"))
                {
                    // Only after both reading and extraction succeed is the previous doc disposed
                    // and replaced; on failure doc is left as it was.
                    ndoc.DestroyProxySources();
                    if (doc != null)
                    {
                        doc.Dispose();
                    }
                    doc = ndoc;
                    loaded = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from reading are shown in a message box; loaded stays false, so the
                // count check below then warns.
                ProjectData.SetProjectError(ex);
                Interaction.MsgBox(ex.Message);
                ProjectData.ClearProjectError();
            }

            if (loaded)
            {
                a = new GH_IO.Serialization.GH_Archive();
                // Clearing the path keeps the file location out of the stored archive.
                doc.FilePath = null;
                a.AppendObject(doc, "document");
                docBytes = a.Serialize_Binary();

                ls = null;
                le = null;

                // OutCount reaches 2 only when both a loop input and a loop output exist in the
                // document.
                foreach (IGH_DocumentObject obj in doc.Objects)
                {
                    if (obj is GH_Component)
                    {
                        GH_Component comp = (GH_Component)obj;

                        if (comp.ComponentGuid == GuidsBase.Anemone04.OutOfCoreInput & ls == null)
                        {
                            ls = (LoopInput)comp;
                            OutCount++;
                        }
                        if (comp.ComponentGuid == GuidsBase.Anemone04.OutOfCoreOutput & le == null)
                        {
                            le = (LoopOutput)comp;
                            OutCount++;
                        }
                    }

                    if (ls != null & le != null) break;
                }
            }
            // With fewer than two loop components the existing parameters and maps are left
            // untouched, and only the warning is added.
            if (OutCount != 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, My.Resources.Strings.run_Msg_MinInOut_Desc);
            }

            if (OutCount == 2)
            {
                int i;
                // Input 0, the count, is kept; every other input and every output is removed so
                // the new ones start at fixed indices.
                for (i = Params.Input.Count - 1; i >= 1; i--)
                {
                    Params.UnregisterInputParameter(Params.Input[i], true);
                }
                for (i = Params.Output.Count - 1; i >= 0; i--)
                {
                    Params.UnregisterOutputParameter(Params.Output[i], true);
                }

                InputMap.Clear();
                // Loop-input outputs from index 2 on are mapped. Example: outputs 0..4 with only
                // output 3's nickname containing "Out of Core" register inputs 1 and 2, giving
                // InputMap (1,2), (-1,3), (2,4).
                for (i = 2; i <= ls.Params.Output.Count - 1; i++)
                {
                    IGH_Param source = ls.Params.Output[i];
                    if (source.NickName.Contains("Out of Core"))
                    {
                        InputMap.Add(-1, i);
                    }
                    else
                    {
                        Param_GenericObject param = new Param_GenericObject();
                        param.Name = source.NickName;
                        param.NickName = source.NickName;
                        param.Access = GH_ParamAccess.tree;
                        param.Optional = true;
                        Params.RegisterInputParam(param);
                        InputMap.Add(Params.Input.Count - 1, i);
                    }
                }

                OutputMap.Clear();
                for (i = 2; i <= le.Params.Input.Count - 1; i++)
                {
                    IGH_Param target = le.Params.Input[i];
                    // Loop-output inputs whose nickname contains "Internal" get no output (-1);
                    // each of the others becomes a tree output at the next output index.
                    if (target.NickName.Contains("Internal"))
                    {
                        OutputMap.Add(i, -1);
                    }
                    else
                    {
                        Param_GenericObject param = new Param_GenericObject();
                        param.Name = target.NickName;
                        param.NickName = target.NickName;
                        param.Access = GH_ParamAccess.tree;
                        Params.RegisterOutputParam(param);
                        OutputMap.Add(i, Params.Output.Count - 1);
                    }
                }
            }

            // Parameters are announced and a new solve is started even when no mapping was
            // rebuilt.
            Params.OnParametersChanged();
            ExpireSolution(true);
        }

        private void OpenInGH()
        {
            GH_DocumentServer ghds = Grasshopper.Instances.DocumentServer;
            GH_Canvas canvas = null;

            if (doc == null) return;

            SetPassword pass = null;

            // If the document holds a SetPassword component (the last one found is used), the text
            // typed in the input box must equal its pass value before the document opens.
            foreach (var obj in doc.Objects)
            {
                if (obj is GH_Component)
                {
                    GH_Component comp = (GH_Component)obj;
                    if (comp.ComponentGuid == GuidsBase.Anemone04.OutOfCorePassword)
                    {
                        pass = comp as SetPassword;
                    }
                }
            }

            if (pass != null)
            {
                if (Interaction.InputBox("Enter Password", "Out of Core", string.Empty, -1, -1) != pass.pass)
                {
                    Interaction.MsgBox("Incorrect Password. Press OK to Exit.", MsgBoxStyle.OkOnly, "Error");
                    return;
                }
            }

            // A duplicate is opened, so edits made on the canvas don't change doc or docBytes.
            GH_Document activeDoc = GH_Document.DuplicateDocument(doc);
            ghds.AddDocument(activeDoc);
            canvas = Grasshopper.Instances.ActiveCanvas;
            if (canvas != null)
            {
                canvas.Document = activeDoc;
                canvas.Document.IsModified = false;
                canvas.Refresh();
            }
            // Lets pending UI messages run so the canvas shows the new document before it solves.
            Application.DoEvents();
            activeDoc.NewSolution(false);
        }

        private void RecordSwitch()
        {
            RecordData = !RecordData;

            UpdateMessage();
            ExpireSolution(true);
            // Toggling recording resets the loop state, so a timer loop starts again from
            // iteration 0.
            RestartLoop();
        }

        private void TimerSwitch()
        {
            UseTimer = !UseTimer;

            UpdateMessage();
            RestartLoop();
        }

        private void UpdateMessage()
        {
            // Label shown under the component for each of the four combinations of recording and
            // timer.
            if (!RecordData & !UseTimer)
                Message = "";
            else if (!RecordData & UseTimer)
                Message = "Timer";
            else if (RecordData & UseTimer)
                Message = "Rec+Timer";
            else if (RecordData & !UseTimer)
                Message = "Record";

            OnDisplayExpired(true);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int N = 0;
            GH_Structure<IGH_Goo> usethis;

            if (ls == null | le == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Components not found. Please open Grasshopper file");
                return;
            }

            // The loop input's outputs and the loop output's inputs must match in count, since
            // data passes index by index from one to the other.
            if (ls.Params.Output.Count != le.Params.Input.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input Data and Output Data Count Mismatch");
                return;
            }

            // Times this solve only; in timer mode the timeout therefore applies to each
            // single-step solve, not to the whole loop.
            SafeStop.Restart();

            if (UseTimer)
            {
                if (!DA.GetData(0, ref N))
                    return;

                // Start of a timer loop: all loop data is cleared and the mapped inputs are merged
                // in as the first LoopData.
                if (TimerCounter == 0)
                {
                    LoopData.Clear();
                    RecordedData.Clear();
                    le.LoopData.Clear();
                    ls.LoopData.Clear();

                    usethis = LoopData;
                    DataManagement.MergeWithMap(ref usethis, this, InputMap);
                    LoopData = usethis;
                }

                // Steps while the counter is at most N; the loop output's exit flag is ignored at
                // counter 0, so at least one iteration runs. With N = 2, solves at counters 0, 1
                // and 2 each run one iteration; later solves only send the outputs again.
                if (TimerCounter <= N & (!le.ExitLoop | TimerCounter == 0))
                {
                    ls.Counter = TimerCounter;
                    ls.LoopData = LoopData.Duplicate();
                    // Counter and data must be set on the loop input before the document is
                    // expired, so the embedded solution reads them; the loop output then collects
                    // and computes the result.
                    doc.ExpireSolution();
                    le.CollectData();
                    le.ComputeData();
                    LoopData = le.LoopData.Duplicate();

                    if (RecordData)
                    {
                        usethis = LoopData;
                        DataManagement.RecordData(ref usethis, ref RecordedData, TimerCounter);
                        LoopData = usethis;
                    }

                    // Checked, so reaching int.MaxValue throws instead of wrapping to a negative
                    // counter.
                    checked
                    {
                        TimerCounter++;
                    }

                    if (SafeStop.ElapsedMilliseconds > TimeOutVal & TimeOutVal > 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Process timed out");
                        // After a timeout the counter is pushed past N, so later solves stop
                        // stepping until RestartLoop sets it to zero.
                        TimerCounter = checked(N + 1);
                    }
                }
            }
            else
            {
                if (!DA.GetData(0, ref N))
                    return;

                LoopData.Clear();
                RecordedData.Clear();
                le.LoopData.Clear();
                ls.LoopData.Clear();

                usethis = LoopData;
                DataManagement.MergeWithMap(ref usethis, this, InputMap);
                LoopData = usethis;

                // The bound is inclusive: N = 3 runs i = 0..3, four iterations, and N = 0 still
                // runs one.
                for (int i = 0; i <= N; i++)
                {
                    ls.Counter = i;
                    ls.LoopData = LoopData.Duplicate();
                    doc.ExpireSolution();
                    le.CollectData();
                    le.ComputeData();
                    LoopData = le.LoopData.Duplicate();

                    if (RecordData)
                    {
                        usethis = LoopData;
                        DataManagement.RecordData(ref usethis, ref RecordedData, i);
                        LoopData = usethis;
                    }

                    // The timeout is checked only after an iteration finishes, so one slow
                    // iteration can run past the limit.
                    if (SafeStop.ElapsedMilliseconds > TimeOutVal & TimeOutVal != 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Process timed out");
                        break;
                    }

                    // Exit is checked after recording and the timeout, so the iteration that
                    // raised the exit flag is still kept.
                    if (le.ExitLoop)
                        break;
                }
            }

            SafeStop.Stop();

            // When recording, the snapshots of every iteration are sent to the outputs instead of
            // the final state.
            if (RecordData)
            {
                DataManagement.DispatchWithMap(ref RecordedData, ref DA, OutputMap);
            }
            else
            {
                usethis = LoopData;
                DataManagement.DispatchWithMap(ref usethis, ref DA, OutputMap);
                LoopData = usethis;
            }
        }

        internal void RestartLoop()
        {
            // Next timer solve will seed fresh data; LoopData itself is cleared only when a loop
            // input is present.
            TimerCounter = 0;
            while (true)
            {
                if (ls != null)
                {
                    ls.LoopData.Clear();
                    LoopData.Clear();
                }
                RecordedData.Clear();
                if (le != null)
                {
                    le.LoopData.Clear();
                }
                break;
            }
        }
        internal void OpenFile()
        {
            // Single-select dialog limited to .gh files; cancelling leaves every field unchanged.
            open.Filter = "Grasshopper File|*.gh";
            while (true)
            {
                open.Multiselect = false;
                open.Title = "";
                if (open.ShowDialog(Grasshopper.Instances.DocumentEditor) == System.Windows.Forms.DialogResult.OK)
                {
                    filepath = open.FileName;
                    // The undo record is taken before the nickname and parameters change.
                    RecordUndoEvent("Open " + Path.GetFileNameWithoutExtension(open.FileName));
                    NickName = Path.GetFileNameWithoutExtension(filepath);
                    OpenFromFilepath();
                    OnDisplayExpired(true);
                }
                break;
            }
        }
        /// <summary>
        /// Parameters can't be added or removed from the canvas; they only change when a file is
        /// loaded through OpenFromFilepath.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return false;
        }
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return false;
        }
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // Generic tree-access parameter, matching the kind OpenFromFilepath registers.
            Param_GenericObject param = new Param_GenericObject();
            param.Access = GH_ParamAccess.tree;

            param.Name = "Input";
            param.NickName = "In";
            param.Description = "";

            VariableParameterMaintenance();

            return param;
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            VariableParameterMaintenance();
            return true;
        }
    }
}
