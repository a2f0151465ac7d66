using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, which was not shipped. Each call returns the id as invariant
/// text: nothing is decoded.
/// </summary>
internal static class ResourceLoader
{
    internal static string ResolveString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
