/*
 * Cleans up server-side traces left by earlier collection sessions, using the session files stored
 * for each server. ManageServerTracing handles the server a DataSaver writes for.
 * RemoveOldCollectionTracing walks servers that are no longer collected, and it marks each one's
 * newest session so that server is handled only once. Both get the newest stored trace log path
 * from ServerSessionFunctions.GetRecentPathToLog and pass it to DoManageServerTracing. Every
 * failure is logged as a warning and is never thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library.SQLTrace
{
    public static class TraceManager
    {
        public static void ManageServerTracing(DataSaver dataSaver, ConnectionFactory connectionFactory)
        {
            try
            {
                var sessions = ServerSessionFunctions.GetExistingServerSessions(dataSaver.SaveToDir);
                // At least two sessions are needed because the last one is dropped next, and it
                // must leave an older session to look at.
                if (sessions == null || sessions.Count <= 1)
                    return;

                sessions.RemoveAt(sessions.Count - 1); // we don't need current session tracing here, it will be removerd during next MO run.
                // Example: sessions A (log p1), B (no log) and C. C was dropped above, B is
                // skipped because its path is empty, and p1 is returned.
                var logPath = ServerSessionFunctions.GetRecentPathToLog(sessions);
                if (string.IsNullOrEmpty(logPath))
                    return;

                // A path equal to the one this DataSaver is logging to now belongs to the live
                // trace, so it is left alone. The comparison ignores case.
                if (logPath.Equals(dataSaver.PathToLog, StringComparison.OrdinalIgnoreCase))
                    return;

                DoManageServerTracing(dataSaver.Server, logPath, connectionFactory);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Error managing {0} trace files: {1}", dataSaver.Server, ex);
            }
        }

        public static void RemoveOldCollectionTracing(IEnumerable<IServer> oldServers, string localSavePath, string moName, ConnectionFactory connectionFactory)
        {
            try
            {
                foreach (var server in oldServers)
                {
                    try
                    {
                        // checkSnapshot is false, so sessions without a snapshot are loaded too.
                        // Only the trace flag of the last one decides what happens.
                        var sessions = ServerSessionFunctions.GetExistingServerSessions(ServerSessionFunctions.GetServerSessionDir(localSavePath, moName, server), false);
                        if (sessions == null || sessions.Count == 0)
                            continue;

                        // Once this flag is set on the newest session, later calls skip the
                        // server.
                        if (sessions[sessions.Count - 1].ServerTrace.IsTraceRemoved)
                            continue;

                        var logPath = ServerSessionFunctions.GetRecentPathToLog(sessions);
                        if (string.IsNullOrEmpty(logPath))
                            continue;

                        DoManageServerTracing(server, logPath, connectionFactory);

                        // The flag is set and saved only after DoManageServerTracing returns. If
                        // that call throws, the flag stays false and the next call tries again.
                        sessions[sessions.Count - 1].ServerTrace.IsTraceRemoved = true;
                        ServerSessionLoader.SaveToFile(sessions[sessions.Count - 1], Funcs.Combine(ServerSessionFunctions.GetServerSessionDir(localSavePath, moName, server), sessions[sessions.Count - 1].FileName));
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("Error removing trace for server {0}: {1}", server.Id, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Error removing old collection traces: {0}", ex);
            }
        }

        /// <summary>
        /// Asks a TraceCollector for this server to remove the trace that writes to logPath. Any
        /// text the collector leaves in Warning is logged. Exceptions go to the caller's catch.
        /// </summary>
        private static void DoManageServerTracing(IServer server, string logPath, ConnectionFactory connectionFactory)
        {
            var traceColl = new TraceCollector(server, connectionFactory);
            traceColl.RemoveOldTrace(logPath);
            if (!string.IsNullOrEmpty(traceColl.Warning))
                Trace.TraceWarning("Error managing {0} trace files: {1}", server.Id, traceColl.Warning);
        }
    }
}
