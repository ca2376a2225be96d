namespace RCPbutton.Properties
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					resourceMan = new global::System.Resources.ResourceManager(Module1.ResolveSwitchKey<string>(unchecked(2613436451u + 1844186058u) ^ 146504292u ^ 146504292u), typeof(global::RCPbutton.Properties.Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static global::System.Drawing.Bitmap ButtonImage
		{
			get
			{
				return (global::System.Drawing.Bitmap)global::RCPbutton.Properties.Resources.ResourceManager.GetObject(Module1.nih<string>(unchecked(3630439302u + 525784140u) ^ 2728613557u), resourceCulture);
			}
		}
	}
}
