using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager(ResourceStrings2.GetString(-49789542), typeof(ResourceStrings).Assembly);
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

    internal static string ResourceText01() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49789841), resourceCulture); }
    internal static string ResourceText02() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49789832), resourceCulture); }
    internal static string ResourceText03() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49789888), resourceCulture); }
    internal static string ResourceText04() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49789907), resourceCulture); }
    internal static string ResourceText05() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49789894), resourceCulture); }
    internal static string ResourceText06() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49789923), resourceCulture); }
    internal static string ResourceText07() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49789727), resourceCulture); }
    internal static string ResourceText08() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49789748), resourceCulture); }
    internal static string ResourceText09() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49789779), resourceCulture); }
    internal static string ResourceText10() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49789774), resourceCulture); }
    internal static string ResourceText11() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775762), resourceCulture); }
    internal static string ResourceText12() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775808), resourceCulture); }
    internal static string ResourceText13() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775814), resourceCulture); }
    internal static string ResourceText14() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775853), resourceCulture); }
    internal static string ResourceText15() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775627), resourceCulture); }
    internal static string ResourceText16() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775657), resourceCulture); }
    internal static string ResourceText17() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775682), resourceCulture); }
    internal static string ResourceText18() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775741), resourceCulture); }
    internal static string ResourceText19() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776026), resourceCulture); }
    internal static string ResourceText20() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776016), resourceCulture); }
    internal static string ResourceText21() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776037), resourceCulture); }
    internal static string ResourceText22() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776092), resourceCulture); }
    internal static string ResourceText23() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776078), resourceCulture); }
    internal static string ResourceText24() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776108), resourceCulture); }
    internal static string ResourceText25() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775902), resourceCulture); }
    internal static string ResourceText26() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775932), resourceCulture); }
    internal static string ResourceText27() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775920), resourceCulture); }
    internal static string ResourceText28() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775966), resourceCulture); }
    internal static string ResourceText29() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49775991), resourceCulture); }
    internal static string ResourceText30() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776274), resourceCulture); }
    internal static string ResourceText31() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776264), resourceCulture); }
    internal static string ResourceText32() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776319), resourceCulture); }
    internal static string ResourceText33() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776343), resourceCulture); }
    internal static string ResourceText34() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776333), resourceCulture); }
    internal static string ResourceText35() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776356), resourceCulture); }
    internal static string ResourceText36() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776150), resourceCulture); }
    internal static string ResourceText37() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776142), resourceCulture); }
    internal static string ResourceText38() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776169), resourceCulture); }
    internal static string ResourceText39() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776246), resourceCulture); }
    internal static string ResourceText40() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776237), resourceCulture); }
    internal static string ResourceText41() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776519), resourceCulture); }
    internal static string ResourceText42() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776552), resourceCulture); }
    internal static string ResourceText43() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776577), resourceCulture); }
    internal static string ResourceText44() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776630), resourceCulture); }
    internal static string ResourceText45() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776619), resourceCulture); }
    internal static string ResourceText46() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776388), resourceCulture); }
    internal static string ResourceText47() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776447), resourceCulture); }
    internal static string ResourceText48() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776470), resourceCulture); }
    internal static string ResourceText49() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776500), resourceCulture); }
    internal static string ResourceText50() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49776494), resourceCulture); }
    internal static string ResourceText51() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49774736), resourceCulture); }
    internal static string ResourceText52() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49774783), resourceCulture); }
    internal static string ResourceText53() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49774801), resourceCulture); }
    internal static string ResourceText54() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49774785), resourceCulture); }
    internal static string ResourceText55() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49774837), resourceCulture); }
    internal static string ResourceText56() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49774615), resourceCulture); }
    internal static string ResourceText57() { return GetResourceManager().GetString(ResourceStrings2.GetString(-49774644), resourceCulture); }
}
