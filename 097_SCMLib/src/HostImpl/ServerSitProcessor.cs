/*
 * Collects a one-off snapshot of a single server on a worker thread and hands the result to a
 * session consumer. ThreadImpl sets up cancellation and temp-folder cleanup, then runs
 * ProcessServerSIT. ProcessServerSIT discovers the server node, creates a DataSaver in the working
 * directory, builds the name-resolution server list, and collects the snapshot through
 * ServerInfoCollector. Failures at each stage are traced and, except for cancellation and thread
 * abort, reported to the error listener. The internal section tracker marks the discovery stage
 * and is also passed to the collector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Ellavan.WSA.Common;
using SCMLib.ConfServer.DataCollection;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Rules;
using SCMLib.Impl;
using SCMLib.Omits;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using SCMLib.Streams.Util;
using SCMLib.ThreadManagement;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.HostImpl
{
    public class ServerSitProcessor : ThreadWrapper
    {
        /// <summary>
        /// Optional outside tracker from the constructor is chained into this one, so it also sees
        /// the sections entered here and in ServerInfoCollector.
        /// </summary>
        private readonly BlokingSectionTracker sectionTracker = new BlokingSectionTracker();
        private ServerProcessorOptions processorOptions;
        private IErrorListener errorListener;
        private string targetServerName;
        private IOmitListProvider omitListProvider;
        private NetworkCredential credentials;
        private ICancellationToken cancelToken;
        private CancellationTokenSource cancellationSource;
        private IServerSessionConsumer sessionConsumer;
        private IStatusProvider statusProvider;

        /// <summary>
        /// Only stores its arguments; no work starts until the thread runs ThreadImpl. A null
        /// tracker is allowed and skipped.
        /// </summary>
        internal ServerSitProcessor(string serverName, ServerProcessorOptions genOpt,
            IOmitListProvider omitProvider,
            NetworkCredential creds, ICancellationToken canceller, IServerSessionConsumer consumer,
            IErrorListener errorList, IStatusProvider statProvider, ISectionTracker tracker)
        {
            targetServerName = serverName;
            processorOptions = genOpt;
            omitListProvider = omitProvider;
            cancelToken = canceller;
            credentials = creds;
            errorListener = errorList;
            statusProvider = statProvider;
            sessionConsumer = consumer;
            if (tracker != null)
            {
                sectionTracker.AddTracker(tracker, false);
            }
        }

        public DataCollectionStatus Status => statusProvider.Status;

        public static bool IsAgent { get; set; }

        /// <summary>
        /// Returns the discovered node only if the comparer finds no equal node already in
        /// nodeList, and null otherwise. ProcessServerSIT passes a new empty set, so with that
        /// caller a node comes back unless the catch runs.
        /// </summary>
        protected static BaseNode PerformDiscovery(string serverName, HashSet20<BaseNode> nodeList,
            ServerDiscoveryOptions opt, IErrorListener errorList)
        {
            var list = new List<Exception>();
            // Errors hit during collection go into list rather than being thrown. This call sits
            // outside the try, so an exception it throws goes up to the caller.
            var baseNode = ServerHelper.CollectNodeInfo(serverName, opt, new ErrorsToList2(list));
            BaseNode result = null;
            try
            {
                // The lock lets callers share one set across threads, making the check-then-put
                // step atomic.
                lock (nodeList)
                {
                    if (!nodeList.Contains(baseNode))
                    {
                        nodeList.Put(baseNode);
                        result = baseNode;
                    }
                    else
                    {
                        var baseNode2 = nodeList.Get(baseNode);
                        Tracer.TraceFormatInfo("Node {0} already in list, skipping (found {1})",
                            new object[] {baseNode.ServerData.ServerName, baseNode2.ServerData.ServerName});
                    }
                }
            }
            catch (Exception ex)
            {
                // ServerHelper.MatchErrors is given both the errors gathered during collection and
                // the caught exception, and the exception it returns supplies the reported
                // message.
                var ex2 = ServerHelper.MatchErrors(list, ex);
                var resource = Properties.Resources.STR_ERR_UNABLE_CONN_SERVER_SIT;
                errorList.Add(new Error(SeverityLevel.Error, baseNode.ServerData.ServerName,
                    string.Format(resource, baseNode.ServerData.ServerName, ex2.Message)));
                Tracer.TraceFormatInfo(resource, new object[] {baseNode.ServerData.ServerName, ex2});
            }

            return result;
        }

        /// <summary>
        /// Creates the working directory, builds the DataSaver for the node and writes its session
        /// once before any collection. Exceptions are caught by ProcessServerSIT.
        /// </summary>
        private DataSaver CreateDataSaver(BaseNode node)
        {
            Tracer.TraceFormatInfo("Server {0}: SIT data collection starts at {1}...", new object[]
            {
                node.ServerData.ServerName,
                DateTime.Now.ToLongTimeString()
            });
            Tracer.TraceFormatInfo("Creating directory in server {0}...", new object[] {node.ServerData.ServerName});
            Directory.CreateDirectory(processorOptions.WorkingDir);
            var dataSaver = new DataSaver(processorOptions.WorkingDir, node, processorOptions.ItemDisplayName,
                processorOptions.ItemType);
            // The saver keeps a copy made by Funcs.DeepCopy instead of the node instance returned
            // by discovery.
            dataSaver.Node = SCMLib.Funcs.DeepCopy(node);
            dataSaver.SaveSession(false);
            return dataSaver;
        }

        /// <summary>
        /// Besides the base stop, cancels the token that was handed to ProcessServerSIT, so a
        /// running collection can observe it. It is also called from the wait registered in
        /// ThreadImpl.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            if (cancellationSource != null)
            {
                cancellationSource.Cancel();
            }
        }

        protected override void ThreadImpl()
        {
            TempPathCleaner tempPathCleaner = null;
            TempPathCleaner tempPathCleaner2 = null;
            System.Threading.RegisteredWaitHandle registeredWaitHandle = null;
            try
            {
                // Tags this thread's trace output with the monitoring plan id.
                Tracer.ThreadLocalSourceId = Funcs.Formatter("AccountPlan{0}",
                    new object[] {processorOptions.MonitoringPlanId});
                cancellationSource = new CancellationTokenSource();
                // Timeout -1 waits with no time limit, and executeOnlyOnce true fires the callback
                // at most once. Signalling the outside token therefore calls Stop, which cancels
                // the local source.
                registeredWaitHandle = System.Threading.ThreadPool.RegisterWaitForSingleObject(cancelToken.WaitHandle,
                    delegate { Stop(); }, null, -1, true);
                tempPathCleaner = new TempPathCleaner(processorOptions.WorkingDir);
                tempPathCleaner2 = new TempPathCleaner(processorOptions.TempDir);
                ProcessServerSIT(cancellationSource.Token);
            }
            finally
            {
                if (tempPathCleaner != null)
                {
                    tempPathCleaner.Dispose();
                }

                if (tempPathCleaner2 != null)
                {
                    tempPathCleaner2.Dispose();
                }

                if (registeredWaitHandle != null && cancelToken != null)
                {
                    registeredWaitHandle.Unregister(null);
                }

                if (cancellationSource != null)
                {
                    cancellationSource.Dispose();
                }
            }
        }

        /// <summary>
        /// Stages run in order: discovery, saver creation, resolver setup, collection, then
        /// hand-off. An early failure returns before the later stages run. The saver is disposed in
        /// every case once it exists.
        /// </summary>
        private void ProcessServerSIT(ICancellationToken token)
        {
            // Falls back to the default discovery options when the plan gives none.
            var options = processorOptions.DiscoveryOptions ?? ServerDiscoveryOptions.Default;
            BaseNode baseNode;
            try
            {
                sectionTracker.EnterSection(Section.Validation);
                baseNode = PerformDiscovery(targetServerName,
                    new HashSet20<BaseNode>(new NodeComparerByAccountDomainSidAndServerSid<BaseNode>()), options, errorListener);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Failed at discovering from {0}: {1}...", new object[] {targetServerName, ex});
                var errorsWoTargetListener = new ErrorsWoTargetListener(errorListener);
                // Reported through ErrorsWoTargetListener with an empty target name, unlike the
                // later errors, which carry the server name.
                var error = new Error(SeverityLevel.Error, string.Empty, ex.Message);
                errorsWoTargetListener.Add(error);
                return;
            }
            finally
            {
                sectionTracker.ExitSection(Section.Validation);
            }

            // A null node means discovery added nothing, and any error was already reported inside
            // PerformDiscovery.
            if (baseNode == null)
            {
                return;
            }

            DataSaver dataSaver = null;
            try
            {
                try
                {
                    var dataSaver2 = CreateDataSaver(baseNode);
                    dataSaver = dataSaver2;
                }
                catch (Exception ex2)
                {
                    Tracer.TraceFormatInfo("Failed to create data storage for {0}: {1}...",
                        new object[] {targetServerName, ex2});
                    errorListener.Add(new Error(SeverityLevel.Error, targetServerName, ex2.Message));
                    return;
                }

                // The server itself is always the first resolution source. The domain's global
                // catalog is added only when a domain DNS name is known.
                var list = new List<string> {dataSaver.ServerName};
                if (dataSaver.Node.ServerData.DomainDnsName != null)
                {
                    try
                    {
                        list.Add(SCMLib.Agent.SidTranslator.GetGlobalCatalogNameByDomain(dataSaver.Node.ServerData.DomainDnsName));
                    }
                    catch (Exception ex3)
                    {
                        // Failing to find the global catalog is only traced, and resolution
                        // continues with the server name alone.
                        Tracer.TraceFormatInfo("Failed to get resolution info for {0}, {1}...",
                            new object[] {dataSaver.ServerName, ex3});
                    }
                }

                var sidTranslator = new SCMLib.Agent.SidTranslator(new SidResolver(list));
                var nameResolver = new NameResolver(list);
                try
                {
                    var serverInfoCollector = new ServerInfoCollector(dataSaver, processorOptions, credentials, null,
                        sectionTracker, omitListProvider, errorListener, null);
                    // Uses an empty custom registry key list named after the monitoring plan.
                    var list2 = new CustomRegistryKeyList(processorOptions.MonitoringPlanName,
                        new List<CustomRegistryKeyEntry>());
                    serverInfoCollector.CollectSnapshot(processorOptions.Config.SitAudit, AuditSet.GetSitAuditSet(),
                        omitListProvider.GetOmitSitCollectList(), list2, sidTranslator, token);
                    // Runs only when CollectSnapshot returns normally. The consumer receives the
                    // saver's session copy and its save directory.
                    sessionConsumer.AddServerSnapshot(dataSaver.SessionCopy, dataSaver.SaveToDir,
                        processorOptions.MonitoringPlanId);
                }
                catch (System.Threading.ThreadAbortException ex4)
                {
                    Tracer.TraceFormatInfo("Server SIT of {0} aborted: {1}...", new object[] {dataSaver.ServerName, ex4});
                }
                catch (OperationCanceledException ex5)
                {
                    Tracer.TraceFormatInfo("Server SIT of {0} cancelled: {1}...",
                        new object[] {dataSaver.ServerName, ex5});
                }
                catch (Exception ex6)
                {
                    var message = string.Format(Properties.Resources.DataAnalysisErrors, dataSaver.ServerName,
                        ex6.Message);
                    errorListener.Add(new Error(SeverityLevel.Error, dataSaver.ServerName, message));
                    Tracer.TraceFormatInfo("Server SIT of {0} aborted: {1}...",
                        new object[] {dataSaver.ServerName, ex6});
                }
            }
            finally
            {
                // Null when CreateDataSaver failed.
                dataSaver?.Dispose();
            }
        }
    }
}
