/*
 * Gathers ETW trace log files from a log directory into a local directory and converts the copies
 * to evtx. The directory is read as given when local, or through a share on the log server. It
 * also works out which copies must be read to resume from a stored event position. ProcessLogFiles
 * drives it all: it copies the newest file through an open stream and picks older files by the
 * time of their first record. It then drops the newest copy if it repeats one already taken, and
 * converts the copies newest first until the stored position is found. Callers read LogsToRead,
 * LogsToRemove and FoundPosition after that call.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SCMLib.DataCollecting;
using SCMLib.DataCollecting.FileShares;

namespace SCMLib.EventLogManagement.EventTracing
{
    public class EtlLogGrabber
    {
        /// <summary>
        /// Names are sorted ordinally without case, and the last name in a sorted listing is taken
        /// as the newest log.
        /// </summary>
        private readonly IComparer<string> _strComparer = StringComparer.OrdinalIgnoreCase;
        /// <summary>
        /// Remote files judged older than the retention date; ProcessLogFiles adds to this list and
        /// does not clear it, so it grows across calls on one instance.
        /// </summary>
        private readonly List<string> _oldLogs = new List<string>();
        /// <summary>
        /// Local paths of the copies; ProcessLogFiles replaces this list twice and at the end it
        /// holds evtx paths, oldest first.
        /// </summary>
        private List<string> _newLogs = new List<string>();
        /// <summary>
        /// Tolerance in seconds: a newer file that starts as much as 60 s before the stored time
        /// still causes the file before it to be copied.
        /// </summary>
        private readonly int _logDeltaSec = 60;

        private string _logServer;
        /// <summary>
        /// A file is listed for removal when the file after it in time starts at or before this
        /// date.
        /// </summary>
        private DateTime _retention;
        /// <summary>
        /// Root of the local copies; each copy keeps its path relative to the source directory
        /// below it.
        /// </summary>
        private string _localLogDir;
        private string _logRootPath;
        private EventLogPosition _lastPos;
        private EventLogPosition _foundPos;
        private ServerSessions.Listeners.IErrorListener _errListener;
        /// <summary>
        /// When true the root path is used as given; otherwise it is turned into a UNC path on the
        /// log server.
        /// </summary>
        private bool _isLocal;

        public EtlLogGrabber(string logServer, string logRootPath, DateTime retention, string localDir, bool isLocal, ServerSessions.Listeners.IErrorListener iel)
        {
            _logServer = logServer;
            _retention = retention;
            _localLogDir = localDir;
            _logRootPath = logRootPath;
            _isLocal = isLocal;
            _errListener = iel;
        }

        public EventLogPosition LastPosition
        {
            // Built from the position passed to the last ProcessLogFiles call.
            get { return new EventLogPosition(_lastPos); }
        }

        public EventLogPosition FoundPosition
        {
            // After ProcessLogFiles this is the stored position if it was found, or if it was the
            // initial one; otherwise it is the first record position of the oldest file converted.
            get { return new EventLogPosition(_foundPos); }
        }

        public ICollection<string> LogsToRemove
        {
            // A read-only wrapper over the live list, so files added later show through it.
            get { return _oldLogs.AsReadOnly(); }
        }

        public ICollection<string> LogsToRead
        {
            // Wraps the list current at the time of the get; ProcessLogFiles replaces the list, so
            // read this after that call.
            get { return _newLogs.AsReadOnly(); }
        }

        //Check that a file with the specified name exists on a remote server, and that it has access permission
        private bool CheckFileExist(string logPath)
        {
            // Opening and reading the handle is the whole test: any exception, not only a missing
            // file, is traced and gives false.
            try
            {
                using (EtwEventLogHandle hFile = new EtwEventLogHandle(new OpenHandleInfo(logPath), Direction.Forward, false))
                {
                    IntPtr lFile = hFile.Handle;
                }
                return true;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(af.xh(-1183046981), logPath, e.Message);
                return false;
            }
        }

        #region Find last saved file

        private string GetFilePathByPathInfo(string logPath)
        {
            // Returns the string EtwRecordXmlEnumerator.GetFirstRecord gives for the file;
            // ProcessLogFiles compares these strings to spot two copies of the same log.
            string tmp = logPath;
            return EtwRecordXmlEnumerator.GetFirstRecord(tmp);
        }

        private DateTime GetTimeWrittenFromFile(string longFileName, bool includeMillis)
        {
            string fileName = longFileName;
            // Gives the TimeWritten of the file's first record position, which ProcessLogFiles
            // uses to decide which older files to copy or drop.
            return EtwRecordXmlEnumerator.GetFirstRecordPosition(fileName).TimeWritten;
        }
        #endregion

        //Returns the path to the directory where the log is stored
        private string GetRemoteEtlLogDir(string logPath)
        {
            return GetLogDir(_logServer, logPath);
        }

        internal static string GetLogDir(string agentMachine, string logPath)
        {
            // Builds \\machine\share\rest for a local path on the agent machine; the share part
            // comes from LocalPathToNetworkPath.
            return @"\\" + Funcs.Combine(agentMachine, LocalPathToNetworkPath(logPath, agentMachine));
        }

        private static string LocalPathToNetworkPath(string localPath, string machineName)
        {
            if (localPath == null)
                throw new ArgumentNullException("localPath");

            // Walks the machine's shares in enumeration order and takes the first one that the
            // nesting check accepts and whose UNC directory exists; a matching share that cannot
            // be reached is skipped rather than failing.
            foreach (ShareInfo2 info in NetApiHelper.EnumerateShare<ShareInfo2>(machineName))
            {
                if (RegKeyHelper.CheckDereferencedPathNesting(info.shi_path, localPath, false))
                {
                    // Cuts the share's local path, without its trailing slash, off the front and
                    // puts the share name there: a share Logs over C:\Trace\ turns C:\Trace\Etw
                    // into Logs joined with \Etw.
                    string netPath = Funcs.Combine(info.shi_netname, localPath.Substring(Funcs.RemoveTrailingSlash(info.shi_path).Length));
                    if (Directory.Exists(@"\\" + Funcs.Combine(machineName, info.shi_netname)))
                        return netPath;
                }
            }
            // No reachable share covers the path, so no remote directory can be formed.
            throw new ArgumentException(Funcs.CurrentCultureFormatter(Properties.Resources.EtsLogSharedPathError, localPath));
        }

        private ICollection<string> EnumerateFilesOnRemoteServer(string remoteDirPath)
        {
            List<string> files = new List<string>();
            DirectoryInfo di = new DirectoryInfo(remoteDirPath);
            // Lists every file matching the search pattern in the directory and all its
            // subdirectories, as full paths; a local root works the same way.
            foreach (FileInfo fi in di.GetFiles(af.xh(-1183021049),SearchOption.AllDirectories))
                files.Add(fi.FullName);
            return files;
        }

        internal static void DeleteOldFiles(IEnumerable<string> logsFiles)
        {
            if (logsFiles == null)
                throw new ArgumentNullException("logsFiles");

            // Each file is deleted on its own; a failure is traced and the loop goes on, so one
            // locked file does not stop the rest.
            foreach (string sFile in logsFiles)
            {
                try
                {
                    File.Delete(sFile);
                    Tracer.TraceFormatInfo(af.xh(-1183040160), sFile);

                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo(af.xh(-1183040253), sFile, e);
                }
            }
        }

        public void ProcessLogFiles(EventLogPosition lastPos)
        {
            string remoteDirPath = _isLocal ? _logRootPath : GetRemoteEtlLogDir(_logRootPath);

            Tracer.TraceFormatInfo(af.xh(-1183046716), _logServer, remoteDirPath);
            List<string> logs = new List<string>(EnumerateFilesOnRemoteServer(remoteDirPath));
            // Sorting puts the newest log last, by the ordering set up in _strComparer.
            logs.Sort(_strComparer);

            string lastFileRemote = null;
            if (logs.Count > 0)
            {
                // The greatest name is taken as the current log and is handled apart from the
                // others, since it may still be open for writing.
                string fileCandidate = logs[logs.Count - 1];
                lastFileRemote = fileCandidate;
            }

            string lastFileLocal = null;
            string foundFilePath = null;
            bool foundFileChanged = false;

            FileStream stream = null;
            try
            {
                if (lastFileRemote != null)
                {
                    try
                    {
                        // FileShare.ReadWrite lets the file be opened while another process still
                        // holds it open for writing.
                        stream = new FileStream(lastFileRemote, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        if (stream.SafeFileHandle.IsInvalid)
                            throw new InvalidOperationException();
                    }
                    catch (FileNotFoundException)
                    {
                        // A file that vanished between listing and opening is traced, and the run
                        // goes on without it.
                        Tracer.TraceFormatInfo(af.xh(-1183046683),_logServer,lastFileRemote);
                    }
                }
                else
                {
                    Tracer.TraceFormatInfo(af.xh(-1183046768), _logServer, remoteDirPath);
                }

                if (stream != null)
                {
                    // Mirrors the remote relative path under the local directory; stream.Name
                    // starts with remoteDirPath because the file came from that listing.
                    foundFilePath = Funcs.Combine(_localLogDir, stream.Name.Remove(0,remoteDirPath.Length));
                    lastFileLocal = Path.GetDirectoryName(foundFilePath);
                    if (!Directory.Exists(lastFileLocal))
                        Directory.CreateDirectory(lastFileLocal);
                    try
                    {
                        // CreateNew throws if a local copy with this name already exists, and that
                        // lands in the catch below.
                        using (FileStream localFile = new FileStream(foundFilePath, FileMode.CreateNew))
                        {
                            CopyStreams(stream,localFile, 66560);
                        }
                        // Set only after the whole copy succeeded; the duplicate check and the
                        // adding of this file further down depend on it.
                        foundFileChanged = true;
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo(af.xh(-1183047104), foundFilePath, e.Message);
                        ByHandleFileInformation info;
                        // If the handle still yields file information, the copy error is rethrown
                        // and leaves ProcessLogFiles once the finally has disposed the stream; if
                        // not, the Win32 error is traced and the run goes on without this file.
                        bool getInfoSucceeded = NativeMethods.GetFileInformationByHandle(stream.SafeFileHandle.DangerousGetHandle(), out info);
                        if (getInfoSucceeded)
                        {
                            throw;
                        }
                        Tracer.TraceFormatInfo(af.xh(-1183047065), Marshal.GetLastWin32Error());
                    }
                }

                // The directory is listed again and the newest file taken out, so the loop sees
                // only older files.
                List<string> temp = new List<string>(EnumerateFilesOnRemoteServer(remoteDirPath));
                temp.Remove(lastFileRemote);

                _lastPos = lastPos;
                _foundPos = EventLogPosition.Initial;

                temp.Sort(_strComparer);
                // Sorted and then reversed, the names run from newest to oldest.
                temp.Reverse();
            
                List<string> tempToCopy = new List<string>();
                // Holds the first-record time of the file just after the current one in time; the
                // initial time means none has been read yet.
                DateTime prevDateTimeWritten = EventLogPosition.Initial.TimeWritten; 

                // chronologically downsorted
                for (int i = 0; i < temp.Count; i++)
                { 
                    string etlFile = temp[i];

                    // With no stored position, only the newest of the older files is copied and
                    // the loop ends.
                    if (lastPos == EventLogPosition.Initial)
                    {
                        tempToCopy.Add(etlFile);
                        break;
                    }

                    if (prevDateTimeWritten == EventLogPosition.Initial.TimeWritten)
                    {
                        // The first file in the loop, or any file while no later file has given a
                        // usable time, is always copied.
                        tempToCopy.Add(etlFile);
                    }
                    else
                    {
                        // With a stored time of 10:00:00, a newer file starting 10:05 gives 10:06
                        // >= 10:00, so this file is copied; a newer file starting 09:50 gives
                        // 09:51 < 10:00, so this file, holding only earlier events, is skipped.
                        if (prevDateTimeWritten + TimeSpan.FromSeconds(_logDeltaSec) >= lastPos.TimeWritten)
                        {
                            tempToCopy.Add(etlFile);
                        }
                        // The next file in time started at or before the retention date, so this
                        // one is listed for removal.
                        if (prevDateTimeWritten <= _retention)
                            _oldLogs.Add(etlFile);
                    }
                
                    DateTime currDateTimeWritten = GetTimeWrittenFromFile(etlFile, true);
                    // A file whose first record yields the initial time leaves the previous time
                    // in place.
                    if (currDateTimeWritten != EventLogPosition.Initial.TimeWritten)
                    {
                        prevDateTimeWritten = currDateTimeWritten;
                    }
                }

                foreach (string str in tempToCopy)
                {
                    string local_log_path = Funcs.Combine(_localLogDir, str.Remove(0, remoteDirPath.Length));
                    string dir_path = Path.GetDirectoryName(local_log_path);
                    if (!Directory.Exists(dir_path))
                        Directory.CreateDirectory(dir_path);

                    try
                    {
                        // File.Copy fails if the local file already exists; the path is added to
                        // the list only after a successful copy.
                        File.Copy(str, local_log_path);
                        _newLogs.Add(local_log_path);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo(af.xh(-1183047156), str, local_log_path, e);
                    
                        _errListener.Add(new ServerSessions.Error(ServerSessions.SeverityLevel.Error, _logServer,
                            Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, local_log_path, e.Message)));
                        try
                        {
                            // A partial copy is deleted so it is not taken for a complete log; if
                            // that delete fails, it is only traced.
                            if (File.Exists(local_log_path))
                                File.Delete(local_log_path);
                        }
                        catch
                        {
                            Tracer.TraceFormatInfo(af.xh(-1183047110), local_log_path, e);
                        }
                    }
                }
                // Reversed so the list runs from oldest to newest.
                _newLogs.Reverse();
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }

            string lastEventLocalLogFileRecordPath = null;
            if (foundFileChanged)
            {
                try
                {
                    // The first-record string of the newest copy is read once; on failure it stays
                    // null, and then no older copy can match it.
                    lastEventLocalLogFileRecordPath = GetFilePathByPathInfo(foundFilePath);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(af.xh(-1183046946), foundFilePath, ex);
                    _errListener.Add(new ServerSessions.Error(ServerSessions.SeverityLevel.Error, _logServer,
                        Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, foundFilePath, ex.Message)));
                }
            }

            List<string> tempList = new List<string>();
            bool localFileIsAdded = true;
            // Keeps older copies, oldest first, up to and including one whose first record equals
            // the newest copy's; such a match means the newest copy repeats a log already kept, so
            // it is left out and any later copies are dropped.
            foreach (string localLogsFile in _newLogs)
            {
                try
                {
                    // Added before the check, so a file whose check throws stays in the list and
                    // the error is only reported.
                    tempList.Add(localLogsFile);
                    if (foundFileChanged)
                    {
                        string firstEventLocalLogFileRecordPath = GetFilePathByPathInfo(localLogsFile);

                        if (lastEventLocalLogFileRecordPath != null && lastEventLocalLogFileRecordPath == firstEventLocalLogFileRecordPath)
                        {
                            localFileIsAdded = false;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(af.xh(-1183046946), localLogsFile, ex);
                    _errListener.Add(new ServerSessions.Error(ServerSessions.SeverityLevel.Error, _logServer,
                        Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, localLogsFile, ex.Message)));
                }
            }

            // The newest copy goes last, keeping the list oldest first.
            if (foundFileChanged & localFileIsAdded)
                tempList.Add(foundFilePath);

            _newLogs = tempList;
            // Reversed to run newest first for the conversion below.
            _newLogs.Reverse();

            // convert local Etl logs into Evtx
            tempList = new List<string>();
            foreach (string etlLog in _newLogs)
            {
                try
                {
                    string displayName = etlLog + af.xh(-1183047030);

                    EvtFunctions.ConvertToEvtx(etlLog, displayName);
                    // The etl copy is deleted only after conversion succeeded; if conversion
                    // throws, the etl file stays on disk and is left out of the list.
                    File.Delete(etlLog);

                    tempList.Add(displayName);

                    // Conversion stops at the first file, newest first, that holds the stored
                    // position, or at the newest one when there is no stored position, so older
                    // files are neither converted nor listed.
                    if (lastPos == EventLogPosition.Initial || TryToFindPositionInFile(displayName, lastPos))
                    {
                        Tracer.TraceFormatInfo(af.xh(-1183047034), displayName);
                        _foundPos = new EventLogPosition(lastPos);
                        break;
                    }
                    // Until the position is found, FoundPosition moves to the first record of each
                    // older file in turn.
                    _foundPos = GetFirstPositionInFile(displayName);

                    
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo(af.xh(-1183046946), etlLog, e);
                    _errListener.Add(new ServerSessions.Error(ServerSessions.SeverityLevel.Error, _logServer,
                        Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, etlLog, e.Message)));
                }
            }
            _newLogs = tempList;
            // Final list of evtx paths, oldest first.
            _newLogs.Reverse();
        }


        private void CopyStreams(FileStream source, FileStream destination, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            while (true)
            {
                // Copies until Read returns 0 and writes exactly the count read each time, since a
                // read may return fewer bytes than the buffer holds.
                int count = source.Read(buffer, 0, buffer.Length);
                if (count == 0)
                    break;
                destination.Write(buffer, 0, count);
            }
        }

        private EventLogPosition GetFirstPositionInFile(string concreteFilePath)
        {
            string fileName = concreteFilePath;
            return EtwRecordXmlEnumerator.GetFirstRecordPosition(fileName);
        }

        private bool TryToFindPositionInFile(string concreteFilePath, EventLogPosition pos)
        {
            string fileName = concreteFilePath;
            // Opens the evtx file through the wrapper and returns whether the wrapper locates the
            // given position in it.
            EtwEventLogWrapper readerWrapper = new EtwEventLogWrapper(fileName, true, true);
            EventLogPosition applyPos = pos;
            return readerWrapper.FindPosition(applyPos);
        }

    }
}
