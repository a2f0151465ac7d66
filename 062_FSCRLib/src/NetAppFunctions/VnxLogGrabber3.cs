using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using FSCRLib.EventLogManagement;
using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;
using FSCRLib.ShareAnalysis;
using FSCRLib.AuditConfigurator.Celerra;
using System.Text.RegularExpressions;

namespace FSCRLib.NetAppFunctions
{
    /// <summary>
    /// Stateless counterpart to VnxLogGrabber2: callers chain EnumerateArchives, ConvertToEvtx,
    /// LogsToRead and LogsToRemove themselves, and the decisions rest on the time in each file
    /// name, not on the records inside.
    /// </summary>
    public static class VnxLogGrabber3
    {
        /// <summary>This regular expression validate log file name on Vnx Data Movers for new remote security event log collection mode.</summary>
        public const string archivePattern = @"^Security-[0-9]{4}-[0-9]{2}-[0-9]{2}-[0-9]{2}-[0-9]{2}-[0-9]{2}\.evt$";

        /// <summary>
        /// Captures the timestamp part of the name, e.g. Security-2020-01-02-03-04-05.evt gives
        /// 2020-01-02-03-04-05.
        /// </summary>
        public const string archiveParsePattern = @"^Security-([^\.]*)\.evt$";

        public static bool NeedConvert
        {
            get
            {
                // Windows Vista and later report major version 6 or higher; earlier systems have
                // no .evtx conversion path.
                return Environment.OSVersion.Version.Major >= 6;
            }
        }

        /// <summary>Find path to log file in Data Mover on dereferenced (subfolder) file path</summary>
        /// <param name="cifsServer">Server CIFS name</param>
        /// <param name="dereferencePath">Subfolder in <c>sharedPath</c> folder. Dereferenced CBI gateway path = sharedPath + subfoldder</param>
        /// <returns>Sharename of log file location</returns>
        /// <exception cref="NetApiFunctionException">Can't enumerate SMB shares on Data Mover</exception>
        /// <exception cref="ArgumentNullException"><paramref name="dereferencePath"/> == <b>null</b>.</exception>
        private static string FindLogShare(string cifsServer, string dereferencePath)
        {
            if (dereferencePath == null)
            {
                throw new ArgumentNullException("dereferencePath");
            }

            foreach (ShareInfo2 share in NetApiHelper.EnumerateShare<ShareInfo2>(cifsServer))
            {
                if (!ShareHelper.CheckDereferencedPathNesting(share.shi_path, dereferencePath, false))
                    continue;


                // The share's local root is cut off the folder path, giving the share name plus
                // the remaining subfolder.
                string sharePath = Funcs.Combine(share.shi_netname, dereferencePath.Substring(share.shi_path.Length));
                if (Directory.Exists(@"\\" + Funcs.Combine(cifsServer, sharePath)))
                {
                    return sharePath;
                }
            }
            throw new Exception(Funcs.CurrentCultureFormatter(Resources.NetAppLogSharedPathError, dereferencePath));
        }


        #region logs enumeration
        /// <summary>Try to find last read position in Data Mover security log file</summary>
        /// <param name="cifsServer">Data Mover CIFS server name</param>
        /// <param name="lastPos">ref. Position of record that will be found. Return back in out network address lost</param>
        /// <returns><b>true</b> - function found in data provider <paramref name="lastPos"/></returns>
        public static bool FindLastPositionInLog(string cifsServer, EventLogPosition lastPos)
        {
            return new EventLogWrapper(cifsServer, "Security").FindPosition(lastPos);
        }

        /// <summary>Read sacl log current opened file to offset</summary>
        public static EventLogPosition GetFirstPositionInLog(string cifsServer)
        {
            return new EventLogWrapper(cifsServer, "Security").GetFirstRecord();
        }

        /// <summary>Get first position in specified event log file</summary>
        /// <param name="logFullFileName">Full path to .evt file</param>
        /// <returns>The first position in log file with file date.</returns>
        public static EventLogPosition GetFirstPositionInLogFile(string logFullFileName)
        {
            return new EventLogWrapper(logFullFileName).GetFirstRecord();
        }

        /// <summary>Try to find last read position in specified event log file</summary>
        /// <param name="logFullFileName">Full path to .evt file</param>
        /// <param name="lastPos">Position of record that will be found. Return back in out network address lost.</param>
        /// <returns><b>true</b> - function found in data provider <paramref name="lastPos"/></returns>
        public static bool FindPositionInLogFile(string logFullFileName, EventLogPosition lastPos)
        {
            return new EventLogWrapper(logFullFileName).FindPosition(lastPos);
        }

        #endregion

        #region Logs deletion
        /// <summary>Delete all log files</summary>
        public static void DeleteOldLogs(ICollection<string> oldLogs)
        {
            if (oldLogs == null)
            {
                throw new ArgumentNullException("oldLogs");
            }

            // Each failure is traced and the loop goes on.
            foreach (string file in oldLogs)
            {
                try
                {
                    //delete log file
                    File.Delete(file);
                    Tracer.TraceFormatInfo("Log file {0} was deleted.", file);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Log file {0} was not deleted. Error:{1}", file, e);
                }
            }
        }

        #endregion

        #region Archives list buildings

        public static ICollection<string> LogsToRemove(ICollection<string> logList, DateTime retention)
        {
            string logFile;
            ICollection<string> logsToRemove = new List<string>();
            foreach (string logListItem in logList)
            {
                logFile = logListItem;
                //set for delete old logs
                if (ParseLogName(logFile) >= retention)
                    continue;

                logsToRemove.Add(logFile);
            }

            return logsToRemove;
        }

        public static ICollection<string> ConvertToEvtx(ICollection<string> logList, string outputFolder)
        {
            string logFile;
            string archiveNewName;
            ICollection<string> archives = new List<string>();

            foreach (string logListItem in logList)
            {
                logFile = logListItem;
                //Log convert to evtx format on operating system that support him
                archiveNewName = Funcs.Combine(outputFolder, Path.GetFileName(logFile).Replace(".evt", ".evtx"));
                try
                {
                    // A failed conversion drops this file from the result; the caller gets fewer
                    // paths than it passed in and is not told which failed.
                    EvtFunctions.ConvertEvtToEvtx(logFile, archiveNewName);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("ConvertEvtToEvtx({0},{1}) error:{2}", logFile, archiveNewName, e);
                    try
                    {
                        if (File.Exists(archiveNewName))
                            File.Delete(archiveNewName);
                    }
                    catch
                    {
                        Tracer.TraceFormatInfo("Log file {0} was not deleted. Error:{1}", archiveNewName, e);
                    }
                    continue;
                }
                // The returned paths are local .evtx files, which ParseLogName still accepts only
                // if the name ends in .evt, so these results cannot be passed to LogsToRead or
                // LogsToRemove.
                archives.Add(archiveNewName);
            }
            return archives;
        }

        public static ICollection<string> LogsToRead(ICollection<string> logList, DateTime lastPositionTime)
        {
            string logFile;
            ICollection<string> archivesList = new List<string>();
            foreach (string tmpLogFile in logList)
            {
                logFile = tmpLogFile;
                //Add log to list 'need to read' if this log time greater then last position for db
                if (ParseLogName(logFile) < lastPositionTime)
                    continue;

                archivesList.Add(logFile);
            }

            return archivesList;
        }

        public static DateTime ParseLogName(string logFullFileName)
        {
            Match m = Regex.Match(Path.GetFileName(logFullFileName), archiveParsePattern);
            // A successful match of this pattern always has exactly two groups, the whole match
            // and the timestamp.
            if (!m.Success || m.Groups.Count != 2)
                throw new ArgumentException(logFullFileName);

            // The name time is read as UTC, so no local offset is applied, e.g.
            // 2020-01-02-03-04-05 becomes 03:04:05 UTC on 2 January 2020; an impossible date
            // throws FormatException.
            return DateTime.ParseExact(m.Groups[1].Value, "yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
        }

        /// <summary>This function search archive *.evt on Data Mover file sytem</summary>
        /// <returns>Collection of path of all archives logs</returns>
        public static ICollection<string> EnumerateArchives(string cifsServer)
        {
            //No archiving (every time we use SecurityLog_1.evt but creation date = now),
            //so we can't eval a whole frequency grabbing period of log
            //search log folder

            //! Architecture: Data Mover always has the last log file fixed name: SecurityLog_1.evt
            //logFullFileName = sharePath + \server_archivelog\server_1\SecurityLog_1.evt

            string logFullFileName = GetSecurityLogPath(cifsServer);

            //SHARE_PATH\server_archivelog\server_1
            string logFolder = Path.GetDirectoryName(logFullFileName);

            //assert share for access file system: \\CIFS_SERVER_NAME\ + SHARE_PATH\server_devconfig\server_1\SecurityLog_1.evt
            string sharePath = @"\\" + Funcs.Combine(cifsServer, FindLogShare(cifsServer, logFolder));

            //assert log release destination folder
            string ftpLogReleaseFolder = sharePath;
            string ftpLogReleaseFullPath = Funcs.Combine(ftpLogReleaseFolder, Path.GetFileName(logFullFileName));

            List<String> tempList = new List<string>();
            DirectoryInfo fileLocation = new DirectoryInfo(ftpLogReleaseFolder); //\\CIFS_SERVER_NAME\SHARE_PATH\
            FileInfo[] filesList = fileLocation.GetFiles();

            for (int index = 0; index < filesList.Length; index++)
            {
                FileInfo fileInfo = filesList[index];
                tempList.Add(fileInfo.FullName);
            }

            // Keeps only archives with a full timestamp name, so every path returned can be passed
            // to ParseLogName.
            return ApplyMask(tempList, archivePattern);
        }

        private static string GetSecurityLogPath(string cifsServer)
        {
            string server = cifsServer;
            return CelerraSettingsConfigurator.ReadSecurityLogPath(server);
        }

        /// <summary>Apply mask for a files from specified collection</summary>
        /// <param name="paths">Collection file paths that will be masked</param>
        /// <param name="pattern">Mask pattern</param>
        /// <returns>Collectoin of path of archives logs</returns>
        private static List<string> ApplyMask(IEnumerable<string> paths, string pattern)
        {
            List<string> filteredLogPath = new List<string>();
            foreach (string tempLogFullName in paths)
            {
                if (!Regex.IsMatch(Path.GetFileName(tempLogFullName), pattern))
                    continue;

                filteredLogPath.Add(tempLogFullName);
            }
            return filteredLogPath;
        }
        #endregion
    }
}
