namespace Ellavan.AuditCore.UsageStatisticsSender
{
    /// <summary>
    /// Names of the statistics settings a sender keeps: the dates of the last successful send and
    /// collection, and the organization's id the statistics are sent under.
    /// </summary>
    public static class SettingDescription
    {
        public const string StatisticsDataSendingLastSuccessDate = "StatisticsDataSendingLastSuccessDate";
        public const string StatisticsCollectionLastSuccessDate = "StatisticsCollectionLastSuccessDate";
        public const string UniqueOrganizationalId = "UniqueOrganizationalId";
    }
}
