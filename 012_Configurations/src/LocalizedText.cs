using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, not shipped: gives the id as invariant text, decoding nothing.
/// </summary>
internal static class LocalizedText
{
    internal static string cb(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
