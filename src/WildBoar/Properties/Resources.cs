// Placeholder art: each image is a blank one, kept in the embedded WildBoar.Properties.Resources.resources.
namespace WildBoar.Properties
{
    /// <summary>
    /// Typed access to the embedded resource file. Each image property asks the shared
    /// ResourceManager for the entry whose key is the string it passes, and casts the result to
    /// Bitmap.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Built on first use and reused after that; null until then.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the embedded resource's name without its .resources
                // suffix, looked up in this class's own assembly. If it does not match, each
                // GetObject call throws MissingManifestResourceException. Two threads arriving
                // here at once may each build a manager; either works, since both read the same
                // data.
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("WildBoar.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// The key string must equal the entry's name in the resource file. An absent key gives
        /// null, and an entry of another type makes the cast throw InvalidCastException.
        /// </summary>
        internal static global::System.Drawing.Bitmap ExcelRead => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ExcelRead");

        internal static global::System.Drawing.Bitmap ExcelWrite => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ExcelWrite");

        /// <summary>
        /// Property names mirror the entry keys as written. Renaming a property alone keeps the
        /// lookup working; changing only its key string breaks it.
        /// </summary>
        internal static global::System.Drawing.Bitmap 写入文本 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("写入文本");

        internal static global::System.Drawing.Bitmap 创建时间 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("创建时间");

        internal static global::System.Drawing.Bitmap 删除重复点 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("删除重复点");

        internal static global::System.Drawing.Bitmap 加强版搜索框 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("加强版搜索框");

        internal static global::System.Drawing.Bitmap 参考点偏移曲线 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("参考点偏移曲线");

        internal static global::System.Drawing.Bitmap 命令行快捷键 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("命令行快捷键");

        internal static global::System.Drawing.Bitmap 定数等分列表 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("定数等分列表");

        internal static global::System.Drawing.Bitmap 定距等分列表 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("定距等分列表");

        internal static global::System.Drawing.Bitmap 导出对象 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("导出对象");

        internal static global::System.Drawing.Bitmap 展开多重曲面 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("展开多重曲面");

        internal static global::System.Drawing.Bitmap 平面度检查 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("平面度检查");

        internal static global::System.Drawing.Bitmap 开关网格线 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("开关网格线");

        internal static global::System.Drawing.Bitmap 截取曲线头尾 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("截取曲线头尾");

        internal static global::System.Drawing.Bitmap 按体积分析实体 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("按体积分析实体");

        internal static global::System.Drawing.Bitmap 按面积分析曲面 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("按面积分析曲面");

        internal static global::System.Drawing.Bitmap 文本 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("文本");

        internal static global::System.Drawing.Bitmap 文本查找 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("文本查找");

        internal static global::System.Drawing.Bitmap 断开导线 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("断开导线");

        internal static global::System.Drawing.Bitmap 曲线分割多重曲面 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("曲线分割多重曲面");

        internal static global::System.Drawing.Bitmap 曲线长度标注 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("曲线长度标注");

        internal static global::System.Drawing.Bitmap 更新图标 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("更新图标");

        internal static global::System.Drawing.Bitmap 清理数据 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("清理数据");

        internal static global::System.Drawing.Bitmap 烘焙对象 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("烘焙对象");

        internal static global::System.Drawing.Bitmap 程序图标 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("程序图标");

        internal static global::System.Drawing.Bitmap 索引拆分列表 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("索引拆分列表");

        internal static global::System.Drawing.Bitmap 缩放选中 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("缩放选中");

        internal static global::System.Drawing.Bitmap 计时器 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("计时器");

        internal static global::System.Drawing.Bitmap 读取文本 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("读取文本");
    }
}
