using System.Globalization;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// The obfuscator's string lookup the host calls; its table was not shipped, so each string is
    /// its id as invariant text.
    /// </summary>
    internal static class ResourceStrings
    {
        internal static string Lookup(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
