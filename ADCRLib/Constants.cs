using System.IO;

namespace ADCRLib
{
	public static class Constants
	{
		/// <summary>
		/// The repository folder, from the store path with the product's subfolder.
		/// </summary>
		public static readonly string AD_REPO_STORAGE_PATH_FORMAT = "{0}";

		/// <summary>
		/// The task settings file of a domain, in the product's folder (beside this library); the
		/// scheduled task is started with it.
		/// </summary>
		public static readonly string CHANGEREPORTER_SAVEINFO_PATH_FORMAT =
			Path.Combine(Path.GetDirectoryName(typeof(Constants).Assembly.Location), "{0}.SaveInfo.xml");
	}
}
