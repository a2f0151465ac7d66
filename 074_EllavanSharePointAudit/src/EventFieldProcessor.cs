namespace Ellavan.SharePoint.Audit
{
	using System.Globalization;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;

	/// <summary>
	/// Class of common event modification routines.
	/// </summary>
	internal class EventFieldProcessor
	{
		/// <summary>
		/// Returns complete path to item in list.
		/// </summary>
		/// <param name="listUrl">List URL.</param>
		/// <param name="itemDisplayName">Item title or part oh it.</param>
		/// <returns>Complete path to item in list.</returns>
		public static string GetListItemObjectPath(string listUrl, string itemDisplayName)
		{
			// Example: listUrl "/Lists/Tasks" and title "Report" give /Lists/Tasks "Report". The
			// invariant culture keeps the result the same on every server locale.
			return string.Format(CultureInfo.InvariantCulture, "{0} \"{1}\"", listUrl, itemDisplayName);
		}

		/// <summary>
		/// Returns base URL for folder in specified list.
		/// </summary>
		/// <param name="list">List.</param>
		/// <returns>Base URL for folder in specified list.</returns>
		public static string GetRootFolderUrl(SPList list)
		{
			string result = null;

			SPFolder folder = list.RootFolder;
			SPWeb parentWeb = list.ParentWeb;

			// Stays null when the root folder or parent web is missing, so callers must handle a
			// null URL.
			if (folder != null && parentWeb != null)
			{
				result = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", parentWeb.Url, folder.Url);
			}

			return result;
		}
	}
}
