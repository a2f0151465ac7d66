/// <summary>
/// Registry value names and defaults of the statistics sending.
/// </summary>
internal static class RegistryKey
{
    internal static class LicenseStatisticSendingRegKey
    {
        /// <summary>
        /// The console value read by SettingsFlagReader: "True" or unset waits the random delay
        /// before sending, "False" sends at once.
        /// </summary>
        public const string DisableSending = "DisableSending";

        /// <summary>
        /// The statistics server's address used while no address is set under the console's key.
        /// </summary>
        public const string StatUploadedURL = "https://statistics.example.com/MSPLicenseUsage";
    }
}
