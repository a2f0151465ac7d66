/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class ResourceStrings
{

    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if ((resourceMan is null))
        {
            resourceMan = new global::System.Resources.ResourceManager("Vma.Sit.Sync.Resources", typeof(ResourceStrings).Assembly);
        }
        return resourceMan;
    }

    /// <summary>
    ///   Returns the culture used for all resource lookups of this class.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value)
    {
        resourceCulture = value;
    }

    internal static string GetDefaultString()
    {
        return GetResourceManager().GetString("APPLICATION_UNHANDLED_EXCEPTION", resourceCulture);
    }

    internal static string GetAlternateString()
    {
        return GetResourceManager().GetString("CollectorCrash", resourceCulture);
    }
}
