using System.Globalization;

/// <summary>
/// Lookup of the obfuscated strings of this assembly. The table itself was not shipped, so each
/// string is given as its id.
/// </summary>
internal static class StringDecoder
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
