/*
 * Callback for comparison errors on web application change items and on their permission policy
 * change items.
 */
using Ellavan.Spa.Common.Data;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
	public interface ICompareWebApplicationErrorHandler
	{
		void OnCompareError(ChangeItem<WebAppData> item);
		void OnCompareError(ChangeItem<PermissionPolicyData> item);
	}
}
