/*
 * Collects audit events, read as XML documents, from a log share in which each subdirectory is one
 * node, under an event budget for the whole call taken from isSettings.EventLimit. EventCollect
 * lists the node directories and, for each node, calls GrabEvtLogs, where an AuditLogGrabber
 * chooses the files and checks for log overwrite. It then calls CollectEvents, which writes the
 * events into a zip-backed temporary file and moves that file to the output folder. CollectEvents
 * reports through its ref parameter how many events it wrote, and EventCollect subtracts that
 * count from the remaining budget; once the budget is used up, the remaining nodes are skipped and
 * one informational slow-processing message is raised. Failures of the share listing, of a node or
 * of a single file are reported to the error listener, and the rest of the work continues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using FSCRLib.EventLogManagement;
using FSCRLib.Isilon;
using FSCRLib.Properties;
using FSCRLib.ServerSessions;
using RepositoryLib;
using sessioninterfaces.DiscoveryControls;

namespace FSCRLib.DataCollectors.EventLog
{
    /// <summary>
    /// Unlike the syslog runner, events here are XML documents, and each node's written events
    /// count against the budget.
    /// </summary>
    internal class EcRunnerForIsilon2 : EcRunner
    {
        public const string LogName = "onefsauditlog";

        /// <summary>
        /// Base folder under which each GrabEvtLogs and CollectEvents call creates its own random
        /// subfolder.
        /// </summary>
        private string tempPath;

        /// <summary>
        /// Supplies the share path, the date tolerance, the event limit that also serves as the
        /// budget, and the events-per-megabyte factor.
        /// </summary>
        private IsilonCollectionSettings isSettings;

        public EcRunnerForIsilon2(string sessionServer, string sessionFolder, string tempPath, IsilonCollectionSettings isSettings)
            : base(sessionServer, sessionFolder)
        {
            this.tempPath = tempPath;
            this.isSettings = isSettings;

        } // public EcRunnerForIsilon2(string sessionServer, string sessionFolder, string tempPath, IsilonCollectionSettings isSettings)

        /// <summary>
        /// Returns at most one EventLogFile per node directory. A node whose stored position is
        /// Initial is read without writing any events, so it yields a file whose name carries the
        /// positions reached, and it uses none of the budget.
        /// </summary>
        public override ICollection<EventLogFile> EventCollect(ICollection<LastEventInfo> lastEventRead, string outfilePath, IErrorListener errorListener)
        {
            if (lastEventRead == null) throw new ArgumentNullException("lastEventRead");

            // The key is case-insensitive; if the same name appears twice, the later entry wins.
            Dictionary<string /*serverName*/,LastEventInfo /*recordNumber*/> lastEventRecord = new Dictionary<string, LastEventInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var evtInfo in lastEventRead)
                lastEventRecord[evtInfo.ServerName] = evtInfo;

            var result = new List<EventLogFile>();
            // Starts empty, so if listing the share fails the node loop does nothing and an empty
            // result is returned.
            ICollection<string> archiveList = new List<string>();
            try
            {
                // Determine the set of nodes for which we must collect for.
                ICollection<string> allArchiveList = GetArchiveList();

                Tracer.TraceFormatInfo("In EcRunnerForIsilon2 : LogShareUNCpath = {0}; archiveList = {1}",
                    isSettings.LogSharePath, string.Join(",", new List<string>(allArchiveList).ToArray()));

                archiveList = allArchiveList;

            } // try
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(
                    @"Internal error occurred processing logfile for Isilon cluster. LogSharePath: ""{0}"" Error: '{1}'.",
                    isSettings.LogSharePath, e);
                // This error names the share path rather than a node, since no node list exists
                // yet.
                errorListener.Add(
                        new Error(SeverityLevel.Error, this.serverName,
                            Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError,
                                isSettings.LogSharePath, e.Message)));
            } // try .. catch


            // Go through nodes, one by one, and generate SessionDetail for each.  
            // Setting the limit (global session limit + number of generated sessions).
            int sessionLimit = isSettings.EventLimit;
            // sessionLimitReached makes sure SlowAuditProcessing is raised at most once per call,
            // whether the budget ran out at a skip or at a node that used all that remained.
            bool sessionLimitReached = false;
            foreach (string serverName in archiveList)
            {
                // Once the budget is 0 or below, each remaining node is skipped with only a trace.
                if (sessionLimit <= 0)
                {
                    Tracer.TraceFormatInfo(@"EcRunnerForIsilon2: Skipping node ""{0}"" because of session limit.", serverName);

                    if (!sessionLimitReached)
                    {
                        SlowAuditProcessing(errorListener);
                        sessionLimitReached = true;
                    }

                    continue;
                }

                try
                {
                    LastEventInfo lastEventInfo;
                    // A node with no stored position starts from the initial "Security" position,
                    // which also switches CollectEvents into its no-write mode below.
                    if (!lastEventRecord.TryGetValue(serverName, out lastEventInfo))
                        lastEventInfo = LastEventInfo.GetInitialEventInfo("Security", serverName);

                    bool checkLogOverwrite;
                    ICollection<string> filesToRead = GrabEvtLogs(lastEventInfo, tempPath, errorListener, out checkLogOverwrite);


                    // CollectEvents receives the remaining budget in callLimit and overwrites it
                    // with the number of events it wrote.
                    int callLimit = sessionLimit;
                    // Call to CollectEvents generates Isilon session for one node on current request.
                    result.AddRange(CollectEvents(outfilePath, filesToRead, 
                        checkLogOverwrite ? lastEventInfo.Position : EventLogPosition.Initial,
                        lastEventInfo.Position == EventLogPosition.Initial, serverName, errorListener, ref callLimit));
                    // Equality means this node used the whole remaining budget, and this counts as
                    // reaching the limit even when no unread events were left. Example: with 1000
                    // remaining, node A writes 300 and 700 remain; node B writes 700, so callLimit
                    // equals 700, the message is raised and the budget drops to 0; node C is then
                    // skipped.
                    if (callLimit == sessionLimit)
                    {
                        Tracer.TraceFormatInfo(@"EcRunnerForIsilon2: Session limit reached on node ""{0}"".", serverName);

                        if (!sessionLimitReached)
                        {
                            SlowAuditProcessing(errorListener);
                            sessionLimitReached = true;
                        }
                    }

                    // Not reached when GrabEvtLogs or CollectEvents throws, so a failing node
                    // leaves the budget unchanged.
                    sessionLimit -= callLimit;
                }
                catch (Exception e)
                {
                    // Do not break the loop in case of exception in session for one server.
                    Tracer.TraceFormatInfo(@"Internal error occurred processing logfile for {0}\{1}: '{2}'.", this.serverName, serverName, e);
                    // The error names the node and the exception message, and the next node is
                    // still processed.
                    errorListener.Add(
                        new Error(SeverityLevel.Error, this.serverName,
                            Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, serverName, e.Message)));
                } // try .. catch
            } // foreach (string serverName in archiveList)
            return result;
        }
        /// <summary>
        /// Adds an Info-level entry naming this runner's server; EventCollect calls it at most once
        /// per collection.
        /// </summary>
        private void SlowAuditProcessing(IErrorListener errorListener)
        {
            errorListener.Add(
                new Error(SeverityLevel.Info, this.serverName,
                    Funcs.CurrentCultureFormatter(Properties.Resources.SlowAuditProcessing, this.serverName)));
        } // private void SlowAuditProcessing(IErrorListener errorListener)

        /// <summary>
        /// Returns the immediate subdirectory names of the share, one per node. EventCollect
        /// catches exceptions from this listing, so an unreachable share produces an error entry
        /// instead of an exception.
        /// </summary>
        private ICollection<string> GetArchiveList()
        {

            List<string> returnedItems = new List<string>();

            DirectoryInfo dirInfoInput = new DirectoryInfo(isSettings.LogSharePath);
            foreach (DirectoryInfo dirInfo in dirInfoInput.GetDirectories())
                returnedItems.Add(dirInfo.Name);

            return returnedItems;

        } // private ICollection<string> GetArchiveList()

        /// <summary>
        /// checkLogOverwrite is true on a first run, or when the grabber's LastPosition equals its
        /// FoundPosition. Otherwise it is false and a log-overwrite warning is traced and added to
        /// the listener. The grabber's LogsToRemove are deleted before its LogsToRead are returned.
        /// </summary>
        protected IList<string> GrabEvtLogs(LastEventInfo lastEventRead, string tempPath, IErrorListener errorListener, out bool checkLogOverwrite)
        {
            DateTime logAutoSaveTime = DateTime.MinValue;
            try
            {
                // If this throws, logAutoSaveTime stays DateTime.MinValue and the failure is only
                // traced.
                DateTime retentionLimit = EcRunner.ReadRetention();
                logAutoSaveTime = retentionLimit;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(@"Could not read server retention settings. Error: '{0}'.", e);
            }

            string taskTempFolder = Funcs.Combine(tempPath, Path.GetRandomFileName());
            Directory.CreateDirectory(taskTempFolder);

            AuditLogGrabber auditGrabber =
                new AuditLogGrabber(
                    this.serverName, lastEventRead.ServerName,
                    logAutoSaveTime, taskTempFolder, errorListener);

            auditGrabber.CustomLogShareUncPath = isSettings.LogSharePath;
            // The tolerance, the grabber's own event limit and the events-per-megabyte factor come
            // from isSettings; the EventLimit given here is the full setting, not the budget left
            // in EventCollect.
            auditGrabber.LogDateTolerance = isSettings.LogDateTolerance;
            auditGrabber.EventLimit = isSettings.EventLimit;
            auditGrabber.EventPerMByteArchiveFactor = isSettings.EventPerMByteArchiveFactor;
            EventLogPosition lastposition = lastEventRead.Position;

            Tracer.TraceFormatInfo(@"EcRunnerForIsilon2: Grabbing Events for '{0}', check since last event from '{1}', servertime '{2}', logRecord '{3}'.",
                this.serverName, lastEventRead.ServerName, lastposition.RecordNumber, lastposition.TimeWritten);

            // With no stored position, the grabber starts from record 1 at five minutes before the
            // current UTC time.
            auditGrabber.ProcessLogFiles(lastposition != EventLogPosition.Initial ? lastposition : new EventLogPosition(1, DateTime.UtcNow.AddMinutes(-5)));
            checkLogOverwrite = lastposition == EventLogPosition.Initial || (auditGrabber.LastPosition == auditGrabber.FoundPosition);
            if (!checkLogOverwrite)
            {
                Tracer.TraceFormatInfo(@"EcRunnerForIsilon2: Failed to check overwrite log info on {0}. Server: '{0}'.",
                    this.serverName, lastEventRead.ServerName);

                Error error = EcRunnerForCelerra.GenerateLogOverwriteWarning(Resources.SystemEventLogName, auditGrabber.LastPosition.TimeWritten, auditGrabber.FoundPosition.TimeWritten,
                    Funcs.CurrentCultureFormatter(Properties.Resources.EventlogOverwriteReason,
                    this.serverName, lastEventRead.ServerName));
                Tracer.TraceErrors(error);
                errorListener.Add(error);
            }
            else
            {
                Tracer.TraceFormatInfo(@"EcRunnerForIsilon2: Log Overwrite on {0} checked with success. Server: '{0}'.",
                    this.serverName, lastEventRead.ServerName);
            }

            AuditLogGrabber.DeleteOldFiles(auditGrabber.LogsToRemove);
            return auditGrabber.LogsToRead;
        } // protected IList<string> GrabEvtLogs(LastEventInfo lastEventRead, string tempPath,
          // IErrorListener errorListener, out bool checkLogOverwrite)

        protected ICollection<EventLogFile> CollectEvents(string outfilePath, ICollection<string> filesToRead
            , EventLogPosition startPos
            , bool bLeaveComment, string archiveName, IErrorListener errorListener, ref int sessionLimit)
        {
            // Writes one node's events into a temporary file and moves it to outfilePath.
            // sessionLimit comes in as the remaining budget and goes out as the number of events
            // written. minpos's TimeWritten of DateTime.MaxValue marks that no event has been seen
            // yet.
            EventLogPosition minpos = new EventLogPosition(ulong.MaxValue, DateTime.MaxValue), maxpos = new EventLogPosition(0, DateTime.MinValue), currentpos;
            // This temporary name is replaced by the built name after reading.
            string tempFileName = archiveName + ".evtx";

            var evtf = new EventLogFile(tempFileName, archiveName, "Security", RepositoryLib.AdevtFile.AUDIT_FILE_EXT);

            EventLogPositionComparer posComparer = new EventLogPositionComparer();
            TempPathCleaner workPath = null;
            AuditLogZipWriter OutFile = null;
            ulong totalevents = 0;

            // totalCount counts the events written and is checked against the budget; totalevents
            // counts every event read, written or not, and decides whether a file is produced.
            int totalCount = 0;
            try
            {
                // get a temp folder
                workPath = new TempPathCleaner(Funcs.Combine(this.tempPath, Path.GetRandomFileName()));
                Funcs.CreateDirectory(workPath.TempDir);
                OutFile = new AuditLogZipWriter(Funcs.Combine(workPath.TempDir, tempFileName));
                OutFile.Write(string.Empty);
                bool firstfile = true;
                foreach (string file in filesToRead)
                {
                    IEnumerator<System.Xml.XmlDocument> evtEnumerator = null;
                    try
                    {
                        // Only the first file resumes after startPos, at index RecordNumber + 1;
                        // later files start from Initial at index 1, so record numbers restart for
                        // each file.
                        EventLogPosition startPosTmp = firstfile ? startPos : EventLogPosition.Initial;
                        ulong startIndex = (firstfile) ? startPos.RecordNumber + 1 : 1;
                        firstfile = false;
                        AuditLogReader evtFile = new AuditLogReader(file, AuditLogGrabber.IsGzipCompressed(file));
                        evtEnumerator = evtFile.ReadEvents(startPosTmp).GetEnumerator();
                        while (evtEnumerator.MoveNext())
                        {
                            // Stops the current file once the written count reaches the budget.
                            // The outer loop still opens the following files, but each one breaks
                            // at its first event, so nothing more is written or counted.
                            if (totalCount >= sessionLimit) break;
                            
                            System.Xml.XmlDocument evtxEvent = evtEnumerator.Current;
                            ulong curIndex = startIndex;

                            // If GetEventTw throws, the rest of this file is abandoned through the
                            // catch below.
                            DateTime timewritten = IsilonEvent.GetEventTw(evtxEvent);

                            currentpos = new EventLogPosition(curIndex, timewritten);
                            // minpos is the first event read in this call and maxpos the last one,
                            // by read order rather than by comparison.
                            if (minpos.TimeWritten == DateTime.MaxValue)
                                minpos = currentpos;

                            maxpos = currentpos;

                            // bLeaveComment is true when the node had no stored position. Events
                            // are then read only to set minpos and maxpos, none are written, and
                            // totalCount stays 0, so with a positive budget the check above never
                            // stops the loop.
                            if (!bLeaveComment)
                            {
                                OutFile.Write(evtxEvent.OuterXml);
                                OutFile.Write("\n");
                                totalCount++;
                            } // if (!bLeaveComment)

                            startIndex++;
                            totalevents++;
                        } // while
                    }
                    catch (Exception e)
                    {
                        // A failure in one file is reported with its path, and the next file is
                        // still read.
                        Tracer.TraceFormatInfo(Funcs.CurrentCultureFormatter("Error reading log file: '{0}' : '{1}'.", file, e));
                        errorListener.Add(
                                new Error(SeverityLevel.Error, this.serverName,
                                    Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, file, e.Message)));
                    }
                    finally
                    {
                        if (evtEnumerator != null)
                            evtEnumerator.Dispose();
                    } // try .. catch .. finally

                } // foreach

                OutFile.Close();
                // The ref parameter now holds the number of events written, which is 0 when
                // bLeaveComment was true.
                sessionLimit = totalCount;

                // rename file to standart name
                if (totalevents > 0)
                {
                    // The name is built from the first and last positions read, with record
                    // numbers cast to uint; in no-write mode a file is still moved whenever any
                    // event was read.
                    evtf.FileName = AdevtFile.CreateFileName(archiveName, "Security",
                                                             (uint)minpos.RecordNumber, minpos.TimeWritten,
                                                             (uint)maxpos.RecordNumber, maxpos.TimeWritten);
                    string filename = Funcs.Combine(outfilePath, evtf.FileName);
                    // A file of the same name already in outfilePath is replaced.
                    if (File.Exists(filename))
                        File.Delete(filename);
                    File.Move(OutFile.FullFileName, filename);
                } // if (totalevents > 0)

            }
            finally
            {
                // Runs even when reading or moving throws, disposing the writer and the work
                // folder object.
                if (OutFile != null)
                    OutFile.Dispose();

                if (workPath != null)
                    workPath.Dispose();
                
            } // try .. finally            

            // With no events read, an empty list is returned; otherwise the result is a
            // single-element array holding the renamed EventLogFile.
            if (totalevents <= 0)
                return new List<EventLogFile>();
            else
                return new EventLogFile[] { evtf };
        } // protected ICollection<EventLogFile> CollectEvents(string outfilePath, ICollection<string> filesToRead, EventLogPosition startPos,
          // bool bLeaveComment, string archiveName, IErrorListener errorListener, ref int sessionLimit)
    }
}
