namespace SCMLib.NMC.NmcSessions
{
    /// <summary>
    /// How a data collection ended for the mail summary: without trouble, with warnings or with errors.
    /// </summary>
    public enum CollectionState
    {
        None,
        Warning,
        Error
    }
}
