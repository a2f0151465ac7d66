using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class LocalizedStrings
{
	internal static ResourceManager GetResourceManager()
	{
		if (LocalizedStrings.resourceMan == null)
		{
			LocalizedStrings.resourceMan = new ResourceManager("Ellavan.PELVEVO.LicenseUsageStatisticsSender.Properties.Resources", typeof(LocalizedStrings).Assembly);
		}
		return LocalizedStrings.resourceMan;
	}

	internal static CultureInfo GetCulture()
	{
		return LocalizedStrings.resourceCulture;
	}

	internal static void SetCulture(CultureInfo culture)
	{
		LocalizedStrings.resourceCulture = culture;
	}

	internal static string GetText()
	{
		return LocalizedStrings.GetResourceManager().GetString("FailSendStatisticEvent", LocalizedStrings.resourceCulture);
	}

	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;
}
