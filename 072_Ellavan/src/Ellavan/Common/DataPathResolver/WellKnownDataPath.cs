/*
 * Exposes two data-path names, each loaded once from the string resources when the type is
 * initialized.
 */
namespace Ellavan.Common.DataPathResolver
{
	public static class WellKnownDataPath
	{
		public static string Logs { get { return logs; } }

		public static string ShortTerm { get { return shortTerm; } }

		private static readonly string logs = ResourceStringLoader.GetString(1030562866);

		private static readonly string shortTerm = ResourceStringLoader.GetString(1030562823);
	}
}
