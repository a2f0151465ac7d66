using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class MessageResources
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		return resourceMan ?? (resourceMan = new ResourceManager(StringResolver.GetString(1705626714), typeof(MessageResources).Assembly));
	}

	internal static CultureInfo GetResourceCulture()
	{
		return resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo value)
	{
		resourceCulture = value;
	}

	internal static string GetString01()
	{
		return GetResourceManager().GetString(StringResolver.GetString(1705626695), resourceCulture);
	}

	internal static string GetString02()
	{
		return GetResourceManager().GetString(StringResolver.GetString(1705626664), resourceCulture);
	}

	internal static string GetString03()
	{
		return GetResourceManager().GetString(StringResolver.GetString(1705626636), resourceCulture);
	}

	internal static string GetString04()
	{
		return GetResourceManager().GetString(StringResolver.GetString(1705626833), resourceCulture);
	}

	internal static string GetString05()
	{
		return GetResourceManager().GetString(StringResolver.GetString(1705626802), resourceCulture);
	}

	internal static string GetString06()
	{
		return GetResourceManager().GetString(StringResolver.GetString(1705626775), resourceCulture);
	}

	internal static string GetString07()
	{
		return GetResourceManager().GetString(StringResolver.GetString(1705627507), resourceCulture);
	}

	internal static string GetString08()
	{
		return GetResourceManager().GetString(StringResolver.GetString(1705627480), resourceCulture);
	}
}
