using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, whose class was not shipped: gives the id as invariant text.
/// </summary>
internal static class StringResolver
{
    internal static string bv(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
