namespace Ellavan.Spa.Core.Configurations
{
    /// <summary>
    /// The placeholders and paths the per-instance WCF configuration files are written with.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Replaced in the service configuration template by the Central Administration URL's
        /// scheme.
        /// </summary>
        public const string SecurityMode = "$SecurityMode$";

        /// <summary>
        /// The path every service address of an instance starts with.
        /// </summary>
        public const string ServicePath = "/Spa/";
    }
}
