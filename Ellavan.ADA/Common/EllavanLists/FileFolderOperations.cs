using System.IO;
using sessioninterfaces;

namespace Ellavan.ADA.Common.EllavanLists
{
    /// <summary>The providers' folders, as 070's Shared_Methods lays them out.</summary>
    public static class FileFolderOperations
    {
        /// <summary>A managed object's folder of that kind: {provider's data folder}\{folder}\{encoded name}, made when missing.</summary>
        public static string GetDataFolderForManagedObject(eSessionProvider provider, EllaVanFolders folder, string managedObjectName)
        {
            string path = Path.Combine(sessioninterfaces.Shared_Methods.GetDefaultDataFolder(provider, folder.ToString()), managedObjectName.ConvertNormalToEncodedManObjName());
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
