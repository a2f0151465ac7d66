using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class ResourceStrings3
{
    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceMan == null)
        {
            resourceMan = new ResourceManager(ResourceStrings2.GetString(-49790179), typeof(ResourceStrings3).Assembly);
        }
        return resourceMan;
    }

    internal static CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(CultureInfo value)
    {
        resourceCulture = value;
    }

    internal static string GetLocalizedText01() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790186), resourceCulture);

    internal static string GetLocalizedText02() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790002), resourceCulture);

    internal static string GetLocalizedText03() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790039), resourceCulture);

    internal static string GetLocalizedText04() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790054), resourceCulture);

    internal static string GetLocalizedText05() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790386), resourceCulture);

    internal static string GetLocalizedText06() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790407), resourceCulture);

    internal static string GetLocalizedText07() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790229), resourceCulture);

    internal static string GetLocalizedText08() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790260), resourceCulture);

    internal static string GetLocalizedText09() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790242), resourceCulture);

    internal static string GetLocalizedText10() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790281), resourceCulture);

    internal static string GetLocalizedText11() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790612), resourceCulture);

    internal static string GetLocalizedText12() => GetResourceManager().GetString(ResourceStrings2.GetString(-49790596), resourceCulture);
}
