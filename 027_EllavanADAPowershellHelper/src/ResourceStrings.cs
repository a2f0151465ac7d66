using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, which was not shipped: each id comes back as its own invariant
/// text, nothing is decoded.
/// </summary>
internal static class ResourceStrings
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
