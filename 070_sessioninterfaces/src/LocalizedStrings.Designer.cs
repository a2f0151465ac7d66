using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class LocalizedStrings
{
	internal static ResourceManager GetResourceManager()
	{
		bool flag = LocalizedStrings.resourceManager == null;
		if (flag)
		{
			LocalizedStrings.resourceManager = new ResourceManager(ResourceLoader.ResolveString(520482199), typeof(LocalizedStrings).Assembly);
		}
		return LocalizedStrings.resourceManager;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return LocalizedStrings.resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo culture)
	{
		LocalizedStrings.resourceCulture = culture;
	}

	internal static string GetLocalizedText()
	{
		return LocalizedStrings.GetResourceManager().GetString(ResourceLoader.ResolveString(520482204), LocalizedStrings.resourceCulture);
	}

	internal static string GetLocalizedMessage()
	{
		return LocalizedStrings.GetResourceManager().GetString(ResourceLoader.ResolveString(520482291), LocalizedStrings.resourceCulture);
	}

	internal static string GetLocalizedCaption()
	{
		return LocalizedStrings.GetResourceManager().GetString(ResourceLoader.ResolveString(520482262), LocalizedStrings.resourceCulture);
	}

	internal static string GetLocalizedLabel()
	{
		return LocalizedStrings.GetResourceManager().GetString(ResourceLoader.ResolveString(520482103), LocalizedStrings.resourceCulture);
	}

	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;
}
