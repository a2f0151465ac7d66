/*
 * Analyzes one server's collected data and writes the resulting FsEvent items to an output
 * conveyer. AnalyzeCollectedData finds the previous session, builds SID and name translators, and
 * picks a log provider based on server type. It then runs either event-log analysis or a
 * comparison of two file system snapshots, depending on whether a baseline snapshot exists and on
 * the task's mode. Share-level changes between the previous and current sessions are then either
 * written directly or matched against the same logs, and the output is flushed once at the end.
 * The private helpers group event logs by node and turn the two sessions' share lists into change
 * events.
 */
namespace FSCRLib.Impl
{
    using FSCRLib.DatabaseManagement.NG;
    using FSCRLib.DataCollectors.Snapshot;
    using FSCRLib.EventAnalysis;
    using FSCRLib.EventAnalysis.EventBased;
    using FSCRLib.EventAnalysis.FileShares;
    using FSCRLib.EventAnalysis.Filters;
    using FSCRLib.EventAnalysis.IComparerImplementation;
    using FSCRLib.EventAnalysis.Paths;
    using FSCRLib.EventAnalysis.Snapshots;
    using FSCRLib.Isilon;
    using FSCRLib.Omits;
    using FSCRLib.Properties;
    using FSCRLib.ServerAnalysis;
    using FSCRLib.ServerSessions;
    using FSCRLib.ServerSessions.Version2;
    using FSCRLib.ShareAnalysis;
    using FSCRLib.Streams.Util;
    using FSCRLib.TaskInfo;
    using FSCRLib.TaskInfo.Version2;
    using EllaVan.Parsers;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Security.AccessControl;

    public class DataAnalyzer
    {
        private readonly CTaskInfo taskInfo;
        private readonly EditionType edition;

        public DataAnalyzer(CTaskInfo taskInfo, EditionType edition)
        {
            this.taskInfo = taskInfo;
            this.edition = edition;
        }

        /// <summary>
        /// The log provider, translator, path helper and output are built once and shared by the
        /// main analysis and the share-change step. Exceptions from the main analysis are not
        /// caught here, so they skip the final Flush. Failures in the share-change step are caught
        /// and recorded, and Flush still runs.
        /// </summary>
        internal void AnalyzeCollectedData(DataSaver node,
            IOmitListProvider omitListProvider,
            INodeServerTypeProvider nodeServerTypeProvider,
            INodeServerInfoProvider nodeServerInfoProvider,
            IOutputConveyer<FsEvent> output)
        {
            string serverName = node.ServerName;
            ServerSession session = node.Session;
            // Every error raised below goes through this wrapper, which is built from the server
            // name and the node's own listener.
            IServerErrorListener errorListenerWrapper = new ServerErrorListener(serverName, node.ErrorListener);
            ServerSessionHelper sessionHelper = new ServerSessionHelper(true, errorListenerWrapper);
            // A null previous session marks a first run. It selects the bounded time filter,
            // removes the fallback baseline snapshot and skips share-change detection.
            ServerSession previousSession = sessionHelper.GetPreviousSession(node.SaveToDir, node.Session);
            // The server name always comes first; the global catalog name is appended only when it
            // resolves. The SID resolver and the name resolver both receive the same list.
            List<string> aliases = new List<string>();
            aliases.Add(node.ServerName);

            if (node.Node.ServerData.DomainDnsName != null)
            {
                try
                {
                    aliases.Add(SidTranslator.GetGCByDomain(node.Node.ServerData.DomainDnsName).Name);
                }
                catch (Exception ex)
                {
                    // A failed catalog lookup is only traced, and analysis continues with the
                    // server name as the only alias.
                    Tracer.TraceFormatInfo(Resources.FAIL_TO_RESOLVE_GC, node.ServerName, ex);
                }
            }

            IIdentityTranslator translator = new SidTranslator(new SidResolver(aliases));
            NameResolver nameResolver = new NameResolver(aliases);
            EventTimeFilter eventTimeFilter = EventTimeFilter.PassFilter;
            // Only a first run gets a filter built from DateTime.MaxValue and the current UTC
            // time; later runs keep the shared PassFilter.
            if (previousSession == null)
            {
                eventTimeFilter = new EventTimeFilter(DateTime.MaxValue, DateTime.UtcNow);
            }

            ILogProvider logs = null;
            if (nodeServerTypeProvider.GetServerType(node.Node.ServerData.ServerName) != ServerType.Isilon)
            {
                LogProvider2 logProvider = new LogProvider2(nodeServerTypeProvider, errorListenerWrapper);
                // Logs are grouped by node so that each group is added together with the node it
                // belongs to.
                foreach (KeyValuePair<BaseNode, ICollection<EventLogFile>> nodeLogs in this.PopulateDataForEventDataAnalysis(node.SharePaths, node.Session.EventLogs))
                {
                    logProvider.AddLogs(nodeLogs.Value, node.SaveToDir, eventTimeFilter, nodeLogs.Key);
                }

                logs = logProvider;
            }
            else
            {
                SidResolver isilonSidResolver = new SidResolver(new string[] { node.ServerName, null });
                Version isilonVersion = IsilonEvent.DefaultVersion;
                try
                {
                    // If the version lookup throws, the default event version set above is kept
                    // and the failure is only traced.
                    isilonVersion = ServerInfoCollector.GetIsilonVersion(node.ServerName, nodeServerInfoProvider);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(Resources.FAIL_TO_GET_ISILON_VERSION, node.ServerName, ex);
                }

                logs = new IsilonLogProvider(new ServerSession[] { node.Session }, node.Node, node.SaveToDir, eventTimeFilter, isilonSidResolver, isilonVersion);
            }

            // Built from the current session's DFS effective share paths, and used by whichever
            // analysis branch runs.
            PathHelper eventPathHelper = new PathHelper(new PathConverter(ShareHelper.GetDfsEffectivePathList(session.SharePaths), new NodeVolumeAnalyzerProvider(nodeServerTypeProvider)));
            FileSystemSnapshotFile fsec = null;
            FileSystemSnapshotFile currentSnapshot = null;
            // The current snapshot is the session's last one. The baseline is the second-to-last,
            // or else the previous session's last. For example, snapshots [A,B,C] give current C
            // and baseline B; [C] with previous [X,Y] gives baseline Y.
            if (session != null)
            {
                if (session.FileSystemSnapshots.Count > 0)
                {
                    currentSnapshot = session.FileSystemSnapshots[session.FileSystemSnapshots.Count - 1];
                }

                if (session.FileSystemSnapshots.Count > 1)
                {
                    fsec = session.FileSystemSnapshots[session.FileSystemSnapshots.Count - 2];
                }
                else if (previousSession != null && previousSession.FileSystemSnapshots.Count > 0)
                {
                    fsec = previousSession.FileSystemSnapshots[previousSession.FileSystemSnapshots.Count - 1];
                }
            }

            // Snapshot comparison is possible only when a baseline was found.
            var snapshotAnalysisEnabled = fsec != null;

            bool eventBasedOnlyAnalysis = taskInfo.EventBasedOnly(session.LastProcMode);
            // The trace is written only when a snapshot comparison was expected but no baseline
            // exists.
            if (!snapshotAnalysisEnabled && !eventBasedOnlyAnalysis)
            {
                Tracer.TraceFormatInfo(Resources.PREV_SNAPSHOT_NOT_FOUND, node.SaveToDir);
            }

            // Windows 2016 doesn't return ACE in AH changed event.
            var acEventsByAhEnabled = false;
            if (nodeServerTypeProvider.GetServerType(node.Node.ServerData.ServerName) == ServerType.Windows)
            {
                int os, sp;
                ServerHelper.GetOs(node.ServerName, out os, out sp);
                // The OS number and service pack become the major and minor parts, and the result
                // must be strictly greater than the version read from resources.
                acEventsByAhEnabled = new Version(os, sp) > new Version(Resources.WIN2016Version);
            }

            // Event-log analysis runs when there is no baseline, or when the task requests
            // event-based-only analysis for the session's last processing mode.
            if (!snapshotAnalysisEnabled || eventBasedOnlyAnalysis)
            {
                // UNC paths of the current shares go to ErrorHandler3 together with the task's
                // access error limit.
                List<string> shareUncPaths = new List<SharePath>(session.SharePaths)
                    .ConvertAll(delegate(SharePath sp)
                    {
                        return sp.ConstructUncPath();
                    });

                var filterProvider = new FilterProvider(taskInfo, omitListProvider, translator, nameResolver, new ErrorHandler3(node.ServerName, shareUncPaths, errorListenerWrapper, taskInfo.AccessErrorLimit));
                if (nodeServerTypeProvider.GetServerType(node.Node.ServerData.ServerName) == ServerType.Isilon)
                {
                    // For this server type, the filtered access-control sections are narrowed to
                    // Audit alone.
                    filterProvider.FilteredAcSections = AccessControlSections.Audit;
                }

                filterProvider.ReportAuditAceChanges = taskInfo.ReportAuditAceChanges;

                SecurityLogAnalysis2 securityLogAnalysis = new SecurityLogAnalysis2(filterProvider);
                securityLogAnalysis.PathHelper = eventPathHelper;
                securityLogAnalysis.Output = output;
                uint threadNum = (uint)taskInfo.BatModeDataAnalysisThreadNum;
                securityLogAnalysis.PerformAnalysisMt(logs, threadNum, true);
            }
            else
            {
                var filterProvider = new FilterProvider2(taskInfo, omitListProvider, translator);
                filterProvider.ReportAuditAceChanges = taskInfo.ReportAuditAceChanges;
                SnapshotAnalysis3 snapshotAnalysis = new SnapshotAnalysis3(node.TempPath, filterProvider, errorListenerWrapper, new FsEventByTimeComparer(node.Session.StartTime), node.ServerName);
                var changeFilter = new ItemChangeFilter(previousSession.SharePaths, session.SharePaths);

                SnapshotObjectProvider2 snapshot1 = null;
                SnapshotObjectProvider2 snapshot2 = null;
                try
                {
                    // snapshot1 is the baseline and snapshot2 the current state. The finally block
                    // disposes whichever was created, so the baseline is still released if the
                    // second constructor throws.
                    snapshot1 = new SnapshotObjectProvider2(node.TempPath, fsec, node.SaveToDir);
                    snapshot2 = new SnapshotObjectProvider2(node.TempPath, currentSnapshot, node.SaveToDir);
                    snapshotAnalysis.PathHelper = eventPathHelper;
                    snapshotAnalysis.Output = output;
                    snapshotAnalysis.PerformAnalysis(logs, snapshot1, snapshot2, changeFilter, true);
                }
                finally
                {
                    if (snapshot1 != null)
                    {
                        snapshot1.Dispose();
                    }

                    if (snapshot2 != null)
                    {
                        snapshot2.Dispose();
                    }
                }
            }

            try
            {
                // When the Windows version check passed, share changes are matched against the
                // logs through FileShareAnalysis. Otherwise the detected changes are written
                // directly.
                if (acEventsByAhEnabled)
                {
                    this.AnalyzeShareChangeEvents(previousSession, session, logs, translator, nameResolver, node.Node, output);
                }
                else
                {
                    this.AnalyzeShareChangeEvents(previousSession, session, translator, output);
                }
            }
            catch (Exception ex)
            {
                var errMsg = Resources.DataAnalysisErrors;
                Tracer.TraceFormatInfo(Resources.DataAnalysisErrors, serverName, ex);
                // The error is added with the server name and the exception message; events
                // already written by the main analysis stay in the output.
                errorListenerWrapper.Add(new Error(SeverityLevel.Error, serverName, Funcs.CurrentCultureFormatter(errMsg, serverName, ex.Message)));
            }

            // This is reached after a caught share-change failure as well, so buffered events are
            // still pushed out.
            output.Flush();
        }

        /// <summary>
        /// Returns without writing anything when there is no earlier session. Otherwise the
        /// detected events go through ReportFilter.ConvertToNa with the current session's start
        /// time before each one is written.
        /// </summary>
        private void AnalyzeShareChangeEvents(ServerSession fsecSession, ServerSession currentSnapshot, IIdentityTranslator translator, IOutputConveyer<FsEvent> output)
        {
            if (fsecSession == null)
            {
                return;
            }

            ICollection<FsEvent> fsEvents = this.DetectShareChange(fsecSession, currentSnapshot, translator);
            ReportFilter.ConvertToNa(fsEvents, currentSnapshot.StartTime);
            foreach (FsEvent fsEvent in fsEvents)
            {
                output.Write(fsEvent);
            }
        }

        private void AnalyzeShareChangeEvents(ServerSession prev, ServerSession curr, ILogProvider logs, IIdentityTranslator translator, NameResolver nameResolver, BaseNode node, IOutputConveyer<FsEvent> output)
        {
            // This uses the same first-run guard. FileShareAnalysis writes its own results to
            // output, so nothing is returned here.
            if (prev != null)
            {
                ICollection<FsEvent> shareChangeEvents = this.DetectShareChange(prev, curr, translator);
                FileShareAnalysis fileShareAnalysis = new FileShareAnalysis(translator, nameResolver, node) { Output = output };
                fileShareAnalysis.PerformAnalysis(logs, shareChangeEvents);
            }
        }

        /// <summary>
        /// Takes the ShareInfo of every share path in each session. The all-shares flag is true
        /// only when both sessions collected all server shares; for example, previous true and
        /// current false gives false.
        /// </summary>
        private ICollection<FsEvent> DetectShareChange(ServerSession prev, ServerSession curr, IIdentityTranslator translator)
        {
            Collection<ShareInfo> shares1 = new Collection<ShareInfo>();
            foreach (SharePath sharePath in prev.SharePaths)
            {
                shares1.Add(sharePath.Share);
            }

            Collection<ShareInfo> shares2 = new Collection<ShareInfo>();
            foreach (SharePath sharePath in curr.SharePaths)
            {
                shares2.Add(sharePath.Share);
            }

            return ReportFilter.DetectShareChange(shares1, shares2, prev.CollectAllServerShares && curr.CollectAllServerShares, translator);
        }

        /// <summary>
        /// Maps each log to a node by matching its server name against the nodes from
        /// GetCurrentSecurityLogNodes. Logs without a matching node are dropped. For example, logs
        /// from S1, S1 and S2 with only an S1 node yield {S1: [first, second]}. An empty log
        /// collection yields an empty dictionary.
        /// </summary>
        private IDictionary<BaseNode, ICollection<EventLogFile>> PopulateDataForEventDataAnalysis(ICollection<SharePath> sharePaths, ICollection<EventLogFile> allLogs)
        {
            var result = new Dictionary<BaseNode, ICollection<EventLogFile>>();
            var nodes = ShareHelper.GetCurrentSecurityLogNodes(sharePaths).Keys;
            foreach (var log in allLogs)
            {
                var node = ServerHelper.GetNodeByServerName(nodes, log.ServerName);
                if (node != null)
                {
                    ICollection<EventLogFile> logs;
                    // The first log for a node creates its list; later logs for the same node are
                    // appended to it in input order.
                    if (!result.TryGetValue(node, out logs))
                    {
                        logs = new List<EventLogFile>();
                        result[node] = logs;
                    }

                    logs.Add(log);
                }
            }

            return result;
        }
    }
}
