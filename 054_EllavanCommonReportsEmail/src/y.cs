using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, which was not shipped. Each call returns the id as invariant
/// text: nothing is decoded.
/// </summary>
internal static class y
{
    internal static string cs(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
