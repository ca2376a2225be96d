/*
 * A settings class with one shared instance, wrapped by Synchronized. Callers reach it through
 * MySettings.Default or through MySettingsProperty.Settings, and both return the same object. No
 * setting properties are declared on it here.
 */
namespace Anemone.My
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced), global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class MySettings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so that access through it is synchronized across
        /// threads. This runs once, when the type initializes.
        /// </summary>
        private static MySettings defaultInstance = (MySettings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new MySettings());

        public static MySettings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        public MySettings()
        {
        }
    }
}

namespace Anemone.My
{
    [global::Microsoft.VisualBasic.HideModuleName, global::Microsoft.VisualBasic.CompilerServices.StandardModule, global::System.Diagnostics.DebuggerNonUserCode()]
    internal static class MySettingsProperty
    {
        [global::System.ComponentModel.Design.HelpKeyword("My.Settings")]
        internal static global::Anemone.My.MySettings Settings
        {
            get
            {
                // Returns the shared instance rather than creating a new one, so changes made
                // through either route are visible to both.
                return global::Anemone.My.MySettings.Default;
            }
        }
    }
}
