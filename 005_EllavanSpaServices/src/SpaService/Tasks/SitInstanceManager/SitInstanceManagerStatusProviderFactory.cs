/*
 * Builds the status provider for the SIT instance manager, which keeps its status as a JSON file
 * in the given folder. The file name comes from GetSitStatusFileName. A file storage accessor
 * reads and writes the status as UTF-8. A monitor lock guards access to the provider.
 */
using System.Linq;
using System.Text;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Core;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Core.Health;

namespace Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager
{
	public static class SitInstanceManagerStatusProviderFactory
	{
		/// <summary>
		/// UTF8Encoding(false) writes no byte order mark at the start of the status file.
		/// </summary>
		private static readonly Encoding Encoding = new UTF8Encoding(false);

		public static ISitInstanceManagerStatusProvider GetSitStatusProvider(string folderPath)
		{
			var fileStatusAccessor = GetSitStatusFileAccessor(GetSitStatusFileName(folderPath));
			// Each call builds its lock on a new object, so two providers made for the same folder
			// do not share a lock.
			var lockPolicy = new MonitorResourceLock(new object());
			return CreateSitStatusProvider(fileStatusAccessor, lockPolicy);
		}

		private static ISitInstanceManagerStatusProvider CreateSitStatusProvider(IStorageAccessor<SitInstanceManagerStatus> fileStatusAccessor, ILockPolicy lockPolicy)
		{
			return new SitInstanceManagerStatusProvider(fileStatusAccessor, lockPolicy);
		}

		private static IStorageAccessor<SitInstanceManagerStatus> GetSitStatusFileAccessor(string sitStatusProviderFileName)
		{
			return new FileStorageAccessor<SitInstanceManagerStatus>(sitStatusProviderFileName, Encoding, new JsonObjectSerializer<SitInstanceManagerStatus> (), true);
		}

		public static string GetSitStatusFileName(string folderPath)
		{
			return System.IO.Path.Combine(folderPath, ResourceStrings.Lookup(-710960007));
		}
	}
}
