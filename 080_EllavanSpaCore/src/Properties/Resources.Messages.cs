namespace Ellavan.Spa.Core.Properties
{
    internal partial class Resources
    {
        /// <summary>
        /// Trace texts of the MAC lookup.
        /// </summary>
        internal static class Messages
        {
            public const string GetMacFrom = "Cannot get the MAC address: {0}";
        }
    }
}
