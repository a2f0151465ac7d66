/*
 * Holds the last event position read from one log on one server, in a form XmlSerializer can
 * store. The initial position is encoded as the sentinel pair of record 0 and time
 * UInt32.MaxValue. IsFirst detects that pair and Position maps it back to
 * EventLogPosition.Initial. LastEventInfoComparer orders instances by that position.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventLogManagement;

namespace SCMLib.DataCollectors.EventLog
{
    [Serializable]
    public class LastEventInfo
    {
        // For XmlSerializer: the session files hold these positions.
        private LastEventInfo() { }

        public LastEventInfo(EventLogPosition elp, string logName, string serverName)
        {
            this.LogName = logName;
            this.ServerName = serverName;

            if (elp == EventLogPosition.Initial)
            {
                this.LastRN = 0;
                this.LastTW = UInt32.MaxValue;
            }
            else
            {
                this.LastRN = (UInt32)elp.RecordNumber;
                this.LastTW = EventLogPosition.ConvertTime(elp.TimeWritten);
            }
        }

        internal EventLogPosition Position
        {
            get
            {
                return (this.IsFirst) ? EventLogPosition.Initial : 
                    new EventLogPosition(this.LastRN, EventLogPosition.ConvertTime(this.LastTW));
            }
        }

        public bool IsFirst
        {
            get
            {
                // Both parts must match, so a real record 0 with any other time is not treated as
                // the first position.
                return (this.LastRN == 0) && (this.LastTW == UInt32.MaxValue);
            }
        }

        public string LogName { get;set;}

        public string ServerName { get; set; }

        public UInt32 LastTW { get; set; }

        public UInt64 LastRN { get; set; }

        public static LastEventInfo GetInitialEventInfo(string logName, string serverName)
        {
            return new LastEventInfo(EventLogPosition.Initial, logName, serverName);
        }

        /// <summary>
        /// The copy is shallow, so the new instance shares the same string references.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    class LastEventInfoComparer : IComparer<LastEventInfo>
    {
        public int Compare(LastEventInfo x, LastEventInfo y)
        {
            // Compares by time written first, then by record number. Position is rebuilt on each
            // access, and two IsFirst entries compare equal.
            int ret = x.Position.TimeWritten.CompareTo(y.Position.TimeWritten);
            if (ret != 0)
                return ret;

            return x.Position.RecordNumber.CompareTo(y.Position.RecordNumber);
        }
    }
}
