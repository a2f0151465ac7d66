/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class ResourceStrings {

    private static global::System.Resources.ResourceManager resourceManager;

    private static global::System.Globalization.CultureInfo resourceCulture;

    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceManager, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ellavan.Vma.Sit.ZeroSession.Resources", typeof(ResourceStrings).Assembly);
            resourceManager = temp;
        }
        return resourceManager;
    }

    /// <summary>
    ///   Returns the culture used for resource lookups.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }

    /// <summary>
    ///   Overrides the culture used for resource lookups.
    /// </summary>
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }

    internal static string GetMessageText() {
        return GetResourceManager().GetString("SitZeroSessionError", resourceCulture);
    }

    internal static string GetTitleText() {
        return GetResourceManager().GetString("SitZeroSessionErrorWithCode", resourceCulture);
    }
}
