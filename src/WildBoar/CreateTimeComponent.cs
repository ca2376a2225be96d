/*
 * Outputs the current local time as text, built from four part toggles and one of four layouts
 * picked in the context menu, and can re-solve itself on a repeating timer. Each solve reads the
 * toggles and a refresh interval, rebuilds the timer only when the clamped interval differs from
 * the last one seen, then hands the toggles to one static formatter chosen by _selectedFormat. The
 * timer, the manual-refresh item and a format change all lead to ExpireSolution(true). Only the
 * format is saved with the document, and the timer is torn down when the component is removed.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WildBoar
{
    public class CreateTimeComponent : WB_Component
    {
        /// <summary>
        /// Created in SolveInstanceCore only when the interval is above zero, and released only
        /// through StopTimer, which also sets it back to null.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Starts at 0 and is not saved, so on the first solve after loading, any nonzero interval
        /// counts as a change and starts a timer.
        /// </summary>
        private int _lastFrequency = 0; // 记录上次的频率
        /// <summary>
        /// Values outside 1 to 3 fall into the switch's default branch and give the default layout.
        /// </summary>
        private int _selectedFormat = 0; // 0-默认,1-紧凑,2-中文,3-简洁

        public CreateTimeComponent()
            : base("创建时间", "Time", "当前的年月日时间字符串", "WildBoar", "Util") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("年", "Y", "保持只有年部分", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("月日", "MD", "保持月日部分", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("时分", "HM", "保持时分部分", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("秒", "S", "保持秒部分", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("刷新频率 (s)", "F", "动态刷新频率, 输入0时为静态输出, 单位: 秒, 最大1小时", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("时间", "T", "当前的年月日时间字符串", GH_ParamAccess.item);
        }

        // 添加自定义菜单项
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "手动刷新", OnManualRefresh);

            Menu_AppendSeparator(menu);
            // The last argument draws the check mark, so exactly one layout item is checked
            // whenever the field holds 0 to 3.
            Menu_AppendItem(menu, "默认格式", (s, e) => SetFormat(0), true, _selectedFormat == 0);
            Menu_AppendItem(menu, "紧凑格式", (s, e) => SetFormat(1), true, _selectedFormat == 1);
            Menu_AppendItem(menu, "中文格式", (s, e) => SetFormat(2), true, _selectedFormat == 2);
            Menu_AppendItem(menu, "简洁格式", (s, e) => SetFormat(3), true, _selectedFormat == 3);
            Menu_AppendSeparator(menu);
        }

        private void OnManualRefresh(object sender, EventArgs e)
        {
            ExpireSolution(true);
        }

        private void SetFormat(int format)
        {
            // Re-picking the format that is already selected does not trigger a new solve.
            if (_selectedFormat != format)
            {
                _selectedFormat = format;
                ExpireSolution(true);
            }
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
            bool y = true;
            bool md = true;
            bool hm = true;
            bool s = true;

            DA.GetData(0, ref y);
            DA.GetData(1, ref md);
            DA.GetData(2, ref hm);
            DA.GetData(3, ref s);

            int frequency = 0;
            DA.GetData(4, ref frequency);
            // Clamps the interval to 0 to 3600 seconds, so 5000 becomes 3600 and -3 becomes 0;
            // 3600 × 1000 ms stays well within int range.
            frequency = Math.Max(0, Math.Min(frequency, 3600));

            // 检查频率是否变化
            if (frequency != _lastFrequency)
            {
                // Recorded before the timer is rebuilt, so later solves with the same interval,
                // including ones fired by this timer, leave the running timer alone.
                _lastFrequency = frequency;
                
                // 停止现有定时器
                StopTimer();

                if (frequency > 0)
                {
                    // 创建并配置定时器
                    _timer = new System.Timers.Timer(frequency * 1000);
                    // AutoReset keeps it firing every interval, for example every 60000 ms for an
                    // input of 60, until StopTimer runs.
                    _timer.AutoReset = true;
                    _timer.Elapsed += (sender, args) =>
                    {
                        try
                        {
                            // Elapsed runs off the UI thread, so the expire call is sent to
                            // Rhino's UI thread; exceptions at both levels are swallowed so a
                            // failed refresh does not escape the timer callback.
                            Rhino.RhinoApp.InvokeOnUiThread(new Action(() =>
                            {
                                try
                                {
                                    // 使用ExpireSolution(true)强制刷新
                                    ExpireSolution(true);
                                }
                                catch { /* 忽略任何异常 */ }
                            }));
                        }
                        catch { }
                    };
                    _timer.Start();
                }
                else
                {
                    if (_timer != null) StopTimer();
                    _lastFrequency = 0;
                }
            }

            DateTime now = DateTime.Now;
            string result = "";

            // The format is read at solve time, so a menu change takes effect as soon as SetFormat
            // expires the solution.
            switch (_selectedFormat)
            {
                default: // 默认格式
                    result = FormatDefault(now, y, md, hm, s);
                    break;
                case 1: // 紧凑格式
                    result = FormatCompact(now, y, md, hm, s);
                    break;
                case 2: // 中文格式
                    result = FormatChinese(now, y, md, hm, s);
                    break;
                case 3: // 简洁格式
                    result = FormatDash(now, y, md, hm, s);
                    break;
            }

            DA.SetData(0, result);
        }

        // 默认格式 (2023-01-01 10:30:00)
        private static string FormatDefault(DateTime dt, bool y, bool md, bool hm, bool s)
        {
            string result = "";

            if (y) result += $"{dt.Year}";
            if (md)
            {
                if (result.Length > 0) result += "-";
                result += $"{dt.Month:00}-{dt.Day:00}";
            }
            // Adds the space only when something comes before the time part and some time part
            // follows, so a result never starts with a separator.
            if (hm || s)
            {
                if (result.Length > 0) result += " ";
            }
            if (hm) result += $"{dt.Hour:00}:{dt.Minute:00}";
            // With minutes off but seconds on, the seconds follow the space without a colon, for
            // example a date part, then a space, then 07.
            if (hm && s) result += ":";
            if (s) result += $"{dt.Second:00}";
            // With all four toggles off, it falls back to the full pattern rather than returning
            // an empty string.
            if (result.Length == 0) result = dt.ToString("yyyy-MM-dd HH:mm:ss");

            return result;
        }

        // 紧凑格式 (20230101103000)
        private static string FormatCompact(DateTime dt, bool y, bool md, bool hm, bool s)
        {
            string result = "";

            if (y) result += $"{dt.Year}";
            // Parts are joined without separators, so turning one off simply shortens the digit
            // run; month, day, hour, minute and second always take two digits.
            if (md) result += $"{dt.Month:00}{dt.Day:00}";
            if (hm) result += $"{dt.Hour:00}{dt.Minute:00}";
            if (s) result += $"{dt.Second:00}";
            if (result.Length == 0) result = dt.ToString("yyyyMMddHHmmss");

            return result;
        }

        // 中文格式 (2023年1月1日10时30分00秒)
        private static string FormatChinese(DateTime dt, bool y, bool md, bool hm, bool s)
        {
            string result = "";

            if (y) result += $"{dt.Year}年";
            // Month and day are not zero-padded here, while hour, minute and second are, so
            // 9:05:07 reads 09时05分07秒.
            if (md) result += $"{dt.Month}月{dt.Day}日";
            if (hm) result += $"{dt.Hour:00}时{dt.Minute:00}分";
            if (s) result += $"{dt.Second:00}秒";
            if (result.Length == 0) result = dt.ToString("yyyy年M月d日HH时mm分ss秒");

            return result;
        }

        // 简洁格式 (2023-01-01_103000)
        private static string FormatDash(DateTime dt, bool y, bool md, bool hm, bool s)
        {
            string result = "";

            if (y) result += $"{dt.Year}";
            if (md)
            {
                if (result.Length > 0) result += "-";
                result += $"{dt.Month:00}-{dt.Day:00}";
            }
            if (hm || s)
            {
                // Uses an underscore between the date and time parts, and the time digits below
                // are joined with no colon.
                if (result.Length > 0) result += "_";
            }
            if (hm) result += $"{dt.Hour:00}{dt.Minute:00}";
            if (s) result += $"{dt.Second:00}";
            if (result.Length == 0) result = dt.ToString("yyyy-MM-dd_HHmmss");

            return result;
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // 保存用户选择的格式
            writer.SetInt32("SelectedFormat", _selectedFormat);
            // The format is stored under its own key next to the base data; the timer state and
            // interval are not saved.
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // 恢复用户选择的格式
            reader.TryGetInt32("SelectedFormat", ref _selectedFormat);
            return base.Read(reader);
        }

        private void StopTimer()
        {
            try
            {
                if (_timer != null)
                {
                    // Stops, then disposes, then clears the field, so the null check here and in
                    // SolveInstanceCore sees no timer; any exception during teardown is ignored.
                    _timer.Stop();
                    _timer.Dispose();
                    _timer = null;
                }
            }
            catch { }
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Stops the timer first so it cannot keep expiring a component that is no longer in a
            // document.
            StopTimer();
            base.RemovedFromDocument(document);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                try
                {
                    // If loading the resource throws, the getter returns null instead of failing.
                    return WildBoar.Properties.Resources.创建时间;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Grasshopper uses this fixed GUID to match saved components to this class, so changing it
        /// would stop existing definitions from loading this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9C41D5F4-7B6C-4338-9AD7-F912B637B432");
    }
}
