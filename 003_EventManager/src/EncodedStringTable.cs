using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, whose table was not shipped: a text is returned as its id.
/// </summary>
internal static class EncodedStringTable
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
