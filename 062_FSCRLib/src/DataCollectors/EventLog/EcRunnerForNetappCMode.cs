/*
 * Collects audit events from a NetApp cluster-mode server into one .adevt file in savePath.
 * EventCollect takes the stored last position and has GrabEvtLogs fetch new log files into a
 * temporary folder through NetAppCModeLogGrabber. GrabEvtLogs also checks whether the log still
 * reaches back to that position. EventCollect then reads the server's audit log format and passes
 * the file list to CollectEvents. CollectEvents reads the files in order, appends every record to
 * one temporary XML file and tracks the earliest and latest positions. If at least one record was
 * written, it moves the file into savePath under a name built from those positions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using FSCRLib.ECController;
using FSCRLib.EventAnalysis;
using FSCRLib.EventLogManagement;
using FSCRLib.NetAppFunctions.CMode;
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode;
using FSCRLib.NetAppFunctions.SevenMode;
using FSCRLib.Properties;
using FSCRLib.ServerSessions;
using sessioninterfaces.DiscoveryControls;
using RepositoryLib;

namespace FSCRLib.DataCollectors.EventLog
{
    internal class EcRunnerForNetappCMode : EcRunner
    {
        /// <summary>
        /// Hides the inherited LogName; CollectEvents uses it as the log name of the EventLogFile
        /// it returns, and it matches the literal given for the initial state in EventCollect.
        /// </summary>
        public new const string LogName = "ontapcmode";

        private NaConnectionParameters naConnectionParameters;

        /// <summary>
        /// Root folder for the random per-run grabber folder and the random merge folder made in
        /// CollectEvents.
        /// </summary>
        private string naTempPath;

        /// <summary>
        /// Supplies the share path, date tolerance, rotation pause and escaping option to the
        /// grabber, and the escaping option to both record readers.
        /// </summary>
        private OntapCollectionSettings collectionSettings;

        /// <param name="computerTempPath">computerTempPath</param>
        /// <param name="physicalFilePath">physicalFilePath</param>
        public EcRunnerForNetappCMode(
            string computerTempPath,
            string physicalFilePath,
            string naTempPath,
            NaConnectionParameters naConnectionParameters,
            OntapCollectionSettings collectionSettings)
            : base(computerTempPath, physicalFilePath)
        {
           this.naTempPath = naTempPath;
            this.naConnectionParameters = naConnectionParameters;
            this.collectionSettings = collectionSettings;
        }

        /// <summary>
        /// Throws ArgumentNullException when states is null; an empty collection means a first
        /// collection for this server.
        /// </summary>
        public override ICollection<EventLogFile> EventCollect(ICollection<LastEventInfo> states, string savePath, IErrorListener errorListener)
        {
            if (states == null)
            {
                throw new ArgumentNullException( @"states");
            }
            // Only the first entry of states is used; any further entries are ignored.
            var lastEventInfo = states.Count > 0
                ? new List<LastEventInfo>(states)[0]
                : LastEventInfo.GetInitialEventInfo(@"ontapcmode", serverName);


            bool retentionPass;
            // retentionPass comes back false when the logs no longer reach the stored position; a
            // warning has then already gone to errorListener.
            var logsToRead = GrabEvtLogs(lastEventInfo, naTempPath, errorListener, out retentionPass);
            var fileServiceAudit = new NaFileserviceAudit(naConnectionParameters);
            // The format decides in CollectEvents whether files are read as EMS XML or through the
            // evtx record enumerator.
            var logFormat = fileServiceAudit.Config.Format;

            // When the retention check failed, reading starts at the beginning of the first file
            // instead of at the stored position, so events still present are not skipped.
            return CollectEvents(savePath, logsToRead, retentionPass ? lastEventInfo.Position : EventLogPosition.Initial, logFormat, errorListener);
        }

        /// <summary>
        /// Returns the local paths of the log files to read, as chosen by the grabber from info's
        /// position; it also deletes the grabber's obsolete files and reports an overwritten log
        /// through errorListener.
        /// </summary>
        protected ICollection<string> GrabEvtLogs(
            LastEventInfo info,
            string evtPath,
            IErrorListener errorListener,
            out bool retentionPass)
        {
            Exception ex = null;
            // Stays at MinValue when the retention setting can't be read; that failure is only
            // traced and grabbing goes on.
            var retentionDate = DateTime.MinValue;
            try
            {
                var date = ReadRetention();
                retentionDate = date;
            }
            catch (Exception e)
            {
                ex = e;
                Tracer.TraceFormatInfo(@"Retention read failed. {0}", ex);
            }
            // Grab new logs
            var grabberTempDir = Funcs.Combine(evtPath, Path.GetRandomFileName());
            // Each call gets its own randomly named folder under evtPath, so runs don't share
            // downloaded files.
            Directory.CreateDirectory(grabberTempDir);
            var logGrabber = new NetAppCModeLogGrabber(
                naConnectionParameters,
                serverName, retentionDate, grabberTempDir, errorListener);
            logGrabber.CustomLogShareUncPath = collectionSettings.CustomLogSharePath;
            logGrabber.LogNameDateTolerance = collectionSettings.LogNameDateTolerance;
            logGrabber.RotatePause = collectionSettings.RotationPause;
            logGrabber.EscapeEventCharacters = collectionSettings.EscapeEventCharacters;
            // A failed CIFS check is only traced and does not stop the collection.
            if (!NaVerificatorCMode.VerifyCifsConfig(naConnectionParameters, new NetAppReport()))
            {
                Tracer.TraceFormatInfo(@"CIFS not configured.");
            }
            var searchPosition = info.Position;

            Tracer.TraceFormatInfo(@"Before processing `{0}`. Last RN {1}, last TW {2}",
                serverName,
                searchPosition.RecordNumber, searchPosition.TimeWritten);
            // On a first run there is no stored position, so the grabber starts at record 1 and
            // five minutes before now; at 12:00 UTC that is 11:55 UTC.
            logGrabber.ProcessLogFiles(searchPosition != EventLogPosition.Initial ? searchPosition : new EventLogPosition(1, (DateTime.UtcNow - TimeSpan.FromMinutes(5))));
            // Passes on a first run, or when the position the grabber found equals the last
            // position it was given, which means no events were lost between runs.
            retentionPass = searchPosition == EventLogPosition.Initial || logGrabber.LastPosition == logGrabber.FoundPosition;
            if (!retentionPass)
            {

                Tracer.TraceFormatInfo(@"Log overwritten. Can't read previous events. Server: {0}", serverName);
                var error = EcRunnerForCelerra.GenerateLogOverwriteWarning(@"Security", logGrabber.LastPosition.TimeWritten, logGrabber.FoundPosition.TimeWritten, serverName);
                Tracer.TraceErrors(error);
                errorListener.Add(error);
            }
            else
            {
                Tracer.TraceFormatInfo(@"Retention check passed. Everything collected."+ @"NetApp", serverName);
            }

            // Old files are removed only after the retention check, whatever its result.
            NetAppLogGrabber2.DeleteOldFiles(logGrabber.LogsToRemove);

            return logGrabber.LogsToRead;
        }

        /// <summary>
        /// Merges all records from logsToRead into one file and returns a one-item collection, or
        /// an empty list when no record was read.
        /// </summary>
        protected ICollection<EventLogFile> CollectEvents(
            string savePath,
            ICollection<string> logsToRead,
            EventLogPosition lastPosition,
            AuditLogFormat logFormat,
            IErrorListener errorListener)
        {
            // Starts min at the highest and max at the lowest possible position, so the first
            // record replaces both.
            var minEldp = new EventLogPosition(ulong.MaxValue, DateTime.MaxValue);
            var maxEldp = new EventLogPosition(ulong.MinValue, DateTime.MinValue);
            var logFileName = serverName + @".adevt";
            var result = new EventLogFile(logFileName, serverName, LogName, 1);
            var eldpComparer = new EventLogPositionComparer();
            TempPathCleaner tempPathCleaner = null;
            EtwXmlWriter etwXmlWriter = null;
            ulong count = 0;
            try
            {
                // The merge file is written in its own random folder under naTempPath; that
                // folder's cleaner is disposed in the finally block.
                tempPathCleaner = new TempPathCleaner(Funcs.Combine(naTempPath, Path.GetRandomFileName()));
                Funcs.CreateDirectory(tempPathCleaner.TempDir);
                etwXmlWriter = new EtwXmlWriter(Funcs.Combine(tempPathCleaner.TempDir, logFileName));
                var isFirst = true;
                foreach (var logFile in logsToRead)
                {
                    IEnumerator<string> enumerator = null;
                    // Only the first file resumes at lastPosition; every later file is read from
                    // its start.
                    var position = isFirst ? lastPosition : EventLogPosition.Initial;
                    var currentRecordNumber =
                        (ulong)(isFirst ? lastPosition.RecordNumber + 1 : 1);
                    isFirst = false;
                    try
                    {
                        if (logFormat == AuditLogFormat.Ems)
                        {
                            var reader = new EtwXmlReader(
                                    logFile,
                                    true,
                                    collectionSettings.EscapeEventCharacters);
                            enumerator = reader.ReadEvents(position).GetEnumerator();
                        }
                        else
                        {
                            enumerator = new EtwRecordXmlEnumerator(
                                new OpenHandleInfo(logFile),
                                position,
                                Direction.Forward,
                                Direction.Forward,
                                true,
                                collectionSettings.EscapeEventCharacters,
                                new EvtxReadListener(serverName, logFile, errorListener)
                            );
                        }
                        while (enumerator.MoveNext())
                        {
                            var record = enumerator.Current;
                            ulong recordId;
                            // Records with no readable record id take the running counter, so
                            // every record still gets a position.
                            if (!XmlEventBase.TryGetEventRecordId(record, out recordId))
                            {
                                recordId = currentRecordNumber;
                            }
                            var eldp = new EventLogPosition(recordId, XmlEventBase.GetEventTw(record));
                            // The comparer orders by time written first, then by record number, so
                            // min and max are the earliest and latest events.
                            if (eldpComparer.Compare(eldp, minEldp) < 0)
                            {
                                minEldp = eldp;
                            }
                            if (eldpComparer.Compare(eldp, maxEldp) > 0)
                            {
                                maxEldp = eldp;
                            }
                            etwXmlWriter.Write(record);
                            // Records are separated by a line break in the merged file.
                            etwXmlWriter.Write(@"
");
                            currentRecordNumber++;
                            count++;
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failure in one file is traced and reported as an error with the file
                        // name, and the loop moves on to the next file; records already written
                        // from that file stay in the output.
                        Tracer.TraceFormatInfo(Funcs.CurrentCultureFormatter(@"Failed to process logfile {0}. Exception: {1}", logFile, exception), new object[0]);
                        errorListener.Add(
                            new Error(
                            SeverityLevel.Error,
                            serverName,
                            Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, logFile, exception.Message)));
                    }
                    finally
                    {
                        // Disposes the enumerator even when reading failed, so the log file is
                        // released before the next one is opened.
                        enumerator?.Dispose();
                    }
                }
                // The writer is closed before its file is moved; a move while the file is still
                // open would fail.
                etwXmlWriter.Close();
                if (count > 0)
                {
                    // The name encodes the first and last record numbers and times, cast to uint.
                    result.FileName = AdevtFile.CreateFileName(serverName, @"ontapcmode", (uint)minEldp.RecordNumber, minEldp.TimeWritten, (uint)maxEldp.RecordNumber, maxEldp.TimeWritten);
                    var savedFileName = Funcs.Combine(savePath, result.FileName);
                    // An existing file with the same name in savePath is replaced.
                    if (File.Exists(savedFileName))
                    {
                        File.Delete(savedFileName);
                    }
                    File.Move(etwXmlWriter.FullFileName, savedFileName);
                }
            }
            finally
            {
                etwXmlWriter?.Dispose();
                tempPathCleaner?.Dispose();
            }

            // count decides the result: with no records nothing is moved and the caller gets an
            // empty list.
            if (count > 0)
            {
                return new[] { result };
            }

            return new List<EventLogFile>();
        }
    }
}
