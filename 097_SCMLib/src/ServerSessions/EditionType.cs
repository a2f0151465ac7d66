namespace SCMLib.ServerSessions
{
    /// <summary>
    /// The edition of the product a session was made by.
    /// </summary>
    public enum EditionType
    {
        FreeEdition,
        FullEdition
    }
}
