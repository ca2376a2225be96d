/*
 * Closes a feedback loop with a ClassicLoopStart component, found through whatever is wired into
 * the first input. On each solve the data inputs from index 2 onward are merged into AnyData and,
 * when recording, handed to recData. While the loop is not stopped, is under the start's
 * loopNumber and is within the timeout, AnyData is copied into the start's LoopData, the pass
 * count is raised and the start is expired so another pass runs. When the loop ends, the recorded
 * or the last tree goes to the outputs and pause is set. The item-only and record flags come from
 * menu toggles and are saved through the msg label; variable-parameter callbacks keep outputs at
 * two fewer than inputs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Microsoft.VisualBasic.CompilerServices;

namespace Anemone
{
    /// <summary>
    /// Inputs 0 and 1 are fixed (link and stop); every later input has a tree output at its index
    /// minus two.
    /// </summary>
    public class ClassicLoopEnd : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Timeout in milliseconds, compared with MyStop; zero or a negative value never ends the
        /// loop.
        /// </summary>
        private long TimeOutVal;
        /// <summary>
        /// Backing field kept separate because DataManagement takes the tree by ref.
        /// </summary>
        private GH_Structure<IGH_Goo> _AnyData;
        /// <summary>
        /// Gathers the pass trees while recchk is on; cleared on restart and whenever recording is
        /// toggled.
        /// </summary>
        private GH_Structure<IGH_Goo> recData;
        /// <summary>
        /// Set true when the loop finishes; saved with the document and used on Read to pick the
        /// nickname.
        /// </summary>
        private bool _pause;
        /// <summary>
        /// Passes fed back since the last restart; zeroed when the start reports Clicked.
        /// </summary>
        private int _countEnd;
        /// <summary>
        /// Reset on restart and stopped at loop end; its elapsed milliseconds are checked against
        /// TimeOutVal.
        /// </summary>
        internal Stopwatch MyStop = new Stopwatch();
        /// <summary>
        /// Component message label; Read maps each of its four known texts to one itemchk/recchk
        /// combination.
        /// </summary>
        private string msg;
        /// <summary>
        /// When true, outputs are written only at loop end, not on every pass.
        /// </summary>
        private bool itemchk;
        /// <summary>
        /// When true, recData is fed each pass and dispatched instead of AnyData.
        /// </summary>
        private bool recchk;
        /// <summary>
        /// Refreshed by FindStart before each solve; SolveInstance does nothing further while it is
        /// null.
        /// </summary>
        private ClassicLoopStart ls;
        /// <summary>
        /// Filled from input 1 each solve and cleared at loop end so a stale true does not stop the
        /// next run.
        /// </summary>
        private bool stopLoop;

        public ClassicLoopEnd()
            : base("Loop End", "Loop End", "Ends a loop: hands each pass's data back to its Loop Start and outputs the final or the recorded data.", "Anemone", "Anemone Loops")
        {
            _AnyData = new GH_Structure<IGH_Goo>();
            recData = new GH_Structure<IGH_Goo>();
            // Starts on the label that Read maps to both flags false, matching the fields'
            // defaults.
            msg = Module1.nin<string>(3236428120u);
        }

        protected override Bitmap Internal_Icon_24x24 => My.Resources.Resources.LeBitmapTwo;

        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid => GuidsBase.Anemone04.ClassicLoopEnd;

        /// <summary>
        /// Returns the same tree object as _AnyData, so changes through either are shared.
        /// </summary>
        internal GH_Structure<IGH_Goo> AnyData
        {
            get => _AnyData;
            set => _AnyData = value;
        }

        internal bool pause
        {
            get => _pause;
            set => _pause = value;
        }

        internal int countEnd
        {
            get => _countEnd;
            set => _countEnd = value;
        }

        /// <summary>
        /// Only Backspace and digits pass. KeyData includes modifier bits, so Keys.D5 (53) is
        /// allowed but Shift+5 (53 plus the Shift bit) falls outside 48–57 and is suppressed;
        /// 96–105 covers the numpad digits.
        /// </summary>
        private void TimeKeyDown(object sender, KeyEventArgs e)
        {
            bool suppress = true;
            if (GetKeyData(e) == Keys.Back)
            {
                suppress = false;
            }

            if ((int)GetKeyData(e) >= 48 & (int)GetKeyData(e) <= 57)
            {
                suppress = false;
            }

            if ((int)GetKeyData(e) >= 96 & (int)GetKeyData(e) <= 105)
            {
                suppress = false;
            }

            SetSuppressKeyPress(e, suppress);
        }

        /// <summary>
        /// Text that does not parse, including an empty box or "12a", sets the timeout to 0, which
        /// means no limit.
        /// </summary>
        private void TimeTextChange(GH_MenuTextBox sender, string text)
        {
            long a = 0;
            if (!long.TryParse(text, out a))
            {
                TimeOutVal = 0L;
                return;
            }

            TimeOutVal = a;
        }

        /// <summary>
        /// The three keys here must match those Read uses; base.Write stores the parameters and the
        /// rest of the component state.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetString(Module1.niz<string>(2121285574u), msg);
            writer.SetInt64(Module1.njr<string>(1660998717u), TimeOutVal);
            writer.SetBoolean(Module1.GetResultText<string>(779207830u), pause);
            return base.Write(writer);
        }

        /// <summary>
        /// The flags themselves are not saved; they are rebuilt from msg. A msg that matches none
        /// of the four texts leaves the flags unchanged.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            msg = reader.GetString(Module1.niz<string>(2121285574u));
            TimeOutVal = reader.GetInt64(Module1.njr<string>(1660998717u));
            pause = reader.GetBoolean(Module1.GetResultText<string>(779207830u));
            // Label pairs: one text means both flags true, one both false, one item-only without
            // recording, one recording without item-only.
            if (Operators.CompareString(msg, Module1.nit<string>(2193151795u), false) == 0)
            {
                itemchk = true;
                recchk = true;
            }
            else if (Operators.CompareString(msg, Module1.nin<string>(3236428120u), false) == 0)
            {
                itemchk = false;
                recchk = false;
            }
            else if (Operators.CompareString(msg, Module1.ResolveLabel<string>(3942769093u), false) == 0)
            {
                itemchk = true;
                recchk = false;
            }
            else if (Operators.CompareString(msg, Module1.njo<string>(2933153666u), false) == 0)
            {
                itemchk = false;
                recchk = true;
            }

            SetMessage(msg);
            if (pause)
            {
                SetNickName(this, Module1.ResolveSeparatorText<string>(1243876129u));
            }
            else
            {
                SetNickName(this, Module1.ResolveAccessibleName<string>(1970578974u));
            }

            return base.Read(reader);
        }

        public override void CreateAttributes()
        {
            m_attributes = new ClassicLoopEndAttributes(this);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // Timeout submenu: a disabled, unchecked label item followed by a text box seeded with
            // the current TimeOutVal.
            ToolStripMenuItem toolStripMenuItem = GH_DocumentObject.Menu_AppendItem(menu, Module1.njq<string>(112122864u), null, My.Resources.Resources.stop20x20morph);
            GH_DocumentObject.Menu_AppendItem(toolStripMenuItem.DropDown, Module1.nki<string>(3564149709u), null, false, false);
            GH_DocumentObject.Menu_AppendTextItem(toolStripMenuItem.DropDown, Convert.ToString(TimeOutVal), TimeKeyDown, TimeTextChange, true);
            // The check marks mirror recchk and itemchk; clicking calls the switch handlers, which
            // flip the flag and the label together.
            GH_DocumentObject.Menu_AppendItem(menu, Module1.nkd<string>(4147749789u), recordSwitch, true, recchk);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, Module1.ResolveLaunchText<string>(1160732694u), outputSwitch, true, itemchk);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new LinkParameter());
            pManager.AddBooleanParameter(Module1.nif<string>(1098957228u), Module1.nio<string>(3197603282u), Module1.ResolveSeparatorTip<string>(3163328173u), GH_ParamAccess.item, false);
            // Both fixed inputs are optional: the link is checked by FindStart, and the stop input
            // falls back to its default of false.
            SetOptional(GetInputParams(GetParams())[0], true);
            SetOptional(GetInputParams(GetParams())[1], true);
            pManager.AddGenericParameter(Module1.ResolveSearchText<string>(3214564162u), Module1.GetLabelText<string>(3314985218u), Module1.nif<string>(3883474256u), GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // First output pairs with input 2, the first data input.
            pManager.AddGenericParameter(Module1.GetCopyCheckText<string>(2928268685u), Module1.njz<string>(1484134971u), Module1.GetParseErrorMessage<string>(1421524082u), GH_ParamAccess.tree);
        }

        protected override void BeforeSolveInstance()
        {
            // Finds the start before every solve so rewiring takes effect; FindStart's result is
            // not used here.
            if (GetInputParams(GetParams()).Count > 0)
            {
                FindStart();
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int count = default(int);
            // Without a start, only a warning is shown and no output is set.
            if (ls == null)
            {
                AddRuntimeMessage(this, GH_RuntimeMessageLevel.Warning, Module1.njy<string>(2325778191u));
                return;
            }

            // Clicked is a one-shot restart signal from the start: it is consumed here, so the
            // pass count, stopwatch and both trees reset only once.
            if (ls.Clicked)
            {
                ls.Clicked = false;
                countEnd = 0;
                ResetStopwatch(MyStop);
                if (AnyData != null)
                {
                    AnyData.Clear();
                }

                if (recData != null)
                {
                    recData.Clear();
                }

                SetNickName(this, Module1.nih<string>(687232906u));
            }

            // Rewrites the component Name according to recchk, and only when it differs from the
            // text it is compared with.
            if (recchk)
            {
                if (CompareString(GetName(this), Module1.GetUnexpectedCharMessage<string>(3773477249u), false) != 0)
                {
                    SetName(this, Module1.ResolveSwitchKey<string>(1754598097u));
                }
            }
            else if (CompareString(GetName(this), Module1.nkf<string>(1262839023u), false) != 0)
            {
                SetName(this, Module1.nit<string>(2428583694u));
            }

            // count holds the pass index before this pass; countEnd becomes count + 1 in checked
            // arithmetic, so overflow throws instead of wrapping.
            count = countEnd;
            // If the stop input gives no data, stopLoop keeps its previous field value.
            DA.GetData<bool>(1, ref stopLoop);
            // Each pass hands back only its own data.
            AnyData.Clear();
            // Merges data inputs from index 2 onward into the pass's tree.
            DataManagement.MergeInputData(ref _AnyData, ref DA, 2, this);
            if (recchk)
            {
                // Gives this pass's tree, recData and the pass index to RecordData only while
                // recording is on.
                DataManagement.RecordData(ref _AnyData, ref recData, countEnd);
            }

            // With loopNumber 3, solves at countEnd 0, 1 and 2 feed back (raising it to 3), and
            // the fourth solve takes the end path.
            if (!stopLoop && countEnd < ls.loopNumber)
            {
                // Continues when there is no timeout, or when elapsed time has not passed a
                // positive TimeOutVal; e.g. 1200 ms elapsed against 1000 ends the loop.
                if (TimeOutVal == 0L || !(GetElapsedMilliseconds(MyStop) > TimeOutVal & TimeOutVal > 0L))
                {
                    // In pass-by-pass mode the outputs update on every pass: the recorded tree
                    // when recording, otherwise the current pass.
                    if (!itemchk)
                    {
                        if (recchk)
                        {
                            if (recData != null)
                            {
                                DataManagement.DispatchInputData(ref recData, ref DA, 0);
                            }
                        }
                        else if (AnyData != null)
                        {
                            DataManagement.DispatchInputData(ref _AnyData, ref DA, 0);
                        }
                    }

                    // Data goes back before the start is expired, so the start reads this pass's
                    // data; the early return skips the end handling.
                    CopyTreeToStartParameter();
                    countEnd = checked(count + 1);
                    ls.Counter = countEnd;
                    SetNickName(this, Module1.njv<string>(2984633658u));
                    // Expiring the start with recompute makes it solve again, which brings this
                    // component back for the next pass.
                    ExpireSolutionOf(ls, true);
                    return;
                }

                // Reached only when the timeout has passed.
                SetNickName(this, Module1.GetLabelTooltip<string>(1559805718u));
            }
            else
            {
                // Reached when the stop input is true or countEnd has reached loopNumber.
                SetNickName(this, Module1.njz<string>(3031188384u));
            }

            // End of loop: the final tree is dispatched whatever the item-only setting is, and
            // pause is set.
            StopStopwatch(MyStop);
            pause = true;
            stopLoop = false;
            if (recchk)
            {
                if (recData != null)
                {
                    DataManagement.DispatchInputData(ref recData, ref DA, 0);
                }
            }
            else if (AnyData != null)
            {
                DataManagement.DispatchInputData(ref _AnyData, ref DA, 0);
            }

            if (itemchk)
            {
                if (CompareString(GetName(this), Module1.ResolveLabel<string>(1985099320u), false) == 0)
                {
                    SetName(this, Module1.njy<string>(482175028u));
                }
            }
            else if (CompareString(GetName(this), Module1.nit<string>(2357288180u), false) == 0)
            {
                SetName(this, Module1.nkd<string>(1888101702u));
            }
        }

        /// <summary>
        /// LoopData is cleared and refilled in place, not replaced, because the start holds the
        /// same object. ls is non-null here because SolveInstance returns early otherwise.
        /// </summary>
        private void CopyTreeToStartParameter()
        {
            GH_Structure<IGH_Goo> loopData;
            loopData = ls.LoopData;
            loopData.Clear();
            if (AnyData != null)
            {
                loopData.MergeStructure(AnyData);
            }
        }

        /// <summary>
        /// Flips item-only and moves msg to the label with the same recording state and the new
        /// output state, e.g. the both-false label becomes item-only-without-recording.
        /// </summary>
        private void outputSwitch(object sender, EventArgs e)
        {
            itemchk = !itemchk;
            if (StringEquals(msg, Module1.nin<string>(3236428120u)))
            {
                msg = Module1.ResolveLabel<string>(3942769093u);
            }
            else if (StringEquals(msg, Module1.nit<string>(2193151795u)))
            {
                msg = Module1.njo<string>(2933153666u);
            }
            else if (StringEquals(msg, Module1.ResolveLabel<string>(3942769093u)))
            {
                msg = Module1.nin<string>(3236428120u);
            }
            else if (StringEquals(msg, Module1.njo<string>(2933153666u)))
            {
                msg = Module1.nit<string>(2193151795u);
            }

            SetMessage(msg);
            OnDisplayExpired(true);
        }

        /// <summary>
        /// Flips recording, discards earlier recorded data, and moves msg to the label with the
        /// same item-only state and the new recording state.
        /// </summary>
        private void recordSwitch(object sender, EventArgs e)
        {
            recchk = !recchk;
            if (recData != null)
            {
                recData.Clear();
            }

            if (StringEquals(msg, Module1.nin<string>(3236428120u)))
            {
                msg = Module1.njo<string>(2933153666u);
            }
            else if (StringEquals(msg, Module1.njo<string>(2933153666u)))
            {
                msg = Module1.nin<string>(3236428120u);
            }
            else if (StringEquals(msg, Module1.nit<string>(2193151795u)))
            {
                msg = Module1.ResolveLabel<string>(3942769093u);
            }
            else if (StringEquals(msg, Module1.ResolveLabel<string>(3942769093u)))
            {
                msg = Module1.nit<string>(2193151795u);
            }

            SetMessage(msg);
            OnDisplayExpired(true);
        }

        /// <summary>
        /// Zero sources sets ls to null with a warning; one source is accepted only if its owning
        /// component has the ClassicLoopStart guid; more sources, or a wrong owner, add a message
        /// and leave ls as it was.
        /// </summary>
        private bool FindStart()
        {
            Guid componentGuid = default;
            IGH_DocumentObject val = default;
            var num = true;
            IGH_Param linkInput = GetInputParams(GetParams())[0];
            if (GetSourceCount(linkInput) == 0)
            {
                ls = null;
                AddRuntimeMessage(this, GH_RuntimeMessageLevel.Warning, Module1.nkf<string>(3125325239u));
                num = false;
            }
            else if (GetSourceCount(linkInput) == 1)
            {
                componentGuid = GuidsBase.Anemone04.ClassicLoopStart;
                // Sources[0] is a parameter; its attributes' Parent leads to the component that
                // owns it, and that component's guid is compared.
                if (GetComponentGuid(GetDocObject(GetParentAttributes(GetAttributes(GetSources(linkInput)[0])))) == componentGuid)
                {
                    val = GetDocObject(GetParentAttributes(GetAttributes(GetSources(linkInput)[0])));
                    ls = val as ClassicLoopStart;
                }
                else
                {
                    AddRuntimeMessage(this, GH_RuntimeMessageLevel.Error, Module1.GetUnexpectedCharMessage<string>(1723308988u));
                    num = false;
                }
            }
            else
            {
                AddRuntimeMessage(this, GH_RuntimeMessageLevel.Warning, Module1.GetLabelTooltip<string>(1088610322u));
                num = false;
            }

            // Also flags a start whose output count differs from this component's input count,
            // even when the start was found.
            if (ls != null && GetOutputParams(GetComponentParamServer(ls)).Count != GetInputParams(GetParams()).Count)
            {
                AddRuntimeMessage(this, GH_RuntimeMessageLevel.Warning, Module1.njj<string>(589086627u));
                num = false;
            }

            return num;
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Blocks inserts on the output side and at indices 0 and 1, so the link and stop
            // inputs stay first.
            if (side != GH_ParameterSide.Input || index <= 1)
            {
                return false;
            }

            return true;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Also refuses when only three inputs exist: with 3, nothing can be removed; with 4,
            // index 2 or 3 can be.
            if (side != GH_ParameterSide.Input || index <= 1 || GetInputParams(GetParams()).Count <= 3)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the matching output first, at index minus two, then returns the new input;
        /// inserting input 3 adds output 1.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_GenericObject val = CreateGenericParam();
            SetName(val, Module1.nin<string>(516879897u));
            SetNickName(val, Module1.niu<string>(1465258278u));
            val.Access = GH_ParamAccess.tree;
            RegisterOutputParamAt(GetParams(), val, checked(index - 2));

            Param_GenericObject val2 = CreateGenericParam();
            SetName(val2, Module1.nkg<string>(3645368947u));
            SetNickName(val2, Module1.nip<string>(1295398319u));
            val2.Access = GH_ParamAccess.tree;
            return val2;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Drops the output paired with the removed input and marks the start as Clicked, so
            // the next solve resets the loop state.
            UnregisterOutputParam(GetParams(), GetOutputParams(GetParams())[checked(index - 2)]);
            if (ls != null)
            {
                ls.Clicked = true;
            }

            return true;
        }

        public void VariableParameterMaintenance()
        {
            GH_ComponentParamServer @params = GetParams();
            // Nicknames are renumbered from input 2 and output 0, leaving the fixed inputs alone.
            Naming.FixInputNicknames(ref @params, 2);
            Naming.FixOutputNicknames(ref @params, 0);
            if (GetOutputParams(GetParams()).Count + 2 != GetInputParams(GetParams()).Count)
            {
                RepairParameterMatching();
            }
        }

        /// <summary>
        /// Adds or removes one output per call and repeats through VariableParameterMaintenance
        /// until outputs + 2 equals inputs; e.g. 5 inputs with 1 output adds two outputs. The &gt;=
        /// branch removes the last output when there are too many.
        /// </summary>
        private void RepairParameterMatching()
        {
            if (GetOutputParams(GetParams()).Count + 2 == GetInputParams(GetParams()).Count)
            {
                return;
            }

            if (GetOutputParams(GetParams()).Count + 2 >= GetInputParams(GetParams()).Count)
            {
                UnregisterOutputParam(GetParams(), GetOutputParams(GetParams())[GetOutputParams(GetParams()).Count - 1]);
            }
            else
            {
                RegisterOutputParam(GetParams(), CreateGenericParam());
            }

            VariableParameterMaintenance();
        }

        /// <summary>
        /// Thin wrappers from here on; each forwards to one Grasshopper, WinForms, Stopwatch or
        /// Visual Basic runtime member.
        /// </summary>
        internal static Stopwatch CreateStopwatch()
        {
            return new Stopwatch();
        }

        internal void SetMessage(string message)
        {
            base.Message = message;
        }

        internal static void SetNickName(GH_InstanceDescription description, string nickName)
        {
            description.NickName = nickName;
        }

        internal static Keys GetKeyData(KeyEventArgs e)
        {
            return e.KeyData;
        }

        internal static void SetSuppressKeyPress(KeyEventArgs e, bool suppress)
        {
            e.SuppressKeyPress = suppress;
        }

        internal static void WriteString(GH_IWriter writer, string key, string value)
        {
            writer.SetString(key, value);
        }

        internal static void WriteBoolean(GH_IWriter writer, string key, bool value)
        {
            writer.SetBoolean(key, value);
        }

        internal static void WriteInt64(GH_IWriter writer, string key, long value)
        {
            writer.SetInt64(key, value);
        }

        internal bool WriteBase(GH_IWriter writer)
        {
            return base.Write(writer);
        }

        internal static string ReadString(GH_IReader reader, string key)
        {
            return reader.GetString(key);
        }

        internal static bool ReadBoolean(GH_IReader reader, string key)
        {
            return reader.GetBoolean(key);
        }

        internal static long ReadInt64(GH_IReader reader, string key)
        {
            return reader.GetInt64(key);
        }

        /// <summary>
        /// Visual Basic comparison with textCompare false is binary: it returns 0 on equality and
        /// treats null as an empty string.
        /// </summary>
        internal static int CompareString(string left, string right, bool textCompare)
        {
            return Operators.CompareString(left, right, textCompare);
        }

        internal bool ReadBase(GH_IReader reader)
        {
            return base.Read(reader);
        }

        internal static ToolStripMenuItem AppendMenuItem(ToolStrip menu, string text, EventHandler click, Image icon)
        {
            return GH_DocumentObject.Menu_AppendItem(menu, text, click, icon);
        }

        internal static ToolStripDropDown GetDropDown(ToolStripDropDownItem item)
        {
            return item.DropDown;
        }

        internal static ToolStripMenuItem AppendCheckableMenuItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            return GH_DocumentObject.Menu_AppendItem(menu, text, click, enabled, @checked);
        }

        internal static string LongToString(long value)
        {
            return Conversions.ToString(value);
        }

        internal static ToolStripTextBox AppendMenuTextBox(ToolStripDropDown menu, string text, GH_MenuTextBox.KeyDownEventHandler keyDown, GH_MenuTextBox.TextChangedEventHandler textChanged, bool lockOnFocus)
        {
            return GH_DocumentObject.Menu_AppendTextItem(menu, text, keyDown, textChanged, lockOnFocus);
        }

        internal static ToolStripSeparator AppendMenuSeparator(ToolStrip menu)
        {
            return GH_DocumentObject.Menu_AppendSeparator(menu);
        }

        internal static int AddInputParameter(GH_InputParamManager pManager, IGH_Param param)
        {
            return pManager.AddParameter(param);
        }

        internal static int AddBooleanInputParameter(GH_InputParamManager pManager, string name, string nickName, string description, GH_ParamAccess access, bool defaultValue)
        {
            return pManager.AddBooleanParameter(name, nickName, description, access, defaultValue);
        }

        internal static int AddGenericInputParameter(GH_InputParamManager pManager, string name, string nickName, string description, GH_ParamAccess access)
        {
            return pManager.AddGenericParameter(name, nickName, description, access);
        }

        internal GH_ComponentParamServer GetParams()
        {
            return base.Params;
        }

        internal static List<IGH_Param> GetInputParams(GH_ComponentParamServer server)
        {
            return server.Input;
        }

        internal static void SetOptional(IGH_Param param, bool optional)
        {
            param.Optional = optional;
        }

        internal static int AddGenericOutputParameter(GH_OutputParamManager pManager, string name, string nickName, string description, GH_ParamAccess access)
        {
            return pManager.AddGenericParameter(name, nickName, description, access);
        }

        internal static void ResetStopwatch(Stopwatch stopwatch)
        {
            stopwatch.Reset();
        }

        internal static long GetElapsedMilliseconds(Stopwatch stopwatch)
        {
            return stopwatch.ElapsedMilliseconds;
        }

        internal static void AddRuntimeMessage(GH_ActiveObject target, GH_RuntimeMessageLevel level, string text)
        {
            target.AddRuntimeMessage(level, text);
        }

        internal static string GetName(GH_InstanceDescription description)
        {
            return description.Name;
        }

        internal static void SetName(GH_InstanceDescription description, string name)
        {
            description.Name = name;
        }

        /// <summary>
        /// With recompute true, Grasshopper expires the target and downstream objects and schedules
        /// a new solution.
        /// </summary>
        internal static void ExpireSolutionOf(GH_DocumentObject target, bool recompute)
        {
            target.ExpireSolution(recompute);
        }

        internal static void StopStopwatch(Stopwatch stopwatch)
        {
            stopwatch.Stop();
        }

        /// <summary>
        /// Unlike CompareString, C# == is ordinal and null equals only null; the menu handlers use
        /// this one.
        /// </summary>
        internal static bool StringEquals(string left, string right)
        {
            return left == right;
        }

        internal void OnDisplayExpired(bool redraw)
        {
            base.OnDisplayExpired(redraw);
        }

        internal static int GetSourceCount(IGH_Param param)
        {
            return param.SourceCount;
        }

        internal static IList<IGH_Param> GetSources(IGH_Param param)
        {
            return param.Sources;
        }

        internal static IGH_Attributes GetAttributes(IGH_DocumentObject docObject)
        {
            return docObject.Attributes;
        }

        /// <summary>
        /// For a parameter owned by a component, Parent is that component's attributes.
        /// </summary>
        internal static IGH_Attributes GetParentAttributes(IGH_Attributes attributes)
        {
            return attributes.Parent;
        }

        internal static IGH_DocumentObject GetDocObject(IGH_Attributes attributes)
        {
            return attributes.DocObject;
        }

        internal static Guid GetComponentGuid(IGH_DocumentObject docObject)
        {
            return docObject.ComponentGuid;
        }

        internal static GH_ComponentParamServer GetComponentParamServer(GH_Component component)
        {
            return component.Params;
        }

        internal static List<IGH_Param> GetOutputParams(GH_ComponentParamServer server)
        {
            return server.Output;
        }

        internal static Param_GenericObject CreateGenericParam()
        {
            return new Param_GenericObject();
        }

        /// <summary>
        /// Inserts the output at a position so outputs stay aligned with their inputs minus two.
        /// </summary>
        internal static bool RegisterOutputParamAt(GH_ComponentParamServer server, IGH_Param param, int index)
        {
            return server.RegisterOutputParam(param, index);
        }

        internal static bool UnregisterOutputParam(GH_ComponentParamServer server, IGH_Param param)
        {
            return server.UnregisterOutputParameter(param);
        }

        internal static bool RegisterOutputParam(GH_ComponentParamServer server, IGH_Param param)
        {
            return server.RegisterOutputParam(param);
        }
    }
}
