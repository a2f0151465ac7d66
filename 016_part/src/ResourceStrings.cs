/*
 * Reads localized strings from a resource table embedded in this assembly. One ResourceManager is
 * built lazily on first use and cached in a static field. Every string accessor goes through that
 * manager and passes the shared culture, which SetCulture changes for all later lookups.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class ResourceStrings
{
    /// <summary>
    /// Cached manager, which stays null until GetResourceManager first runs.
    /// </summary>
    private static System.Resources.ResourceManager resourceMan;
    /// <summary>
    /// Culture passed to every lookup; while it is null, ResourceManager uses the current UI
    /// culture.
    /// </summary>
    private static System.Globalization.CultureInfo resourceCulture;

    internal static System.Resources.ResourceManager GetResourceManager()
    {
        // Builds the manager only once, so later calls return the same instance.
        if (object.ReferenceEquals(resourceMan, null))
        {
            // The resource base name comes from StringResolver, and the table is read from the
            // assembly that defines this class.
            System.Resources.ResourceManager manager = new System.Resources.ResourceManager(StringResolver.GetString(-245747570), typeof(ResourceStrings).Assembly);
            resourceMan = manager;
        }
        return resourceMan;
    }

    internal static System.Globalization.CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    /// <summary>
    /// Takes effect for every accessor below from their next call on, and leaves the cached manager
    /// as it is.
    /// </summary>
    internal static void SetCulture(System.Globalization.CultureInfo value)
    {
        resourceCulture = value;
    }

    /// <summary>
    /// Each accessor resolves its key through StringResolver, then returns null if that key is
    /// missing from the table.
    /// </summary>
    internal static string GetResourceString01()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-245747502), resourceCulture);
    }

    internal static string GetResourceString02()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-245747649), resourceCulture);
    }

    internal static string GetResourceString03()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-245747707), resourceCulture);
    }

    internal static string GetResourceString04()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-245747611), resourceCulture);
    }

    internal static string GetResourceString05()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-245747639), resourceCulture);
    }

    internal static string GetResourceString06()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-245747284), resourceCulture);
    }

    internal static string GetResourceString07()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-245747302), resourceCulture);
    }

    internal static string GetResourceString08()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-245747223), resourceCulture);
    }

    internal static string GetResourceString09()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-245747406), resourceCulture);
    }

    internal static string GetResourceString10()
    {
        return GetResourceManager().GetString(StringResolver.GetString(-245747455), resourceCulture);
    }
}
