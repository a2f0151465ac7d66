namespace Ellavan.SQLA.Common.ErrorReporting.Common
{
    /// <summary>
    /// The ids of the events the SQL auditing programs write to the event log.
    /// </summary>
    public enum LorveraEventId
    {
        ServiceStarted = 1000,
        ServiceStopped = 1001,
        StatusChanged = 1002,
        TaskStarted = 2000,
        TaskCompleted = 2001,
        TaskError = 2002,
        TaskWarning = 2003,
        DataClassification = 3000
    }
}
