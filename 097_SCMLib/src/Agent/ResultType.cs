namespace SCMLib.Agent
{
    /// <summary>
    /// How an agent operation ended; UnknownSession when the session id was not known to the peer.
    /// </summary>
    public enum ResultType
    {
        Failure,
        Success,
        UnknownSession
    }
}
