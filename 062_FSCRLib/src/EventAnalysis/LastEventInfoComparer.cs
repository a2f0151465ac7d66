/*
 * Orders LastEventInfo records by Position.TimeWritten and breaks ties with Position.RecordNumber.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DataCollectors.EventLog;
using Ellavan.Utils;
using Ellavan.FSA;

namespace FSCRLib.EventAnalysis
{
    class LastEventInfoComparer : IComparer<LastEventInfo>
    {
        public int Compare(LastEventInfo left, LastEventInfo right)
        {
            int result = left.Position.TimeWritten.CompareTo(right.Position.TimeWritten);

            // Example: two records written at the same second with numbers 7 and 9 compare as
            // negative.
            if (result == 0)
                return left.Position.RecordNumber.CompareTo(right.Position.RecordNumber);

            return result;
        }
    }

}
