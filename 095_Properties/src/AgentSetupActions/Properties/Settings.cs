using System.Runtime.CompilerServices;

namespace AgentSetupActions.Properties
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.2.0.0")]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{

		private static Settings defaultInstance =
			((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));

		public static Settings GetInstance()
		{
			return defaultInstance;
		}
	}
}
