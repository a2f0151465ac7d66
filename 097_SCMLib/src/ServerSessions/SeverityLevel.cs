namespace SCMLib.ServerSessions
{
    /// <summary>
    /// How grave a reported error is.
    /// </summary>
    public enum SeverityLevel
    {
        Info,
        Warning,
        Error
    }
}
