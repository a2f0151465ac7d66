[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class LocalizedStrings {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(ResourceStrings.Lookup(1475274597), typeof(LocalizedStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }
    
    internal static string GetLocalizedString01() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475274606), resourceCulture);
    }
    
    internal static string GetLocalizedString02() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475274549), resourceCulture);
    }
    
    internal static string GetLocalizedString03() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475272897), resourceCulture);
    }
    
    internal static string GetLocalizedString04() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475272859), resourceCulture);
    }
    
    internal static string GetLocalizedString05() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475272797), resourceCulture);
    }
    
    internal static string GetLocalizedString06() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475272826), resourceCulture);
    }
    
    internal static string GetLocalizedString07() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475272704), resourceCulture);
    }
    
    internal static string GetLocalizedString08() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475272751), resourceCulture);
    }
    
    internal static string GetLocalizedString09() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273170), resourceCulture);
    }
    
    internal static string GetLocalizedString10() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273161), resourceCulture);
    }
    
    internal static string GetLocalizedString11() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273185), resourceCulture);
    }
    
    internal static string GetLocalizedString12() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273116), resourceCulture);
    }
    
    internal static string GetLocalizedString13() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273102), resourceCulture);
    }
    
    internal static string GetLocalizedString14() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273145), resourceCulture);
    }
    
    internal static string GetLocalizedString15() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273128), resourceCulture);
    }
    
    internal static string GetLocalizedString16() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273050), resourceCulture);
    }
    
    internal static string GetLocalizedString17() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273072), resourceCulture);
    }
    
    internal static string GetLocalizedString18() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273064), resourceCulture);
    }
    
    internal static string GetLocalizedString19() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475272975), resourceCulture);
    }
    
    internal static string GetLocalizedString20() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475272992), resourceCulture);
    }
    
    internal static string GetLocalizedString21() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273439), resourceCulture);
    }
    
    internal static string GetLocalizedString22() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273462), resourceCulture);
    }
    
    internal static string GetLocalizedString23() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273453), resourceCulture);
    }
    
    internal static string GetLocalizedString24() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273351), resourceCulture);
    }
    
    internal static string GetLocalizedString25() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273399), resourceCulture);
    }
    
    internal static string GetLocalizedString26() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273376), resourceCulture);
    }
    
    internal static string GetLocalizedString27() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273305), resourceCulture);
    }
    
    internal static string GetLocalizedString28() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273340), resourceCulture);
    }
    
    internal static string GetLocalizedString29() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273314), resourceCulture);
    }
    
    internal static string GetLocalizedString30() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273222), resourceCulture);
    }
    
    internal static string GetLocalizedString31() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273255), resourceCulture);
    }
    
    internal static string GetLocalizedString32() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273671), resourceCulture);
    }
    
    internal static string GetLocalizedString33() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273722), resourceCulture);
    }
    
    internal static string GetLocalizedString34() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273601), resourceCulture);
    }
    
    internal static string GetLocalizedString35() {
        return GetResourceManager().GetString(ResourceStrings.Lookup(1475273661), resourceCulture);
    }
}
