using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, which was not shipped with this part. Each call returns the id
/// as invariant text: nothing is decoded.
/// </summary>
internal static class u
{
    internal static string ct(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
