namespace WildBoar
{
    public partial class 文本预览窗口
    {
        /// <summary>The window title: the caption, then the file shown, when there is one.</summary>
        private static string FormatTitle(string caption, string fileName)
        {
            return string.IsNullOrEmpty(fileName) ? caption : caption + " - " + fileName;
        }

        /// <summary>The text a combo box item stands for.</summary>
        private static string GetItemText(object item)
        {
            return item?.ToString();
        }
    }
}
