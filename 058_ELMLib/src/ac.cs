using System.Globalization;

/// <summary>
/// The obfuscator's string lookup, which was not shipped with this part. Each call returns the id
/// as invariant text: nothing is decoded.
/// </summary>
internal static class ac
{
    internal static string iz(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
