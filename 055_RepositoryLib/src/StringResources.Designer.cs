/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class StringResources {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RAW_Collectors.Aduit.Resource1", typeof(StringResources).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    /// <summary>
    ///   Returns the culture used for resource lookups.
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
    
    internal static string GetMessageOne() {
        return GetResourceManager().GetString("_del", resourceCulture);
    }
    
    internal static string GetMessageTwo() {
        return GetResourceManager().GetString("_failed", resourceCulture);
    }
    
    internal static string GetMessageThree() {
        return GetResourceManager().GetString("_g", resourceCulture);
    }
    
    internal static string GetMessageFour() {
        return GetResourceManager().GetString("_s1", resourceCulture);
    }
    
    internal static string GetMessageFive() {
        return GetResourceManager().GetString("_side", resourceCulture);
    }
    
    internal static string GetMessageSix() {
        return GetResourceManager().GetString("c36c96ddac-e6cd-4e5e-9e52-1fea8b14f581", resourceCulture);
    }
}
