namespace sessioninterfaces
{
    /// <summary>
    /// Chooses what to do when a target file already exists.
    /// </summary>
    public enum EllaVanFileExistsOptions
    {
        Overwrite,
        DoNotOverwrite,
        Merge
    }
}
