/*
 * Finds, loads, rebuilds and prunes the per-server session files kept under a managed object's
 * data directory. The GetServerSessionDir overloads choose the folder. The
 * GetExistingServerSessions overloads read every session file in it through ServerSessionLoader
 * and sort the result. The other helpers pick from that sorted list: the previous session, the
 * previous one with a snapshot, the last one, or the newest trace log path. When a folder has dump
 * files but no session files, sessions are recreated from the dump file names first. Each lookup
 * reads the folder again, and nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library.ServerSessions
{
    public static class ServerSessionFunctions
    {
        public static string GetServerSessionDir(string reposPath, string managedObjectName, string serverName)
        {
            return Funcs.Combine(SqlSnapshotFunction.GetManagedObjectDataDir(reposPath, managedObjectName), SqlSnapshotFunction.ServerNameToFolderName(serverName));
        }

        public static string GetServerSessionDir(string reposPath, string managedObjectName, string serverName, string groupId)
        {
            return Funcs.Combine(SqlSnapshotFunction.GetManagedObjectDataDir(reposPath, managedObjectName), groupId, SqlSnapshotFunction.ServerNameToFolderName(serverName));
        }

        /// <summary>
        /// An Ag member's folder is nested under a folder named by its GroupId. An Ag endpoint uses
        /// the GroupId itself as its server folder name, directly under the data dir, at the same
        /// level as servers that are not Ag members.
        /// </summary>
        public static string GetServerSessionDir(string reposPath, string managedObjectName, IServer server)
        {
            if (server.IsAgMember)
            {
                if (server.IsAgEndPoint)
                    return GetServerSessionDir(reposPath, managedObjectName, server.GroupId);

                return GetServerSessionDir(reposPath, managedObjectName, server.Name, server.GroupId);
            }
            return GetServerSessionDir(reposPath, managedObjectName, server.Name);
        }

        /// <summary>
        /// agId is passed where a server name goes, which gives the same folder that
        /// GetServerSessionDir returns for an Ag endpoint whose GroupId is agId.
        /// Directory.CreateDirectory does nothing if the folder already exists.
        /// </summary>
        public static string GetAndCreateAgSessionDir(string reposPath, string managedObjectId, string agId)
        {
            var dir = GetServerSessionDir(reposPath, managedObjectId, agId);
            Directory.CreateDirectory(dir);
            return dir;
        }


        public static string GetAndCreateServerSessionDir(string reposPath, string managedObjectId, string serverName)
        {
            var dir = GetServerSessionDir(reposPath, managedObjectId, serverName);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string GetAndCreateServerSessionDir(string reposPath, string managedObjectId, IServer server)
        {
            var dir = GetServerSessionDir(reposPath, managedObjectId, server);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static List<ServerSession> GetExistingServerSessions(string reposPath, string managedObjectName, IServer server)
        {
            return GetExistingServerSessions(GetServerSessionDir(reposPath, managedObjectName, server));
        }

        public static List<ServerSession> GetExistingServerSessions(string reposPath, string managedObjectName, string server)
        {
            return GetExistingServerSessions(GetServerSessionDir(reposPath, managedObjectName, server));
        }

        /// <summary>
        /// Passes checkSnapshot true, so sessions with an empty Snapshot are left out of the
        /// result.
        /// </summary>
        public static List<ServerSession> GetExistingServerSessions(string sessionDir)
        {
            return GetExistingServerSessions(sessionDir, true);
        }

        /// <summary>
        /// Returns an empty list, never null, when nothing loads. Directory.GetFiles throws if
        /// sessionDir does not exist, and that exception reaches the caller. Files that fail to
        /// load are logged and skipped. The list is sorted with ServerSession's own comparison, and
        /// the helpers below rely on that order when they take the last entry.
        /// </summary>
        public static List<ServerSession> GetExistingServerSessions(string sessionDir, bool checkSnapshot)
        {
            var result = new List<ServerSession>();
            var files = Directory.GetFiles(sessionDir, Globals.SessionFileNameTemplate(), SearchOption.TopDirectoryOnly);
            if (files.Length == 0)
            {
                try
                {
                    // Errors from the rebuild are traced at information level, and the folder is
                    // then listed again.
                    CreateSessionsFromSnapshots(sessionDir);
                }
                catch (Exception ex)
                {
                    //should not throw
                    Trace.TraceInformation(string.Format("Can't restore sessions for dir {0} : {1}", sessionDir, ex));
                }
                // The folder is listed again so that session files written by the rebuild are
                // picked up.
                files = Directory.GetFiles(sessionDir, Globals.SessionFileNameTemplate(), SearchOption.TopDirectoryOnly);
            }
            foreach (var file in files)
            {
                try
                {
                    // The loader may save this file back if loading reports that its content
                    // changed.
                    ServerSession session = ServerSessionLoader.LoadFromFileAndUpdate(file);
                    if (session != null)
                    {
                        if (!checkSnapshot || !string.IsNullOrEmpty(session.Snapshot))
                            result.Add(session);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("Error while parsing server session info {0}", ex));
                }
            }
            result.Sort();
            return result;
        }

        /// <summary>
        /// Writes one session file per dump file. It uses the folder name as the server name and
        /// the time parsed from each dump file name. It does nothing when session files already
        /// exist.
        /// </summary>
        private static void CreateSessionsFromSnapshots(string sessionDir)
        {
            var folderName = new DirectoryInfo(sessionDir).Name;
            var files = Directory.GetFiles(sessionDir, Globals.SessionFileNameTemplate(), SearchOption.TopDirectoryOnly);

            // check if there is no session file (restore process error)
            if (files.Length != 0)
                return;

            files = Directory.GetFiles(sessionDir, Globals.DumpFnTemplate() + Globals.DumpFileExt(), SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                // Substring(1) removes the first character of the dump extension before the
                // extension is passed to ParseDateTime.
                var endTime = SqlSnapshotFunction.ParseDateTime(file, Globals.DumpFileExt().Substring(1));
                CreateSessionFromSnapshot(endTime, folderName, sessionDir);
            }
        }

        /// <summary>
        /// A rebuilt session has equal start and end times. Every file name is built from the same
        /// unified date string plus a fixed suffix, so the session points at files next to the dump
        /// in dir.
        /// </summary>
        private static void CreateSessionFromSnapshot(DateTime endTime, string server, string dir)
        {
            var ss = new ServerSession();
            ss.ServerName = server;
            ss.StartTime = endTime;
            ss.EndTime = endTime;
            var date = SqlSnapshotFunction.DateUnification(endTime);
            ss.ErrorFile = SqlSnapshotFunction.GetFileName(dir, date + Globals.DumpFileExt() + Globals.HistoryInfoFileExt);
            ss.Snapshot = SqlSnapshotFunction.GetFileName(dir, date + Globals.DumpFileExt());
            ss.History = SqlSnapshotFunction.GetFileName(dir, date + Globals.DmlSnapHistory);
            ss.TraceLog = SqlSnapshotFunction.GetFileName(dir, date + Globals.TraceFileName);
            ss.EventTracesFile = SqlSnapshotFunction.GetFileName(dir, date + Globals.EtwFilterInput);
            ServerSessionLoader.SaveToFile(ss, Funcs.Combine(dir, ss.FileName));
        }

        public static ServerSession GetPreviousSession(string sessionDir, ServerSession currentSession)
        {
            // Only a strictly earlier StartTime counts, so a session that starts at the same time
            // as currentSession is not returned. Returns null when no session is earlier.
            return GetExistingServerSessions(sessionDir).LastOrDefault(x => x.StartTime < currentSession.StartTime);
        }

        /// <summary>
        /// Steps back at least once, even if currentSession has a snapshot itself. It keeps
        /// stepping until it reaches a session with a non-empty Snapshot, or null. Each step reads
        /// the folder again.
        /// </summary>
        public static ServerSession GetPreviousSessionWithSnapshot(string sessionDir, ServerSession currentSession)
        {
            ServerSession prev = currentSession;
            do
            {
                prev = GetPreviousSession(sessionDir, prev);
                if (prev == null)
                    break;
            } while (string.IsNullOrEmpty(prev.Snapshot));

            return prev;
        }

        public static void ManageOldSessions(string sessionDir)
        {
            // checkSnapshot is false, so sessions without snapshots are counted and removed too.
            var sessions = GetExistingServerSessions(sessionDir, false);
            // Keeps the last two sessions of the sorted list and removes the rest. Example: with
            // five sessions the first three are removed, and with two or fewer nothing is removed.
            if (sessions.Count <= 2)
                return;
            sessions.RemoveRange(sessions.Count - 2, 2);
            foreach (var session in sessions)
                session.Remove(sessionDir);
        }

        /// <summary>
        /// Scans from the end, so the latest session with a non-empty trace log path wins. An empty
        /// list, or a list with no path, gives string.Empty and not null.
        /// </summary>
        public static string GetRecentPathToLog(List<ServerSession> serverSessions)
        {
            for (int i = serverSessions.Count - 1; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(serverSessions[i].ServerTrace.PathToLog))
                {
                    return serverSessions[i].ServerTrace.PathToLog;
                }
            }
            return string.Empty;
        }

        public static ServerSession GetLastSession(string sessionDir)
        {
            // Includes sessions without a snapshot. Returns null when the folder has no session
            // that loads.
            return GetExistingServerSessions(sessionDir, false).LastOrDefault();
        }
    }
}
