/*
 * Resolves console data paths through CommonConfigurationHelper, adding the current sub-product
 * name for item data paths and passing the root through unchanged for the health data folder.
 */
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Core
{
    public static class ConsoleConfigurationHelper
    {
        public static string GetItemDataPath(string rootRepositoryPath, string folderName)
        {
            return CommonConfigurationHelper.GetManagedObjectDataPath(rootRepositoryPath, folderName, ProductInfo.Get().SubProductName);
        }
        public static string GetHealthDataFolder(string rootPath)
        {
            return CommonConfigurationHelper.GetHealthDataFolder(rootPath);
        }
    }
}
