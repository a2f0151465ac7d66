namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// Whether an audited action succeeded, failed or was only attempted.
    /// </summary>
    public enum EventType
    {
        Success = 1,
        OfSuccess = Success,
        OfFailure = 2,
        Attempt = 3
    }
}
