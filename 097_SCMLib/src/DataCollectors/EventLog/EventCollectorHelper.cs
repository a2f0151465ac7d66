/*
 * Finds event log files for a given server and log, and reads positions out of them.
 * GetLastEventLog keeps only files whose server and log names match, ignoring case. Among those it
 * picks the one with the latest first event, using FileIteratorComparer, which orders files by
 * first event time and then by first record number, read through GetFirstEvent. GetLastEvent turns
 * a chosen file into a LastEventInfo, and ParseEventFileName recovers the first and last positions
 * encoded in a file name.
 */
using System;
using System.Collections.Generic;

using SCMLib.ServerSessions;

namespace SCMLib.DataCollectors.EventLog
{
    public static class EventCollectorHelper
    {
        internal static LastEventInfo GetLastEvent(EventLogFile file)
        {
            LastEventInfo result = null;
            // A null file gives a null result instead of an exception.
            if (file != null)
            {
                result = new LastEventInfo(
                    new SCMLib.EventLogManagement.EventLogPosition(file.LastEventNumber, file.LastEventTime),
                    file.LogName,
                    file.ServerName
                );
            }

            return result;
        }

        internal static void GetFirstEvent(EventLogFile file, out ulong eventRN, out uint eventTW)
        {
            eventRN = file.FirstEventNumber;
            // The time is reduced to the repository's 32-bit DWORD form, so the comparer can order
            // it as a uint.
            eventTW = RepositoryLib.Repository.TimeToDWORD(file.FirstEventTime);
        }

        internal static void ParseEventFileName(string fileName, out ulong firstRN, out DateTime firstTW, out ulong lastRN, out DateTime lastTW)
        {
            // Everything from the last '.' onward is dropped and the rest is split on '_'; a name
            // with no '.' makes Remove throw. For example, P_1A_5F00_2B_5F10.x gives the parts P,
            // 1A, 5F00, 2B and 5F10.
            IList<string> parts = new List<string>(fileName.Remove(fileName.LastIndexOf('.')).Split('_'));
            if (parts.Count < 5)
                throw new ArgumentException();

            //remove file prefix
            parts.RemoveAt(0);

            // The fields are bare hex with no 0x prefix. After the prefix is removed, index 0 in
            // that example gives 0x1A = 26 and index 2 gives a lastRN of 0x2B = 43. Any parts past
            // index 3 are ignored.
            firstRN = UInt64.Parse(parts[0], System.Globalization.NumberStyles.AllowHexSpecifier);
            firstTW = RepositoryLib.Repository.DWORDToTime(UInt32.Parse(parts[1], System.Globalization.NumberStyles.AllowHexSpecifier));

            lastRN = UInt64.Parse(parts[2], System.Globalization.NumberStyles.AllowHexSpecifier);
            lastTW = RepositoryLib.Repository.DWORDToTime(UInt32.Parse(parts[3], System.Globalization.NumberStyles.AllowHexSpecifier));
        }

        internal static EventLogFile GetLastEventLog(ICollection<SCMLib.ServerSessions.Version4.ServerSession> serverSessions,
                                                     string serverName, string logName)
        {
            SCMLib.ServerSessions.Version4.ServerSession lastSesion =
                default(SCMLib.ServerSessions.Version4.ServerSession);
            EventLogFile lastLog = null;
            // Each session with at least one log replaces lastLog with its own match. The result
            // therefore comes from the last such session in enumeration order, and is null if that
            // session holds no matching file.
            foreach (SCMLib.ServerSessions.Version4.ServerSession ss in serverSessions)
            {
                lastSesion = ss;
                if (lastSesion.EventLogs.Count <= 0)
                    continue;

                lastLog = GetLastEventLog(lastSesion.EventLogs, serverName, logName);
            }

            return lastLog;
        }

        internal static EventLogFile GetLastEventLog(ICollection<EventLogFile> logs, string serverName, string logName)
        {
            EventLogFile result = null;

            FileIteratorComparer comparer = new FileIteratorComparer();
            foreach (EventLogFile log in logs)
            {
                if (!StringComparer.OrdinalIgnoreCase.Equals(log.ServerName, serverName) ||
                    !StringComparer.OrdinalIgnoreCase.Equals(log.LogName, logName))
                    continue;

                // uint and ulong CompareTo return exactly -1, 0 or 1, so -1 means the candidate
                // starts later; on a tie the file found earlier stays.
                if (result == null || comparer.Compare(result, log) == -1)
                    result = log;
            }

            return result;
        }

        private sealed class FileIteratorComparer : IComparer<EventLogFile>
        {
            public int Compare(EventLogFile x, EventLogFile y)
            {
                ulong xRN;
                uint xTW;
                EventCollectorHelper.GetFirstEvent(x, out xRN, out xTW);

                ulong yRN;
                uint yTW;
                EventCollectorHelper.GetFirstEvent(y, out yRN, out yTW);

                int ret = xTW.CompareTo(yTW);
                if (ret != 0)
                    return ret;

                return xRN.CompareTo(yRN);
            }
        }
    }
}
