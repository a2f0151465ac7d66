/*
 * Opens the host map file in a folder. It builds a manager for that folder's map file, with a lock
 * policy built from the map file's global mutex name. If the file does not exist yet, it first
 * writes an empty configuration, so later loads find a file to open.
 */
namespace Ellavan.Vma.Common.Configurations.Host
{
    using System.IO;


    public static class HostConfigurationHelper
    {
        #region Public Methods and Operators

        public static IHostConfigurationManager<HostItemKey, HostItemConfiguration<HostItemKey>>
            CreateHostConfigurationManager(string path)
        {
            var filePath = Path.Combine(path, Constants.MapFile.FileName);

            var manager =
                new HostConfigurationManager<HostItemKey, HostItemConfiguration<HostItemKey>>(
                    filePath,
                    new MutexLockPolicy(Constants.MapFile.MutexName));

            if (!File.Exists(filePath))
            {
                manager.Create();
            }

            return manager;
        }

        #endregion
    }
}
