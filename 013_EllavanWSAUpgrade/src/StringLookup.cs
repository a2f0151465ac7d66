using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, which was not shipped. It decodes nothing: each call gives back
/// its id as text.
/// </summary>
internal static class StringLookup
{
    internal static string af(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
