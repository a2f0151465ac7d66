using System;
using System.Globalization;

namespace SCMLib.StaticReports.DataBase
{
    /// <summary>
    /// A counter of the configuration database (ObjectId, ObjectValueId) reached the highest id an
    /// incremental update may use; the database has to be written anew.
    /// </summary>
    public class DatabaseIdExceededException : Exception
    {
        public DatabaseIdExceededException(long currentId, long threshold, string counterName)
            : base(string.Format(CultureInfo.InvariantCulture, "{0} {1} has reached the limit {2}", counterName, currentId, threshold))
        {
            CurrentId = currentId;
            Threshold = threshold;
            CounterName = counterName;
        }

        public long CurrentId { get; private set; }

        public long Threshold { get; private set; }

        public string CounterName { get; private set; }
    }
}
