/*
 * Node and attribute names for the usage statistics enabled setting. The node name has no leading
 * backslash.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public static class UsageStatisticsConfigStorePaths
    {
        public const string UsageStatisticsNodeName = "UsageStatisticsSettings";
        public const string EnabledAttribute = "Enabled";
    }
}
