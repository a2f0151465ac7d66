/*
 * Copies one node's log files from a share into a local directory and works out where reading
 * should resume. ProcessLogFiles copies the live last audit file, picks rotated files by comparing
 * each one's first entry time with the previous position, stops adding rotated copies once one
 * starts with the same record as the live file, then walks the list until the previous position is
 * found. The results are left in LogsToRead, FoundPosition and LogsToRemove, which collects share
 * paths of rotated files older than the retention cutoff. CustomLogShareUncPath must be set first
 * because it is the only source of the share path.
 */
namespace FSCRLib.Isilon
{
    using FSCRLib.EventLogManagement;
    using FSCRLib.Properties;
    using FSCRLib.ServerSessions;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using UFunctions;

    public class SyslogGrabber
    {
        private string cifsServer;
        private string deviceSubFolder;
        /// <summary>
        /// Cutoff passed in as retention: a rotated file is listed for removal when the file sorted
        /// just before it starts at or before this time.
        /// </summary>
        private DateTime dateToleranceForOldLogs;
        private string localDir;
        private EventLogPosition lastPos;
        private EventLogPosition foundPos;
        /// <summary>
        /// Neither list is cleared by ProcessLogFiles, so a second call on the same instance builds
        /// on what the first left.
        /// </summary>
        private List<string> oldLogs = new List<string>();
        private List<string> logs = new List<string>();
        /// <summary>
        /// Seconds of slack added to a file's first entry time before it is compared with the last
        /// position's time.
        /// </summary>
        private int logNameDateTolerance = 60;
        private string customPath;
        private IErrorListener errorListener;

        public SyslogGrabber(string cifsServer, string nodeSubfolder, DateTime retention, string localDir, IErrorListener iel)
        {
            this.cifsServer = cifsServer;
            this.dateToleranceForOldLogs = retention; // <- retention time
            this.localDir = localDir;
            this.errorListener = iel;
            this.deviceSubFolder = nodeSubfolder;
        }

        public EventLogPosition LastPosition
        {
            get { return new EventLogPosition(this.lastPos); }
        }

        public EventLogPosition FoundPosition
        {
            get { return new EventLogPosition(this.foundPos); }
        }

        public ICollection<string> LogsToRemove
        {
            get
            {
                return this.oldLogs.AsReadOnly();
            }
        }

        public ICollection<string> LogsToRead
        {
            get
            {
                return this.logs.AsReadOnly();
            }
        }

        public int LogNameDateTolerance
        {
            get
            {
                return this.logNameDateTolerance;
            }
            set
            {
                this.logNameDateTolerance = value;
            }
        }

        public string CustomLogShareUncPath
        {
            get
            {
                return this.customPath;
            }
            set
            {
                this.customPath = value;
            }
        }

        public void ProcessLogFiles(EventLogPosition lastPos)
        {
            string lastLogFilePath = null;
            string lastLogCopyPath = null;
            bool lastLogCopied = false;
            FileStream lastLog = null;
            try
            {
                string localEventLogDir = this.NasLogPath();
                Tracer.TraceFormatInfo(Resources.EventLogInfoFormat, this.cifsServer, this.CustomLogShareUncPath ?? "no custom"); 
                Tracer.TraceFormatInfo(Resources.TraceFoundEventlogDir, this.cifsServer, localEventLogDir);

                // Throws ArgumentException carrying the count when more than one file has the
                // last-audit name; a missing directory makes GetFiles throw, and both leave
                // ProcessLogFiles because only a finally guards this block.
                lastLogFilePath = this.GetLastAuditFilePath(localEventLogDir, this.deviceSubFolder);

                if (lastLogFilePath != null)
                {
                    try
                    {
                        // FileShare.ReadWrite lets the file be opened while another process still
                        // has it open for writing.
                        lastLog = new FileStream(lastLogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                
                        if (lastLog.SafeFileHandle.IsInvalid)
                        {
                            throw new InvalidOperationException();
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        // The file can vanish between listing and opening; that case is only
                        // traced, and processing goes on without the live file.
                        Tracer.TraceFormatInfo(Resources.LastAuditFileNotFoundFormat, this.cifsServer, (lastLogFilePath ?? ""));
                    }
                }
                else
                {
                    Tracer.TraceFormatInfo(Resources.LastAuditFileNotFoundFormat, this.cifsServer, localEventLogDir);
                }

                if (lastLog != null)
                {
                    lastLogCopyPath = Funcs.Combine(this.localDir, Path.GetFileName(lastLog.Name));
                    try
                    {
                        // CreateNew throws if a copy with this name already exists in localDir,
                        // and that lands in the catch below.
                        FileStream copiedLastLog = new FileStream(lastLogCopyPath, FileMode.CreateNew);
                        using (copiedLastLog)
                        {
                            // The buffer is 65 * 1024 = 66,560 bytes.
                            this.CopyFile(lastLog, copiedLastLog, 65 * 1024);
                        }
                        lastLogCopied = true;
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo(Resources.ErrorCopyLastLogFormat, lastLogCopyPath, ex.Message);
                        ByHandleFileInformation fileInfo;
                        // If the handle still answers GetFileInformationByHandle, the copy error
                        // is rethrown; otherwise the Win32 error code is traced and processing
                        // continues with lastLogCopied false.
                        if (NativeMethods.GetFileInformationByHandle(lastLog.SafeFileHandle.DangerousGetHandle(), out fileInfo))
                        {
                            throw;
                        }
                        else
                        {
                            Tracer.TraceFormatInfo(Resources.ErrorGetFileInformationByHandleFormat, Marshal.GetLastWin32Error());
                        }
                    }
                }

                List<string> rawOldLogs = new List<string>(this.GetAllLogFilePaths(localEventLogDir, this.deviceSubFolder));
                this.lastPos = lastPos;
                this.foundPos = EventLogPosition.Initial;

                // An ordinal, case-insensitive sort fixes the order the selection loop walks, and
                // index 0 is the first name in that order.
                rawOldLogs.Sort(StringComparer.OrdinalIgnoreCase);
                List<string> logsToRead = new List<string>();
                DateTime lastTimeWritten;
                // Each path enters logsToRead at most once: index 0 on the first pass, and i + 1
                // when file i's first entry time plus the tolerance reaches the last position's
                // time. With a tolerance of 60 s, a last position at 10:00:00 and file i starting
                // at 09:59:30, 10:00:30 ≥ 10:00:00, so file i + 1 is read.
                for (int i = 0; i < rawOldLogs.Count; i++)
                {
                    lastTimeWritten = this.GetFirstLogEntryTimeOrInitial(rawOldLogs[i], true);
                    // With no previous position, only the first sorted file is read.
                    if (lastPos == EventLogPosition.Initial)
                    {
                        logsToRead.Add(rawOldLogs[i]);
                        break;
                    }
                    if (i == 0)
                    {
                        logsToRead.Add(rawOldLogs[i]);
                    }
                    if (lastTimeWritten + TimeSpan.FromSeconds(this.logNameDateTolerance) >= lastPos.TimeWritten && i < (rawOldLogs.Count - 1))
                    {
                        logsToRead.Add(rawOldLogs[i + 1]);
                    }
                    // The first sorted file is never marked, because only index i + 1 is added
                    // here.
                    if (lastTimeWritten <= this.dateToleranceForOldLogs && i < (rawOldLogs.Count - 1))
                    {
                        this.oldLogs.Add(rawOldLogs[i + 1]);
                    }
                }
                foreach (string path in logsToRead)
                {
                    string dest = Funcs.Combine(this.localDir, Path.GetFileName(path));
                    try
                    {
                        // File.Copy without overwrite throws when dest already exists; the error
                        // is reported and dest is deleted, which also removes a file that was
                        // already there.
                        File.Copy(path, dest);
                        this.logs.Add(dest);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo(Resources.ErrorCopyFileFromTo, path, dest, ex);
                        this.errorListener.Add(new ServerSessions.Error(SeverityLevel.Error, this.cifsServer,
                                                Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, dest, ex.Message)));
                        try
                        {
                            if (File.Exists(dest))
                            {
                                File.Delete(dest);
                            }
                        }
                        catch
                        {
                            Tracer.TraceFormatInfo(Resources.ErrorCouldNotDelete, dest, ex);
                        }
                    }
                }
                // Reversed, so the next loop walks the copies in the opposite order to logsToRead.
                this.logs.Reverse();
            }
            finally
            {
                // The share handle is closed whether or not copying succeeded; the copied files
                // are read only after this point.
                if (lastLog != null)
                {
                    lastLog.Dispose();
                }
            }

            string lastLogFirstRecord = null;
            if (lastLogCopied)
            {
                try
                {
                    // Read as uncompressed; on failure lastLogFirstRecord stays null, so no
                    // rotated copy can match it and the live copy is appended at the end.
                    lastLogFirstRecord = this.GetFirstLogRecordOrNull(lastLogCopyPath, false);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(Resources.ErrorReadingLogFile, lastLogCopyPath, ex);
                    this.errorListener.Add(new ServerSessions.Error(SeverityLevel.Error, this.cifsServer,
                                            Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, lastLogCopyPath, ex.Message)));
                }
            }

            List<string> readLogs = new List<string>();
            bool addLastLog = true;
            foreach (string log in this.logs)
            {
                try
                {
                    // Added before the comparison, so the copy whose first record equals the live
                    // file's is kept and only the copies after it leave the list; their files stay
                    // in localDir.
                    readLogs.Add(log);
                    if (lastLogCopied)
                    {
                        string firstRecord = this.GetFirstLogRecordOrNull(log, true);
                        if (lastLogFirstRecord != null && lastLogFirstRecord == firstRecord)
                        {
                            // A match keeps the live copy out of the list.
                            addLastLog = false;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(Resources.ErrorReadingLogFile, log, ex);
                    this.errorListener.Add(new ServerSessions.Error(SeverityLevel.Error, this.cifsServer,
                                            Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, log, ex.Message)));
                }
            }
            if (lastLogCopied && addLastLog)
            {
                readLogs.Add(lastLogCopyPath);
            }
            this.logs = readLogs;
            // Worked order: copies [c0, c1, c2] become [c2, c1, c0], then [c2, c1, c0, L] with the
            // live copy L appended, and this reverse gives [L, c0, c1, c2] for the position
            // search.
            this.logs.Reverse();

            readLogs = new List<string>();
            foreach (string log in this.logs)
            {
                try
                {
                    readLogs.Add(log);
                    bool isCompressed = IsGzipCompressed(log);
                    // The search stops at the first file holding lastPos, or at the first file
                    // when there is no previous position, and foundPos is then rebuilt from
                    // lastPos.
                    if (lastPos == EventLogPosition.Initial || this.MatchPosition(log, lastPos, isCompressed))
                    {
                        Tracer.TraceFormatInfo(Resources.TracePositionFoundInFile, log);
                        this.foundPos = new EventLogPosition(lastPos);
                        break;
                    }
                    // Otherwise foundPos takes the first record position of the latest file
                    // searched, and that value remains if lastPos is never found.
                    this.foundPos = this.GetFirstLogRecordPositionOrInitial(log, isCompressed);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(Resources.ErrorReadingLogFile, log, ex);
                    this.errorListener.Add(new ServerSessions.Error(SeverityLevel.Error, this.cifsServer,
                                            Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, log, ex.Message)));
                }
            }
            this.logs = readLogs;
            // Continuing the example, a match in c0 leaves [L, c0], which is reversed to [c0, L]
            // as LogsToRead.
            this.logs.Reverse();
        }

        private void CopyFile(FileStream fromStream, FileStream toStream, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            while (true)
            {
                // Read returns 0 only at end of file, which ends the copy; shorter reads are
                // written with the count returned.
                int count = fromStream.Read(buffer, 0, buffer.Length);
                if (count == 0)
                {
                    return;
                }
                toStream.Write(buffer, 0, count);
            }
        }

        internal static bool IsGzipCompressed(string fileName)
        {
            // Path.GetExtension yields only the last extension with its dot, so a name like
            // x.log.gz is compared as .gz.
            return StringComparer.OrdinalIgnoreCase.Equals(Resources.GzipFileExtension, Path.GetExtension(fileName));
        }

        private string GetFirstLogRecordOrNull(string fileName, bool isCompressed)
        {
            return SyslogReader.GetFirstRecord(fileName, isCompressed, true);
        }

        private EventLogPosition GetFirstLogRecordPositionOrInitial(string fileName, bool isCompressed)
        {
            return SyslogReader.GetFirstRecordPosition(fileName, isCompressed, true);
        }

        private bool MatchPosition(string fileName, EventLogPosition position, bool isCompressed)
        {
            return new SyslogReader(fileName, isCompressed).FindPosition(position);
        }

        private DateTime GetFirstLogEntryTimeOrInitial(string fileName, bool isCompressed)
        {
            return SyslogReader.GetFirstRecordPosition(fileName, isCompressed, true).TimeWritten;
        }

        private string NasLogPath()
        {
            return this.CustomLogShareUncPath;
        }

        private string GetLastAuditFilePath(string localEventLogDir, string nodeSubFolder)
        {
            List<string> files = new List<string>();
            DirectoryInfo di = new DirectoryInfo(Funcs.Combine(localEventLogDir, nodeSubFolder));
            foreach (FileInfo fi in di.GetFiles())
            {
                // Names match without regard to case, so two files differing only in case trigger
                // the ArgumentException below.
                if (StringComparer.OrdinalIgnoreCase.Equals(fi.Name, Resources.LastAuditFileName))
                {
                    files.Add(fi.FullName);
                }
            }
            if (files.Count > 1)
            {
                throw new ArgumentException(files.Count.ToString());
            }

            return files.Count == 1 ? files[0] : null;
        }

        private ICollection<string> GetAllLogFilePaths(string localEventLogDir, string nodeSubFolder)
        {
            List<string> res = new List<string>();
            DirectoryInfo di = new DirectoryInfo(Funcs.Combine(localEventLogDir, nodeSubFolder));
            foreach(FileInfo fi in di.GetFiles())
            {
                // Only files directly in the node subfolder are tested against
                // AuditFileNamesPattern, ignoring case; subdirectories are not searched.
                if(Regex.IsMatch(fi.Name, Resources.AuditFileNamesPattern, RegexOptions.IgnoreCase))
                {
                    res.Add(fi.FullName);
                }
            }
            return res;
        }

        /// <summary>
        /// A null list throws; otherwise each path is deleted on its own, and a failure is traced
        /// and skipped, so one file that can't be deleted does not stop the rest.
        /// </summary>
        public static void DeleteOldFiles(IEnumerable<string> oldLogs)
        {
            if (oldLogs == null)
            {
                throw new ArgumentNullException(Resources.ArgumentNullOldLogs);
            }
            foreach (string str in oldLogs)
            {
                string fileToRemove = str;
                try
                {
                    File.Delete(fileToRemove);
                    Tracer.TraceFormatInfo(Resources.TraceRemovingTempFile, fileToRemove);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(Resources.TraceErrorRemovingTempFile, fileToRemove, ex);
                }
            }
        }
    }
}
