/*
 * Collects syslog text events from a log share in which each subdirectory of the configured share
 * path is handled as one server's archive. EventCollect lists those subdirectories and looks up
 * the last position read for each. It then calls GrabEvtLogs, where a SyslogGrabber picks the
 * files to read and checks whether the log was overwritten since that position. CollectEvents
 * reads those files from the chosen start position, writes every line whose timestamp parses into
 * a zip-backed temporary file, and moves that file into the output folder under a name built from
 * the lowest and highest positions seen. An error for one server is reported to the error listener
 * and the remaining servers are still processed.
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
using FSCRLib;

namespace FSCRLib.DataCollectors.EventLog
{
    /// <summary>
    /// this.serverName, inherited from EcRunner, names the runner's own server in traces and
    /// errors, while the local serverName values are share subdirectory names.
    /// </summary>
    internal class EcRunnerForIsilon : EcRunner
    {
        public const string LogName = "onefssyslog";

        /// <summary>
        /// Base folder under which GrabEvtLogs and CollectEvents each create their own randomly
        /// named subfolder, so each call works in a separate folder.
        /// </summary>
        private string tempPath;

        /// <summary>
        /// Supplies the share path that is listed for archives, plus the timestamp offset and
        /// format used to parse each syslog line.
        /// </summary>
        private IsilonCollectionSettings isSettings;

        public EcRunnerForIsilon(string sessionServer, string sessionFolder, string tempPath, IsilonCollectionSettings isSettings) : base(sessionServer, sessionFolder)
        {
            this.tempPath = tempPath;
            this.isSettings = isSettings;

        } // public EcRunnerForIsilon(string sessionServer, string sessionFolder, string tempPath, IsilonCollectionSettings isSettings)

        /// <summary>
        /// Returns one EventLogFile for each share subdirectory that yielded at least one
        /// timestamped line, and nothing for directories without new events. A null lastEventRead
        /// throws ArgumentNullException, while an empty one makes every directory start from its
        /// initial position.
        /// </summary>
        public override ICollection<EventLogFile> EventCollect(ICollection<LastEventInfo> lastEventRead, string outfilePath, IErrorListener errorListener)
        {
            if (lastEventRead == null) throw new ArgumentNullException("lastEventRead");

            // The key is case-insensitive, so a stored server name matches the directory name
            // regardless of case; if lastEventRead holds the same name twice, the later entry
            // wins.
            Dictionary<string /*serverName*/,LastEventInfo /*recordNumber*/> lastEventRecord = new Dictionary<string, LastEventInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var evtInfo in lastEventRead)
                lastEventRecord[evtInfo.ServerName] = evtInfo;

            var result = new List<EventLogFile>();
            // Collect the events since last collection.
            foreach (string serverName in GetArchiveList())
            {
                try
                {
                    LastEventInfo lastEventInfo;
                    // A directory with no stored position starts from the initial "Event Log"
                    // position for that name.
                    if (!lastEventRecord.TryGetValue(serverName, out lastEventInfo))
                        lastEventInfo = LastEventInfo.GetInitialEventInfo("Event Log", serverName);

                    bool checkLogOverwrite;
                    ICollection<string> filesToRead = GrabEvtLogs(lastEventInfo, tempPath, errorListener, out checkLogOverwrite);
                    
                    // When GrabEvtLogs reports that the overwrite check failed, the returned files
                    // are read from EventLogPosition.Initial instead of from the stored position.
                    result.AddRange(CollectEvents(outfilePath, filesToRead, checkLogOverwrite ? lastEventInfo.Position : EventLogPosition.Initial, serverName, errorListener));

                }
                catch (Exception e)
                {
                    // Do not break the loop in case of exception in session for one server.
                    Tracer.TraceFormatInfo(@"Internal error occurred processing logfile for {0}\{1}: '{2}'.", this.serverName, serverName, e);
                    // The error names the subdirectory and the exception message, and the loop
                    // goes on to the next directory.
                    errorListener.Add(
                        new Error(SeverityLevel.Error, this.serverName,
                                  Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, serverName, e.Message)));
                } // try .. catch
            } // foreach (string serverName in GetArchiveList())
            return result;
        }
        /// <summary>
        /// Returns the names of the immediate subdirectories of the log share, each treated as one
        /// archive; files at the share root are ignored. Exceptions from DirectoryInfo are not
        /// caught here, and because EventCollect calls this outside its try they leave EventCollect
        /// before any directory is processed.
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
        /// Sets checkLogOverwrite to false only when a stored position exists and the grabber's
        /// LastPosition differs from its FoundPosition. Deletes the grabber's LogsToRemove and
        /// returns its LogsToRead.
        /// </summary>
        protected ICollection<string> GrabEvtLogs(LastEventInfo lastEventRead, string tempPath, IErrorListener errorListener, out bool checkLogOverwrite)
        {
            // Stays DateTime.MinValue if ReadRetention throws; that failure is only traced and
            // grabbing continues.
            DateTime logAutoSaveTime = DateTime.MinValue;
            try
            {
                DateTime retentionLimit = EcRunner.ReadRetention();
                logAutoSaveTime = retentionLimit;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(@"Could not read server retention settings. Error: '{0}'.", e);
            }

            // Each call gets a fresh, randomly named working folder under tempPath for the
            // grabber.
            string taskTempFolder = Funcs.Combine(tempPath, Path.GetRandomFileName());
            Directory.CreateDirectory(taskTempFolder);

            SyslogGrabber syslogGrabber =
                new SyslogGrabber(
                    this.serverName, lastEventRead.ServerName,
                    logAutoSaveTime, taskTempFolder, errorListener);

            syslogGrabber.CustomLogShareUncPath = isSettings.LogSharePath;
            // Fixed at zero here rather than taken from isSettings.
            syslogGrabber.LogNameDateTolerance = 0;
            EventLogPosition lastposition = lastEventRead.Position;

            Tracer.TraceFormatInfo(@"EcRunnerForIsilon2: Grabbing Events for '{0}', check since last event from '{1}', servertime '{2}', logRecord '{3}'.",
                this.serverName, lastEventRead.ServerName, lastposition.RecordNumber, lastposition.TimeWritten);

            // With no stored position, the grabber starts at record 1 and five minutes before the
            // current UTC time, not at EventLogPosition.Initial.
            syslogGrabber.ProcessLogFiles(lastposition != EventLogPosition.Initial ? lastposition : new EventLogPosition(1, DateTime.UtcNow.AddMinutes(-5)));
            // Example: a stored position equal to Initial gives true without any comparison, while
            // a stored position after which the grabber's LastPosition and FoundPosition differ
            // gives false and leads to the warning below.
            checkLogOverwrite = lastposition == EventLogPosition.Initial || (syslogGrabber.LastPosition == syslogGrabber.FoundPosition);
            if (!checkLogOverwrite)
            {
                Tracer.TraceFormatInfo(@"EcRunnerForIsilon2: Failed to check overwrite log info on {0}. Server: '{0}'.",
                    this.serverName, lastEventRead.ServerName);

                // The warning carries the LastPosition and FoundPosition timestamps, and it is
                // traced as well as added to the listener.
                Error error = EcRunnerForCelerra.GenerateLogOverwriteWarning(Resources.SystemEventLogName, syslogGrabber.LastPosition.TimeWritten, syslogGrabber.FoundPosition.TimeWritten,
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

            // Old files are removed whether or not the overwrite check passed.
            SyslogGrabber.DeleteOldFiles(syslogGrabber.LogsToRemove);
            return syslogGrabber.LogsToRead;
        } // protected ICollection<string> GrabEvtLogs(LastEventInfo lastEventRead, string tempPath,
          // IErrorListener errorListener, out bool checkLogOverwrite)

        protected ICollection<EventLogFile> CollectEvents(string outfilePath, ICollection<string> filesToRead,
            EventLogPosition startPos, string archiveName, IErrorListener errorListener)
        {
            // These are sentinels: minpos starts above and maxpos below any real position, so the
            // first parsed line replaces both.
            EventLogPosition minpos = new EventLogPosition(ulong.MaxValue, DateTime.MaxValue), maxpos = new EventLogPosition(0, DateTime.MinValue), currentpos;
            // This is only a temporary name inside the work folder; the final name is built after
            // all files are read.
            string tempFileName = archiveName + ".log";

            var evtf = new EventLogFile(tempFileName, archiveName, "Event Log", RepositoryLib.AdevtFile.AUDIT_FILE_EXT);

            EventLogPositionComparer posComparer = new EventLogPositionComparer();
            TempPathCleaner workPath = null;
            SyslogZipWriter OutFile = null;
            ulong totalevents = 0;

            try
            {
                // get a temp folder
                workPath = new TempPathCleaner(Funcs.Combine(this.tempPath, Path.GetRandomFileName()));
                Funcs.CreateDirectory(workPath.TempDir);
                OutFile = new SyslogZipWriter(Funcs.Combine(workPath.TempDir, tempFileName));
                bool firstfile = true;
                foreach (string file in filesToRead)
                {
                    IEnumerator<string> evtEnumerator = null;
                    // Only the first file resumes from startPos, and every later file is read from
                    // its start with record numbers restarting at 1. Example: with
                    // startPos.RecordNumber 41, the first line read from the first file gets index
                    // 42, and the first line of the second file gets index 1.
                    EventLogPosition startPosTmp = firstfile ? startPos : EventLogPosition.Initial;
                    ulong startIndex = (firstfile) ? startPos.RecordNumber + 1 : 1;
                    firstfile = false;
                    try
                    {
                        SyslogReader logFile = new SyslogReader(file, SyslogGrabber.IsGzipCompressed(file));
                        evtEnumerator = logFile.ReadEvents(startPosTmp).GetEnumerator();
                        while (evtEnumerator.MoveNext())
                        {
                            string logLine = evtEnumerator.Current;
                            ulong curIndex = startIndex;

                            DateTime timewritten;
                            // A line whose timestamp cannot be parsed is left out of the output
                            // but still uses up a record number, so later lines keep the index
                            // they would otherwise have had.
                            if (!IsilonSyslogEvent.TryGetEventTw(logLine, isSettings.Ipc.TimeStampOffset, isSettings.Ipc.TimeStampFormat, out timewritten))
                            {
                                startIndex++;
                                continue;
                            }

                            currentpos = new EventLogPosition(curIndex, timewritten);
                            // minpos and maxpos follow the ordering of EventLogPositionComparer,
                            // not the order in which lines are written.
                            if (posComparer.Compare(currentpos, minpos) < 0)
                                minpos = currentpos;

                            if (posComparer.Compare(currentpos, maxpos) > 0)
                                maxpos = currentpos;

                            OutFile.Write(logLine);
                            OutFile.Write("\n");

                            startIndex++;
                            totalevents++;
                        } // while
                    }
                    catch (Exception e)
                    {
                        // A failure in one file is reported with that file's path and the loop
                        // moves on to the next file; lines already written from it stay in the
                        // output.
                        Tracer.TraceFormatInfo(Funcs.CurrentCultureFormatter("Error reading log file: '{0}' : '{1}'.", file, e));
                        errorListener.Add(
                                new Error(SeverityLevel.Error, this.serverName,
                                    Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, file, e.Message)));
                    }
                    finally
                    {
                        // The enumerator is disposed in every case, including when reading stopped
                        // part way because of an error.
                        if (evtEnumerator != null)
                            evtEnumerator.Dispose();
                    } // try .. catch .. finally

                } // foreach

                // The writer is closed before its file is moved below; Dispose in the finally
                // block still runs afterwards.
                OutFile.Close();

                // rename file to standart name
                if (totalevents > 0)
                {
                    // The final name combines the archive, the log type and the min and max record
                    // numbers and times, with the record numbers cast to uint.
                    evtf.FileName = AdevtFile.CreateFileName(archiveName, "Event Log",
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
                // Runs even when reading or moving throws; on success both objects are disposed
                // after the file has already been moved out.
                if (OutFile != null)
                    OutFile.Dispose();

                if (workPath != null)
                    workPath.Dispose();

            } // try .. finally

            // With no events, an empty list is returned and no file is moved; otherwise the result
            // is a single-element array holding the renamed EventLogFile.
            if (totalevents <= 0)
                return new List<EventLogFile>();
            else
                return new EventLogFile[] { evtf };
        } // protected ICollection<EventLogFile> CollectEvents(string outfilePath, ICollection<string> filesToRead,
          // EventLogPosition startPos, string archiveName, IErrorListener errorListener)
    }
}
