namespace SCMLib.StateInTime
{
    /// <summary>
    /// The state of a state-in-time collection of an audited system.
    /// </summary>
    public enum StateInTimeState
    {
        Completed,
        Failed,
        NotStarted,
        PartialCompleted,
        RunInProgress,
        StopInProgress,
        Stopped
    }
}
