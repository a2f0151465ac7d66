/*
 * Builds a rule storage path by appending MOName to the folder that
 * Shared_Methods.GetDefaultDataFolder returns for the product and the fixed name "Change
 * Reporter".
 */
using System.IO;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;

namespace sessioninterfaces.RealTimeMethods
{
    public class RTMethods
    {
        static private string _DefaultDataFolderName = "Change Reporter";
        static public string GetRuleStorageFolder(eSessionProvider product, string MOName)
        {
            return Path.Combine(
                Shared_Methods.GetDefaultDataFolder(product, _DefaultDataFolderName), MOName);
        }
    }
}
