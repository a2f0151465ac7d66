/*
 * Callback for comparison errors on site change items in a snapshot.
 */
using Ellavan.Spa.Common.Data;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
	public interface ICompareSiteItemErrorHandler
	{
		void OnCompareError(ChangeItem<SiteData> item);
	}
}
