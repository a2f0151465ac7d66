namespace sessioninterfaces
{
    /// <summary>
    /// Chooses whether a directory must already exist or may be created.
    /// </summary>
    public enum DirectoryMode
    {
        Open,
        OpenOrCreate
    }
}
