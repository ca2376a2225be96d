/*
 * Hooks Grasshopper's canvas creation once at load, finds the document editor then or after the
 * first document change, and queues AddPanel on the editor's UI thread once its window handle
 * exists, swallowing exceptions so loading continues. The nested toolbar class holds the panel and
 * its tool strip items and supplies their handlers: a digits-only width box applied on Enter, an
 * edit toggle that swaps title for input, and show/hide toggling kept in step with a shared check
 * state.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.RemotePanel;
using Grasshopper.Kernel;
using System;

namespace RCPMenu
{
    public partial class SidePanelPriority : GH_AssemblyPriority
    {

        public override GH_LoadingInstruction PriorityLoad()
        {
            // Returning Proceed lets Grasshopper keep loading; the panel work waits until a canvas
            // exists.
            Instances.CanvasCreated += Instances_CanvasCreated;

            return GH_LoadingInstruction.Proceed;
        }

        private void Instances_CanvasCreated(GH_Canvas canvas)
        {
            //此函数主要关联Grasshopper的一些用户控件状态，
            //避免粗暴修改源码带来的版本更新异常，考虑通过订阅控件的
            //某些事件实现同等功能，一级控件为GH_DocumentEditor，
            //该类可在Grasshopper>>GUI>GH_DocumentEditor中找到，订阅
            //的方法可参考源码内有关EventHandler的订阅

            //偶尔会发现本函数会失效，主要原因出在编译时
            //此dll的编译会慢于Grasshopper的dll，故此函数订阅事件
            //时，订阅的相关控件可能还没被初始化，可通过尝试订阅
            //DocumentChanged或其他事件解决

            Instances.CanvasCreated -= Instances_CanvasCreated;

            GH_DocumentEditor editor = Instances.DocumentEditor;

            // If the editor is not available yet, retry on the canvas's next document change.
            if (editor == null)
            {
                Instances.ActiveCanvas.DocumentChanged += ActiveCanvas_DocumentChanged;
            }
            else
                DeferAddPanel(editor);
        }

        private void ActiveCanvas_DocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            // Unsubscribing first makes this a one-shot retry; if the editor is still null,
            // nothing more is attempted.
            Instances.ActiveCanvas.DocumentChanged -= ActiveCanvas_DocumentChanged;

            GH_DocumentEditor editor = Instances.DocumentEditor;
            if(editor !=null)
                DeferAddPanel(editor);
        }

        private void DeferAddPanel(GH_DocumentEditor editor)
        {
            try
            {//首先确保editor这个控件已经能够进行控制权的申领
                var editorControl = (System.Windows.Forms.Control)editor;
         
                // Declared as null first so the lambda can refer to itself and unsubscribe after
                // the first HandleCreated.
                EventHandler handler = null;

                handler = (s, e) =>
                {
                    editorControl.HandleCreated -= handler;
                    editorControl.BeginInvoke(new Action(() =>
                    {
                        try
                        {//将执行主体对象通过调用Action，防止由于AddPanel发生异常而中断进程
                            AddPanel(editor);
                        }
                        catch { }
                    }));

                };

                if (editorControl == null || IsControlDisposed(editorControl))
                    return;

                // BeginInvoke needs a created handle, so otherwise wait for HandleCreated and
                // queue the call from there.
                if (!editorControl.IsHandleCreated)
                {//检查编辑器句柄是否已经创建
                    editorControl.HandleCreated += handler;
                    return;
                }

                // Queued rather than called directly, so AddPanel runs on the editor's thread
                // after the current message is handled.
                editorControl.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        AddPanel(editor);
                    }
                    catch { }
                }));
                
            }catch
            {
                return;
            }
        }

        private sealed class RemotePanelToolbar
        {
            public RemoteControlPanel rcppanel;
            public System.Windows.Forms.ToolStripTextBox input;
            public System.Windows.Forms.ToolStripButton editpanel;
            public System.Windows.Forms.ToolStripLabel title;

            /// <summary>
            /// Keeps the panel disabled whenever it is hidden, so a hidden panel takes no input.
            /// </summary>
            internal void SyncEnabledWithVisible(object a, EventArgs b)
            {
                rcppanel.Enabled = rcppanel.Visible;
            }

            internal void OnInputKeyPress(object s, System.Windows.Forms.KeyPressEventArgs e)
            {
                if (input.Focused)
                {//文本栏限制数字的输入
                    // When the box already holds exactly the text returned by Module1.njq, any key
                    // passes; otherwise only digits and control keys such as Backspace are
                    // accepted.
                    if (input.Text.Length > 0 && input.Text == Module1.njq<string>(unchecked((2976799364u ^ 3465690525u) + 3269050545u)))
                        e.Handled = false;
                    else
                        e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
                }
            }

            internal void OnEditPanelCheckedChanged(object a, EventArgs b)
            {//编辑状态下显示文本栏，否则显示标题
                // The input is enabled only while it is shown, so a hidden box cannot take
                // keystrokes.
                if (editpanel.Checked)
                {
                    title.Visible = false;
                    input.Visible = true;
                    input.Enabled = true;
                }
                else
                {
                    title.Visible = true;
                    input.Visible = false;
                    input.Enabled = false;
                }
            }

            internal void OnInputKeyDown(object s, System.Windows.Forms.KeyEventArgs e)
            {
                // Width changes only on Enter with a whole number from 200 to 500; for example
                // "350" sets width 350, while "150" or "abc" leaves it unchanged.
                if (e.KeyCode == System.Windows.Forms.Keys.Return)
                    if (int.TryParse(input.Text, out int a) && (a >= 200) && (a <= 500))
                        rcppanel.Width = a;
            }

            internal void OnTogglePanelClick(object a, EventArgs b)
            {//面板开合
                // RcpPanelBtn.show.Checked is set alongside visibility so its check state mirrors
                // whether the panel is open.
                if (rcppanel.Visible)
                {
                    RcpPanelBtn.show.Checked = false;
                    rcppanel.Hide();
                }
                else
                {
                    RcpPanelBtn.show.Checked = true;
                    rcppanel.Show();
                }
            }

            internal void OnHidePanelRequested(object a, EventArgs b)
            {
                // Hides the panel only while RcpPanelBtn.show is disabled; otherwise the request
                // is ignored.
                if (!RcpPanelBtn.show.Enabled)
                    rcppanel.Visible = false;
            }
        }
    }

}
