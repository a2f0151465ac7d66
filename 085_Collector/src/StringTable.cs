using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, which was not shipped: gives the id back as text (see README,
/// hidden strings).
/// </summary>
internal static class StringTable
{
    public static string Get(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }

    public static string jk(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
