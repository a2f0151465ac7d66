/*
 * Copies one classic event log record into managed fields. It turns the two Unix-second times into
 * UTC DateTimes, then reads the insertion strings and the user SID from the record's raw memory,
 * starting at pOffset.
 */
using System;
using System.Runtime.InteropServices;

namespace FSCRLib.EventLogManagement
{
    internal class EventLogRecordWrapper
    {
        public EventLogRecordWrapper(EventLogRecord record, IntPtr pOffset)
        {

            RecordNumber = record.RecordNumber;
            TimeGenerated = EventLogPosition.Jan1st1970.AddSeconds(record.TimeGenerated);
            TimeWritten = EventLogPosition.Jan1st1970.AddSeconds(record.TimeWritten);

            EventId = record.EventID;
            EventType = record.EventType;
            EventCategory = record.EventCategory;

            InsertionStrings = new string[record.NumStrings];
            // StringOffset counts from the start of the record at pOffset; the strings lie back to
            // back, each ending in a null.
            IntPtr pString = new IntPtr(pOffset.ToInt64() + record.StringOffset);
            for (int i = 0; i < record.NumStrings; i++)
            {
                InsertionStrings[i] = Marshal.PtrToStringUni(pString);
                // Each string takes two bytes per UTF-16 character plus two for the terminator, so
                // "abc" moves the pointer 8 bytes.
                pString = new IntPtr(pString.ToInt64() + InsertionStrings[i].Length * 2 + 2);
            }

            // The SID bytes are copied only when a SID is present; otherwise Sid stays null.
            if (record.UserSidLength > 0)
            {
                pString = new IntPtr(pOffset.ToInt64() + record.UserSidOffset);
                Sid = new byte[record.UserSidLength];
                Marshal.Copy(pString, Sid, 0, Sid.Length);
            }
        }

        public uint RecordNumber;
        public DateTime TimeGenerated;
        public DateTime TimeWritten;
        public uint EventId;
        public ushort EventType;
        public ushort EventCategory;
        public string[] InsertionStrings;
        public byte[] Sid;
    }
}
