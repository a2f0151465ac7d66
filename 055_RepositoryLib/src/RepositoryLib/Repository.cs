using System;
using System.Collections.Generic;
using System.IO;

namespace RepositoryLib
{
    /// <summary>
    /// The event archive on disk: "&lt;repository&gt;\computer\log\startRec-startTime-endRec-endTime.evt",
    /// times as seconds since 1970 (UTC), the way the event log keeps them.
    /// </summary>
    public static class Repository
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly char[] PathSeparators = new char[] { '\\', '/' };

        public static UInt32 TimeToDWORD(DateTime time)
        {
            return (UInt32)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }

        public static DateTime DWORDToTime(UInt32 time)
        {
            return Epoch.AddSeconds(time);
        }

        public static bool IsDateBetween(DateTime date, DateTime from, DateTime to)
        {
            return date >= from && date <= to;
        }

        /// <summary>
        /// Each folder in the repository is one computer.
        /// </summary>
        public static List<string> GetComputers(string repositoryPath)
        {
            List<string> computers = new List<string>();
            if (!Directory.Exists(repositoryPath))
                return computers;
            foreach (string dir in Directory.GetDirectories(repositoryPath))
                computers.Add(Path.GetFileName(dir));
            return computers;
        }

        /// <summary>
        /// The archive files in a folder, with their paths.
        /// </summary>
        public static string[] GetEventLogNames(string directory)
        {
            if (!Directory.Exists(directory))
                return new string[0];
            return Directory.GetFiles(directory, "*" + AdevtFile.AUDIT_FILE_EXT, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Reads "...\computer\log\startRec-startTime-endRec-endTime.ext" or the flat
        /// "computer-log-startRec-startTime-endRec-endTime.ext". A name without the four numbers throws.
        /// </summary>
        public static void ParseEventFileName(string fileName, out string computerName, out string eventLogName,
            out UInt32 startRecordNumber, out DateTime startDateTime, out UInt32 endRecordNumber, out DateTime endDateTime)
        {
            string name = fileName;
            int dot = name.LastIndexOf('.');
            if (dot > name.LastIndexOfAny(PathSeparators))
                name = name.Substring(0, dot);

            string[] segments = name.Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0)
                throw new FormatException(fileName);
            string[] parts = segments[segments.Length - 1].Split('-');
            int n = parts.Length;
            if (n < 4)
                throw new FormatException(fileName);

            startRecordNumber = UInt32.Parse(parts[n - 4]);
            startDateTime = DWORDToTime(UInt32.Parse(parts[n - 3]));
            endRecordNumber = UInt32.Parse(parts[n - 2]);
            endDateTime = DWORDToTime(UInt32.Parse(parts[n - 1]));

            if (n > 4)
            {
                computerName = parts[0];
                eventLogName = String.Join("-", parts, 1, n - 5);
            }
            else
            {
                computerName = segments.Length > 2 ? segments[segments.Length - 3] : String.Empty;
                eventLogName = segments.Length > 1 ? segments[segments.Length - 2] : String.Empty;
            }
        }

        public static string GetComputerNameFromLogName(string fileName)
        {
            string computerName, eventLogName;
            UInt32 startRecordNumber, endRecordNumber;
            DateTime startDateTime, endDateTime;
            ParseEventFileName(fileName, out computerName, out eventLogName, out startRecordNumber, out startDateTime,
                out endRecordNumber, out endDateTime);
            return computerName;
        }

        /// <summary>
        /// Deletes the archive files of a computer's folder whose last event is older than the threshold,
        /// and with removeEmptyFolders the log folders left without files. Returns the logs that still
        /// hold files.
        /// </summary>
        public static List<string> ManageOldEvents(string computerDirectory, DateTime threshold, bool removeEmptyFolders)
        {
            List<string> remainingLogs = new List<string>();
            DateTime thresholdUtc = threshold.ToUniversalTime();
            foreach (string logDirectory in Directory.GetDirectories(computerDirectory))
            {
                int remaining = 0;
                foreach (string file in GetEventLogNames(logDirectory))
                {
                    string computerName, eventLogName;
                    UInt32 startRecordNumber, endRecordNumber;
                    DateTime startDateTime, endDateTime;
                    try
                    {
                        ParseEventFileName(Path.GetFileName(file), out computerName, out eventLogName, out startRecordNumber,
                            out startDateTime, out endRecordNumber, out endDateTime);
                    }
                    catch (FormatException)
                    {
                        remaining++;
                        continue;
                    }
                    if (endDateTime < thresholdUtc)
                        File.Delete(file);
                    else
                        remaining++;
                }

                if (remaining > 0)
                    remainingLogs.Add(Path.GetFileName(logDirectory));
                else if (removeEmptyFolders && Directory.GetFileSystemEntries(logDirectory).Length == 0)
                    Directory.Delete(logDirectory);
            }
            return remainingLogs;
        }

        /// <summary>
        /// The lowest and highest record numbers stored for a computer's log, read from the given files
        /// (from the folder when rescan is set or no list is given); 0 and UInt32.MaxValue when none is stored.
        /// </summary>
        public static void GetLastStoredEvent(string path, string computerName, string eventLogName,
            out UInt32 lowest, out UInt32 highest, bool rescan, List<string> files)
        {
            lowest = 0;
            highest = UInt32.MaxValue;
            if (rescan || files == null)
                files = new List<string>(GetEventLogNames(path));

            bool found = false;
            foreach (string file in files)
            {
                string fileComputer, fileLog;
                UInt32 startRecordNumber, endRecordNumber;
                DateTime startDateTime, endDateTime;
                try
                {
                    ParseEventFileName(file, out fileComputer, out fileLog, out startRecordNumber, out startDateTime,
                        out endRecordNumber, out endDateTime);
                }
                catch (FormatException)
                {
                    continue;
                }
                if (!String.Equals(fileComputer, computerName, StringComparison.OrdinalIgnoreCase) ||
                    !String.Equals(fileLog, eventLogName, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (!found || startRecordNumber < lowest)
                    lowest = startRecordNumber;
                if (!found || endRecordNumber > highest)
                    highest = endRecordNumber;
                found = true;
            }
        }
    }
}
