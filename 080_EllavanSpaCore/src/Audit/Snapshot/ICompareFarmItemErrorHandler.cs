/*
 * Callback for comparison errors on farm-level snapshot change items, with one overload each for
 * farm, feature and solution data.
 */
using Ellavan.Spa.Common.Data;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
	public interface ICompareFarmItemErrorHandler
	{
		void OnCompareError(ChangeItem<FarmData> item);
		void OnCompareError(ChangeItem<FeatureData> item);
		void OnCompareError(ChangeItem<SolutionData> item);
	}
}
