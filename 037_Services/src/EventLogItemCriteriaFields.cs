/// <summary>
/// Field names by which event log queries are filtered; they name the EventLogItem properties.
/// </summary>
internal static class EventLogItemCriteriaFields
{
    public const string Id = "Id";

    public const string LogName = "LogName";

    public const string ProviderName = "ProviderName";

    public const string TimeCreated = "TimeCreated";

    public const string UserId = "UserId";
}
