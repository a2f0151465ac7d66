/*
 * Report generation source that yields the storage items, with their keys and positions, used for
 * a report.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Data
{
	#region Report Generation Interfaces

	public interface IReportDataItem<TKey, TItem, TPosition>
	{
		IEnumerable<DataStorageItem<TKey, TItem, TPosition>> GetItems();
	}

	#endregion
}
