/*
 * Identifies an event log record by its record number together with the time it was written, and
 * two positions are equal only when both match exactly. Classic records store times as seconds
 * since 1970, and ConvertTime maps those to and from UTC DateTime values. Initial, (0,
 * DateTime.MinValue), stands for having no position yet.
 */
using System;

namespace FSCRLib.EventLogManagement
{
    public class EventLogPosition
    {
        private ulong _recordnum;
        private DateTime _timewritten;

        public EventLogPosition(ulong recordNumber, DateTime timeWritten)
        {
            this._recordnum = recordNumber;
            this._timewritten = timeWritten;

        }

        internal EventLogPosition(EventLogRecord r)
        {
            this._recordnum = r.RecordNumber;
            this._timewritten = ConvertTime(r.TimeWritten);
        }

        public EventLogPosition(EventLogPosition elp)
        {
            this._recordnum = elp.RecordNumber;
            this._timewritten = elp.TimeWritten;
        }

        public static readonly DateTime Jan1st1970
            = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime ConvertTime(uint recordTime)
        {
            // Example: 86400 seconds gives 1970-01-02 00:00:00 UTC.
            return Jan1st1970.AddSeconds(recordTime);
        }

        public static uint ConvertTime(DateTime dt)
        {
            // The cast drops fractions of a second, so a time 1.9 seconds after the epoch becomes
            // 1.
            return (uint)(dt - Jan1st1970).TotalSeconds;
        }

        public static EventLogPosition Initial
        {
            get
            {
                // A new instance on each call, which is fine because comparison is by value
                // through ==.
                return new EventLogPosition(0, DateTime.MinValue);
            }
        }

        public ulong RecordNumber 
        { 
            get 
            {
                return this._recordnum; 
            } 
        }

        public DateTime TimeWritten 
        {
            get
            {
                return this._timewritten;
            }
        }

        public static bool operator ==(EventLogPosition pos1, EventLogPosition pos2)
        {
            if (pos1._recordnum == pos2._recordnum)
                return pos1._timewritten == pos2._timewritten;
            return false;
        }

        public static bool operator !=(EventLogPosition pos1, EventLogPosition pos2)
        {
            return !(pos1 == pos2);
        }

        public override bool Equals(object obj)
        {
            if (obj is EventLogPosition)
                return this == (EventLogPosition)obj;
            return false;
        }

        public override int GetHashCode()
        {
            // XOR of both field hashes keeps equal positions hashing alike, matching ==.
            return this._recordnum.GetHashCode() ^ this._timewritten.GetHashCode();
        }

    }
}
