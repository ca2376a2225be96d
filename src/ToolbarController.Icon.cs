/*
 * Builds the shared window icon from an embedded bitmap on its first read and caches it for every
 * later read.
 */
using System.Drawing;

/// <summary>The plug-in's window icon, shared by its dialogs.</summary>
public static partial class ToolbarController
{
    private static Icon _hiddenIcon;

    public static Icon ToolbarIcon
    {
        get
        {
            if (_hiddenIcon == null)
            {
                try
                {
                    _hiddenIcon = System.Drawing.Icon.FromHandle(global::WildBoar.Properties.Resources.程序图标.GetHicon());
                }
                catch
                {
                    // Any failure lands here, and this fallback is cached too, so the bitmap is
                    // never tried again.
                    _hiddenIcon = SystemIcons.Application;
                }
            }
            return _hiddenIcon;
        }
    }
}
