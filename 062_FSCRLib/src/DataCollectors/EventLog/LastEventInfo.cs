/*
 * Stores the last collected position of one server's log as two uint values that serialize easily.
 * The initial position is stored as record number 0 with time uint.MaxValue. IsFirst tests for
 * that pair, and Position turns it back into EventLogPosition.Initial.
 */
using System;
using FSCRLib.EventLogManagement;

namespace FSCRLib.DataCollectors.EventLog
{
    [Serializable]
    public class LastEventInfo
    {
        private string logName;
        private string serverName;
        private uint lastTw;
        private uint lastRn;

        public LastEventInfo(EventLogPosition elp, string logName, string serverName)
        {
            LogName = logName;
            this.serverName = serverName;
            // The sentinel pair is what IsFirst later recognizes; any other position keeps its
            // record number cast to uint and its converted time.
            if (elp == EventLogPosition.Initial)
            {
                LastRN = 0;
                LastTW = uint.MaxValue;
                return;
            }
            LastRN = (uint)elp.RecordNumber;
            LastTW = EventLogPosition.ConvertTime(elp.TimeWritten);
        }

        public static LastEventInfo GetInitialEventInfo(string logName, string serverName)
        {
            return new LastEventInfo(EventLogPosition.Initial, logName, serverName);
        }

        internal EventLogPosition Position
        {
            get
            {
                if (IsFirst)
                {
                    return EventLogPosition.Initial;
                }
                // Times are converted back with the same EventLogPosition.ConvertTime used by the
                // constructor.
                return new EventLogPosition(LastRN, EventLogPosition.ConvertTime(LastTW));
            }
        }

        public bool IsFirst
        {
            get
            {
                return (lastRn == 0) && (lastTw == uint.MaxValue);
            }
        }

        public string LogName
        {
            get { return logName; }
            set { logName = value; }
        }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public uint LastTW
        {
            get { return lastTw; }
            set { lastTw = value; }
        }

        public uint LastRN
        {
            get { return lastRn; }
            set { lastRn = value; }
        }

        /// <summary>
        /// A shallow copy; the string fields are shared with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
