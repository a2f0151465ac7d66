using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0"), DebuggerNonUserCode]
internal sealed class StringResources
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager(StringLookup.fi(2068677256), typeof(StringResources).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetResourceCulture() => 
        resourceCulture;

    internal static void SetResourceCulture(CultureInfo value)
    {
        resourceCulture = value;
    }

    internal static string GetFirstText() => 
        GetResourceManager().GetString(StringLookup.fi(2068677311), resourceCulture);

    internal static string GetSecondText() => 
        GetResourceManager().GetString(StringLookup.fi(2068677336), resourceCulture);

    internal static string GetThirdText() => 
        GetResourceManager().GetString(StringLookup.fi(2068677360), resourceCulture);

    internal static string GetFourthText() => 
        GetResourceManager().GetString(StringLookup.fi(2068677358), resourceCulture);
}
