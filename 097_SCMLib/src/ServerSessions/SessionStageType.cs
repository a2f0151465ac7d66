namespace SCMLib.ServerSessions
{
    /// <summary>
    /// The stages of a server session.
    /// </summary>
    public enum SessionStageType
    {
        DataAnalysis,
        DataCollection
    }
}
