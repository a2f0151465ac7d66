using System.Globalization;

/// <summary>
/// The obfuscator's string lookup (not shipped): returns the id as invariant text; nothing is decoded.
/// </summary>
internal static class ResourceStrings2
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
