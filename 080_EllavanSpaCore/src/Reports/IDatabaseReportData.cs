/*
 * Adds a sequence of database changes to report data, as storage items keyed by TKey and
 * positioned by TPosition.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;

namespace Ellavan.Spa.Core.Reports
{
    public interface IDatabaseReportData<TKey, TPosition> : IReportData<TKey, TPosition>
    {
        IEnumerable<DataStorageItem<TKey, DatabaseChange, TPosition>> GetDatabaseChanges();
    }
}
