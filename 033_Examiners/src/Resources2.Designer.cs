using System.Globalization;
using System.Resources;

[System.Diagnostics.DebuggerNonUserCode()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class Resources2
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager() => resourceMan ??= new ResourceManager(
        "Ellavan.ALE.Examiners.Resources",
        typeof(Resources2).Assembly);

    internal static CultureInfo GetCulture() => resourceCulture;

    internal static void SetCulture(CultureInfo culture) => resourceCulture = culture;

    internal static string GetFailureMessage() => GetResourceManager().GetString("AccessDenied", resourceCulture);

    internal static string GetTitle() => GetResourceManager().GetString("WindowsServices", resourceCulture);
}
