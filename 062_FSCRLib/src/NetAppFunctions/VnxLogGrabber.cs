using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using FSCRLib.EventLogManagement;
using FSCRLib.Properties;
using FSCRLib.ShareAnalysis;


namespace FSCRLib.NetAppFunctions
{
    /// <summary>
    /// Provides logs from the NetApp feed
    /// </summary>
    public class VnxLogGrabber
    {

        #region Fields
        private string _cifsServer;
        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="VnxLogGrabber"/> class.
        /// </summary>
        /// <param name="cifsServer">The network name of the host.</param>
        public VnxLogGrabber(string cifsServer)
        {
            _cifsServer = cifsServer;
        }
        #endregion

        #region Utils
        /// <summary>
        /// Get the path on the NetApp share tocwhich the local path is mapped.
        /// </summary>
        /// <exception cref="ArgumentNullException">localLogPath is null.</exception>
        /// <exception cref="Exception">Cannot find share mapped to the local log path.</exception>
        /// <param name="cifsServer">The network name of the host.</param>
        /// <param name="localLogPath">The local log file path.</param>
        /// <returns>The log share path.</returns>
        public static string FindLogSharePath(string cifsServer, string localLogPath)
        {
            if (localLogPath == null)
                throw new ArgumentNullException("localLogPath");

            // Share paths from the server are compared as Windows paths, so the suffix keeps its
            // backslashes and needs no conversion.
            foreach (var shareInfo2 in NetApiHelper.EnumerateShare<ServerAnalysis.ShareInfo2>(cifsServer))
            {
                if (ShareHelper.CheckDereferencedPathNesting(shareInfo2.shi_path, localLogPath, false))
                {
                    string logSharePath = Funcs.Combine(shareInfo2.shi_netname, localLogPath.Substring(shareInfo2.shi_path.Length));
                    if (Directory.Exists(@"\\" + Funcs.Combine(cifsServer, logSharePath)))
                        return logSharePath;
                }
            }

            // force throw
            throw new Exception(Funcs.CurrentCultureFormatter(Resources.NetAppLogSharedPathError, localLogPath));
        }
        #endregion

        #region Log Processing
        /// <summary>
        /// Finds the last position in log.
        /// </summary>
        /// <param name="lastPos">The last position.</param>
        /// <returns>True if position has ben found</returns>
        public bool FindLastPositionInLog(EventLogPosition lastPos)
        {
            EventLogWrapper wrapper = new EventLogWrapper(_cifsServer, Resources.nasSecurityLog);
            return wrapper.FindPosition(lastPos);
        }
        #endregion

        #region Log deletion
        /// <summary>
        /// Process log files: converts and cleans.
        /// </summary>
        /// <exception cref="ArgumentNullException">oldLogs is null.</exception>
        /// <param name="input">The logfile collection to process.</param>
        /// <param name="lastPos">The last position.</param>
        /// <param name="retention">The retention date.</param>
        /// <param name="localDir">The local log directory.</param>
        /// <param name="oldLogs">The logs to ignore.</param>
        /// <param name="foundPos">The position that is found in log.</param>
        /// <returns></returns>
        public static ICollection<string> ProcessLogFiles(IEnumerable<string> input, EventLogPosition lastPos,
                                                          DateTime retention, string localDir,
                                                          ICollection<string> oldLogs,
                                                          out EventLogPosition foundPos)
        {
            if (oldLogs == null)
                throw new ArgumentNullException("oldLogs");

            List<string> files = new List<string>();
            List<string> lst = new List<string>(input);
            int needProcessPos = -1;
            int needDelPos = -1;
            // Stays Initial unless some file contains lastPos, so the caller can tell whether the
            // resume point was found.
            foundPos = EventLogPosition.Initial;

            bool needConvert = Environment.OSVersion.Version.Major >= 6;

            lst.Sort(StringComparer.OrdinalIgnoreCase);

            // single log system form nas: always reverce sides
            lst.Reverse();

            for (int i = 0; i < lst.Count; i++)
            {
                string fileName = lst[i];
            
                // --------------------
                if (needConvert)
                {
                    string target = Funcs.Combine(localDir, Path.GetFileName(fileName).Replace(Resources.ext_evt, Resources.ext_evtx));
                    // try convert evt fileName to newest native binary file
                    try
                    {
                        EvtFunctions.ConvertEvtToEvtx(fileName, target);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo(Resources.failed_to_convert_file, fileName, target, e);
                        try
                        {
                            if (File.Exists(target)) File.Delete(target);
                        }
                        catch
                        {
                            Tracer.TraceFormatInfo(Resources.failed_to_delete_converted_file, target, e);
                        }
                        continue;
                    }
                    fileName = target;
                }
                // --------------------

                EventLogPosition pos = new EventLogPosition(ulong.MaxValue, DateTime.MaxValue);
                // The wrapper is created outside the try, so an exception from its constructor
                // leaves this method.
                EventLogWrapper wrapper = new EventLogWrapper(fileName);
                try
                {
                    pos = wrapper.GetLastRecord();
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo(Resources.cannot_open_log_file, fileName,  e);
                }

                bool foundLast = false;
                try
                {
                    // With no previous position the first readable file already counts as the
                    // resume point, so nothing is returned as new.
                    foundLast = lastPos == EventLogPosition.Initial || wrapper.FindPosition(lastPos);
                    if (foundLast)
                    {
                        // Copies lastPos instead of keeping a shared reference to the caller's
                        // object.
                        foundPos = new EventLogPosition(lastPos);
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo(Resources.cannot_find_log_position, fileName, e);
                }
                // An unreadable file keeps the maximum time and never sets the retention cut.
                if (needDelPos == -1 && pos.TimeWritten <= retention)
                    needDelPos = i;

                if (needProcessPos == -1)
                {
                    // Unlike the seven-mode variant, a match means lastPos is anywhere inside the
                    // file, not its last record; that file is not returned.
                    if (!foundLast)
                    {
                        // not found; actually we must check if the fileName was really EVTX file
                        if (!needConvert)
                        {
                            string target = Funcs.Combine(localDir, Path.GetFileName(fileName));
                            // try copy it 
                            try
                            {
                                File.Copy(fileName, target);
                            }
                            catch (Exception e)
                            {
                                Tracer.TraceFormatInfo(Resources.cannot_copy_log_file, fileName, target, e);
                            }
                            files.Add(target);
                        }
                        else
                        {
                            files.Add(fileName);
                        }
                    }
                    else
                    {
                        needProcessPos = i;
                        Tracer.TraceFormatInfo(Resources.position_found_in_log_file, fileName);
                    }
                }

                if (needDelPos != -1 && needProcessPos != -1)
                    break;
            }

            if (needDelPos > -1)
            {
                for (int i = 0; i < lst.Count; i++)
                {
                    if (i >= needDelPos)
                        oldLogs.Add(lst[i]);
                }
            }

            return files;
        }

        /// <summary>
        /// Deletes the old files.
        /// </summary>
        /// <param name="oldLogs">The old logs.</param>
        public static void DeleteOldFiles(IEnumerable<string> oldLogs)
        {
            if (oldLogs == null)
                throw new ArgumentNullException("oldLogs");

            string file = null;
            foreach (var oldPath in oldLogs)
            {
                file = oldPath;
                try
                {
                    string fileName = file;
                    File.Delete(fileName);
                    Tracer.TraceFormatInfo(Resources.tracing_may_report_about_file_delete_error_file_deleted_in_any_case, file);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo(Resources.error_while_deleteing_processed_file, file, e);
                }
            }
        }

        public ICollection<string> EnumerateEventLogs()
        {
            ICollection<string> files;

            string log = GetSecurityLogLocalPath(_cifsServer);
            string newDir = Path.GetDirectoryName(log);

            string mountRoot = @"\\" + Funcs.Combine(_cifsServer, FindLogSharePath(_cifsServer, newDir)); ;

            string fromDir = mountRoot;

            var dir = new DirectoryInfo(fromDir);
            IList<string> result = new List<string>();
            // Every file in the log folder is listed, then only names of the archive form are
            // kept.
            foreach (var fi in dir.GetFiles())
            {
                result.Add(fi.FullName);
            }


            files = FilterLogsWithChMgrPattern(result, Resources.archivePattern);

            return files;
        }
        #endregion

        /// <summary>
        /// Matches archive names such as Security-2020-01-31-23-59-59.evt: the word, a six-part
        /// date-time stamp, and the evt extension.
        /// </summary>
        public const string archivePattern = @"^Security-[0-9]{4}-[0-9]{2}-[0-9]{2}-[0-9]{2}-[0-9]{2}-[0-9]{2}\.evt$";

        /// <summary>
        /// Gets the security log local path.
        /// </summary>
        /// <param name="cifsServerName">Name of the CIFS server.</param>
        /// <returns>Security log path</returns>
        public static string GetSecurityLogLocalPath(string cifsServerName)
        {
            return FSCRLib.AuditConfigurator.Celerra.CelerraSettingsConfigurator.ReadSecurityLogPath(cifsServerName);
        }

        private static List<string> FilterLogsWithChMgrPattern(IEnumerable<string> files, string pattern)
        {
            string tmp = null;
            List<string> result = new List<string>();
            foreach (var file in files)
            {
                tmp = file;
                // Only the file name is tested against the pattern, so the folder part of the path
                // never affects the match.
                if (!Regex.IsMatch(Path.GetFileName(tmp), pattern))
                    continue;
                result.Add(tmp);
            }

            return result;
        }

    }
}
