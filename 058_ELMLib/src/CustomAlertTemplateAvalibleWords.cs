namespace ELMLib
{
    /// <summary>
    /// The words an alert template may hold as %Word%, each replaced with the event's value.
    /// </summary>
    public enum CustomAlertTemplateAvalibleWords
    {
        MonitoringRuleName,
        MonitoringPlanName,
        Computer,
        EventID,
        EventSource,
        EventCategory,
        EventType,
        EventTime,
        UserName,
        EventDescription,
        MachineName,
        GeneratedOn
    }
}
