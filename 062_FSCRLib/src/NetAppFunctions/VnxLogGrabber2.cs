using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.XPath;
using FSCRLib.EventLogManagement;
using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;
using FSCRLib.ShareAnalysis;
using FSCRLib.AuditConfigurator.Celerra;
using System.Text.RegularExpressions;

#pragma warning disable 1591

namespace FSCRLib.NetAppFunctions
{
    /// <summary>Class for EMC VNX Data Mover SACL log reading</summary>
    public class VnxLogGrabber2
    {
        #region Private vars
        /// <summary>Source Data Mover of logs CIFS server name</summary>
        private string dataMover;

        /// <summary>Date and time limiting observation period</summary>
        private DateTime retention;

        /// <summary>Local folder for copied logs</summary>
        /// <remarks>Only for Windows 2003</remarks>
        private string localFolder;

        /// <summary>Position of last read event</summary>
        private EventLogPosition lastReadedPosition;

        /// <summary>Position of the event that matches the last state we were in to</summary>
        private EventLogPosition foundPosition;

        /// <summary>This regular expression validate log file name on Vnx Data Movers.</summary>
        public const string archivePattern = @"^Security-[0-9]{4}-[0-9]{2}-[0-9]{2}-[0-9]{2}-[0-9]{2}-[0-9]{2}\.evt$";

        /// <summary>When processing the log, use an external application to convert events</summary>
        private bool convertEvents = Environment.OSVersion.Version.Major >= 6;

        /// <summary>Collection of path of logs that older then retention time</summary>
        private List<string> logsToRemove = new List<string>();

        /// <summary>Collection of path of logs that should be read</summary>
        private List<string> logsToRead = new List<string>();
        #endregion

        #region Constructors
        /// <summary>Constructor</summary>
        /// <param name="cifsServer">Source Data Mover of logs CIFS server name</param>
        /// <param name="retention">Date and time limiting observation period</param>
        /// <param name="localDir">Local directory (mentioned only for Windows 2003)</param>
        public VnxLogGrabber2(string cifsServer, DateTime retention, string localDir)
        {
            this.dataMover = cifsServer;
            this.retention = retention;
            this.localFolder = localDir;
        }
        #endregion
        /// <summary>position of last read event</summary>
        public EventLogPosition LastPosition
        {
            // Hands out copies so callers cannot change the stored positions.
            get { return new EventLogPosition(lastReadedPosition); }
        }

        /// <summary>position of the event that matches the last state we were in to</summary>
        public EventLogPosition FoundPosition
        {
            get { return new EventLogPosition(foundPosition); }
        }

        /// <summary>path of logs that older then retention time</summary>
        public ICollection<string> LogsToRemove
        {
            // Read-only wrappers over the live lists, filled by ProcessLogFiles; they are not
            // cleared between calls, so a second call adds to the earlier results.
            get { return logsToRemove.AsReadOnly(); }
        }

        /// <summary>path of logs that should be read</summary>
        public ICollection<string> LogsToRead
        {
            get { return logsToRead.AsReadOnly(); }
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
                // Skips shares whose local path does not contain the log folder; the first
                // matching share whose UNC folder exists wins.
                if (!ShareHelper.CheckDereferencedPathNesting(share.shi_path, dereferencePath, false))
                    continue;

                // The share's local root is cut off the folder path, e.g. share root C:\fs with
                // folder C:\fs\logs gives netname\logs.
                string sharePath = Funcs.Combine(share.shi_netname, dereferencePath.Substring(share.shi_path.Length));
                if (Directory.Exists(@"\\" + Funcs.Combine(cifsServer, sharePath)))
                {
                    return sharePath;
                }
            }
            // Reached when no share covers the folder, or none of the matches is reachable.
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

        /// <summary>Process log files.<list type="number">
        /// <item>picks up the correct security log and creates an evtx version if needed</item>
        /// <item>finds out whether the last position is still present or the log has rolled completely</item>
        /// <item>fills list of logs to delete</item>
        /// <item>fills list of logs to read</item>
        /// </list></summary>
        /// <param name="lastPos">Last position in log</param>
        public void ProcessLogFiles(EventLogPosition lastPos)
        {
            string archiveNewName;
            string logFile;
            int i;

            int firstValid = -1;
            int found = -1;

            // Only names matching the archive pattern reach this list, so every entry is a server
            // path of the form Security-yyyy-MM-dd-HH-mm-ss.evt.
            List<string> list = new List<string>(this.EnumerateArchives());
            EventLogPosition newestLogPosition, firstLogPosition, fp;

            this.lastReadedPosition = lastPos;
            // Stays Initial if no archive is examined or every FindPosition attempt throws.
            this.foundPosition = EventLogPosition.Initial;

            //go to reverse order for fast find next index of element of 'logFile' in source
            list.Sort(StringComparer.OrdinalIgnoreCase);
            list.Reverse();

            //search needeed log file
            for (i = 0; i < list.Count; i++)
            {
                logFile = list[i];

                //Log convert to evtx format on operating system that support him
                if (convertEvents)
                {
                    // The converted copy keeps the archive's base name with .evtx, e.g.
                    // Security-2020-01-02-03-04-05.evtx in the local folder.
                    archiveNewName = Funcs.Combine(this.localFolder, Path.GetFileName(logFile).Replace(".evt", ".evtx"));
                    try
                    {
                        // On failure any partial output is removed and this archive is skipped
                        // entirely, so it is neither read nor counted toward the retention
                        // cut-off.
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
                        // The original .evt path is not kept, so a failed conversion never falls
                        // back to reading the server file directly.
                        continue;
                    }
                    logFile = archiveNewName;
                }

                // These sentinels survive only if reading the log throws: a newest time of
                // DateTime.MaxValue keeps the file from being marked as past retention.
                newestLogPosition = new EventLogPosition(ulong.MaxValue, DateTime.MaxValue);
                firstLogPosition = new EventLogPosition(0, DateTime.MinValue);

                EventLogWrapper log = new EventLogWrapper(logFile);

                try
                {
                    newestLogPosition = log.GetLastRecord();
                    firstLogPosition = log.GetFirstRecord();
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("EventLogWrapper({0}) error: {1}", logFile, e);
                }

                //set for delete old logs
                if (firstValid == -1 && newestLogPosition.TimeWritten <= retention)
                    firstValid = i;

                if (found == -1)
                {
                    bool foundPos = false;
                    try
                    {
                        // Initial means nothing was read yet, so the newest archive counts as
                        // holding the position and the search stops there.
                        foundPos = lastPos == EventLogPosition.Initial || log.FindPosition(lastPos);
                        if (foundPos)
                        {
                            foundPosition = new EventLogPosition(lastPos);
                        }
                        else
                        {
                            // The last position is not in this file, so reading restarts from its
                            // first record; a later, older archive that holds the position
                            // overwrites this.
                            foundPosition = new EventLogPosition(firstLogPosition);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("FindPosition(logFile = {0}) error: {1}", logFile, e);
                    }

                    //add log to collection need to import
                    if (lastPos != newestLogPosition)
                    {
                        if (!convertEvents)
                        {
                            // On systems without conversion the reader uses a local copy; the copy
                            // target is added even when File.Copy fails, so it may not exist.
                            string copyFileName = Funcs.Combine(this.localFolder, Path.GetFileName(logFile));
                            try
                            {
                                File.Copy(logFile, copyFileName);
                            }
                            catch (Exception e)
                            {
                                Tracer.TraceFormatInfo("File.Copy(sourceFileName = {0}, destFileName = {1}) error: {2}", logFile, copyFileName, e);
                            }
                            logsToRead.Add(copyFileName);
                        }
                        else
                        {
                            logsToRead.Add(logFile);
                        }
                    }
                    if (foundPos)
                    {
                        found = i;
                        Tracer.TraceFormatInfo("Found last readed position in log: {0}.", logFile);
                    }
                }
                // Both the deletion boundary and the last read position are known, so older
                // archives need not be opened.
                if (firstValid != -1 && found != -1)
                {
                    break;
                }
            }
            if (firstValid > -1)
            {
                //create list for logs that will be delete
                for (int index = 0; index < list.Count; index++)
                {
                    // Removal takes the original server .evt paths from list, not the converted or
                    // copied files.
                    if (index >= firstValid)
                        logsToRemove.Add(list[index]);
                }
            }
            // Entries were added newest first; reversing gives oldest first, the order in which
            // they should be read.
            logsToRead.Reverse();
        }
        #endregion

        #region Logs deletion
        /// <summary>Delete all log files</summary>
        public void DeleteOldLogs()
        {
            // logsToRemove is set at construction and never reassigned, so this check does not
            // fire on the shown paths.
            if (logsToRemove == null)
            {
                throw new ArgumentNullException("logsToRemove");
            }

            // Each failure is traced and the loop goes on, so one locked file does not stop the
            // rest.
            foreach (string file in logsToRemove)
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

        #region Enumerating archives
        /// <summary>This function search archive *.evt on Data Mover file sytem</summary>
        /// <returns>Collection of path of all archives logs</returns>
        private ICollection<string> EnumerateArchives()
        {
            //No archiving (every time we use SecurityLog_1.evt but creation date = now),
            //so we can't eval a whole frequency grabbing period of log
            //search log folder

            //! Architecture: Data Mover always has the last log file fixed name: SecurityLog_1.evt
            //logFullFileName = sharePath + \server_archivelog\server_1\SecurityLog_1.evt
            string logFullFileName = GetSecurityLogPath(this.dataMover);

            //SHARE_PATH\server_archivelog\server_1
            string logFolder = Path.GetDirectoryName(logFullFileName);

            //assert share for access file system: \\CIFS_SERVER_NAME\ + SHARE_PATH\server_devconfig\server_1\SecurityLog_1.evt
            string sharePath = @"\\" + Funcs.Combine(this.dataMover, FindLogShare(this.dataMover, logFolder));

            //assert log release destination folder
            string ftpLogReleaseFolder = sharePath;
            string ftpLogReleaseFullPath = Funcs.Combine(ftpLogReleaseFolder, Path.GetFileName(logFullFileName));

            List<string> tempList = new List<string>();
            // Only the top level of the folder is listed; subfolders are not searched.
            DirectoryInfo fileLocation = new DirectoryInfo(ftpLogReleaseFolder); //\\CIFS_SERVER_NAME\SHARE_PATH\
            FileInfo[] filesList = fileLocation.GetFiles();

            for (int index = 0; index < filesList.Length; index++)
            {
                FileInfo fileInfo = filesList[index];
                tempList.Add(fileInfo.FullName);
            }
            // The pattern comes from VnxLogGrabber3, and its text is identical to this class's own
            // archivePattern.
            return ApplyMask(tempList, VnxLogGrabber3.archivePattern);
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
