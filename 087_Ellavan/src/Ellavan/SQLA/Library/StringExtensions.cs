namespace Ellavan.SQLA.Library
{
    /// <summary>
    /// The obfuscator's inline string decoder (not shipped): returns the encoded text as it is.
    /// </summary>
    internal static class StringExtensions
    {
        internal static string DS(this string value)
        {
            return value;
        }
    }
}
