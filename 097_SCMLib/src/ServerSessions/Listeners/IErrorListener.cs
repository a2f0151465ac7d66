namespace SCMLib.ServerSessions.Listeners
{
    /// <summary>
    /// Receives the errors and warnings a run reports (into a list, the health log, a trace).
    /// </summary>
    public interface IErrorListener
    {
        void Add(Error err);
    }
}
