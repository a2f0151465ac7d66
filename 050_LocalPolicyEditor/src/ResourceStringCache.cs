namespace LocalPolicyEditor
{
    using System.Globalization;

    /// <summary>
    /// The obfuscator's string lookup, not shipped: gives the id as text; nothing is decoded.
    /// </summary>
    internal static class ResourceStringCache
    {
        internal static string LookupString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
