/*
 * Finds the audit log files of one node under a share and prepares local copies for reading.
 * ProcessLogFiles opens the live logs and copies them into localDir as temporary copies, then
 * picks archived gzip logs by the time of their first record compared with the last read position,
 * the retention date and an event estimate, and copies those too. It then drops temporary copies
 * whose first record equals that of a copied archive, sorts the rest, and cuts the list down to
 * the log that holds the last position. Results are read afterwards through LogsToRead,
 * LogsToRemove, LastPosition, FoundPosition and EventNumberEstimate. The event estimate and the
 * removal list are not reset, so a second call keeps adding to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

using FSCRLib.EventLogManagement;
using FSCRLib.Properties;
using FSCRLib.ServerSessions;
using FSCRLib.UFunctions;

namespace FSCRLib.Isilon
{
    //works with the log directory structure
    //gets server's log files, loads to the local dir
    //and filters log records with position and time constraints

    public class AuditLogGrabber
    {
        /// <summary>
        /// retention is a cut-off time: an archive whose neighbour's first record is at or before
        /// it is listed in LogsToRemove.
        /// </summary>
        public AuditLogGrabber(string cifsServer, string nodeSubfolder, DateTime retention, string localDir, IErrorListener iel)
        {
            this.cifsServer = cifsServer;
            this.retention = retention;
            this.localDir = localDir;
            errorListener = iel;
            this.nodeSubfolder = nodeSubfolder;
        }

        string cifsServer, nodeSubfolder;
        DateTime retention;
        string localDir;
        EventLogPosition lastPos;
        EventLogPosition foundPos;
        IErrorListener errorListener;

        #region result

        /// <summary>
        /// Archive paths chosen for deletion during selection; DeleteOldFiles is the static helper
        /// that can delete such a list.
        /// </summary>
        List<string> oldLogs = new List<string>();
        public EventLogPosition LastPosition
        {
            get
            {
                // A copy is returned so callers cannot change the stored position.
                return new EventLogPosition(lastPos); //prevent changes
            }
        }


        public EventLogPosition FoundPosition
        {
            get
            {
                return new EventLogPosition(foundPos); //prevent changes
            }
        }


        public ICollection<string> LogsToRemove
        {
            get
            {
                return oldLogs.AsReadOnly();
            }
        }

        /// <summary>
        /// Local paths to read; ProcessLogFiles appends copied archives and then replaces the list
        /// with the filtered, sorted one.
        /// </summary>
        List<string> logs = new List<string>();
        public IList<string> LogsToRead
        {
            get
            {
                return logs.AsReadOnly();
            }
        }

        #endregion

        /// <summary>
        /// Seconds added to an archive's first-record time before it is compared with the last
        /// position time, so a neighbouring archive is still taken when the times are close.
        /// </summary>
        int logDateTolerance = 60; //sec
        //used to select logs to be processed
        public int LogDateTolerance
        {
            get
            {
                return logDateTolerance;
            }
            set
            {
                logDateTolerance = value;
            }
        }

        /// <summary>
        /// Estimated events per megabyte of archive; at its default of 0 the estimate stays 0 and
        /// EventLimit never filters anything.
        /// </summary>
        int eventPerMByteArchiveFactor;

        public int EventPerMByteArchiveFactor
        {
            get
            {
                return eventPerMByteArchiveFactor;
            } 
            set
            { 
                eventPerMByteArchiveFactor = value;
            }
        }



        /// <summary>
        /// Default int.MaxValue, so by default only an estimate above that value drops logs.
        /// </summary>
        int eventLimit = int.MaxValue;

        public int EventLimit
        {
            get
            {
                return eventLimit;
            }
            set
            {
                eventLimit = value;
            }
        }

        float estimatedEventNumber;

        public float EventNumberEstimate
        {
            get
            {
                return estimatedEventNumber;
            }
        }


        private void setEventNumberEstimate(float value)
        {
            estimatedEventNumber = value;
        }

        /// <summary>
        /// Used as the root directory under which the node subfolder and the audit log path are
        /// combined.
        /// </summary>
        string customLogShareUncPath; //empty by default, set to network path to isilon custom log directory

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
        /// lastPos is the position read up to last time; EventLogPosition.Initial means nothing has
        /// been read yet and only one log is selected.
        /// </summary>
        public void ProcessLogFiles(EventLogPosition lastPos)
        {
            List<System.IO.FileStream> streams = new List<System.IO.FileStream>();

            //local logs are temporary also
            List<string> tempLocalLogs = new List<string>();

            try
            {
                string rootLogDir = getCustomLogShareUncPath();

                Tracer.TraceFormatInfo("Custom log share : {0}. {1}", cifsServer, CustomLogShareUncPath == null ? "" : CustomLogShareUncPath);

                Tracer.TraceFormatInfo("Collect true logs of {0} from {1}, ", cifsServer, rootLogDir);

                // Live logs are named audit_protocol.log.N; archives are listed separately further
                // down.
                List<string> logsToParse = getLogFilesInPath(rootLogDir, nodeSubfolder);
                
                //go through all files, collecting readable ones into streams
                foreach (string path in logsToParse)
                {
                    string s = path;

                    try
                    {
                        //copy log content //we can't directly check if a file is accessible to read and process it
                        //because by convention it may be deleted any moment by auditor
                        System.IO.FileStream fs = new FileStream(s, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                        // An invalid handle is turned into an exception so the general catch below
                        // reports it as a collection error.
                        if (fs.SafeFileHandle.IsInvalid)
                           throw new InvalidOperationException();
                        
                        // Empty logs are only traced and never copied.
                        if (fs.Length == 0)
                            Tracer.TraceFormatInfo("{0}: log {1} is empty", cifsServer, s);
                        else
                            streams.Add(fs);
                    }
                    catch (FileNotFoundException)
                    {
                        Tracer.TraceFormatInfo("{0}: log {1} has been removed", cifsServer, s);                        
                    }
                    catch (Exception e)
                    {
                        errorListener.Add(new Error(SeverityLevel.Error, cifsServer, Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, s, e.Message)));
                    }
                }

                if(logsToParse.Count == 0)
                    Tracer.TraceFormatInfo("{0}: there's no logs in {1}", cifsServer, rootLogDir);

                //load from servers and prepare for parsing
                foreach (FileStream fs in streams)
                {
                    // The local copy keeps the share file name; FileMode.CreateNew throws if a
                    // file with that name already exists in localDir, so an existing copy is not
                    // overwritten and this log is skipped with an error.
                    string path = Funcs.Combine(localDir, Path.GetFileName(fs.Name));

                    try
                    {
                        FileStream newlyCreated = new FileStream(path, FileMode.CreateNew); //create empty and don't write occasionally
                        using (newlyCreated)
                        {
                            // Copies with a 65 KB buffer from the share stream into the new local
                            // file.
                            Funcs.CopyStream(fs, newlyCreated, 1024 * 65); //copy the actual content
                        }
                        // Only logs copied without error become temporary local logs.
                        tempLocalLogs.Add(path);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("{0} not succeeded with {1}", path, e.Message);
                        ByHandleFileInformation fi;
                        // The error is reported only if the source handle still answers
                        // GetFileInformationByHandle; otherwise only the Win32 error code is
                        // traced.
                        if (UFunctions.NativeMethods.GetFileInformationByHandle(fs.SafeFileHandle.DangerousGetHandle(), out fi))
                        {
                            errorListener.Add(new Error(SeverityLevel.Error, cifsServer, Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, path, e.Message)));
                        }
                        else
                        {
                            Tracer.TraceFormatInfo("{0}", System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                        }

                    }

                }

                List<string> allLocalLogs = new List<string>();
                // Archives are listed in the share directory itself, not in localDir; they are
                // copied later only if selected.
                allLocalLogs.AddRange(GetOldLogsInPath(rootLogDir, nodeSubfolder)); //collect archived logs of an isilon server
                this.lastPos = lastPos; //save initial state

                foundPos = EventLogPosition.Initial;

                // Sorting with LogNameComparer and reversing makes the loop below start from the
                // name the comparer ranks last.
                allLocalLogs.Sort(new LogNameComparer());
                allLocalLogs.Reverse();
                List<string> realLocals = new List<string>();

                //select from local logs the ones needed for processing
                for (int i = 0; i < allLocalLogs.Count; i++)
                {                    
                    var pst = allLocalLogs[i];

                    // Stays null if the first record cannot be read; such an archive then selects
                    // nothing and marks nothing for removal.
                    DateTime? maxTimeOfLog = null; //time of the first record of the log
                    try
                    {
                        maxTimeOfLog = GetBeginDateTime(pst, true);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("error GetBeginDateTime {0} {1}", pst, e);
                    }

                    if (maxTimeOfLog.HasValue)
                    {
                        // With no previous position only the first archive in this order that has
                        // a readable time is taken, and the retention check is skipped.
                        if (lastPos == EventLogPosition.Initial)
                        {
                            realLocals.Add(allLocalLogs[i]);
                            break;
                        }
                        else
                        {
                            if (i == 0) //first time - always add 1st file
                                realLocals.Add(allLocalLogs[i]);
                            // The decision for archive i+1 rests on archive i's first-record time.
                            // Example: tolerance 60 s, last position at 10:00:00, archive i
                            // starting at 09:59:30 gives 10:00:30 >= 10:00:00, so archive i+1 is
                            // added.
                            if (maxTimeOfLog.Value.Add(TimeSpan.FromSeconds(logDateTolerance)) >= lastPos.TimeWritten)
                            {
                                if (i < allLocalLogs.Count - 1)
                                    realLocals.Add(allLocalLogs[i + 1]); //dependings on alg, will be checked for possible changes                                
                            }
                            // Likewise, archive i+1 is listed for removal when archive i starts at
                            // or before the retention time.
                            if (maxTimeOfLog.Value <= retention) //cleanup
                            {
                                if (i < allLocalLogs.Count - 1)
                                    oldLogs.Add(allLocalLogs[i+1]);
                            }
                        }
                    }                    
                }

                // Reversing again puts the selected archives back in the comparer's order, which
                // decides which ones the event limit cuts off.
                realLocals.Reverse();

                //count events do not reach eventLimit
                List<string> tempRealLocals = new List<string>();
                
                foreach (var rl in realLocals)
                {
                    // The limit is checked before a log is added, so the log that pushes the
                    // estimate over it is still kept. Example: limit 100 and logs estimated at 60
                    // each: first kept (60), second kept (120), third dropped.
                    if (EventNumberEstimate > EventLimit)
                    {
                        Tracer.TraceFormatInfo("Event limit reached, filter out log {0}", rl);                        
                    }
                    else
                    {
                        tempRealLocals.Add(rl);

                        //get its size and evaluate processing complexity
                        try
                        {
                            // Adds file size in MB times the factor; a 5 MB archive with a factor
                            // of 10000 adds 50000.
                            setEventNumberEstimate(EventNumberEstimate + new FileInfo(rl).Length / (1024f * 1024f) * EventPerMByteArchiveFactor); 
                        }
                        catch (Exception e)
                        {
                            Tracer.TraceFormatInfo("Error on info for file {0}. {1}", rl, e);
                        }
                    }
                }

                // Once over the limit the temporary copies of live logs are left out of
                // processing; only the selected archives remain.
                if (EventNumberEstimate > EventLimit)
                {
                    tempLocalLogs.Clear();
                }

                realLocals = tempRealLocals;

                //local realLocals will be also used as 'logs' to be processed
                foreach (string rl in realLocals)
                {
                    // File.Copy without overwrite throws if the target exists; on any copy failure
                    // a target left behind is deleted so no partial file is read.
                    string to = Funcs.Combine(localDir, Path.GetFileName(rl));
                    try
                    {
                        File.Copy(rl, to);
                        logs.Add(to);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("Error copy file {0} to {1}, {2}", rl, to, e);                        
                        errorListener.Add(new Error(SeverityLevel.Error, cifsServer, Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, to, e.Message)));                        
                        try
                        {
                            if (File.Exists(to))
                                File.Delete(to);
                        }
                        catch
                        {
                            Tracer.TraceFormatInfo("Error delete file {0} because error processing file {1}, {2}", to, rl, e);
                        }
                        
                    }
                    
                }
            }
            finally
            {
                // Share streams are closed here even when an exception leaves the try; such an
                // exception still propagates and the steps below do not run.
                foreach (FileStream fs in streams)
                    if (fs != null)
                        fs.Dispose();
            }

            // The key of each temporary copy is its first record as XML; Add throws on a duplicate
            // key, which the catch reports and that copy simply stays in the list.
            Dictionary<string, string> ids2RemovedFileNames = new Dictionary<string, string>(StringComparer.Ordinal);
            //find temp logs whose first records match the ones of processed logs
            foreach (var old in tempLocalLogs)
            {
                try
                {
                    // Temporary copies of live logs are plain text, so they are read uncompressed;
                    // the copied archives below are read as gzip.
                    string id = GetLogRoteationId(old, false);
                    if (id != null)
                    {
                        ids2RemovedFileNames.Add(id, old);
                    }
                    else
                    {
                        Tracer.TraceFormatInfo("Cannot evaluate ID for {0} old file.", old);
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Error evaluating ID for {0} old file. {1}", old, e);
                    errorListener.Add(new Error(SeverityLevel.Error, cifsServer, Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, old, e.Message)));
                }
            }

            List<string> logsCopy = new List<string>();
            foreach(var it in logs)
            {
                try
                {
                    logsCopy.Add(it);
                    string id = GetLogRoteationId(it, true);
                    if (id != null)
                    {
                        if (ids2RemovedFileNames.ContainsKey(id))
                        {
                            // A temporary copy whose first record equals that of a copied archive
                            // is dropped so the same records are not read twice.
                            tempLocalLogs.Remove(ids2RemovedFileNames[id]); //the temp log duplicates a processed log
                            Tracer.TraceFormatInfo("File {0} was already processed and cannot be removed because will be used for actual audit data checking.", it);
                        }                        
                    }
                    else
                    {
                        Tracer.TraceFormatInfo("Cannot evaluate ID for {0} file.", it);
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Cannot evaluate ID for {0} old file. {1}", it, e);
                    errorListener.Add(new Error(SeverityLevel.Error, cifsServer, Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, it, e.Message)));
                }
            }
            // Remaining temporary copies are appended after the archives, and the whole list is
            // then sorted with LogNameComparer.
            logsCopy.AddRange(tempLocalLogs); //temp logs could contain required audit data   
            logs = logsCopy;

            logsCopy = new List<string>();

            logs.Sort(new LogNameComparer());
            
            string lastFilePath = null;

            //detect if a file contains/contained records of the time of last position and filter out irrelevant logs
            if (lastPos == EventLogPosition.Initial)
            {                
                // With no previous position the list is reversed and only its first entry is kept;
                // an empty list stays empty and FoundPosition stays Initial.
                logs.Reverse();
                //return only the oldest files
                foreach (string log in logs)
                {
                    logsCopy.Add(log);
                    foundPos = new EventLogPosition(lastPos);
                    lastFilePath = log;
                    break;
                }
                logs = logsCopy;
            }
            else
            {
                // Walking in sorted order, each log that does not contain lastPos is removed until
                // one does, and that log and all after it are kept. Example: logs A, B, C with B
                // holding the position gives B, C and FoundPosition equal to lastPos.
                logsCopy.AddRange(logs); //collect real logs, rid by filtering
                foreach (string log in logs)
                {
                    //return files by last position 
                    //since the last eventual position matches (non strictly) its name
                    //therefore take old files or delta files of the given log, based on timewritten

                    try
                    {
                        bool gzipCompressedLog = IsGzipCompressed(log);
                        
                        // The first log that can be read sets FoundPosition to its earliest
                        // record, which remains the result if no log holds the last position.
                        if (foundPos == EventLogPosition.Initial)
                        {
                            foundPos = GetTheEarliestLogPosition(log, gzipCompressedLog);
                            lastFilePath = log;
                        }

                        if (IsContainsPosition(log, lastPos, gzipCompressedLog))
                        {
                            foundPos = new EventLogPosition(lastPos);
                            lastFilePath = log;
                            break;
                        }
                        else
                            logsCopy.Remove(log); //remove 1st logs removed by rotation
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("{0} not succeeded with {1}", log, e);
                        errorListener.Add(new Error(SeverityLevel.Error, cifsServer, Funcs.CurrentCultureFormatter(Resources.EventlogCollectionError, log, e.Message)));
                    }
                }
                // If every log was removed the full sorted list is kept rather than returning
                // nothing.
                if (logsCopy.Count > 0)
                    logs = logsCopy;
            }

            if(foundPos == lastPos)
                Tracer.TraceFormatInfo("The following log contains the last position : {0}", lastFilePath);
        }

        internal static bool IsGzipCompressed(string logPath)
        {
            // Decided by a case-insensitive ".gz" extension only.
            return StringComparer.OrdinalIgnoreCase.Equals(".gz", Path.GetExtension(logPath)); //isilon gzips only archives
        }

        private string GetLogRoteationId(string logPath, bool gzipCompressedLog)
        {
            // The identity of a log is the outer XML of its first record; a log with no readable
            // first record yields null.
            XmlDocument xr = AuditLogReader.GetFirstRecord(logPath, gzipCompressedLog);
            if (xr == null)
                return null;

            return xr.OuterXml;
        }

        EventLogPosition GetTheEarliestLogPosition(string gzippedLog, bool gzipCompressedLog)
        {
            return AuditLogReader.GetFirstRecordPosition(gzippedLog, gzipCompressedLog);
        }

        private bool IsContainsPosition(string gzippedLog, EventLogPosition lastPos, bool gzipCompressedLog)
        {
            AuditLogReader alr = new AuditLogReader(gzippedLog, gzipCompressedLog);
            return alr.FindPosition(lastPos);
        }

        private DateTime? GetBeginDateTime(string gzippedLog, bool gzipCompressedLog)
        {
            EventLogPosition epos = GetTheEarliestLogPosition(gzippedLog, gzipCompressedLog);
            // Initial means no first record could be read, so the time is unknown and null is
            // returned.
            if (epos == EventLogPosition.Initial)
                return null;
            return epos.TimeWritten;
        }

        string getCustomLogShareUncPath()
        {
            return CustomLogShareUncPath;
        }

        private List<string> getLogFilesInPath(string logDirPath, string ironNodeSubfolder)
        {
            List<string> outvars = new List<string>();
            // Live logs sit under the node subfolder in ifs\.ifsvar\audit\logs and match
            // audit_protocol.log followed by a number.
            DirectoryInfo di = new DirectoryInfo(Funcs.Combine(logDirPath , ironNodeSubfolder , @"ifs\.ifsvar\audit\logs"));
            FileInfo[] files = di.GetFiles();
            foreach (FileInfo fi in files)
            {
                if (Regex.IsMatch(fi.Name, @"^audit_protocol\.log\.[0-9]+$", RegexOptions.IgnoreCase))
                {
                    outvars.Add(fi.FullName);
                }
            }
            
            return outvars;
        }

        ICollection<string> GetOldLogsInPath(string logDirPath, string nodeSubfolder)
        {
            List<string> outvars = new List<string>();
            DirectoryInfo di = new DirectoryInfo(Funcs.Combine(logDirPath, nodeSubfolder, @"ifs\.ifsvar\audit\logs"));
            FileInfo[] files = di.GetFiles();
            foreach (FileInfo fi in files)
            {
                // Archives sit in the same directory and match audit_protocol.gz.N.gz.
                if (Regex.IsMatch(fi.Name, @"^audit_protocol\.gz\.[0-9]+\.gz$", RegexOptions.IgnoreCase))
                {
                    outvars.Add(fi.FullName);
                }
            }

            return outvars;
        }

        /// <summary>
        /// Deletes each listed file; a null list throws, and a failure on one file is traced and
        /// the rest are still attempted.
        /// </summary>
        public static void DeleteOldFiles(IEnumerable<string> oldLogs)
        {
            if (oldLogs == null)
                throw new ArgumentNullException("oldLogs");

            foreach (string oldlog in oldLogs)
            {
                string name = oldlog;
                try
                {
                    File.Delete(name);
                    Tracer.TraceFormatInfo("Deleted {0}", name); 
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Old log : Deleting file '{0}' error: {1}", name, e);
                }
            }            
        }


    }
}
