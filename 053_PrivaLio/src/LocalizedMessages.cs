using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class LocalizedMessages
{
    private static ResourceManager resourceManager;

    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager(StringLookup.hg(284443904), typeof(LocalizedMessages).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string MessageText01()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444405), resourceCulture);
    }

    internal static string MessageText02()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444377), resourceCulture);
    }

    internal static string MessageText03()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444349), resourceCulture);
    }

    internal static string MessageText04()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444321), resourceCulture);
    }

    internal static string MessageText05()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444303), resourceCulture);
    }

    internal static string MessageText06()
    {
        return GetResourceManager().GetString(StringLookup.hg(284438719), resourceCulture);
    }

    internal static string MessageText07()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444280), resourceCulture);
    }

    internal static string MessageText08()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444259), resourceCulture);
    }

    internal static string MessageText09()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444237), resourceCulture);
    }

    internal static string MessageText10()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444224), resourceCulture);
    }

    internal static string MessageText11()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444201), resourceCulture);
    }

    internal static string MessageText12()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444182), resourceCulture);
    }
}
