using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, whose class was not shipped: each id is given back as its
/// invariant text (nothing is decoded).
/// </summary>
internal static class b
{
    internal static string au(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
