using System;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// The snapshot whose events are collected: the time range asked of vCenter and the recorder
    /// told about the collecting. Written from its caller (VI3EventsCollector.CollectEvents).
    /// </summary>
    public class VI3Snapshot
    {
        public ICrvmActivitiesRecorder activitiesRecorder;

        private readonly DateTime fromDate;
        private readonly DateTime toDate;

        public VI3Snapshot(ICrvmActivitiesRecorder activitiesRecorder, DateTime fromDate, DateTime toDate)
        {
            this.activitiesRecorder = activitiesRecorder;
            this.fromDate = fromDate;
            this.toDate = toDate;
        }

        public DateTime FromDate()
        {
            return fromDate;
        }

        public DateTime ToDate()
        {
            return toDate;
        }
    }
}
