[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCode]
internal sealed class ResourceStrings
{
    private static global::System.Resources.ResourceManager manager;
    private static global::System.Globalization.CultureInfo culture;

    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(manager, null))
        {
            manager = new global::System.Resources.ResourceManager(global::EllaVan.ChangeReporterConfigurator.StringConstants.ResourcesResourceFullName, typeof(global::ResourceStrings).Assembly);
        }

        return manager;
    }

    internal static global::System.Globalization.CultureInfo GetCulture()
    {
        return culture;
    }

    internal static void SetCulture(global::System.Globalization.CultureInfo value)
    {
        culture = value;
    }

    internal static string GetResourceText()
    {
        return GetResourceManager().GetString(global::EllaVan.ChangeReporterConfigurator.StringConstants.DetectingClockResourceName, culture);
    }
}
