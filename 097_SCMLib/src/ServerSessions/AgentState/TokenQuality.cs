namespace SCMLib.ServerSessions.AgentState
{
    /// <summary>
    /// How fresh an agent's authentication token is.
    /// </summary>
    public enum TokenQuality
    {
        GoodOrNotChecked,
        OutOfDate,
        Stale,
        Unknown,
        Valid
    }
}
