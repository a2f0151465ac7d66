using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, which was not shipped: gives the id back as text (see README,
/// hidden strings).
/// </summary>
internal static class StringLookup
{
    public static string bs(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
