using System.Globalization;

/// <summary>
/// The obfuscator's string lookup of this assembly, which was not shipped: each id stands for itself.
/// </summary>
internal static class ResourceLookup
{
    internal static string lu(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}

/// <summary>
/// A second lookup of the same kind, called by ReleaseInfoService.
/// </summary>
internal static class bh
{
    internal static string lu(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
