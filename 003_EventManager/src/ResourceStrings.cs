using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class ResourceStrings
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
            resourceManager = new ResourceManager(EncodedStringTable.GetString(-1020368977), typeof(ResourceStrings).Assembly);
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

    private static string Lookup(int key)
    {
        return GetResourceManager().GetString(EncodedStringTable.GetString(key), resourceCulture);
    }

    internal static string GetString01() { return Lookup(-1020369008); }
    internal static string GetString02() { return Lookup(-1020369013); }
    internal static string GetString03() { return Lookup(-1020368816); }
    internal static string GetString04() { return Lookup(-1020368842); }
    internal static string GetString05() { return Lookup(-1020368856); }
    internal static string GetString06() { return Lookup(-1020368881); }
    internal static string GetString07() { return Lookup(-1020368646); }
    internal static string GetString08() { return Lookup(-1020368661); }
    internal static string GetString09() { return Lookup(-1020368695); }
    internal static string GetString10() { return Lookup(-1020368734); }
    internal static string GetString11() { return Lookup(-1020368767); }
    internal static string GetString12() { return Lookup(-1020368514); }
    internal static string GetString13() { return Lookup(-1020368552); }
    internal static string GetString14() { return Lookup(-1020368582); }
    internal static string GetString15() { return Lookup(-1020368611); }
    internal static string GetString16() { return Lookup(-1020368629); }
    internal static string GetString17() { return Lookup(-1020368430); }
    internal static string GetString18() { return Lookup(-1020368438); }
    internal static string GetString19() { return Lookup(-1020368469); }
    internal static string GetString20() { return Lookup(-1020368501); }
    internal static string GetString21() { return Lookup(-1020368279); }
    internal static string GetString22() { return Lookup(-1020368319); }
    internal static string GetString23() { return Lookup(-1020368325); }
    internal static string GetString24() { return Lookup(-1020368369); }
    internal static string GetString25() { return Lookup(-1020368158); }
    internal static string GetString26() { return Lookup(-1020368190); }
    internal static string GetString27() { return Lookup(-1020368220); }
    internal static string GetString28() { return Lookup(-1020368231); }
    internal static string GetString29() { return Lookup(-1020368028); }
    internal static string GetString30() { return Lookup(-1020368057); }
    internal static string GetString31() { return Lookup(-1020368085); }
    internal static string GetString32() { return Lookup(-1020368120); }
    internal static string GetString33() { return Lookup(-1020367895); }
    internal static string GetString34() { return Lookup(-1020367922); }
    internal static string GetString35() { return Lookup(-1020367962); }
    internal static string GetString36() { return Lookup(-1020367756); }
    internal static string GetString37() { return Lookup(-1020367763); }
    internal static string GetString38() { return Lookup(-1020367807); }
    internal static string GetString39() { return Lookup(-1020367838); }
    internal static string GetString40() { return Lookup(-1020367858); }
    internal static string GetString41() { return Lookup(-1020367664); }
    internal static string GetString42() { return Lookup(-1020367689); }
    internal static string GetString43() { return Lookup(-1020367717); }
    internal static string GetString44() { return Lookup(-1020367517); }
    internal static string GetString45() { return Lookup(-1020367543); }
    internal static string GetString46() { return Lookup(-1020367596); }
}
