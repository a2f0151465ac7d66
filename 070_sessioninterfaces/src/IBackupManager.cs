namespace sessioninterfaces
{
    /// <summary>
    /// Loads and saves backup state; the order and target are left to the implementer.
    /// </summary>
    public interface IBackupManager
    {
        void Load();
        void Save();
    }
}
