using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, which was not shipped: it returns the id as invariant text and
/// decodes nothing.
/// </summary>
internal static class ResourceText
{
    internal static string ay(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
