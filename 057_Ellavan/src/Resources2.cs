using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class Resources2
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager(StringResolver.GetString(-1676263133), typeof(Resources2).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string GetPrimaryText()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1676263122), resourceCulture);
    }

    internal static string GetSecondaryText()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1676263160), resourceCulture);
    }
}
