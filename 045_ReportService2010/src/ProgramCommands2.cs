/*
 * Defines two option sets, each of which registers a name setting and then a value setting, both
 * holding strings.
 */
using System.Web.Services.Description;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml.Schema;

internal sealed class BasicReportOptions : OptionSet {
	public readonly ConfigSetting<string> NameParameter = new ConfigSetting<string>(StringResolver.GetString(-1851563005), StringResolver.GetString(-1851562703));
	public readonly ConfigSetting<string> ValueParameter = new ConfigSetting<string>(StringResolver.GetString(-1851561556), StringResolver.GetString(-1851561567));
	public BasicReportOptions() : base(StringResolver.GetString(-1851562284), StringResolver.GetString(-1851562241)) {
		// Add runs in the constructor body after the field initializers, so the public fields and
		// the registered items are the same instances.
		Add(NameParameter);
		Add(ValueParameter);
	}
}
internal sealed class ExtendedReportOptions : OptionSet {
	/// <summary>
	/// The settings are built from the same resolved keys as in BasicReportOptions; only this name
	/// setting's second argument and the set's own constructor arguments differ.
	/// </summary>
	public readonly ConfigSetting<string> NameParameter = new ConfigSetting<string>(StringResolver.GetString(-1851563005), StringResolver.GetString(-1851562265));
	public readonly ConfigSetting<string> ValueParameter = new ConfigSetting<string>(StringResolver.GetString(-1851561556), StringResolver.GetString(-1851561567));
	public ExtendedReportOptions() : base(StringResolver.GetString(-1851562358), StringResolver.GetString(-1851562311)) {
		Add(NameParameter);
		Add(ValueParameter);
	}
}
