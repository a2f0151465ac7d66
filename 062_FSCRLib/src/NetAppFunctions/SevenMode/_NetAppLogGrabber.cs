/*
 * Finds a NetApp filer's CIFS audit log files through a share that this host can reach. It also
 * converts or copies those files to a local folder and picks the files that are older than a
 * retention date. EnumerateEventLogs reads the audit settings through _audit and turns audit off
 * with _invoker. It then resolves a UNC folder, either from CustomLogSharePath or by matching
 * filer shares against the log directory, and lists the saved log files found there.
 * ProcessLogFiles and DeleteOldFiles are static and work on file lists like the one
 * EnumerateEventLogs returns. The static share helpers take connection parameters and a server
 * name directly, and the instance fields are fixed in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.SevenMode;
using FSCRLib.ShareAnalysis;
using FSCRLib.Properties;
using FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;
using FSCRLib.EventLogManagement;

namespace FSCRLib.NetAppFunctions.SevenMode
{

    /// <summary>
    /// Helps to download log from NetApp FileServer.
    /// </summary>
    public class _NetAppLogGrabber
    {
        #region Fields
        /// <summary>
        /// Passed to the static share lookups that EnumerateEventLogs calls.
        /// </summary>
        private NaConnectionParameters _params;

        /// <summary>
        /// Source of SaveAsFilePath, the autosave flags and the autosave extension setting.
        /// </summary>
        private NaCifsAudit _audit;
        /// <summary>
        /// Runs the filer "options" command that turns CIFS auditing off before the log files are
        /// listed.
        /// </summary>
        private NaCommandInvoker _invoker;
        private string _cifsServer;
        /// <summary>
        /// When this is non-null, EnumerateEventLogs uses it instead of searching the shares.
        /// </summary>
        private string _customLogSharePath;

        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="_NetAppLogGrabber"/> class.
        /// </summary>
        /// <param name="conn">The <see cref="NaConnectionParameters"/>.</param>
        public _NetAppLogGrabber(NaConnectionParameters conn, string cifsServer)
        {
            _params = conn;
            _cifsServer = cifsServer;
            _audit = new NaCifsAudit(conn);
            _invoker = new NaCommandInvoker(conn);
        }
        #endregion

        /// <summary>
        /// Set this before calling EnumerateEventLogs; null means the share is found automatically
        /// through FindLogSharePath.
        /// </summary>
        public string CustomLogSharePath
        {
            get { return _customLogSharePath; }
            set { _customLogSharePath = value; }
        }

        #region Utils
        /// <summary>
        /// Get the path on the NetApp share tocwhich the local path is mapped.
        /// </summary>
        /// <exception cref="ArgumentNullException">localLogPath is null.</exception>
        /// <exception cref="NaException">Cannot find share mapped to the local log path.</exception>
        /// <param name="nacp">The <see cref="NaConnectionParameters"/>.</param>
        /// <param name="cifsServer">The network name of the host.</param>
        /// <param name="localLogPath">The local log file path.</param>
        /// <returns>The log share path.</returns>
        public static string FindLogSharePath(NaConnectionParameters nacp, string cifsServer, string localLogPath)
        {
            // A null path is rejected here, before any filer call is made.
            if (localLogPath == null)
                throw new ArgumentNullException("localLogPath");

            // Path need to be partly dereferenced.
            // localLogPath = /vol/vol0/etc/log/messages.0
            // where the vol0 is symlink to vol01 ->  vol/vol0/etc/vol01/log/messages.0

            string rootName = GetEtcPath(nacp);

            // Puts the single vFiler etc path in front of the log path unless the path already
            // starts with it; when GetEtcPath returns null, the path stays as it is.
            localLogPath = DereferenceVolName(localLogPath, rootName);

            NaShareEnumerator en = new NaShareEnumerator(nacp);
            foreach (NaShareInfo si in en.Enumerate())
            {
                // Each mount point gets the same prefix treatment, so both sides of the nesting
                // test are in the same form.
                string localShareMount = DereferenceVolName(si.MountPoint, rootName);
                if (ShareHelper.CheckDereferencedPathNesting(localShareMount, localLogPath, '/', false))
                {
                    // Takes the part of the log path below the mount point, switches its
                    // separators to backslashes and appends it to the share name; for mount
                    // "/vol/vol0" and log dir "/vol/vol0/etc/log" on share "data", this gives data
                    // joined with "\etc\log".
                    string logSharePath = Funcs.Combine(si.ShareName, localLogPath.Substring(localShareMount.Length).Replace('/', '\\'));
                    // The first share whose UNC folder exists wins; shares that match but cannot
                    // be reached are skipped.
                    if (Directory.Exists(@"\\" + Funcs.Combine(cifsServer, logSharePath)))
                        return logSharePath;
                }
            }

            // force throw
            throw new NaException(Funcs.CurrentCultureFormatter(Resources.NetAppLogSharedPathError, localLogPath));
        }

        /// <summary>
        /// Returns true when a single share both contains logSharePath as a UNC path and has a
        /// mount point containing localLogPath, and the UNC folder exists; both filer paths are
        /// compared with the root prefix removed.
        /// </summary>
        public static bool CheckLogSharePath(NaConnectionParameters nacp, string cifsServer, string logSharePath, string localLogPath)
        {
            // Prefers the single vFiler etc path and otherwise uses "/vol/" plus the root volume
            // name.
            string rootName = GetRootNameOrEtc(nacp);
            // The root prefix is removed from the log path here and from each mount point below,
            // so the two are compared relative to the same root.
            localLogPath = RemoveLeadingRootName(rootName, localLogPath);
            NaShareEnumerator en = new NaShareEnumerator(nacp);
            foreach (NaShareInfo si in en.Enumerate())
            {
                if (ShareHelper.CheckDereferencedPathNesting(@"\\" + si.ShareName, logSharePath, false) &&
                    ShareHelper.CheckDereferencedPathNesting(RemoveLeadingRootName(rootName, si.MountPoint), localLogPath, '/', false) &&
                    Directory.Exists(@"\\" + Funcs.Combine(cifsServer, logSharePath)))
                    return true;
            }

            // No share met all three tests.
            return false;
        }

        /// <summary>
        /// Remove root volume part from the beginning of mount point.
        /// </summary>
        private static string RemoveLeadingRootName(string rootName, string mountPoint)
        {
            // Strips the prefix only when mountPoint lies under rootName; a trailing '/' on
            // rootName is not counted, so rootName "/vol/vol0/" and mountPoint "/vol/vol0/etc"
            // give "/etc".
            return 
                ShareHelper.CheckDereferencedPathNesting(rootName, mountPoint, '/', false) 
                    ? mountPoint.Remove(0, Funcs.RemoveTrailingSlash(rootName, '/').Length) 
                    : mountPoint;
        }

        private static string GetRootNameOrEtc(NaConnectionParameters conn)
        {
            // A null result means there was not exactly one vFiler, the only one was named "root",
            // or the API failed with the swallowed error number.
            string result = GetEtcPath(conn);
            if (result == null)
            {
                result = GetRootName(conn);
            }
            return result;
        }

        private static string GetRootName(NaConnectionParameters conn)
        {
            NaVolume n = new NaVolume(conn);
            // Builds "/vol/{name}" with the invariant culture, so the volume name is inserted
            // without culture-specific formatting.
            return Funcs.CultureFormatter(CultureInfo.InvariantCulture, "/vol/{0}", new object[] { n.GetRootName().Name });
        }

        private static string GetEtcPath(NaConnectionParameters nacp)
        {
            try
            {
                NaVFilerEnumerator en = new NaVFilerEnumerator(nacp);
                var list = new List<NaVFilerInfo>(en.Enumerate());
                // Only a filer with exactly one vFiler, not named "root", yields an etc path.
                if ( (list.Count == 1) && (list[0].Name != "root") )
                {
                    return list[0].EtcPath;
                }
            }
            catch (NaResultException ex)
            {
                // Only this error number is turned into a null result; any other NaResultException
                // propagates to the caller.
                if (ex.Errno != 13008)
                {
                    throw;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns dereferenced path,
        /// For /vol/vol0/vol01/def returns dereferenced part.
        /// </summary>
        /// <param name="volume">The volume name.</param>
        /// <param name="localPath">The local path.</param>
        /// <returns></returns>
        private static string DereferenceVolName(string localPath, string volume)
        {
            // The arguments are in the order (path, prefix); if either one is null, or the path
            // already starts with the prefix, the path is returned unchanged.
            if (volume != null && localPath != null && !localPath.StartsWith(volume))
                return Funcs.Combine('/', volume, localPath);

            return localPath;
        }
        #endregion

        #region Log deletion
        /// <summary>
        /// Process log files: converts and cleans.
        /// </summary>
        /// <param name="input">The logfile collection to process.</param>
        /// <param name="lastPos">The last position.</param>
        /// <param name="retention">The retention date.</param>
        /// <param name="localDir">The local log directory.</param>
        /// <param name="ext">The extension type.</param>
        /// <param name="oldLogs">The logs to ignore.</param>
        /// <returns></returns>
        public static ICollection<string> ProcessLogFiles(IEnumerable<string> input, EventLogPosition lastPos, DateTime retention, string localDir, 
            AutosaveExtension ext,  ICollection<string> oldLogs)
        {
            // oldLogs is required because the files selected for deletion are appended to it.
            if (oldLogs == null)
                throw new ArgumentNullException("oldLogs");

            List<string> files = new List<string>();
            // Sorting a copy leaves the caller's sequence untouched.
            List<string> lst = new List<string>(input);
            // Both markers stay at -1 until a matching file is seen; they hold indexes into the
            // sorted list.
            int needProcessPos = -1;
            int needDelPos = -1;

            EventLogPosition pos = EventLogPosition.Initial;

            // On OS major version 6 and later each file is converted to evtx in localDir; on
            // earlier versions it is copied there unchanged.
            bool needConvert = Environment.OSVersion.Version.Major >= 6;

            //T-11.10-110913: Oldest logs are collected again after reboot of NetApp
            //since counter can be overriden
            //so sorting order is changed for counter (reverse order is desired)
            lst.Sort(StringComparer.OrdinalIgnoreCase);
            // Names are sorted ordinally without case; for timestamp names the order is then
            // reversed to descending, while counter names stay ascending.
            if (ext == AutosaveExtension.Timestamp) lst.Reverse();

            for (int i = 0; i < lst.Count; i++)
            {
                string fileName = lst[i];
            
                // --------------------
                if (needConvert)
                {
                    // The converted file keeps the source file name, with the evt extension
                    // resource replaced by the evtx one.
                    string target = Funcs.Combine(localDir, Path.GetFileName(fileName).Replace(Resources.ext_evt, Resources.ext_evtx));
                    // try convert evt fileName to newest native binary file
                    try
                    {
                        EvtFunctions.ConvertEvtToEvtx(fileName, target);
                    }
                    catch (Exception e)
                    {
                        // A failed conversion removes any partial output and skips the file, so it
                        // is not checked for the position or for retention; its index still counts
                        // toward the deletion cut-off.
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
                    // Later reads use the local converted copy.
                    fileName =  target;
                }
                // --------------------

                pos = new EventLogPosition(ulong.MaxValue, DateTime.MaxValue);
                // If the file cannot be read, pos keeps its maximum values, so it never passes the
                // retention test.
                try
                {
                    var wrapper = new EventLogWrapper(fileName);
                    pos = wrapper.GetLastRecord();
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo(Resources.cannot_open_log_file, fileName, e);
                }

                // The first file whose last record is at or before the retention date sets the
                // deletion cut-off.
                if (needDelPos == -1 && pos.TimeWritten <= retention)
                    needDelPos = i;

                if (needProcessPos == -1)
                {
                    // Until a file's last record equals lastPos, each file is treated as new and
                    // returned; the matching file itself is not returned.
                    if (pos != lastPos)
                    {
                        // not found; actually we must check if the fileName was really EVTX file
                        if (!needConvert)
                        {
                            // On older systems the file is copied into localDir, and the target
                            // path is returned even if the copy failed.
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
                            // Converted files are already local.
                            files.Add(fileName);
                        }
                    }
                    else
                    {
                        // From here on, no more files are added to the result.
                        needProcessPos = i;
                        Tracer.TraceFormatInfo(Resources.position_found_in_log_file, fileName);
                    }
                }

                // The scan stops once both markers are set; otherwise it runs through the whole
                // list.
                if (needDelPos != -1 && needProcessPos != -1)
                    break;
            }

            // Adds the original source paths from the cut-off to the end, including skipped ones;
            // with five files and a cut-off of 2, the files at indexes 2, 3 and 4 are added.
            if (needDelPos > -1)
            {
                for (int i = 0; i < lst.Count; i++)
                {
                    if (i >= needDelPos)
                        oldLogs.Add(lst[i]);
                }
            }

            // Returns local paths only, in the sorted scan order.
            return files;
        }

        /// <summary>
        /// Deletes the old files.
        /// </summary>
        /// <param name="oldLogs">The old logs.</param>
        public static void DeleteOldFiles(IEnumerable<string> oldLogs)
        {
            // Each file is deleted on its own; a failure is traced and the loop goes on to the
            // next file.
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
        #endregion

        /// <summary>
        /// Gets the log backup pattern.
        /// </summary>
        /// <param name="saveAsFilePath">The SaveAs file path.</param>
        /// <returns>File pattern</returns>
        public static string GetLogBackupPattern(string saveAsFilePath)
        {
            // Replaces the last dot of the file name with the backup pattern resource, or appends
            // the second pattern when the name has no dot; the result is passed to
            // DirectoryInfo.GetFiles.
            string outPath;
            string fileName = GetLogName(saveAsFilePath);

            var idx = fileName.LastIndexOf(Resources.dot_char, StringComparison.OrdinalIgnoreCase);
            if (idx != -1)
                outPath = fileName.Remove(idx, 1).Insert(idx, Resources.backup_pattern);
            else
                outPath = fileName + Resources.backup_pattern_2;
            return outPath;
        }

        /// <summary>
        /// Gets the automatic save file extension type.
        /// </summary>
        public AutosaveExtension AutoSaveFileExtension
        {
            get
            {
                // Read from _audit on every access; any value that is not recognized falls back to
                // Timestamp.
                string ext = _audit.AutoSaveFileExtension;
                if (ext == Resources.NetAppAutoSaveTimestampExt)
                    return AutosaveExtension.Timestamp;
                else if (ext == Resources.NetAppAutoSaveCounterExt)
                    return AutosaveExtension.Counter;
                return AutosaveExtension.Timestamp;
            }
        }

        /// <summary>
        /// Keeps files whose name starts with the base name (the text before the first dot)
        /// followed by the timestamp pattern; a name without a dot makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static ICollection<string> FilterLogsWithTimestampExt(string saveAsFilePath, IEnumerable<string> files)
        {
            string fileName = GetLogName(saveAsFilePath);

            // extract name contents
            string onlyName = fileName.Substring(0, fileName.IndexOf(Resources.dot_char, StringComparison.OrdinalIgnoreCase));
            string pattern = @"^" + onlyName + Resources.timestamp_pattern;

            return FilterByPattern(files, pattern);
        }

        /// <summary>
        /// Same as the timestamp filter, but uses the counter pattern resource.
        /// </summary>
        public static ICollection<string> FilterLogsWithCounterExt(string saveAsFilePath, IEnumerable<string> files)
        {
            string fileName = GetLogName(saveAsFilePath);

            // extract name contents
            string onlyName = fileName.Substring(0, fileName.IndexOf(Resources.dot_char, StringComparison.OrdinalIgnoreCase));
            string pattern = @"^" + onlyName + Resources.counter_pattern;

            return FilterByPattern(files, pattern);
        }

        /// <summary>
        /// With no slash, LastIndexOf gives -1 and the whole path is returned.
        /// </summary>
        private static string GetLogName(string path)
        {
            int slash = path.LastIndexOf(Resources.slash_char, StringComparison.OrdinalIgnoreCase);
            return path.Substring(slash + 1);
        }

        /// <summary>
        /// The regex is tested against the file name only, not the directory.
        /// </summary>
        private static List<string> FilterByPattern(IEnumerable<string> files, string pattern)
        {
            string tmp = null;
            List<string> result = new List<string>();
            foreach (var file in files)
            {
                tmp = file;
                if (!Regex.IsMatch(Path.GetFileName(tmp), pattern))
                    continue;
                result.Add(tmp);
            }

            return result;
        }

        public ICollection<string> EnumerateEventLogs()
        {
            List<String> files = new List<String>();
            string saveAsFilePath = _audit.SaveAsFilePath;
            // Converted to forward slashes so it can be compared with filer mount points.
            string newDir = Path.GetDirectoryName(saveAsFilePath).Replace('\\', '/');

            string mountRoot;
            if (CustomLogSharePath != null)
            {
                // check if sharepath to log is nested to one of the shares
                CheckLogSharePath(_params, _cifsServer, CustomLogSharePath, newDir);
                // Uses only the path part of the custom share URI, with backslashes.
                mountRoot = new Uri(CustomLogSharePath).PathAndQuery.Replace('/', '\\');
            }
            else
            {
                mountRoot = @"\\" + Funcs.Combine(_cifsServer, FindLogSharePath(_params, _cifsServer, newDir));
            }
            // The live log path, used only when autosave is off.
            string log = Funcs.Combine(mountRoot, Path.GetFileName(saveAsFilePath));

            NaCommandResult res;

            // flush audit
            res = _invoker.InvokeSystemCommand("options", "cifs.audit.enable", "off");
            // pass result
            if (res.Status != NetAppResultStatus.Passed)
            {
                // A failure is only traced; enumeration continues.
                Tracer.TraceFormatInfo(Resources.NetAppDisableAuditFailed, res.Errno, res.Reason);
            }
            // to flush
            System.Threading.Thread.Sleep(1 * 60 * 1000);

            // Reached after audit is switched off and the thread has slept for one minute; with
            // either autosave option on, the saved backup files are listed instead of the live
            // log.
            if (_audit.AutoSaveOnTime == true || _audit.AutoSaveOnSize == true)
            {
                DirectoryInfo dir = new DirectoryInfo(mountRoot);
                // A coarse wildcard listing that the regex filters below narrow down.
                foreach (FileInfo fi in dir.GetFiles(GetLogBackupPattern(saveAsFilePath)))
                {
                    files.Add(fi.FullName);
                }

                // Filters again by the configured autosave naming scheme.
                switch (AutoSaveFileExtension)
                {
                    case AutosaveExtension.Counter:
                        files = new List<string>(FilterLogsWithCounterExt(saveAsFilePath, files));
                        break;
                    case AutosaveExtension.Timestamp:
                        files = new List<string>(FilterLogsWithTimestampExt(saveAsFilePath, files));
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Without autosave, the result holds at most the live log file.
                if (File.Exists(log))
                {
                    files.Add(log);
                }
            }

            // The result may be empty if no file matches or exists.
            return files;
        }
    }
}
