/*
 * Implements a stopwatch component for the Grasshopper canvas that has no inputs and outputs the
 * start time, the end time and the elapsed time as text. StartTiming, StopTiming and ResetTiming
 * change the shared StartTime, EndTime and Running state, then expire the solution so
 * SolveInstanceCore recomputes the outputs. While the component sits in a document, a one-second
 * Windows Forms timer redraws the canvas. OutputPanel places a panel beside the component that
 * records a finished interval. Write and Read persist the three state fields.
 */
using System;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI.Canvas;

namespace WildBoar
{
  /// <summary>
  /// 计时器
  /// </summary>
  public class TimerComponent : WB_Component
  {
    // ---------- 内部状态 ----------
    internal DateTime? StartTime;
    /// <summary>
    /// EndTime stays null before the first stop and again after each start, so CanOutput is true
    /// only once a start has been followed by a stop.
    /// </summary>
    internal DateTime? EndTime;
    internal bool Running;
    /// <summary>
    /// This timer is created in AddedToDocument and is stopped, disposed and set to null in
    /// RemovedFromDocument.
    /// </summary>
    private System.Windows.Forms.Timer _tickTimer;

    public TimerComponent()
      : base("计时器", "Timer", "计时器: 画布上的秒表", "WildBoar", "Util") { }

    protected override void RegisterInputParams(GH_InputParamManager pManager) { }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("开始", "S", "开始时间", GH_ParamAccess.item);
      pManager.AddTextParameter("结束", "E", "结束时间", GH_ParamAccess.item);
      pManager.AddTextParameter("耗时", "D", "耗时", GH_ParamAccess.item);
    }

    protected override void SolveInstanceCore(IGH_DataAccess DA)
    {
      DA.SetData(0, FormatTime(StartTime));
      DA.SetData(1, FormatTime(EndTime));
      DA.SetData(2, CurrentDurationText());
    }

    protected override System.Drawing.Bitmap Icon
    {
      get { return WildBoar.Properties.Resources.计时器; }
    }

    // ---------- 创建属性 ----------
    public override void CreateAttributes()
    {
      m_attributes = new TimerComponentAttributes(this);
    }

    // ---------- 开始计时 ----------
    internal void StartTiming()
    {
      StartTime = DateTime.Now;
      Running = true;
      EndTime = null;
      // Passing true recomputes the outputs at once, so S shows the new start and E falls back to
      // "--".
      ExpireSolution(true);
    }

    // ---------- 停止计时 ----------
    internal void StopTiming()
    {
      EndTime = DateTime.Now;
      Running = false;
      ExpireSolution(true);
    }

    // ---------- 重置 ----------
    internal void ResetTiming()
    {
      StartTime = null;
      EndTime = null;
      Running = false;
      ExpireSolution(true);
    }

    // ---------- 是否可以输出 ----------
    internal bool CanOutput =>
      StartTime != null && EndTime != null && !Running;

    // ---------- 生成可视化 ----------
    internal void OutputPanel()
    {
      var doc = OnPingDocument();
      if (doc == null) return;
      // Returning here also guarantees that BuildRecordText can read StartTime.Value and
      // EndTime.Value without throwing.
      if (!CanOutput) return;

      // 创建 GH_Panel
      GH_Panel panel = new GH_Panel();
      // Its attributes are made before they are placed.
      panel.CreateAttributes();
      doc.AddObject(panel, false);

      // 记录详情
      panel.UserText = BuildRecordText();

      // 设置位置
      var bounds = Attributes.Bounds;
      // The panel takes the component's width and height, and its pivot then moves 20 units past
      // the component's right edge. For example, component bounds with Right 300 and Top 50 put
      // the pivot at (320, 50).
      panel.Attributes.Bounds = new System.Drawing.RectangleF(
          panel.Attributes.Pivot,
          new System.Drawing.SizeF(bounds.Width, bounds.Height));
      panel.Attributes.Pivot = new System.Drawing.PointF(
          bounds.Right + 20, bounds.Top);

      // 设置名称
      panel.NickName = "计时历史";

      // 撤销记录
      doc.UndoUtil.RecordAddObjectEvent("计时器", panel);

      Grasshopper.Instances.RedrawCanvas();
    }

    private string BuildRecordText()
    {
      return "计时器历史 —— " +
             StartTime.Value.ToString("yyyy/MM/dd HH:mm:ss") +
             " ~ " +
             EndTime.Value.ToString("yyyy/MM/dd HH:mm:ss") +
             ", 耗时 " + FormatDuration(EndTime.Value - StartTime.Value);
    }

    // ---------- 格式化 ----------
    internal static string FormatTime(DateTime? t)
    {
      if (!t.HasValue) return "--";
      return t.Value.ToString("yyyy/MM/dd HH:mm:ss");
    }

    internal string CurrentDurationText()
    {
      if (StartTime == null) return "0时0分0秒";
      // While running, the duration runs up to now. After a stop it uses EndTime, and it falls
      // back to now when Running is false but EndTime is null.
      var end = (Running ? DateTime.Now : EndTime) ?? DateTime.Now;
      return FormatDuration(end - StartTime.Value);
    }

    internal static string FormatDuration(TimeSpan ts)
    {
      // A negative span, such as an end earlier than the start, is shown as zero. TotalHours keeps
      // whole days in the hour count, so 1 day, 2 h, 3 min, 4 s gives "26时3分4秒".
      if (ts < TimeSpan.Zero) ts = TimeSpan.Zero;
      return ((int)ts.TotalHours).ToString() + "时" +
             ts.Minutes.ToString() + "分" +
             ts.Seconds.ToString() + "秒";
    }

    // ---------- 文档事件 ----------
    public override void AddedToDocument(GH_Document document)
    {
      base.AddedToDocument(document);

      // 定时刷新画布
      if (_tickTimer == null)
      {
        _tickTimer = new System.Windows.Forms.Timer();
        // A 1000 ms interval redraws the canvas once a second.
        _tickTimer.Interval = 1000;
        _tickTimer.Tick += UpdateTick;
        _tickTimer.Start();
      }
    }

    public override void RemovedFromDocument(GH_Document document)
    {
      if (_tickTimer != null)
      {
        _tickTimer.Stop();
        _tickTimer.Dispose();
        _tickTimer = null;
      }

      base.RemovedFromDocument(document);
    }

    private void UpdateTick(object sender, EventArgs e)
    {
      // Ticks that arrive after the component has left its document are skipped.
      if (OnPingDocument() == null) return;
      Grasshopper.Instances.RedrawCanvas();
    }

    // ---------- 序列化 ----------
    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
      writer.SetBoolean("Running", Running);
      // The "o" format round-trips the timestamp. An empty string stands for null, and Read turns
      // it back into null.
      writer.SetString("StartTime",
          StartTime?.ToString("o") ?? "");
      writer.SetString("EndTime",
          EndTime?.ToString("o") ?? "");
      return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
      // Restoring Running as true makes the elapsed time keep counting from the saved StartTime.
      Running = reader.GetBoolean("Running");
      var s = reader.GetString("StartTime");
      var e = reader.GetString("EndTime");
      if (!string.IsNullOrEmpty(s))
        StartTime = DateTime.Parse(s);
      else
        StartTime = null;
      if (!string.IsNullOrEmpty(e))
        EndTime = DateTime.Parse(e);
      else
        EndTime = null;
      return base.Read(reader);
    }

    // ---------- 组件 Guid ----------
    public override Guid ComponentGuid =>
      new Guid("d5fa070b-4b2e-4b9d-8e3a-9bb8d5b76b1a");
  }
}
