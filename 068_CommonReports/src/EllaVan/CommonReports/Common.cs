namespace EllaVan.CommonReports
{
    internal static class Common
    {
        /// <summary>
        /// The value under the product key (Wow64RegistryAccessor) that holds the reports folder.
        /// </summary>
        public const string ProductPathRegKeyName = "ReportsPath";
    }
}
