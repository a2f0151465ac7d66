namespace sessioninterfaces
{
    /// <summary>
    /// What SessionManager.Save does with a session: write its file or delete it.
    /// </summary>
    public enum SessionState
    {
        Added,
        Removed
    }
}
