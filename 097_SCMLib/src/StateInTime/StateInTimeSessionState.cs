namespace SCMLib.StateInTime
{
    /// <summary>
    /// The state of a stored state-in-time session.
    /// </summary>
    public enum StateInTimeSessionState
    {
        Ready,
        Removing
    }
}
