namespace sessioninterfaces
{
    public interface INCMInstallationHelper
    {

        /// <summary>
        /// Read-only path where the repository stores its data.
        /// </summary>
        string Configuration_Settings_RepositorySettings_StoreDataPath { get; }
    }
}
