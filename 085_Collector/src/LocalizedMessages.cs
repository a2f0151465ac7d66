using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class LocalizedMessages
{
    private static ResourceManager resourceManager;
    private static CultureInfo culture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager(StringTable.jk(-128493685), typeof(LocalizedMessages).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetCulture()
    {
        return culture;
    }

    internal static void SetCulture(CultureInfo value)
    {
        culture = value;
    }

    internal static string GetMessageOne()
    {
        return GetResourceManager().GetString(StringTable.jk(-128493668), culture);
    }

    internal static string GetMessageTwo()
    {
        return GetResourceManager().GetString(StringTable.jk(-128495509), culture);
    }

    internal static string GetMessageThree()
    {
        return GetResourceManager().GetString(StringTable.jk(-128495551), culture);
    }

    internal static string GetMessageFour()
    {
        return GetResourceManager().GetString(StringTable.jk(-128495522), culture);
    }

    internal static string GetMessageFive()
    {
        return GetResourceManager().GetString(StringTable.jk(-128495573), culture);
    }

    internal static string GetMessageSix()
    {
        return GetResourceManager().GetString(StringTable.jk(-128495553), culture);
    }

    internal static string GetMessageSeven()
    {
        return GetResourceManager().GetString(StringTable.jk(-128495599), culture);
    }
}
