using System.Globalization;

namespace SCMLib
{
    /// <summary>
    /// The obfuscator's string lookup the library calls (its table was not shipped): it returns the
    /// id as invariant text and decodes nothing.
    /// </summary>
    internal static class af
    {
        internal static string xh(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The obfuscator's second string lookup (HostImpl's monitor), written the same way.
    /// </summary>
    internal static class StringTable
    {
        internal static string Get(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
