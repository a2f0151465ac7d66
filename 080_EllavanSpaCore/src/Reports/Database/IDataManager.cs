/*
 * Saves database changes with a timestamp, name, flag and integer value, and removes old changes
 * for a name given a period and count.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common.Data.Audit;

namespace Ellavan.Spa.Core.Reports.Database
{
    internal interface IDataManager
    {
        void SaveChanges(IEnumerable<DatabaseChange> changes, DateTime timestamp, string name, bool flag, Int32 value);
        void RemoveOldChanges(string name, Int32 period, int count);
    }
}
