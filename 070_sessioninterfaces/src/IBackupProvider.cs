namespace sessioninterfaces
{
    /// <summary>
    /// A named backup source that lists the backups it can offer.
    /// </summary>
    public interface IBackupProvider
    {
        string Name();
        string[] AvailableBackups();
    }
}
