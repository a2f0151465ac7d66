using System.Globalization;
using System.Resources;

[System.Diagnostics.DebuggerNonUserCodeAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class ResourceStrings
{
    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceMan == null)
        {
            resourceMan = new ResourceManager(StringResolver.GetString(-1851562003), typeof(ResourceStrings).Assembly);
        }
        return resourceMan;
    }

    internal static CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string GetMessage01()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851562016), resourceCulture);
    }

    internal static string GetMessage02()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851562099), resourceCulture);
    }

    internal static string GetMessage03()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851562055), resourceCulture);
    }

    internal static string GetMessage04()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851562148), resourceCulture);
    }

    internal static string GetMessage05()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851562118), resourceCulture);
    }

    internal static string GetMessage06()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851562139), resourceCulture);
    }

    internal static string GetMessage07()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851562240), resourceCulture);
    }

    internal static string GetMessage08()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851562207), resourceCulture);
    }

    internal static string GetMessage09()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851563829), resourceCulture);
    }

    internal static string GetMessage10()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851563802), resourceCulture);
    }

    internal static string GetMessage11()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851563900), resourceCulture);
    }

    internal static string GetMessage12()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851563855), resourceCulture);
    }

    internal static string GetMessage13()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851563950), resourceCulture);
    }

    internal static string GetMessage14()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-1851563911), resourceCulture);
    }
}
