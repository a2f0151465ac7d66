/*
 * Builds server file paths: the stylesheet joins the product's provider registry path, looked up
 * anew on each read, with a fixed file name.
 */
using sessioninterfaces;
namespace Ellavan.UAVR.ServerLib
{
    using System.IO;
    using System.Security.AccessControl;
	
	public static class ServerFileLocations
	{
        private static string GetProductPath()
        {
            return Shared_Methods.GetProviderRegistryPath(global::UAVR.ServerLib.ProductInfo.ProductCode);
        }
		
		public static string SessionReportStylesheet
		{
            get { return Path.Combine(GetProductPath(), @"Resources\SessionData.xsl"); }
		}

		public static string SessionStorageSubfolder
		{
			get { return @"Data\UAVR.UserActivity"; }
		}
	}
}
