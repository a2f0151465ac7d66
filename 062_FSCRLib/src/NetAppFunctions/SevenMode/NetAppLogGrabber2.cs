/*
 * Finds, orders and selects the audit log files a 7-Mode filer has saved, so that events after a
 * stored position can be read and logs older than a retention cutoff can be deleted. Static
 * helpers map the filer-side log directory to a CIFS share: they strip the root volume prefix,
 * match share mount points, and check that the resulting UNC directory exists. ProcessLogFiles
 * drives the instance work: GetExportedLogs sets an audit option, waits and lists the saved files,
 * then ProcessLogFiles sorts them, converts them to EVTX when the OS major version is 6 or higher,
 * and scans them. The scan fills LogsToRead, LogsToRemove and FoundPosition. Set
 * CustomLogShareUncPath and EvtSavePause before that call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using FSCRLib.EventLogManagement;
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.SevenMode;
using FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;
using FSCRLib.ShareAnalysis;

namespace FSCRLib.NetAppFunctions.SevenMode
{
    /// <summary>
    /// Each instance holds the results of scanning one filer. ProcessLogFiles appends to the
    /// instance lists and sets the positions, and nothing here clears the lists between calls.
    /// </summary>
    public class NetAppLogGrabber2
    {
        private NaConnectionParameters cp;
        private NaCifsAudit cifsAudit;
        private NaCommandInvoker cmdInvoker;

        /// <summary>
        /// Fixed for the process: with an OS major version of 6 or higher, each log is converted to
        /// .evtx, and the converted local copy is the one that gets read.
        /// </summary>
        private readonly bool USE_EVTX_EXT = (System.Environment.OSVersion.Version.Major >= 6);
        private string cifsServer;
        /// <summary>
        /// The retention cutoff: a log whose newest record was written at or before this time
        /// counts as old, and it is queued for removal together with every log sorted after it.
        /// </summary>
        private DateTime retention;
        private string localLogTempDir;
        private List<string> oldLogsToRemove = new List<string>();
        private List<string> logsToRead = new List<string>();

        private EventLogPosition lastPos;
        private EventLogPosition foundPos;

        /// <summary>
        /// The number of seconds GetExportedLogs sleeps after setting the audit option, 60 unless
        /// changed; it is multiplied by 1000 for Thread.Sleep.
        /// </summary>
        private int evtSavePause = 60;

        /// <summary>
        /// When set, GetExportedLogsPath resolves the log directory through this UNC path instead
        /// of searching all shares.
        /// </summary>
        private string customLogShareUncPath;

        /// <summary>
        /// localDir receives the converted or copied log files. The audit and command wrappers are
        /// built on the same connection that the static helpers are later given.
        /// </summary>
        public NetAppLogGrabber2(NaConnectionParameters conn, string cifsServer, DateTime retention, string localDir)
        {
            this.cifsServer = cifsServer;
            this.retention = retention;
            this.localLogTempDir = localDir;

            cp = conn;
            cifsAudit = new NaCifsAudit(conn);
            cmdInvoker = new NaCommandInvoker(conn);
        }        

        /// <summary>
        /// Returns a new EventLogPosition built from the stored one, so callers do not receive the
        /// instance's own object.
        /// </summary>
        public EventLogPosition LastPosition
        {
            get
            {
                return new EventLogPosition(lastPos);
            }
        }

        public EventLogPosition FoundPosition
        {
            get
            {
                return new EventLogPosition(foundPos);
            }
        }

        /// <summary>
        /// AsReadOnly gives a read-only view of the live list, so the view reflects later additions
        /// made by ProcessLogFiles.
        /// </summary>
        public ICollection<string> LogsToRemove
        {
            get
            {
                return oldLogsToRemove.AsReadOnly();
            }
        }

        public ICollection<string> LogsToRead
        {
            get
            {
                return logsToRead.AsReadOnly();
            }
        }

        public int EvtSavePause
        {
            get
            {
                return evtSavePause;
            }
            set
            {
                evtSavePause = value;
            }

        }

        

        public string CustomLogShareUncPath
        {
            get
            {
                return customLogShareUncPath;
            }
            set
            {
                customLogShareUncPath = value;
            }
        }



        /// <summary>
        /// Returns the share-relative path of the audit log directory. It takes the first share
        /// whose dereferenced mount point contains the dereferenced log path and whose UNC
        /// directory on cifsServer exists. Example: a share "logs" whose mount point dereferences
        /// to /etc, with log path /etc/log, gives "logs" combined with \log. When no share matches,
        /// NaException is thrown.
        /// </summary>
        public static string FindLogSharePath(NaConnectionParameters nacp, string cifsServer, string localLogPath)
        {
            if (localLogPath == null)
            {
                throw new System.ArgumentNullException("localLogPath");
            }
                        
            string rootVolumeName = GetRootVolumeName(nacp);

            // The log path here, and each mount point below, is stripped of the root volume
            // prefix, so the nesting test compares both in the same form.
            localLogPath = DereferenceRootPath(rootVolumeName, localLogPath);
                        
            
            NaShareEnumerator naShareEnumerator = new NaShareEnumerator(nacp);
            IEnumerable<NaShareInfo> shares = naShareEnumerator.Enumerate();
            foreach (NaShareInfo share in shares)
            {
                string derefShareLocalPath = DereferenceRootPath(rootVolumeName, share.MountPoint);
                
                if (ShareHelper.CheckDereferencedPathNesting(derefShareLocalPath, localLogPath, Path.AltDirectorySeparatorChar, false))
                {
                    
                    string logSharePath = Funcs.Combine(share.ShareName, localLogPath.Substring(derefShareLocalPath.Length).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));
                        
                    // A nesting match is not enough: the directory must also be reachable over SMB
                    // from this machine, otherwise the next share is tried.
                    if (Directory.Exists(@"\\" + Funcs.Combine(cifsServer, logSharePath)))
                    {
                        return logSharePath;
                    }
                }
            }
            throw new NaException(Funcs.CurrentCultureFormatter(Properties.Resources.NetAppLogSharedPathError, localLogPath));
            
        }



        /// <summary>
        /// Converts path from the security audit log file to path relative to the root
        /// </summary>
        private static string DereferenceRootPath(string rootIdentifier, string localPath)
        {
            // Example: with root /vol/vol0 and path /vol/vol0/etc/log, the root's length without a
            // trailing slash, 9, is removed, leaving /etc/log. A path equal to the root becomes
            // empty and is replaced by a forward slash. The loop repeats while the result is still
            // nested under the root.
            string ret = localPath;
            while (ShareHelper.CheckDereferencedPathNesting(rootIdentifier, ret,Path.AltDirectorySeparatorChar, false))
            {
                ret = ret.Remove(0, Funcs.RemoveTrailingSlash(rootIdentifier, Path.AltDirectorySeparatorChar).Length);
                if (ret == string.Empty)
                {
                    ret = NetAppChars.ForwardSlash;
                }
            }
            return ret;
        }

        /// <summary>
        /// Prefers the etc path of a single non-default vFiler. Only when that yields null is the
        /// root volume name looked up and formatted as /vol/ followed by the name.
        /// </summary>
        static string GetRootVolumeName(NaConnectionParameters conn)
        {
            string result = GetRootVolumeNameFromEtc(conn);
            if (result == null)
                result = GetRootVolumeNameFromVolume(conn);
            return result;
        }

        static string GetRootVolumeNameFromVolume(NaConnectionParameters conn)
        {
            NaVolume nmv = new NaVolume(conn);
            return Funcs.CultureFormatter(System.Globalization.CultureInfo.InvariantCulture, "/vol/{0}", new object[] { nmv.GetRootName().Name });
        }

        static string GetRootVolumeNameFromEtc(NaConnectionParameters conn)
        {
            try
            {
                NaVFilerEnumerator naVFilerEnumerator = new NaVFilerEnumerator(conn);
                List<NaVFilerInfo> list = new List<NaVFilerInfo>(naVFilerEnumerator.Enumerate());

                // Only exactly one vFiler whose name differs from VFILER0_NAME returns its etc
                // path; an empty list, several vFilers, or only the default one all fall through
                // to null.
                if (list.Count == 1 && list[0].Name != NaVFilerInfo.VFILER0_NAME)
                {
                    return list[0].EtcPath;
                }
            }
            catch (NaResultException ex)
            {
                // This one error number leads to the null result, and any other API error is
                // rethrown to the caller.
                if (ex.Errno != 13008)
                {
                    throw;
                }
            }
            return null;//root volume is not restricted behind vfiler.
        }

        /// <summary>
        /// Works like FindLogSharePath but checks a given share-relative path. Only shares whose
        /// backslash-prefixed name contains logSharePath are considered, and then the share's mount
        /// point must contain the log directory. The out value is filled whenever both nestings
        /// hold, so it can be non-null even when the method returns false because the UNC directory
        /// built from logSharePath does not exist.
        /// </summary>
        public static bool TryCheckLogSharePath(NaConnectionParameters nacp, string cifsServer, string logSharePath, string localLogPath, out string fullLogSharePath)
        {
            fullLogSharePath = null;
                        
            string rootVolumeName = GetRootVolumeName(nacp);
            localLogPath = DereferenceRootPath(rootVolumeName, localLogPath);
            
            NaShareEnumerator naShareEnumerator = new NaShareEnumerator(nacp);
            IEnumerable<NaShareInfo> shares = naShareEnumerator.Enumerate();
            foreach (NaShareInfo share in shares)
            {
                if (ShareHelper.CheckDereferencedPathNesting(NetAppChars.BackSlashString + share.ShareName, logSharePath, false))
                {
                    string derefShareLocalPath = DereferenceRootPath(rootVolumeName, share.MountPoint);
                    if (ShareHelper.CheckDereferencedPathNesting(derefShareLocalPath, localLogPath, Path.AltDirectorySeparatorChar, false))
                    {
                        fullLogSharePath = Funcs.Combine(share.ShareName, localLogPath.Substring(derefShareLocalPath.Length).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));
                        if (Directory.Exists(@"\\" + Funcs.Combine(cifsServer, logSharePath)))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Logs are walked in descending ordinal name order for timestamp names and in counter
        /// order otherwise. Each log up to the one holding lastPos is queued for reading. The first
        /// log whose newest record is at or before the retention cutoff, and every log after it, is
        /// queued for removal. The walk stops once both have been found.
        /// </summary>
        public void ProcessLogFiles(EventLogPosition lastPos)
        {
            Tracer.TraceFormatInfo("Getting logs from {0}", cifsServer);
            List<string> expLogs = new List<string>(GetExportedLogs());
            Tracer.TraceFormatInfo("{0}: {1} logs found on system", cifsServer, expLogs.Count);

            int oldLogsIndex = -1;
            int foundPosLogIndex = -1;

            // foundPos starts at Initial and is overwritten on each scanned log until the position
            // is found, so after a miss it holds the first record of the last log scanned.
            this.lastPos = lastPos;
            foundPos = EventLogPosition.Initial;

            if (AutoSaveFileExtension == AutosaveExtension.Timestamp)
            {
                expLogs.Sort(StringComparer.OrdinalIgnoreCase);
                expLogs.Reverse();
            }
            else
            {
                // Counter-style names are ordered by their numeric counter, so .007 sorts before
                // .12. A name with no counter makes GetCounter throw, which fails the sort.
                expLogs.Sort(new AutosaveComparer(GetSaveAsBaseName(cifsAudit.SaveAsFilePath)));
            }

            for (int i = 0; i < expLogs.Count; i++)
            {
                string log = expLogs[i];
                if (USE_EVTX_EXT)
                {
                    // convert event logs file to xml format.
                    string logx = Funcs.Combine(localLogTempDir, Path.GetFileName(log).Replace(".evt", ".evtx"));
                    // A conversion failure skips this log entirely: any partial .evtx output is
                    // deleted, a failed deletion is only traced, and the loop moves on either way.
                    Exception conversionException = null;
                    try
                    {
                        FSCRLib.EventLogManagement.EvtFunctions.ConvertEvtToEvtx(log, logx);
                    }
                    catch (Exception ex)
                    {
                        conversionException = ex;  
                        Tracer.TraceFormatInfo("Failed to convert event log from {0} to {1}. {2}", log, logx, conversionException);
                        try
                        {
                            if (File.Exists(logx))
                            {
                                File.Delete(logx);
                            }
                            continue;
                        }
                        catch
                        {
                            Tracer.TraceFormatInfo("Failed to remove invalid log in EVTX format: {0}. {1}", logx, conversionException);
                        }
                        continue;
                    }
                    // From here on the converted local copy is what is opened and queued for
                    // reading, while removal below still uses the original exported name from
                    // expLogs.
                    log = logx;
                }

                // These are the defaults if the record reads fail. A newest record at
                // DateTime.MaxValue can never be at or before the retention cutoff, so an
                // unreadable log is not marked old on its own account.
                EventLogPosition lastAuditPosInLog = new EventLogPosition(ulong.MaxValue, DateTime.MaxValue);
                EventLogPosition firstAuditPosInLog = new EventLogPosition(0UL, DateTime.MinValue);

                EventLogWrapper evtLog = new EventLogWrapper(log);
                try
                {
                    lastAuditPosInLog = evtLog.GetLastRecord();
                    firstAuditPosInLog = evtLog.GetFirstRecord();
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("Failed to read newest record position from audit log: {0}. {1}", log, ex);
                }


                // Only the first qualifying log sets the index; every later log in sorted order is
                // then removed as well, whatever its own time is.
                if (oldLogsIndex == -1 && lastAuditPosInLog.TimeWritten <= retention)
                    oldLogsIndex = i;


                if (foundPosLogIndex == -1)
                {
                    bool foundPosition = false;
                    try
                    {
                        // An Initial lastPos counts as found in the first log scanned, so on a
                        // first run only that log is queued. If FindPosition throws, foundPosition
                        // stays false and foundPos keeps its previous value.
                        foundPosition = (lastPos == EventLogPosition.Initial) || evtLog.FindPosition(lastPos);
                        if (foundPosition)
                            this.foundPos = new EventLogPosition(lastPos);
                        else
                            this.foundPos = new EventLogPosition(firstAuditPosInLog);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo("Failed to search audit record by position: {0}. {1}", log, ex);
                    }

                    // A log whose newest record equals lastPos holds nothing new and is not
                    // queued, though it can still be the log where the position is found.
                    if (lastPos != lastAuditPosInLog)
                    {

                        if (!USE_EVTX_EXT)
                        {
                            // Without EVTX conversion, the exported file is copied into the local
                            // directory and the copy's path is queued.
                            string copiedFile = Funcs.Combine(localLogTempDir, Path.GetFileName(log));
                            try
                            {
                                File.Copy(log, copiedFile);
                            }
                            catch (Exception ex)
                            {
                                Tracer.TraceFormatInfo("Failed to create temporary log copy: from {0} to {1}. {2}", log, copiedFile, ex);
                            }
                            logsToRead.Add(copiedFile);
                        }
                        else
                            logsToRead.Add(log);
                    }

                    if (foundPosition)
                    {
                        foundPosLogIndex = i;

                        Tracer.TraceFormatInfo("Position on VFiler {0} is found", log);
                    }
                }

                // Logs after this point are not examined, but they still reach the removal list
                // through the index loop below whenever the old-log index is set.
                if (oldLogsIndex != -1 && foundPosLogIndex != -1)
                {
                    break;
                }
            }

            // Queues every exported name from the first old log to the end of the sorted list.
            if (oldLogsIndex > -1)
            {
                for (int i = 0; i < expLogs.Count; i++)
                {
                    if (i >= oldLogsIndex)
                    {
                        oldLogsToRemove.Add(expLogs[i]);
                    }
                }
            }

            // reverse logs' list to read from oldest to newest
            logsToRead.Reverse();
        }

        /// <summary>
        /// Resolves the UNC directory that holds the exported logs, using the custom UNC path when
        /// set and share discovery otherwise. The filer-side directory is taken from the save-as
        /// path, with directory separators turned into forward slashes.
        /// </summary>
        private string GetExportedLogsPath(string saveAsFilePath)
        {
            string cifsServerPath = Path.GetDirectoryName(saveAsFilePath).Replace(Path.DirectorySeparatorChar, '/');

            string exportedLogsPath;
            if (!string.IsNullOrEmpty(CustomLogShareUncPath))
            {                
                string CustomShareLogRelativePath = new Uri(CustomLogShareUncPath).PathAndQuery.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);                
                string logSharePath;
                if (!TryCheckLogSharePath(cp, cifsServer, CustomShareLogRelativePath, cifsServerPath, out logSharePath))
                {
                    //this exception should never happen as it is checked earlier in NaVerificator7Mode.VerifyLogPaths
                    throw new ArgumentException(CustomLogShareUncPath);
                }
                // The UNC path is built from the share-relative path that the check produced, not
                // from the custom path string itself.
                exportedLogsPath = @"\\" + Funcs.Combine(cifsServer, logSharePath);
            }
            else
            {
                exportedLogsPath = @"\\" + Funcs.Combine(cifsServer, FindLogSharePath(cp, cifsServer, cifsServerPath));
            }
            return exportedLogsPath;
        }


        /// <summary>
        /// Returns full paths of saved audit logs on the share. In autosave mode these are the
        /// directory's files matching the backup wildcard, narrowed by the counter or timestamp
        /// regex. Otherwise the result holds at most the single save-as file.
        /// </summary>
        private ICollection<string> GetExportedLogs()
        {
            string saveAsFilePath = cifsAudit.SaveAsFilePath;
                        
            string exportedLogsPath = GetExportedLogsPath(saveAsFilePath);
            string exportedLogFile = Funcs.Combine(exportedLogsPath, Path.GetFileName(saveAsFilePath));

            Tracer.TraceFormatInfo("Collecting data: filer={0}, SaveAsFilePath = {1}", cifsServer, saveAsFilePath);
            Tracer.TraceFormatInfo("Collecting data: filer={0}, CustomLogShareUncPath = {1}", cifsServer, CustomLogShareUncPath??"St");
            Tracer.TraceFormatInfo("Collecting data: filer={0}, exportedLogsPath = {1}", cifsServer, exportedLogsPath);
            List<string> logsExported = new List<string>();

            Tracer.TraceFormatInfo("Collecting data: filer={0}, Saving audit log file on server", cifsServer);
            // A failure to set the option is only traced and does not stop collection.
            NaCommandResult result = this.cmdInvoker.InvokeSystemCommand("options", "cifs.audit.logsize.increase", "false");
            if (result.Status != NetAppResultStatus.Passed)
            {
                Tracer.TraceFormatInfo("Error of increasing option {0} {1}.", result.Errno, result.Reason);
            }
            // Blocks the calling thread for EvtSavePause seconds, so with the default every call
            // waits one minute.
            Thread.Sleep(this.evtSavePause * 1000);

            if (cifsAudit.AutoSaveOnTime || cifsAudit.AutoSaveOnSize)
            {
                Tracer.TraceFormatInfo("Collecting data: filer={0}, Autosave option is on", cifsServer);
                DirectoryInfo di = new DirectoryInfo(exportedLogsPath);
                // GetFiles applies the wildcard from GetLogBackupPattern, and the regex filter
                // below then drops names the wildcard lets through but the chosen extension style
                // does not match.
                foreach (FileInfo fi in di.GetFiles(GetLogBackupPattern(saveAsFilePath)))
                    logsExported.Add(fi.FullName);

                AutosaveExtension ext = AutoSaveFileExtension;
                Tracer.TraceFormatInfo("Collecting data: filer={0}. AutosaveExtension={1}", cifsServer, ext);
                if (ext == AutosaveExtension.Counter)
                {
                    logsExported = new List<string>(FilterLogsWithCounterExt(saveAsFilePath, logsExported));
                }
                else if (ext == AutosaveExtension.Timestamp)
                {
                    logsExported = new List<string>(FilterLogsWithTimestampExt(saveAsFilePath, logsExported));
                }
            }
            else
            {
                Tracer.TraceFormatInfo("Collecting data: filer={0}, Autosave option is Off", cifsServer);
                // With autosave off, an absent save-as file gives an empty list, and
                // ProcessLogFiles then queues nothing.
                if (File.Exists(exportedLogFile))
                    logsExported.Add(exportedLogFile);
            }

            return logsExported;
        }

        /// <summary>
        /// Builds a wildcard by putting .*. in place of the last dot of the save-as name: audit.evt
        /// becomes audit.*.evt, and a name without a dot, such as audit, becomes audit.*.
        /// </summary>
        public static string GetLogBackupPattern(string saveAsFilePath)
        {
            string ret;
            string baseName = GetSaveAsBaseName(saveAsFilePath);

            int ci = baseName.LastIndexOf(".", StringComparison.OrdinalIgnoreCase);
            if (ci != -1)
            {
                ret = baseName.Remove(ci, 1).Insert(ci, ".*.");
            }
            else
            {
                ret = baseName + ".*";
            }
            return ret;
        }

        /// <summary>
        /// Any value other than the two known captions, null included, is treated as Timestamp.
        /// </summary>
        public AutosaveExtension AutoSaveFileExtension
        {
            get
            {
                string ext = cifsAudit.AutoSaveFileExtension;
                if (ext == Net7ModeCaptions.CIFS_SERVER_SECURITY_AUDIT_AUTOSAVE_FILE_EXTENSION_TIMESTAMP)
                {
                    return AutosaveExtension.Timestamp;
                }
                else if (ext == Net7ModeCaptions.CIFS_SERVER_SECURITY_AUDIT_AUTOSAVE_FILE_EXTENSION_COUNTER)
                {
                    return AutosaveExtension.Counter;
                }
                return AutosaveExtension.Timestamp;
            }
        }

        /// <summary>
        /// Applies the same test GetExportedLogs uses to choose between listing backup files and
        /// taking the single save-as file.
        /// </summary>
        public bool AutoSave
        {
            get
            {
                return this.cifsAudit.AutoSaveOnSize || this.cifsAudit.AutoSaveOnTime;
            }
        }

        /// <summary>
        /// Keeps names containing a dot, the base name up to its first dot, a dot, three digit
        /// groups of four, one-or-two and one-or-two digits joined by hyphens, a word part, and
        /// .evt. A base name without a dot makes Substring throw.
        /// </summary>
        public static ICollection<string> FilterLogsWithTimestampExt(string saveAsFilePath, IEnumerable<string> files)
        {
            string ret = GetSaveAsBaseName(saveAsFilePath);
            string baseLogNam = ret.Substring(0, ret.IndexOf(".", StringComparison.OrdinalIgnoreCase));
            string timeStampPattern = @"\." + Regex.Escape(baseLogNam) + @"\.\d{4}-\d{1,2}-\d{1,2}\.\w*\.evt";
            return FilterLogs(files, timeStampPattern);
        }
        public static ICollection<string> FilterLogsWithCounterExt(string saveAsFilePath, IEnumerable<string> files)
        {
            string pattern = GetCounterPattern(GetSaveAsBaseName(saveAsFilePath));
            return FilterLogs(files, pattern);
        }

        /// <summary>
        /// For the base name audit.evt the pattern is \.audit\.0*(\d+)\.evt, so sys.audit.0012.evt
        /// matches with group 1 equal to 12, because 0* consumes the leading zeros before the
        /// captured digits.
        /// </summary>
        public static string GetCounterPattern(string baseName)
        {
            string baseLogNam = baseName.Substring(0, baseName.IndexOf(".", StringComparison.OrdinalIgnoreCase));
            return @"\." + Regex.Escape(baseLogNam) + @"\.0*(\d+)\.evt";
        }

        /// <summary>
        /// Returns the captured counter digits, which are never empty because \d+ needs at least
        /// one digit. A name that does not match throws ArgumentException carrying that name.
        /// </summary>
        public static string GetCounter(string baseName, string name)
        {
            Match match = Regex.Match(name, GetCounterPattern(baseName));
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            else
            {
                throw new ArgumentException(name);
            }
        }

        /// <summary>
        /// Takes the part after the last forward slash; with no slash, LastIndexOf returns -1 and
        /// the whole string is returned.
        /// </summary>
        static string GetSaveAsBaseName(string saveAsFilePath)
        {
            int ind = saveAsFilePath.LastIndexOf(NetAppChars.ForwardSlash, StringComparison.OrdinalIgnoreCase);
            return saveAsFilePath.Substring(ind + 1);
        }

        /// <summary>
        /// Matches against the file name only, not the directory, and because the pattern is not
        /// anchored it may match anywhere within the name.
        /// </summary>
        static List<string> FilterLogs(IEnumerable<string> logs, string pattern)
        {
            List<string> ret = new List<string>();
            foreach (string log in logs)
            {
                if (Regex.IsMatch(Path.GetFileName(log), pattern))
                {
                    ret.Add(log);
                }
            }
            return ret;
        }

        /// <summary>
        /// Orders by the numeric counter value. int.TryParse sets its output to 0 on failure, so a
        /// counter too large for an int compares as 0.
        /// </summary>
        private sealed class AutosaveComparer : IComparer<string>
        {
            string baseName;
            public AutosaveComparer(string saveAsBaseName)
            {
                this.baseName = saveAsBaseName;
            }
            public int Compare(string log1, string log2)
            {
                string cntr1 = GetCounter(this.baseName, Path.GetFileName(log1));
                string cntr2 = GetCounter(this.baseName, Path.GetFileName(log2));
                int cval1 = -1, cval2 = -1;
                if (!String.IsNullOrEmpty(cntr1))
                {
                    int.TryParse(cntr1, out cval1);
                }
                if (!String.IsNullOrEmpty(cntr2))
                {
                    int.TryParse(cntr2, out cval2);
                }

                return cval1.CompareTo(cval2);

            }
        }

        
        /// <summary>
        /// Deletes each file independently, tracing any failure and still trying the rest; a null
        /// collection throws ArgumentNullException.
        /// </summary>
        public static void DeleteOldFiles(IEnumerable<string> oldLogs)
        {
            if (oldLogs == null)
            {
                throw new ArgumentNullException("oldLogs");
            }
            foreach (string file in oldLogs)
            {
                try
                {
                    File.Delete(file);
                    Tracer.TraceFormatInfo("Deleting old log {0}", file);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("Failed to delete file {0}. {1}", file, ex);
                }
            }
        }
    }
}
