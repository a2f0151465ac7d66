[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class Resources2 {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(Resources2.resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(LocalizedText.cb(1491614042), typeof(Resources2).Assembly);
            Resources2.resourceMan = temp;
        }
        return Resources2.resourceMan;
    }
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return Resources2.resourceCulture;
    }
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static void SetCulture(global::System.Globalization.CultureInfo culture) {
        Resources2.resourceCulture = culture;
    }
    
    internal static string GetResourceString01() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491614062), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString02() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491613968), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString03() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491614007), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString04() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491613919), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString05() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491613894), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString06() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491613928), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString07() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491613829), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString08() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491613871), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString09() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491613774), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString10() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491613810), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString11() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491613720), Resources2.resourceCulture);
    }
    
    internal static string GetResourceString12() {
        return Resources2.GetResourceManager().GetString(LocalizedText.cb(1491613698), Resources2.resourceCulture);
    }
}
