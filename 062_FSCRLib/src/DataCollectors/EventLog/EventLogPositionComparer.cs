/*
 * Orders event log positions by time written, then by record number when times are equal.
 */
using System.Collections.Generic;
using FSCRLib.EventLogManagement;

namespace FSCRLib.DataCollectors.EventLog
{
    internal class EventLogPositionComparer : IComparer<EventLogPosition>
    {
        public int Compare(EventLogPosition obj1, EventLogPosition obj2)
        {
            var compareResult = obj1.TimeWritten.CompareTo(obj2.TimeWritten);
            return compareResult != 0 ? compareResult : obj1.RecordNumber.CompareTo(obj2.RecordNumber);
        }
    }
}
