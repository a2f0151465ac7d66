using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, not shipped: gives the id as invariant text, decoding nothing.
/// </summary>
internal static class StringResolver
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
