using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Xml.Schema;

	/// <summary>
	/// Display settings for a catalog folder; each setting is a field so callers can read it
	/// directly, and the constructor also registers it in the option set.
	/// </summary>
	internal sealed class CatalogSettings : OptionSet {
		public readonly ConfigSetting<string> displayName=new ConfigSetting<string>(StringResolver.GetString(-1851563005),StringResolver.GetString(-1851562953));
		public readonly ConfigSetting<string> description=new ConfigSetting<string>(StringResolver.GetString(-1851561556),StringResolver.GetString(-1851561567));
		/// <summary>
		/// Defaults: visible, enabled and inheriting, with errors propagated, unless a value is
		/// set.
		/// </summary>
		public readonly ConfigSetting<bool> isHidden=new ConfigSetting<bool>(StringResolver.GetString(-1851561357),StringResolver.GetString(-1851562534),false);
		public readonly ConfigSetting<bool> isEnabled = new ConfigSetting<bool>(StringResolver.GetString(-1851562555), StringResolver.GetString(-1851562516), true);
		public readonly ConfigSetting<bool> isInherited=new ConfigSetting<bool>(StringResolver.GetString(-1851562618),StringResolver.GetString(-1851562575),true);
		public readonly ConfigSetting<ErrorFlags> propagationMode=new ConfigSetting<ErrorFlags>(StringResolver.GetString(-1851562632),StringResolver.GetString(-1851562646),ErrorFlags.Propagate);
		public CatalogSettings():base(StringResolver.GetString(-1851560583),StringResolver.GetString(-1851562729)){
			// A setting left out of these Add calls is not part of the option set.
			Add(displayName);
			Add(description);
			Add(isHidden);
			Add(isEnabled);
			Add(isInherited);
			Add(propagationMode);
		}
	}
