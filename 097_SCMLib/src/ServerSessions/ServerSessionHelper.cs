/*
 * Helpers for the on-disk session store, where each server has a folder under a managed object's
 * data folder. That folder holds session files and the snapshot and event-log files they name.
 * GetServerSessions loads and sorts every session file in a folder, and GetPreviousSession and
 * LoadLastSession pick positions in that sorted list. RemoveSessionData deletes a session's files,
 * and Serialize packs them into one zip archive.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ellavan.Common.Compression;
using SCMLib.ServerSessions.Listeners;
using SCMLib.ServerSessions.Version4;

namespace SCMLib.ServerSessions
{
    public class ServerSessionHelper
    {
        public static string GetServerSessionDir(string reposPath, string managedObjectName, string serverName)
        {
            return Funcs.Combine(SCSnapFunctions.GetManagedObjectDataDir(reposPath, managedObjectName), serverName);
        }
        /// <summary>
        /// Returns the full paths of the direct subfolders, or an empty list when the managed
        /// object's data folder does not exist.
        /// </summary>
        public static List<string> GetServerDirs(string reposPath, string managedObjectName)
        {
            List<string> ret = new List<string>();
            string managedObjectPath = SCSnapFunctions.GetManagedObjectDataDir(reposPath, managedObjectName);
            if (Directory.Exists(managedObjectPath))
                ret = new List<string>(Directory.GetDirectories(managedObjectPath, "*", SearchOption.TopDirectoryOnly));
            return ret;
        }
        /// <summary>
        /// Matches on exact equality of the start time and returns the first match in list order,
        /// or null when nothing matches.
        /// </summary>
        public static ServerSession SearchSessionByDate(List<ServerSession> sessionList, DateTime date)
        {
            ServerSession foundServerSession = default(ServerSession);
            foreach (ServerSession currentSession in sessionList)
            {
                if (currentSession.SessionTime.Start != date)
                    continue;
                else
                {
                    foundServerSession = currentSession;
                    break;
                }
            }

            return foundServerSession != null ? foundServerSession : null;
        }
        public static List<ServerSession> GetServerSessions(string sessionDir)
        {
            return GetServerSessions(sessionDir, null);
        }
        /// <summary>
        /// A missing folder gives an empty list and leaves errorList untouched. Files that fail to
        /// load, or that load as null, are left out. The loader adds its own failures to errorList,
        /// and the empty catch drops anything else so one bad file does not stop the scan.
        /// </summary>
        public static List<ServerSession> GetServerSessions(string sessionDir, ICollection<string> errorList)
        {
            List<ServerSession> ret = new List<ServerSession>();
            if (!Directory.Exists(sessionDir))
                return ret;
            string fileName = default(string);
            foreach (string currentFileName in GetServerSessionFiles(sessionDir, errorList))
            {
                fileName = currentFileName;
                try
                {
                    ServerSession ss = ServerSessionLoader.LoadFromFileAndUpdate(fileName, errorList);
                    if (ss != null)
                        ret.Add(ss);
                }
                catch
                {
                }
            }
            // Sorts with ServerSession's own comparison; the previous-session and last-session
            // lookups rely on this order.
            ret.Sort();
            return ret;
        }

        /// <summary>
        /// Lists top-level files that end in the session extension. If listing throws, the message
        /// goes into errorList when one is given, and an empty list is returned.
        /// </summary>
        public static List<string> GetServerSessionFiles(string sessionDir, ICollection<string> errorList)
        {
            var ret = default(List<string>);

            try
            {
                List<string> returnedList = new List<string>(Directory.GetFiles(sessionDir, "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly));
                ret = returnedList;
            }
            catch (Exception ex)
            {
                if (errorList != null)
                    errorList.Add(ex.Message);
                List<string> returnedList = new List<string>();
                ret = returnedList;
            }
            return ret;
        }
        /// <summary>
        /// Deletes every snapshot file, then every event-log file, then the session file, each in
        /// its own try so one failed delete does not stop the rest.
        /// </summary>
        public static void RemoveSessionData(string sessionDir, ServerSession session)
        {
            SystemSnapshotFile ssf = default(SystemSnapshotFile);
            foreach (SystemSnapshotFile currentSsf in session.SystemSnapshots)
            {
                ssf = currentSsf;
                try
                {
                    File.Delete(Funcs.Combine(sessionDir, ssf.FileName));
                }
                catch { }
            }
			foreach(EventLogFile elf in session.EventLogs)
			{
				try
				{
					File.Delete(Funcs.Combine(sessionDir, elf.FileName));
				}
				catch{}
			}
            try
            {
                File.Delete(Funcs.Combine(sessionDir, session.FileName));
            }
            catch { }
        }
        /// <summary>
        /// Returns the session just before the matching one in sorted order. The result is null
        /// when there are fewer than two sessions, when nothing matches (IndexOf gets null and
        /// yields -1), or when the match is at index 0.
        /// </summary>
        public static ServerSession GetPreviousSession(string sessionDir, ServerSession session)
        {
            ServerSession ret = null;
            List<ServerSession> allSessions = GetServerSessions(sessionDir);
            allSessions.Sort();
            if (allSessions.Count > 1)
            {
                int pos = allSessions.IndexOf(SearchSessionByDate(allSessions, session.SessionTime.Start));
                if (pos > 0)
                    ret = allSessions[pos - 1];
            }
            return ret;
        }
        /// <summary>
        /// Returns the last session in sorted order, or null when the folder holds none or does not
        /// exist.
        /// </summary>
        internal static ServerSession LoadLastSession(string serverSessionDir)
        {
            List<ServerSession> allSessions = ServerSessionHelper.GetServerSessions(serverSessionDir);
            if (allSessions.Count == 0)
                return null;
            return allSessions[allSessions.Count - 1];
        }
        /// <summary>
        /// Writes the session file first, then each snapshot and event-log file that exists, each
        /// as an entry named by its file name. The archive is opened before the null check, so a
        /// null session still creates it. The session file is opened with FileMode.Open and no
        /// existence check, so a missing one throws.
        /// </summary>
        internal static void Serialize(ServerSession ss, string sessionDir, string destinationPath)
        {
            using (ZipArchiveStream ar = new ZipArchiveStream(destinationPath, CompressionMode.Compress, true))
            {
                if (ss == null)
                    return;
                ZipArchiveEntry e = new ZipArchiveEntry(ss.FileName, false);
                ar.PutNextEntry(e);
                using (FileStream s = new FileStream(Funcs.Combine(sessionDir, e.Name), FileMode.Open))
                {
                    ZipStreamUtils.Copy(s, ar, new byte[65535]);
                }
                foreach (SystemSnapshotFile f in ss.SystemSnapshots)
                {
                    if (!File.Exists(Funcs.Combine(sessionDir, f.FileName)))
                        continue;
                    e = new ZipArchiveEntry(f.FileName, false);
                    ar.PutNextEntry(e);
                    using (FileStream s = new FileStream(Funcs.Combine(sessionDir, e.Name), FileMode.Open))
                    {
                        ZipStreamUtils.Copy(s, ar, new byte[65535]);
                    }
                }
                foreach (EventLogFile f in ss.EventLogs)
                {
                    if (!File.Exists(Funcs.Combine(sessionDir, f.FileName)))
                        continue;
                    e = new ZipArchiveEntry(f.FileName, false);
                    ar.PutNextEntry(e);
                    using (FileStream s = new FileStream(Funcs.Combine(sessionDir, e.Name), FileMode.Open))
                    {
                        ZipStreamUtils.Copy(s, ar, new byte[65535]);
                    }
                }
            }
        }
    }
}
