/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class Messages {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ellavan.SQLA.Library.SQLSnapshot.Version2.Resources", typeof(Messages).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    /// <summary>
    ///   Returns the culture used for all resource lookups using this strongly typed resource class.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }
    
    internal static string GetMessage01() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49790958), resourceCulture);
    }
    
    internal static string GetMessage02() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49790748), resourceCulture);
    }
    
    internal static string GetMessage03() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49790771), resourceCulture);
    }
    
    internal static string GetMessage04() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49790806), resourceCulture);
    }
    
    internal static string GetMessage05() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49790841), resourceCulture);
    }
    
    internal static string GetMessage06() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49790821), resourceCulture);
    }
    
    internal static string GetMessage07() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789074), resourceCulture);
    }
    
    internal static string GetMessage08() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789059), resourceCulture);
    }
    
    internal static string GetMessage09() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789071), resourceCulture);
    }
    
    internal static string GetMessage10() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789102), resourceCulture);
    }
    
    internal static string GetMessage11() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789174), resourceCulture);
    }
    
    internal static string GetMessage12() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49788954), resourceCulture);
    }
    
    internal static string GetMessage13() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49788965), resourceCulture);
    }
    
    internal static string GetMessage14() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789012), resourceCulture);
    }
    
    internal static string GetMessage15() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789022), resourceCulture);
    }
    
    internal static string GetMessage16() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789007), resourceCulture);
    }
    
    internal static string GetMessage17() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789050), resourceCulture);
    }
    
    internal static string GetMessage18() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789035), resourceCulture);
    }
    
    internal static string GetMessage19() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789333), resourceCulture);
    }
    
    internal static string GetMessage20() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789361), resourceCulture);
    }
    
    internal static string GetMessage21() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789395), resourceCulture);
    }
    
    internal static string GetMessage22() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789429), resourceCulture);
    }
    
    internal static string GetMessage23() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789207), resourceCulture);
    }
    
    internal static string GetMessage24() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789236), resourceCulture);
    }
    
    internal static string GetMessage25() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789230), resourceCulture);
    }
    
    internal static string GetMessage26() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789261), resourceCulture);
    }
    
    internal static string GetMessage27() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789293), resourceCulture);
    }
    
    internal static string GetMessage28() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789577), resourceCulture);
    }
    
    internal static string GetMessage29() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789615), resourceCulture);
    }
    
    internal static string GetMessage30() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789648), resourceCulture);
    }
    
    internal static string GetMessage31() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789676), resourceCulture);
    }
    
    internal static string GetMessage32() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789441), resourceCulture);
    }
    
    internal static string GetMessage33() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789454), resourceCulture);
    }
    
    internal static string GetMessage34() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789498), resourceCulture);
    }
    
    internal static string GetMessage35() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789481), resourceCulture);
    }
    
    internal static string GetMessage36() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789531), resourceCulture);
    }
    
    internal static string LocalizedText37() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789515), resourceCulture);
    }
    
    internal static string LocalizedText38() {
        return GetResourceManager().GetString(ResourceStrings2.GetString(-49789557), resourceCulture);
    }
    
    internal static string Backup_Object_Type {
        get {
            return GetResourceManager().GetString("Backup_Object_Type", resourceCulture);
        }
    }
    
    internal static string Restore_Object_Type {
        get {
            return GetResourceManager().GetString("Restore_Object_Type", resourceCulture);
        }
    }
}
