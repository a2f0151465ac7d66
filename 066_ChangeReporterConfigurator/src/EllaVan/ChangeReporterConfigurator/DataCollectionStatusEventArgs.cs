/*
 * Event data carrying one DataCollectionStatus. The status is set once in the constructor, and
 * null is not rejected.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class DataCollectionStatusEventArgs: EventArgs
    {
        public DataCollectionStatusEventArgs(DataCollectionStatus status)
        {
            Status = status;
        }

        public DataCollectionStatus Status
        {
            get;
            private set;
        }
    }
}
