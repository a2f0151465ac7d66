/*
 * Copies the CIFS audit logs of a NetApp cluster-mode server from its SMB share into a local
 * directory, then works out which copies still need reading after a saved position.
 * ProcessLogFiles drives the work. It finds the UNC folder behind the audit destination, asks the
 * filer to rotate, copies the current log and the rotated logs, and converts the copies in place.
 * It then trims the read list back to the log that holds the saved position. Callers read the
 * results through LogsToRead, LogsToRemove, LastPosition and FoundPosition after that call, and
 * can pass LogsToRemove to DeleteOldFiles.
 */
namespace FSCRLib.NetAppFunctions.CMode
{
    using EventLogManagement;
    using Helper.NonSdk;
    using Helper.NonSdk.ApiWrappers.CMode;
    using ServerAnalysis;
    using ServerSessions;
    using ShareAnalysis;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using UFunctions;

    public class NetAppCModeLogGrabber
    {
        //Input
        private NaConnectionParameters connectionParams;

        /// <summary>
        /// Supplies the configured log format, the destination directory on the filer and the
        /// rotate request.
        /// </summary>
        private NaFileserviceAudit fileserviceAudit;

        /// <summary>
        /// CIFS server name used to build every UNC path, and used as the source name on reported
        /// errors.
        /// </summary>
        private string server;

        /// <summary>
        /// Rotated logs whose name timestamp is at or before this moment are queued in
        /// logsToRemove.
        /// </summary>
        private DateTime retention;

        /// <summary>
        /// Local copies keep their remote file name here; both copy paths refuse to overwrite, so a
        /// leftover file with the same name makes that copy fail.
        /// </summary>
        private string localDirectory;

        /// <summary>
        /// Full UNC paths of remote files, filled only on runs whose saved position is not Initial.
        /// </summary>
        private List<string> logsToRemove = new List<string>();

        /// <summary>
        /// Local paths of copied logs; ProcessLogFiles rebuilds and reorders this list several
        /// times before it returns.
        /// </summary>
        private List<string> logsToRead = new List<string>();

        /// <summary>
        /// The position passed into ProcessLogFiles, kept for the LastPosition property.
        /// </summary>
        private EventLogPosition currentLastPosition;

        /// <summary>
        /// The position the caller should store next; it is set to Initial at the start of each run
        /// and then set by the validation loop.
        /// </summary>
        private EventLogPosition currentFoundPosition;

        /// <summary>
        /// Receives an Error for each log that fails to copy or convert; ProcessLogFiles goes on
        /// with the remaining logs.
        /// </summary>
        private IErrorListener ErrorListener;

        // assume that new file will appear from 60 seconds
        private int rotatePause = 60;

        /// <summary>
        /// Seconds of slack for filer and client clocks: a log stamped up to this many seconds
        /// before the saved position's TimeWritten is still read.
        /// </summary>
        private int logNameDateTolerance = 60;

        /// <summary>
        /// Character codes handed unchanged to every event reader in this class.
        /// </summary>
        private ICollection<int> escapes = new List<int>();

        /// <summary>
        /// Optional UNC path that replaces the share search in FindActualLogPhysLocation.
        /// </summary>
        private string customShare;

        /// <summary>
        /// Only the audit wrapper is built here; share lookup, rotation and copying wait until
        /// ProcessLogFiles runs.
        /// </summary>
        public NetAppCModeLogGrabber(NaConnectionParameters conn, string cifsServer, DateTime retention, string localDir, IErrorListener iel)
        {
            server = cifsServer;
            this.retention = retention;
            localDirectory = localDir;
            ErrorListener = iel;
            connectionParams = conn;
            fileserviceAudit = new NaFileserviceAudit(conn);
        }

        public EventLogPosition LastPosition
        {
            get
            {
                return new EventLogPosition(currentLastPosition);
            }
        }

        public EventLogPosition FoundPosition
        {
            get
            {
                return new EventLogPosition(currentFoundPosition);
            }
        }

        /// <summary>
        /// AsReadOnly wraps the list object held at the time of the call, and ProcessLogFiles later
        /// replaces that object, so fetch this only after ProcessLogFiles has run.
        /// </summary>
        public ICollection<string> LogsToRemove
        {
            get
            {
                return logsToRemove.AsReadOnly();
            }
        }

        public ICollection<string> LogsToRead
        {
            get
            {
                return logsToRead.AsReadOnly();
            }
        }

        /// <summary>
        /// Seconds; Rotate receives this value times 1000, so the default of 60 blocks the caller
        /// for 60000 ms on each run.
        /// </summary>
        public int RotatePause
        {
            get
            {
                return rotatePause;
            }
            set
            {
                rotatePause = value;
            }
        }

        public int LogNameDateTolerance
        {
            get
            {
                return logNameDateTolerance;
            }
            set
            {
                logNameDateTolerance = value;
            }
        }

        /// <summary>
        /// The setter stores the collection the caller passes; the readers then see any later
        /// change to it.
        /// </summary>
        public ICollection<int> EscapeEventCharacters
        {
            get
            {
                return escapes;
            }
            set
            {
                escapes = value;
            }
        }

        /// <summary>
        /// When set, its path part must point at a share that leads to the audit destination, or
        /// ProcessLogFiles throws ArgumentException.
        /// </summary>
        public string CustomLogShareUncPath
        {
            get
            {
                return customShare;
            }
            set
            {
                customShare = value;
            }
        }

        /// <summary>
        /// Maps a filer directory path with forward slashes to "share\subpath". Each share whose
        /// path passes the nesting check against localLogPath is tried in enumeration order, and
        /// the method returns the first one whose UNC folder exists. For example, share "logs" at
        /// "/vol/v1/logs" and localLogPath "/vol/v1/logs/audit" give "logs" combined with "\audit".
        /// NaException is thrown when no share qualifies.
        /// </summary>
        public static string FindLogSharePath(NaConnectionParameters nacp, string cifsServer, string localLogPath)
        {
            if (localLogPath == null)
                throw new ArgumentNullException("localLogPath");

            NaShareEnumerator shareEnumerator = new NaShareEnumerator(nacp);
            foreach (NaCifsShareInfo shareInfo in shareEnumerator.Enumerate())
            {
                string sharePath = shareInfo.Path;
                if (!ShareHelper.CheckDereferencedPathNesting(sharePath, localLogPath, '/', false))
                    continue;

                // Cuts the share's own path from the front of localLogPath by length, then
                // switches the rest to backslashes for the UNC form.
                string subPath = Funcs.Combine(shareInfo.ShareName, localLogPath.Substring(sharePath.Length).Replace('/', '\\'));
                // Existence is tested over SMB, so the result depends on what the running account
                // can see on the server.
                if (Directory.Exists(@"\\" + Funcs.Combine(cifsServer, subPath)))
                    return subPath;
            }

            throw new NaException(Funcs.CurrentCultureFormatter(Properties.Resources.NetAppLogSharedPathError, localLogPath));
        }

        /// <summary>
        /// Works like FindLogSharePath, but a share must also match the given logSharePath before
        /// its directory path is tested. On a false return, the out value may still hold the path
        /// built for the last share that passed both nesting checks.
        /// </summary>
        public static bool TryCheckLogSharePath(NaConnectionParameters nacp, string cifsServer,
             string logSharePath, string localLogPath, out string fullLogSharePath)
        {
            fullLogSharePath = null;

            // Find all shares pointing to the collecting directory
            NaShareEnumerator shareEnumerator = new NaShareEnumerator(nacp);
            foreach (NaCifsShareInfo shareInfo in shareEnumerator.Enumerate())
            {
                if (!ShareHelper.CheckDereferencedPathNesting(@"\\" + shareInfo.ShareName, logSharePath, false))
                    continue;

                string sharePath = shareInfo.Path;
                if (!ShareHelper.CheckDereferencedPathNesting(sharePath, localLogPath, '/', false))
                    continue;

                fullLogSharePath = Funcs.Combine(shareInfo.ShareName, localLogPath.Substring(sharePath.Length).Replace('/', '\\'));
                // The folder tested is the server combined with the caller's logSharePath, not the
                // built fullLogSharePath.
                if (Directory.Exists(@"\\" + Funcs.Combine(cifsServer, logSharePath)))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Fills logsToRead, logsToRemove and currentFoundPosition. Network failures before the
        /// finally block propagate. Later per-file failures are reported to ErrorListener and the
        /// method moves on to the next file.
        /// </summary>
        public void ProcessLogFiles(EventLogPosition lastPos)
        {
            string sharePhysLocation;
            FileStream currentPositionFs = null;
            string currentFoundFile = null;
            bool newFoundPosition = false;

            AuditLogFormat format = fileserviceAudit.Config.Format;
            // The chosen pattern serves as the extension in the regexes of Find and GetAll.
            string pattern = (format == AuditLogFormat.Evtx) ? NaFileserviceAudit.DefaultEvtxPattern : NaFileserviceAudit.DefaultEvxPattern;

            try
            {
                // Get mapped share on the file server
                sharePhysLocation = FindActualLogPhysLocation();

                // Also may be needed special bits to enter logs. Anyway, assume that SMB server is localized at fileserver.fqdn and works for all nodes (like cluster DFS name)...
                Tracer.TraceFormatInfo("{0} attributes {1}", server, (CustomLogShareUncPath??string.Empty));
                Tracer.TraceFormatInfo("SMB path {0}", server, sharePhysLocation);

                // The unrotated log is located before rotation. Find throws when more than one
                // file matches and returns null when none does.
                string currentLog = Find(sharePhysLocation, pattern);

                // Try to catch Current Evtx before rotation
                Rotate(rotatePause * 1000);

                // Give a chance of rotate to see new file - may be necessary because NetApp can constantly honour old path before the new one will be opened
                if (currentLog != null)
                {
                    // The name found before the pause is opened afterwards. If rotation moved it
                    // away, FileNotFoundException is only traced and currentPositionFs stays null,
                    // so none of the current-log steps below run.
                    try
                    {
                        // FileShare.ReadWrite lets the filer keep writing while this handle stays
                        // open; the finally block closes it.
                        currentPositionFs = new FileStream(currentLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        if (currentPositionFs.SafeFileHandle.IsInvalid)
                            throw new InvalidOperationException();
                    }
                    catch (FileNotFoundException)
                    {
                        Tracer.TraceFormatInfo("{0} file {1} not found", server, currentLog);
                    }
                }
                else
                {
                    Tracer.TraceFormatInfo("{0} file for log type {1} not found", server, sharePhysLocation);
                }

                // If in the end we have found it
                if (currentPositionFs != null)
                {
                    // Copy it to local file
                    currentFoundFile = Funcs.Combine(localDirectory, Path.GetFileName(currentPositionFs.Name));

                    try
                    {
                        // CreateNew throws if a same-named local file exists; the buffer is 66560
                        // bytes.
                        using (FileStream targetFs = new FileStream(currentFoundFile, FileMode.CreateNew))
                            CopyStream(currentPositionFs, targetFs, 65536 + 1024);
                        // Set only after a full copy, and it gates every later step that uses
                        // currentFoundFile.
                        newFoundPosition = true;
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("{0} failed to copy for position finding {1}", currentFoundFile, e.Message);

                        // If the handle can still be queried, the copy error is rethrown. The run
                        // goes on only when the query fails, and then the Win32 error code is
                        // traced.
                        if (NativeMethods.GetFileInformationByHandle(currentPositionFs.SafeFileHandle.DangerousGetHandle(), out var info))
                        {
                            throw;
                        }

                        Tracer.TraceFormatInfo("Win32 Last Error {0}", Marshal.GetLastWin32Error());
                    }
                }

                // Files may be two names style CIFS_audit_yyyy_MM_dd_HH_mm_ss.[evtx|xml] and CIFS_audit_NN_yyyy_MM_dd_HH_mm_ss.[evtx|xml]
                List<string> logsAvailable = new List<string>(GetAll(sharePhysLocation, pattern));

                // Save into local var for further informational and internal use after read
                currentLastPosition = lastPos;
                // Reset so a run that matches no log does not return the previous run's position.
                currentFoundPosition = EventLogPosition.Initial;

                // Complete and sort two possible sets together, lexicographically BUT with desc of date within description
                logsAvailable.Sort(StringComparer.OrdinalIgnoreCase);

                //Reverse
                logsAvailable.Reverse();

                // Filled in newest-first order because logsAvailable was reverse-sorted.
                List<string> logsToProcess = new List<string>();

                // Find files to process
                for (int i = 0; i < logsAvailable.Count; ++i)
                {
                    // With an Initial position, only logsAvailable[0], the highest-sorting name,
                    // is taken, and the loop stops before any removal is queued. Otherwise a log
                    // is read when its name time plus tolerance reaches lastPos.TimeWritten. With
                    // a 60-second tolerance, a log stamped 10:00:00 qualifies for a position
                    // written at 10:00:59 but not at 10:01:01. The removal test is separate, so a
                    // log can be both read and removed.
                    string log = logsAvailable[i];

                    DateTime w = FileDateTime(log);

                    // Initial invokation
                    if (lastPos == EventLogPosition.Initial)
                    {
                        // Add only the last
                        logsToProcess.Add(log);
                        // And exit
                        break;
                    }

                    // First, inject a little tolerance to handle errors and clock drifting between filer and client
                    // Add all files within timeframe
                    if (w + TimeSpan.FromSeconds(logNameDateTolerance) >= lastPos.TimeWritten)
                        logsToProcess.Add(log);

                    // Remove all files out of timeframe after processing, so we strictly get files from the retention period
                    if (w <= retention)
                        logsToRemove.Add(logsAvailable[i]);
                }

                // Copy to *different* file
                foreach (string log in logsToProcess)
                {
                    // File.Copy without overwrite, so a stale local copy with this name lands in
                    // the catch below.
                    string localFile = Funcs.Combine(localDirectory, Path.GetFileName(log));

                    try
                    {
                        File.Copy(log, localFile);
                        // Only copies that finished are listed; after this loop the list is
                        // reversed into ascending name order.
                        logsToRead.Add(localFile);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("Failed to copy log {0} to {1}. Exception {2}", log, localFile, e);
                        ErrorListener.Add(new Error(SeverityLevel.Error, server, Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, localFile, e.Message)));
                        // The partial copy is deleted so it cannot block the next run's copy; if
                        // that delete fails, it is only traced.
                        try
                        {
                            if (File.Exists(localFile))
                                File.Delete(localFile);
                        }
                        catch
                        {
                            Tracer.TraceFormatInfo("Failed to delete stub file {0} after copy failure with exception {1}", localFile, e);
                        }
                    }
                }

                //Reverse for convinience
                logsToRead.Reverse();
            }
            finally
            {
                // Closing in finally releases the remote file even when the share lookup, Find or
                // a copy throws.
                if (currentPositionFs != null)
                    currentPositionFs.Close();
            }

            /////////// Evtx2  + собственно, раз копирование прошло успешно, то сразу и конвертнем

            // Background task calculations
            string lastMovedName = null;

            // For Evtx, the current copy is converted under a temporary name and then moved back
            // over its own name. lastMovedName then holds the string the format's GetFirstRecord
            // reader returns for it. On any error, lastMovedName stays null and the cut-off in the
            // next loop cannot happen.
            if (newFoundPosition)
            {
                //Convert new Current log - only first step, no need for the equality comparison
                try
                {
                    if (format == AuditLogFormat.Evtx)
                    {
                        // Make tmp evtx names
                        string foundNewFile = Funcs.Combine(localDirectory, Path.GetFileName(currentFoundFile).
                            Replace(NaFileserviceAudit.Indexed.DisplayName, NaFileserviceAudit.Indexed.DefaultLogName));

                        // Make evtx
                        EvtFunctions.ConvertEvtToEvtx(currentFoundFile, foundNewFile);

                        // Remove and move over
                        File.Delete(currentFoundFile);
                        // From here on, currentFoundFile names the converted file.
                        File.Move(foundNewFile, currentFoundFile);
                    }

                    lastMovedName = FindEventLogLast(currentFoundFile, format);

                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Failed to transform{0} with {1}", currentFoundFile, e);
                    ErrorListener.Add(new Error(SeverityLevel.Error, server, Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, currentFoundFile, e.Message)));
                }
            }

            // Convert all in log events to formatted (in old terminology - xml to evtx both exist - xml files kept due to poor performance for evtx and proper convertion)
            foreach (string f in logsToRead)
            {
                // Runs for every copied log whatever the format. A failed conversion is reported,
                // but the file stays in logsToRead in its copied form.
                try
                {
                    //Make tmp evtx names
                    string tmpFile = Funcs.Combine(localDirectory, Path.GetFileName(f).
                        Replace(NaFileserviceAudit.Indexed.DisplayName, NaFileserviceAudit.Indexed.DefaultLogName));

                    // Make evtx (convert and strip namespace)
                    EvtFunctions.ConvertEvtToEvtx(f, tmpFile);

                    // Remove and move over
                    File.Delete(f);
                    // The converted file takes the original local name, so later steps and callers
                    // keep using the same path.
                    File.Move(tmpFile, f);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Failed to transform{0} with {1}", f, e);
                    ErrorListener.Add(new Error(SeverityLevel.Error, server, Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, f, e.Message)));
                }
            }


            // Further work - together both conditions of new found position, and find Current log position file logsToRead
            List<string> newLogsToRead = new List<string>();

            // Case when track position search finds latest properly (usually in case we have switched over just after flush and rotate of log, when initial file finding and indices are quite clear in new world)
            bool addCurrentToLogsToRead = true;

            // Walks logs in ascending name order and keeps each one. When a log's first-record
            // string equals lastMovedName, the walk stops after keeping it: later logs and the
            // separate current copy are dropped, since that log starts with the same record.
            // Without a found current log, every log is kept.
            foreach (string log in logsToRead)
            {
                try
                {
                    newLogsToRead.Add(log);

                    if (newFoundPosition)
                    {
                        string postProcessedFile = FindEventLogLast(log, format);

                        // Case when we find early to current files (we can stop cycle immediately since files are reversed now) also most obvious case for the Desc case
                        if (lastMovedName != null && (lastMovedName == postProcessedFile))
                        {
                            addCurrentToLogsToRead = false;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Failed to transform{0} with {1}", log, e);
                    ErrorListener.Add(new Error(SeverityLevel.Error, server, Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, log, e.Message)));
                }
            }

            //We may have NOT found Curent log from file MOVES (but still found on the matter of it's position) for idle cifs...
            if (newFoundPosition && addCurrentToLogsToRead)
            {
                // Appended last, so after the next Reverse it heads the list.
                newLogsToRead.Add(currentFoundFile);
            }

            // Set the read format
            logsToRead = newLogsToRead;
            // Newest first, so the validation below starts from the most recent data.
            logsToRead.Reverse();

            // Нам нужны файлы, в СУБД нельзя писать битую запись
            // Нам нужна полная позиция - т.е. нам нужны и файлы для чтения и вывод позиции - поэтому тут еще валидация
            // И поиск подходящей позиции
            List<string> valLogsToRead = new List<string>();
            // Walks newest to oldest and keeps each log until one holds the saved position, or at
            // once on an Initial run. Older logs are then left out of the read list. With logs C,
            // B and A and the saved position inside B: C is kept and its position recorded, B
            // matches so the found position becomes lastPos, and A is dropped. If nothing matches,
            // every log is kept, and the found position comes from the last log that was read
            // without error.
            foreach (string log in logsToRead)
            {
                try
                {
                    valLogsToRead.Add(log);

                    if (lastPos == EventLogPosition.Initial || CanRead(log, lastPos, format))
                    {
                        Tracer.TraceFormatInfo("Found position to save into db {0}", log);
                        // A match keeps the saved position, so reading resumes inside this log
                        // rather than at its start.
                        currentFoundPosition = new EventLogPosition(lastPos);
                        break;
                    }

                    // Always findEventLogLast, even if position is not initial - to have subsequent work correctly
                    currentFoundPosition = FindEventLogLastPosition(log, format);

                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Failed to transform{0} with {1}", log, e);
                    ErrorListener.Add(new Error(SeverityLevel.Error, server, Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, log, e.Message)));
                }
            }
            // Final order is oldest first, the order in which callers read the logs.
            logsToRead = valLogsToRead;
            logsToRead.Reverse();
        }

        /// <summary>
        /// Copies from the stream's current position until Read returns 0; the caller owns both
        /// streams and disposes them.
        /// </summary>
        private void CopyStream(FileStream readStream, FileStream writeStream, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            while (true)
            {
                int count = readStream.Read(buffer, 0, buffer.Length);
                if (count == 0)
                    break;
                writeStream.Write(buffer, 0, count);
            }
        }

        /// <summary>
        /// For Evtx, success means the log opened through the event log handle, and any exception
        /// gives false. Evx always gives true. Any other format throws ArgumentOutOfRangeException.
        /// </summary>
        private bool CanRead(string f, AuditLogFormat format)
        {
            if (format == AuditLogFormat.Evtx)
            {
                try
                {
                    using (EtwEventLogHandle h = new EtwEventLogHandle(new OpenHandleInfo(f), Direction.Forward, false))
                    {
                        IntPtr p = h.Handle;
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Unable to open Evtx file {0} with exception {1}",f,e.Message);
                    return false;
                }
            }
            else if (format == AuditLogFormat.Evx)
            {
                return true;
            }
            throw new ArgumentOutOfRangeException("format", format, null);
        }

        /// <summary>
        /// Returns the string produced by the format's GetFirstRecord reader; ProcessLogFiles only
        /// compares it for equality. The Evtx reader reports problems through ErrorListener.
        /// </summary>
        private string FindEventLogLast(string path, AuditLogFormat format)
        {
            if (format == AuditLogFormat.Evtx)
            {
                return EtwRecordXmlEnumerator.GetFirstRecord(path, escapes, new EvtxReadListener(server, path, ErrorListener));
            }
            else if (format == AuditLogFormat.Evx)
            {
                return EtwXmlReader.GetFirstRecord(path, true, escapes);
            }
            throw new ArgumentOutOfRangeException("format", format, null);

        }

        /// <summary>
        /// Same reader choice as FindEventLogLast, but returns the record as an EventLogPosition
        /// that can be stored as the next saved position.
        /// </summary>
        private EventLogPosition FindEventLogLastPosition(string path, AuditLogFormat format)
        {
            if (format == AuditLogFormat.Evtx)
            {
                return EtwRecordXmlEnumerator.GetFirstRecordPosition(path, escapes, new EvtxReadListener(server, path, ErrorListener));
            }
            else if (format == AuditLogFormat.Evx)
            {
                return EtwXmlReader.GetFirstRecordPosition(path, true, escapes);
            }
            throw new ArgumentOutOfRangeException("format", format, null);

        }

        /// <summary>
        /// Tells whether mark can be located in the log. Unlike the helpers above, any format other
        /// than Evtx falls through to the XML reader instead of throwing.
        /// </summary>
        private bool CanRead(string f, EventLogPosition mark, AuditLogFormat format)
        {
            if (format == AuditLogFormat.Evtx)
            {
                EtwEventLogWrapper ew = new EtwEventLogWrapper(f, true, new EvtxReadListener(server, f, ErrorListener));
                return ew.FindPosition(mark);
            }
            EtwXmlReader er = new EtwXmlReader(f, true, EscapeEventCharacters);
            return er.FindPosition(mark);
        }

        /// <summary>
        /// When the name ends with the unindexed suffix, its last 8 characters are dropped. The 29
        /// characters that end 3 characters before the new end must then match
        /// yyyy_MM_dd_HH_mm_ss_fff, read as UTC; a mismatch throws FormatException out of
        /// ProcessLogFiles. Names of 32 characters or fewer get the current time, so they are read
        /// on every non-Initial run and are removed only if retention lies in the future.
        /// </summary>
        private DateTime FileDateTime(string f)
        {
            string n = Path.GetFileNameWithoutExtension(f);
            if (n.EndsWith(NaFileserviceAudit.Unindexed.DefaultLogSuffix))
                n = n.Substring(0, n.Length - 8);
            if (n.Length > 32)
            {
                string tail = n.Substring(n.Length - 32, 29);
                return DateTime.ParseExact(tail, "yyyy_MM_dd_HH_mm_ss_fff", null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
            }
            return DateTime.UtcNow; // Current date if there are no date patterns
        }

        /// <summary>
        /// A failed rotate request is only traced, since the pause still lets the filer rotate by
        /// itself.
        /// </summary>
        private void Rotate(int pause)
        {

            Tracer.TraceFormatInfo("{0} Rotation initiation", server);
            try
            {
                fileserviceAudit.Rotate();
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("{0} Unable to Rotate {1} - the audit may be is in progress", server, e);
            }

            // Joining the current thread returns only after the timeout, so this blocks for pause
            // milliseconds.
            Thread.CurrentThread.Join(pause);
        }

        /// <summary>
        /// Turns the audit destination into a UNC folder. A custom path such as \\srv\logs\audit
        /// gives the Uri path "/logs/audit", which becomes "\logs\audit" for the share match.
        /// Without a custom path, every share is searched. Both branches return
        /// \\server\share\subpath.
        /// </summary>
        private string FindActualLogPhysLocation()
        {
            string sharePhysLocation =
                fileserviceAudit.Config.Destination.Replace('\\', '/');

            string fullLogSharePath = null;
            if (!string.IsNullOrEmpty(CustomLogShareUncPath))
            {
                //never won't fail for string uri
                string logSharePath = new Uri(CustomLogShareUncPath).PathAndQuery.Replace('/', '\\');

                // May throw FormatException well - try if it's an error that the path is incorrect, if the user put the path with unextended characters
                if (!TryCheckLogSharePath(connectionParams, server, logSharePath, sharePhysLocation, out fullLogSharePath))
                {
                    throw new ArgumentException(CustomLogShareUncPath);
                }

                // TryCheckLogSharePath gave a path relative to the server, so the server name is
                // added in front here.
                fullLogSharePath = $@"\\{Funcs.Combine(server, fullLogSharePath)}";
            }
            else
            {
                // #Config variant
                fullLogSharePath = $"\\\\{Funcs.Combine(server, FindLogSharePath(connectionParams, server, sharePhysLocation))}";
            }

            return fullLogSharePath;
        }

        /// <summary>
        /// Accepts names that start with "audit." but not "audit.evtx_utm", followed by text
        /// holding an underscore that does not start with one, or by plain evtx or evx, then the
        /// pattern extension. Returns the single match, null for none, and throws ArgumentException
        /// carrying the count for more than one.
        /// </summary>
        private string Find(string directory, string pattern)
        {
            List<string> list = new List<string>();
            DirectoryInfo info = new DirectoryInfo(directory);
            foreach (FileInfo info2 in info.GetFiles())
            {
                if (Regex.IsMatch(info2.Name, @"^audit\.(?!evtx_utm)((?!_).+_.+|evtx|evx)\." + pattern + @"$", RegexOptions.IgnoreCase))
                {
                    list.Add(info2.FullName);
                }
            }
            if (list.Count > 1)
            {
                int num = list.Count;
                throw new ArgumentException(num.ToString());
            }
            if (list.Count == 1)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// Matches names where "audit." is followed by an underscore and at least one more
        /// underscore before the extension. Returns every match in directory order; the caller does
        /// the sorting.
        /// </summary>
        private ICollection<string> GetAll(string directory, string pattern)
        {
            List<string> list = new List<string>();
            DirectoryInfo info = new DirectoryInfo(directory);
            foreach (FileInfo info2 in info.GetFiles())
            {
                if (Regex.IsMatch(info2.Name, @"^audit\.(?!evtx_utm)_.+_.+\." + pattern + @"$", RegexOptions.IgnoreCase))
                {
                    list.Add(info2.FullName);
                }
            }
            return list;
        }

        //
        // API

        [Obsolete]
        public static string GetLogBackupPattern(string extension, bool withLast)
        {
            if (withLast)
                return @"^audit\.(?!evtx_utm)(cifs_)?(last|_\d{2}_)?_\d{4}_\d{2}_\d{2}_\d{2}_\d{2}_\d{2}_\d{3}\." + extension;
            else
                return @"^audit\.(?!evtx_utm)(cifs_)?_\d{4}_\d{2}_\d{2}_\d{2}_\d{2}_\d{2}_\d{3}\." + extension;
        }

        /// <summary>
        /// Escapes the dot so the result can be used as a regex prefix.
        /// </summary>
        private static string FileIndexed(string path)
        {
            return NaFileserviceAudit.Indexed.DefaultLogName + @"\." + path;
        }

        /// <summary>
        /// Each file is deleted on its own, and a failure is traced without stopping the loop.
        /// File.Delete does not throw for a file that is already gone.
        /// </summary>
        public static void DeleteOldFiles(IEnumerable<string> oldLogs)
        {
            if (oldLogs == null)
                throw new ArgumentNullException("oldLogs");

            string fn = null;
            foreach (string f in oldLogs)
            {
                fn = f;
                try
                {
                    string del = fn;

                    File.Delete(del);
                    Tracer.TraceFormatInfo("PELVEVO CIFS audit {0} log delete", fn);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Unable to delete {0} old log {1}", fn, e);
                }
            }
        }
    }
}
