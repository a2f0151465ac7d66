/*
 * Pulls Windows event log records through an EventLogSession, local or remote with the given
 * credentials, and turns them into gzip-compressed text files in a local folder. Each file name
 * carries the first and last record numbers and times. Every read goes through SafeReadEvent,
 * which shrinks the batch size or retries on timeouts and turns network errors into
 * NetworkException. The filtered path reads newest to oldest into a ReversedGZipFileWriter and
 * retries with a narrowed time border after a failure. The export path has the server write an
 * .evt file to its admin$ share, polls for it and moves it into the local folder, where
 * GetLocalEventLog can convert it.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using PrivaLio;
using Ellavan.WSA.Common;
using RepositoryLib;
using SCMLib.EventLogManagement;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.Impl.NewEventLogCollector
{
    /// <summary>
    /// Reads events one at a time. When the buffer is too small, the
    /// reader's batch size is halved and the read is retried; network
    /// failures are rethrown as NetworkException.
    /// </summary>
    public static class EventLogReaderEx
    {
        /// <summary>
        /// Returns the next record, or null at the end of the log. Error 122 halves BatchSize and
        /// retries, e.g. 64, 32, 16 and so on down to 1, and rethrows once the size is already 1.
        /// Error 1460 is retried until five timeouts are spent. Any other code is rethrown
        /// unchanged.
        /// </summary>
        public static EventRecord SafeReadEvent(this EventLogReader reader)
        {
            EventRecord record = null;
            EventLogException exeption = null;
            int errorAttempts = 5;
            while (reader.BatchSize >= 1 && errorAttempts > 0)
            {
                try
                {
                    record = reader.ReadEvent(TimeSpan.FromMinutes(3));
                    return record;
                }
                catch (EventLogException ex)
                {
                    exeption = ex;
                    // GetErrorCode supplies the Win32 code that picks the branch below.
                    int errorCode = GetErrorCode(exeption);
                    // The status is used only for the trace text; a reader with no status entries
                    // gives a null log name.
                    EventLogStatus reState = reader.LogStatus.FirstOrDefault();
                    string logName = reState == null ? null : reState.LogName;
                    Tracer.TraceInfo(string.Format("read event from {0} error {1} {2}", logName, errorCode, exeption.ToString()));
                    if (errorCode == 122) // buffer too small
                    {
                        if (reader.BatchSize > 1)
                        {
                            Tracer.TraceInfo(string.Format("Reset BatchSize to {0}/2 = {1}; log = {2}", reader.BatchSize, reader.BatchSize / 2, logName));
                            reader.BatchSize = reader.BatchSize / 2;
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else if (errorCode == 1726 || errorCode == 6) // network failure
                    {
                        throw new NetworkException("Network connection failure", exeption);
                    }
                    else if (errorCode == 1460) // timeout exception
                    {
                        errorAttempts--;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // Reached only after five timeouts, because every other path returns or throws inside
            // the loop and halving never takes BatchSize below 1.
            throw new Exception("Cannot read events");
        }

        /// <summary>
        /// Reads the non-public instance field _errorCode of EventLogException by reflection and
        /// unboxes it to int, so it depends on that private field existing under that name.
        /// </summary>
        private static int GetErrorCode(EventLogException exception)
        {
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance
                                               | System.Reflection.BindingFlags.NonPublic;
            int result
                = (int)typeof(EventLogException).GetField("_errorCode", flags)
                       .GetValue(exception);

            return result;
        }
    }

    public class EventReader : IDisposable
    {
        public string LocalFolderPath => localFolder;

        /// <summary>
        /// UNC path of a folder under the target server's admin$ share, where a remote export lands
        /// before it is moved to the local folder.
        /// </summary>
        public string RemoteFolderPath => "\\\\" + serverName + @"\admin$\Temp\Ellavan\EventViewer";

        /// <summary>
        /// Returns true only when the log's information can be read and the log holds at least one
        /// record. Because the query runs in reverse, newestRecord is the newest event. A failure
        /// in GetLogInformation is traced and passed to processLogAccessException. Errors opening
        /// or reading the log are only traced. Both give false.
        /// </summary>
        public bool TryGetEventLogInfo(string logPath, PathType pathType,
            Action<string, Exception> processLogAccessException,
            out EventLogInformation logInfo, out EventRecord newestRecord)
        {
            logInfo = null;
            newestRecord = null;

            try
            {
                logInfo = session.GetLogInformation(logPath, pathType);
            }
            catch (Exception ex)
            {
                Tracer.TraceInfo(Tracer.Level.Level50,
                    "Error accessing eventlog `" + logPath + "` on host " + serverName + " " + ex.ToString());

                processLogAccessException(logPath, ex);
                return false;
            }

            if (logInfo == null) return false;

            EventLogQuery elq = new EventLogQuery(logPath, pathType)
            {
                Session = session,
                ReverseDirection = true,
            };

            try
            {
                using (EventLogReader logReader = new EventLogReader(elq))
                {
                    // Only one record is wanted, so each batch fetches a single event; the record
                    // is returned undisposed and belongs to the caller.
                    logReader.BatchSize = 1;
                    newestRecord = logReader.ReadEvent();

                    if (newestRecord == null)
                    {
                        Tracer.TraceInfo("eventlog `" + logPath + "` is empty on host " + serverName);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceInfo("eventlog `" + logPath + "` on host " + serverName + " " + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Marks where collection should start. It reads only the newest record and creates an
        /// empty file in LocalFolderPath whose name uses that position as both start and end. It
        /// returns an EventLogFile with first and last set to the same record. An empty or
        /// unreadable log gives null. For a file path, the log name is the file name without
        /// extension, e.g. C:\logs\App.evtx gives App.
        /// </summary>
        public EventLogFile GetEventLogInitialPosition(string logPath, PathType pathType = PathType.LogName)
        {
            EventLogPosition logPosition;
            EventLogQuery eventsQuery = new EventLogQuery(logPath, pathType);
            eventsQuery.Session = session;
            eventsQuery.ReverseDirection = true;

            string logName = pathType == PathType.FilePath
                ? Path.GetFileNameWithoutExtension(logPath)
                : logPath;


            EventLogReader logReader = new EventLogReader(eventsQuery);
            logReader.BatchSize = 1;

            using(EventLogReader reader=logReader)
            {
                try
                {
                    using (EventRecord eventInstance = reader.ReadEvent())
                    {
                        if (eventInstance == null)
                        {
                            Tracer.TraceInfo("eventlog `" + logName + "` is empty on host " + serverName);
                            return null;
                        }

                        // The record is disposed when this block ends, so its number and time are
                        // copied into the position first.
                        logPosition = new EventLogPosition(eventInstance);
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceInfo("eventlog `" + logName + "` on host " + serverName + " " + e.Message);
                    return null;
                }
            }

            Tracer.TraceFormatInfo("eventlog position record {0} {1} {2}",
                serverName, logPath, logPosition.RecordNumber,
                logPosition.TimeWritten.ToLocalTime().ToString("s", CultureInfo.InvariantCulture));

            // Both ends are the same position, giving a name such as System_4711_T_4711_T, where T
            // is the DWORD form of the record time.
            string fileName = EventFilter.ReplaceInvalidFileNameChars(logName);
            fileName = MakeLogFileName(fileName, logPosition, logPosition);
            // The file is created empty and closed at once; only its name carries the position.
            File.Create(Path.Combine(LocalFolderPath, fileName)).Close();
            return new EventLogFile(fileName, serverName, logName, 0)
            {
                FirstEventTime = logPosition.TimeWritten,
                FirstEventNumber = logPosition.RecordNumber,
                LastEventTime = logPosition.TimeWritten,
                LastEventNumber = logPosition.RecordNumber,
            };
        }

        /// <summary>
        /// Has the session write the events matching the filter's XPath query to an .evt file.
        /// localFilePath reports where that file ends up, and it is set even when the method fails.
        /// Locally, the export writes straight to that path. Remotely, it targets a random file
        /// name in RemoteFolderPath, waits up to three minutes for the file to appear, then moves
        /// it into LocalFolderPath. Every failure is traced and gives false.
        /// </summary>
        public bool TryExportEventLogFiltred(EventFilter filter, out string localFilePath)
        {
            localFilePath = Path.Combine(LocalFolderPath, filter.EventLogFileName) + ".evt";

            string remoteFilePath = isLocal ? localFilePath : Path.Combine(RemoteFolderPath, Path.GetRandomFileName());
            string queryXML = XPathQueryBuilder.BuildQuery(filter);

            try
            {
                if (!isLocal)
                {
                    // CreateDirectory does nothing when the folder already exists, so this only
                    // ensures the remote target folder is there before the export.
                    Directory.CreateDirectory(RemoteFolderPath);
                }
                session.ExportLog(filter.EventLogPath, filter.EventLogPathType, queryXML, remoteFilePath);
            }
            catch (Exception e)
            {
                Tracer.TraceInfo(Tracer.Level.Level50, "Failed export eventlog `" + filter.EventLogName +
                                                      "` on host " + serverName + " " + queryXML + " " + e.ToString());
                return false;
            }

            if (!isLocal)
            {
                TimeSpan timeout = TimeSpan.FromMinutes(3);
                // A file still missing after the wait counts as a failed export and nothing is
                // moved.
                if (!WaitFileExport(remoteFilePath, timeout))
                {
                    Tracer.TraceInfo("Failed export eventlog `" + filter.EventLogName + "` on host " + serverName +
                                     " file export timeout " + string.Format("{0}", timeout));
                    return false;
                }

                try
                {
                    // The move copies the file from the share into the local folder and removes it
                    // from the server.
                    File.Move(remoteFilePath, localFilePath);
                }
                catch (Exception e)
                {
                    Tracer.TraceInfo("Failed export eventlog `" + filter.EventLogName + "` on host " + serverName +
                                     " file move error, source: " + remoteFilePath + ", destination: " + localFilePath + " " +
                                     e.ToString());
                    return false;
                }
            }

            Tracer.TraceInfo(Tracer.Level.Level50, "Success export eventlog `" + filter.EventLogName + "` on host " + serverName);
            return true;
        }

        /// <summary>
        /// Converts an event log file on the local disk into a gzip-compressed text file with one
        /// formatted line per event, reading oldest to newest. Data goes to a random temporary name
        /// and is renamed afterwards, because the final name needs the first and last positions,
        /// which are known only after the read. No events read, or a rename failure other than
        /// IOException, gives null. Cancellation throws once the streams are closed.
        /// </summary>
        public EventLogFile GetLocalEventLog(string logPath, string logName, ICancellationToken cancel)
        {
            int messageCount = 0;
            EventLogPosition toPosition = null;
            EventLogPosition fromPosition = null;

            // The conversion method is chosen by log name and fills the StringBuilder with the
            // text of one record.
            var formatEvent = AdevtConverter.GetConversionMethod(logName);

            EventLogQuery elq = new EventLogQuery(logPath, PathType.FilePath)
            {
                Session = new System.Diagnostics.Eventing.Reader.EventLogSession(),
                ReverseDirection = false
            };

            string tempFilePath = Path.Combine(LocalFolderPath, Path.GetRandomFileName());
            StringBuilder sb = new StringBuilder(1000);

            try
            {
                // StreamWriter writes into GZipStream, which writes into the file. The using
                // blocks close them innermost first, so the gzip data is complete before the file
                // is renamed.
                using (var fileWriter = new FileStream(tempFilePath, FileMode.Create))
                using (GZipStream gzipStreamWriter = new GZipStream(fileWriter, CompressionMode.Compress))
                using (var fileStreamWriter = new StreamWriter(gzipStreamWriter, Encoding.UTF8))
                using (EventLogReader logReader = new EventLogReader(elq))
                {
                    EventRecord rec;
                    // SafeReadEvent returns null at the end of the file; cancellation is checked
                    // after each read and ends the loop.
                    while ((rec = logReader.SafeReadEvent()) != null && !cancel.IsCancellationRequested)
                    {
                        using (rec)
                        {
                            // A record with no creation time or record id throws here. That ends
                            // the read through the catch below and keeps the events written so
                            // far.
                            DateTime eventTimeWritten = rec.TimeCreated.Value.ToUniversalTime();
                            ulong recordID = (ulong) rec.RecordId.Value;
                            // Only the first record read sets fromPosition, while toPosition is
                            // overwritten every time and ends at the last record.
                            if (fromPosition == null)
                            {
                                fromPosition = new EventLogPosition(recordID, eventTimeWritten);
                            }

                            formatEvent(sb.Clear(), rec, recordID, eventTimeWritten);

                            fileStreamWriter.WriteLine(sb.ToString());

                            toPosition = new EventLogPosition(recordID, eventTimeWritten);

                            ++messageCount;
                        }
                    } // while ((rec = logReader.SafeReadEvent()) != null)
                } // using (
            }
            catch (Exception e)
            {
                // Read errors are traced and sent to the error listener, and the method goes on
                // with the events written before the error.
                var message = "takeeventlog `" + logName + "` on host " + serverName + " " ;
                Tracer.TraceInfo(message +  e.ToString());
                errorListener.Add(new Error(SeverityLevel.Error, serverName, message + e.Message));
            }

            // Raised after the using blocks have closed the temporary file.
            cancel.ThrowIfCancellationRequested();

            if (messageCount == 0)
            {
                Tracer.TraceInfo("eventlog `" + logName + "` is empty on host " + serverName + " event count = 0");
                return null;
            }

            // The name runs from the first record read to the last, e.g. Application_100_T1_250_T2
            // for records 100 to 250.
            string fileName = MakeLogFileName(EventFilter.ReplaceInvalidFileNameChars(logName), fromPosition, toPosition);
            string destFileName = Path.Combine(LocalFolderPath, fileName);

            try
            {
                File.Move(tempFilePath, destFileName);
            }
            catch (IOException e)
            {
                Tracer.TraceInfo("Error move eventlog file. " + e.ToString());
                File.Delete(tempFilePath);
            }
            catch (Exception e)
            {
                Tracer.TraceInfo("Error move eventlog file. " + e.ToString());
                File.Delete(tempFilePath);
                return null;   
            }
            

            Tracer.TraceInfo(Tracer.Level.Level50,
                String.Format("eventlog `{0}` readed successfuly {1} events on host {2}",
                    logName, messageCount, serverName));
            return new EventLogFile(fileName, serverName, logName, 0)
            {
                FirstEventTime = fromPosition.TimeWritten,
                FirstEventNumber = fromPosition.RecordNumber,
                LastEventTime = toPosition.TimeWritten,
                LastEventNumber = toPosition.RecordNumber
            };
        }

        /// <summary>
        /// Reads the filtered log newest to oldest through the session and writes each kept event
        /// as a formatted line to a ReversedGZipFileWriter, which builds the final gzip file in
        /// oldest-first order. Events the filter marks ToTimeBorder or WrongEventId are skipped,
        /// and the first FromTimeBorder event ends the read. After a failure a new reader starts
        /// from the newest end, up to three attempts in all. Before each retry the filter's
        /// ToTimeBorder moves to the time of the oldest event written so far. No matching event
        /// gives null, and cancellation throws.
        /// </summary>
        public EventLogFile GetEventLogFiltred(EventFilter filter, ICancellationToken cancel)
        {
            int messageCount = 0;
            bool fullLog = true;
            EventLogPosition toPosition = null;
            EventLogPosition fromPosition = null;

            var formatEvent = AdevtConverter.GetConversionMethod(filter.EventLogName);

            EventLogQuery elq = new EventLogQuery(filter.EventLogPath, filter.EventLogPathType)
            {
                Session = session,
                ReverseDirection = true
            };

            StringBuilder sb = new StringBuilder(1000);
            FilterOutReason reason;

            // The writer holds the lines from every attempt, so events written before a failure
            // stay in the result.
            using (var fileWriter = new ReversedGZipFileWriter(LocalFolderPath))
            {
                // The counter is decremented only inside DecDataRange, so each failed attempt uses
                // up one of the three and a clean read leaves through the break below.
                for (int readAttempt = 3; readAttempt > 0;)
                {
                    try
                    {
                        using (EventLogReader logReader = new EventLogReader(elq))
                        {
                            EventRecord rec;
                            while ((rec = logReader.SafeReadEvent()) != null && !cancel.IsCancellationRequested)
                            {
                                using (rec)
                                {
                                    DateTime eventTimeWritten = rec.TimeCreated.Value.ToUniversalTime();
                                    ulong recordID = (ulong) rec.RecordId.Value;

                                    reason = filter.FilterOut(eventTimeWritten, rec.Id);

                                    if (reason == FilterOutReason.ToTimeBorder ||
                                        reason == FilterOutReason.WrongEventId)
                                        continue;

                                    // The reader runs newest to oldest, so this ends the whole
                                    // read instead of skipping one record, and it clears fullLog.
                                    if (reason == FilterOutReason.FromTimeBorder)
                                    {
                                        fullLog = false;
                                        break;
                                    }

                                    // In reverse order the first kept record is the newest, so
                                    // fromPosition is the newest event and toPosition ends as the
                                    // oldest one written.
                                    if (fromPosition == null)
                                    {
                                        fromPosition = new EventLogPosition(recordID, eventTimeWritten);
                                    }

                                    formatEvent(sb.Clear(), rec, recordID, eventTimeWritten);

                                    fileWriter.WriteLine(sb.ToString());

                                    toPosition = new EventLogPosition(recordID, eventTimeWritten);

                                    ++messageCount;
                                } //using
                            } // while ((rec = logReader.SafeReadEvent()) != null)
                        } // using (EventLogReader logReader = new EventLogReader(elq))

                        // Reached when the reader returns null, the from border is hit or
                        // cancellation stops the loop; no further attempt follows.
                        break;
                    }
                    catch (NetworkException e)
                    {
                        // If the failure came before any event was written, toPosition is null and
                        // the filter keeps its border. Otherwise the next attempt runs with
                        // ToTimeBorder set to the oldest event written.
                        if (!DecDataRange(toPosition?.TimeWritten, ref filter, ref readAttempt))
                        {
                            TimeSpan workTime = toPosition.TimeWritten - filter.FromTimeBorder;
                            string message = e.Message + " eventlog `" + filter.EventLogName + "` on host " +
                                             $"[{filter.FromTimeBorder}] [{toPosition.TimeWritten}]" +
                                             $" [{workTime.Hours} h. {workTime.Minutes} min.]";
                            errorListener.Add(new Error(SeverityLevel.Error, serverName, message));
                            Tracer.TraceInfo(message);
                            fullLog = false;
                        }
                    }
                    catch (Exception e)
                    {
                        if (!DecDataRange(toPosition?.TimeWritten, ref filter, ref readAttempt))
                        {
                            var message = "eventlog `" + filter.EventLogName + "` on host " + serverName + " ";
                            Tracer.TraceInfo(message + e.ToString());
                            errorListener.Add(new Error(SeverityLevel.Error, serverName, message + e.Message));
                            fullLog = false;
                        }
                    }
                } // for attemts

                // Throwing here leaves the using block, whose Dispose removes the writer's
                // temporary files.
                cancel.ThrowIfCancellationRequested();

                if (messageCount == 0)
                {
                    Tracer.TraceInfo("eventlog `" + filter.EventLogName + "` is empty on host " + serverName + " event count = 0");
                    return null;
                }

                if (fullLog)
                {
                    var delta = toPosition.TimeWritten.ToUniversalTime() - filter.FromTimeBorder;
                    string message = filter.EventLogName + " readed partialy on host " +
                                     $"[{filter.FromTimeBorder}] " +
                                     $"[{toPosition.TimeWritten.ToUniversalTime()}] " +
                                     $"[{delta.Hours} h. {delta.Minutes} min.]";
                    errorListener.Add(new Error(SeverityLevel.Error, serverName, message));
                    Tracer.TraceInfo(message);
                }

                // toPosition is the oldest event and fromPosition the newest, so this argument
                // order keeps the name oldest to newest, as in GetLocalEventLog.
                string fileName = MakeLogFileName(filter.EventLogFileName, toPosition, fromPosition);
                // CreateResult throws if a file of that name already exists.
                fileWriter.CreateResult(Path.Combine(LocalFolderPath, fileName));

                Tracer.TraceInfo(Tracer.Level.Level50,
                    String.Format("eventlog `{0}` readed successfuly {1} events on host {2}",
                        filter.EventLogName, messageCount, serverName));
                // First and Last are likewise taken from the oldest and newest events written.
                return new EventLogFile(fileName, serverName, filter.EventLogName, 0)
                {
                    FirstEventTime = toPosition.TimeWritten,
                    FirstEventNumber = toPosition.RecordNumber,
                    LastEventTime = fromPosition.TimeWritten,
                    LastEventNumber = fromPosition.RecordNumber
                };
            } // using (var fileWriter ...
        }

        /// <summary>
        /// Uses up one read attempt and, when a time is given, sets the filter's ToTimeBorder to
        /// it. It returns false without changing anything only when no attempts remain. Example:
        /// with readAttempt 3 it traces &lt;3&gt;, leaves 2 and returns true.
        /// </summary>
        private bool DecDataRange(DateTime? newToTimeBorder, ref EventFilter filter, ref int readAttempt)
        {
            Tracer.TraceInfo("eventlog `" + filter.EventLogName + "` on host `" + serverName  + "` " +
                $"read attempts <{readAttempt}>");
            if (readAttempt == 0)
            {
                Tracer.TraceInfo("no data readed");
                return false;
            }
            readAttempt--;
            if (newToTimeBorder.HasValue)
                filter.ToTimeBorder = newToTimeBorder.Value; // cutting the borders
            return true;
        }

        /// <summary>
        /// Builds logName_fromRecord_fromTime_toRecord_toTime. The name is escaped by
        /// AD_Utils.EscapeString and both times are converted by Repository.TimeToDWORD, e.g.
        /// records 100 and 250 give Security_100_T1_250_T2, with T1 and T2 those DWORDs.
        /// </summary>
        private string MakeLogFileName(string logName, EventLogPosition fromPos, EventLogPosition toPos)
        {
            string name = string.Format(
                "{0}_{1}_{2}_{3}_{4}",
                PrivaLio.AD_Utils.EscapeString(logName, true), fromPos.RecordNumber,
                RepositoryLib.Repository.TimeToDWORD(fromPos.TimeWritten), toPos.RecordNumber,
                RepositoryLib.Repository.TimeToDWORD(toPos.TimeWritten));
            return name;
        }

        /// <summary>
        /// Only the session is released; the files written to the local folder stay in place.
        /// </summary>
        public void Dispose()
        {
            session.Dispose();
        }

        /// <summary>
        /// A local reader uses the default local session and exports straight into the local
        /// folder. Otherwise a session to targetServer is opened with the credential's domain, user
        /// name and password, each passed as null when no credential is given.
        /// </summary>
        public EventReader(string targetServer, string folder, NetworkCredential credential, bool local, IErrorListener errors)
        {
            localFolder = folder;
            serverName = targetServer;
            isLocal = local;
            errorListener = errors;
            session = isLocal
                ? new EventLogSession()
                : new EventLogSession(
                    targetServer,
                    credential?.Domain,
                    credential?.UserName,
                    credential?.SecurePassword,
                    SessionAuthentication.Default);
        }

        /// <summary>
        /// Returns true as soon as the file exists, checking every 100 ms. A three-minute timeout
        /// gives 180000 / 100 = 1800 checks before it returns false.
        /// </summary>
        private bool WaitFileExport(string remotePath, TimeSpan timeout)
        {
            double iterations = timeout.TotalMilliseconds / 100;
            for (int count = 0; count < iterations; count++)
            {
                if (File.Exists(remotePath))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        private readonly bool isLocal;
        private readonly string serverName;
        /// <summary>
        /// Opened in the constructor and disposed in Dispose; it serves the log information,
        /// queries and exports for the target server.
        /// </summary>
        private readonly EventLogSession session;
        private readonly IErrorListener errorListener;
        private readonly string localFolder;
    }
}
