/*
 * Runs agent-based monitoring for one server on a worker thread. ThreadImpl ties the outer
 * cancellation token to Stop, sets up temp path cleaners and calls DataGathering. DataGathering
 * discovers the server and saves the node into a DataSaver session in the working directory. When
 * agent actions are requested, it then deploys or contacts the agent, pushes plan and force
 * settings to it and tests its host endpoint, renewing the token once if the test is rejected.
 * Failures are reported to the supplied error listener instead of being thrown; AgentId and
 * ForceSent expose the outcome, and Status reads the supplied status provider.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Threading;
using SCMLib.ConfServer.DataCollection;
using SCMLib.Impl;
using SCMLib.Agent.NamedPipe;
using SCMLib.Omits;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.Streams.Util;
using SCMLib.ThreadManagement;
using Ellavan.WSA;
using SCMLib.ServerSessions.Listeners;
using SCMLib.Agent.Http.Impl;
using CancellationTokenSource = SCMLib.ThreadManagement.CancellationTokenSource;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.HostImpl
{
    /// Processor of agent-based monitoring for a particular server
    public class ServerAgentProcessor : ThreadWrapper
    {
        private readonly string serverName;
        private string agentId;
        private readonly AgentModeActions actions;
        /// <summary>
        /// Becomes true only when the host endpoint test in ForceAgent returns code 0.
        /// </summary>
        private bool forceSent = false;

        /// <summary>
        /// Only stores its arguments; no work starts until the thread runs ThreadImpl.
        /// </summary>
        internal ServerAgentProcessor(
            string serverName,
            IEnumerable<SCMLib.Agent.PlanConfig.Version3.AgentPlanConfig> agentConfig,
            ICollection<PlanForceInfo> forceConfig,
            ServerProcessorOptions options,
            IOmitListProvider provider,
            IGlobalOmitListProvider globalProvider,
            NetworkCredential cred,
            Ellavan.WSA.Common.ICancellationToken ct,
            AgentModeActions t,
            IAgentIdSubmitter submitter,
            IErrorListener errorList,
            IStatusProvider st,
            IAgentTokenMap agentTokenMap)
        {
            this.serverName = serverName;
            this.options = options;
            this.provider = provider;
            this.globalProvider = globalProvider;
            this.mainCancellationToken = ct;
            this.cred = cred;
            this.errorList = errorList;
            this.statusProvider = st;
            this.agentTokenMap = agentTokenMap;
            this.actions = t;
            this.agentConfig = agentConfig;
            // The force list is copied, so later changes to the caller's collection do not reach
            // this processor; agentConfig is kept as given and copied per item in ForceAgent.
            this.forceInfoEnum = new List<PlanForceInfo>(forceConfig);
            this.submitter = submitter;
        }

        /// Returns server name managed by this instance of processor
        public string ServerName { get { return serverName; } }

        public string MonitoringPlanId { get { return options.MonitoringPlanId; } }

        /// Returns agent identified used to fetch task data
        public string AgentId
        {
            get { return agentId; }
            // Set first from BuildAgent, then overwritten in ForceAgent with the id read over a
            // new session; null when the agent could not be built.
            private set { agentId = value; }
        }

        public bool ForceSent { get { return forceSent; } private set { forceSent = value; } }

        public DataCollectionStatus Status { get { return statusProvider.Status; } }

        public AgentModeActions Actions { get { return actions; } }

        /// Stops task processing
        /// This method signals session to stop and then blocks until
        /// task has stopped operations
        public override void Stop()
        {
            // The internal token source exists only once ThreadImpl has started, so an earlier
            // Stop only stops the base thread. Cancelling it reaches DataGathering through the
            // token it was given.
            base.Stop();

            if (basicCancellationTokenSource != null)
                basicCancellationTokenSource.Cancel();
        }

        /// This method performs discovery and adds result to node list if all goes well
        /// The method throws an exceptions on failure
        /// serverName is required to handle LocalSystem account properly
        protected static BaseNode PerformDiscovery(string serverName, HashSet20<BaseNode> nodeList, ServerDiscoveryOptions opt, IErrorListener errorList)
        {
            // Errors met by CollectNodeInfo are gathered into accErrors so the catch below can
            // pick, through MatchErrors, the one to report. Only the set operations are inside the
            // try; an exception thrown by CollectNodeInfo itself reaches the caller, where
            // DataGathering reports it.
            var accErrors = new List<Exception>();
            var d = ServerHelper.CollectNodeInfo(serverName, opt, new ErrorsToList2(accErrors));

            BaseNode node = null;
            try
            {
                lock (nodeList)
                {
                    // A node the set's comparer already holds is traced and skipped, leaving node
                    // null; DataGathering passes a newly built set on each call.
                    if (!nodeList.Contains(d))
                    {
                        nodeList.Put(d);
                        node = d;
                    }
                    else
                    {
                        var existing = nodeList.Get(d);
                        Tracer.TraceFormatInfo("Skipping '{0}' as it is already represented by '{1}'.", d.ServerData.ServerName, existing.ServerData.ServerName);
                    }
                }
            }
            catch (Exception e)
            {
                var toThrow = ServerHelper.MatchErrors(accErrors, e);
                var format = Properties.Resources.STR_ERR_UNABLE_CONN_SERVER;
                var message = string.Format(format, d.ServerData.ServerName, toThrow.Message);
                var sessionError = new Error(SeverityLevel.Error, d.ServerData.ServerName, message);
                errorList.Add(sessionError);
                Tracer.TraceFormatInfo(format, d.ServerData.ServerName, toThrow.Message);
            }
            // Null means the node was a duplicate or the failure was already added to errorList.
            return node;
        }

        protected override void ThreadImpl()
        {
            TempPathCleaner tempcleaner = null;
            TempPathCleaner localcleaner = null;
            RegisteredWaitHandle cancellation = null;
            try
            {
                // Tags trace output from this thread with the monitoring plan id.
                Tracer.ThreadLocalSourceId = Funcs.Formatter("{0}", options.MonitoringPlanId);
                ///if temp hives remain after crash we need to delete them
                ///when we load computer settings
                ///since we need computer settings
                ///to delete hive we register this cleanup
                ///as soon s fetcher thread starts
                ///this has to be done only once
                basicCancellationTokenSource = new CancellationTokenSource();
                // Waits once, with no timeout, on the outer token's handle; when it is signalled,
                // CancelProcessing calls Stop, which cancels the internal token created just
                // above.
                cancellation = ThreadPool.RegisterWaitForSingleObject(
                    mainCancellationToken.WaitHandle,
                    CancelProcessing, null, Timeout.Infinite, true);
                tempcleaner = new TempPathCleaner(options.WorkingDir);
                localcleaner = new TempPathCleaner(options.TempDir);
                DataGathering(basicCancellationTokenSource.Token);
            }
            finally
            {
                if (tempcleaner != null)
                    tempcleaner.Dispose();
                if (localcleaner != null)
                    localcleaner.Dispose();
                // Cleanup runs in reverse of the setup order and checks each item for null, since
                // an exception can leave later ones unassigned.
                if (cancellation != null && mainCancellationToken != null)
                    cancellation.Unregister(null);
                if (basicCancellationTokenSource != null)
                    basicCancellationTokenSource.Dispose();
            }
        }

        #region Fields

        private ServerProcessorOptions options;
        private IErrorListener errorList;
        private IStatusProvider statusProvider;
        private NetworkCredential cred;
        private IEnumerable<SCMLib.Agent.PlanConfig.Version3.AgentPlanConfig> agentConfig;
        private List<PlanForceInfo> forceInfoEnum;
        private IAgentIdSubmitter submitter;
        private Ellavan.WSA.Common.ICancellationToken mainCancellationToken;
        private readonly IOmitListProvider provider;
        private readonly IGlobalOmitListProvider globalProvider;
        private readonly BlokingSectionTracker statusTracker = new BlokingSectionTracker();

        private CancellationTokenSource basicCancellationTokenSource;
        private readonly IAgentTokenMap agentTokenMap;

        #endregion Fields

        /// This is main data gathering method.
        /// All errors and warnings are added collection provided as a parameter.
        /// Before we call this task has to perform all validation steps to ensure
        /// that all preliminary checks passed.
        private void DataGathering(Ellavan.WSA.Common.ICancellationToken ct)
        {
            // Falls back to default discovery options when none are configured.
            var opt = options.DiscoveryOptions ?? ServerDiscoveryOptions.Default;
            BaseNode node;
            try
            {

                // The validation section is left in the finally block, so it is exited on success,
                // on failure and on the early return alike.
                statusTracker.EnterSection(Section.Validation);

                var n = PerformDiscovery(ServerName, new HashSet20<BaseNode>(new NodeComparerByAccountDomainSidAndServerSid<BaseNode>()), opt, errorList);
                node = n;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Server '{0}' discovery failed: {1}", ServerName, e);
                // A discovery failure is reported as a health log error carrying the item id and
                // display name, and gathering stops.
                var error = new HealthLogError(2015, SeverityLevel.Error, ServerName, e.Message);
                error.ItemId = options.ItemId;
                error.ItemName = options.ItemDisplayName;
                errorList.Add(error);
                return;
            }
            finally
            {
                statusTracker.ExitSection(Section.Validation);
            }

            // No node means a duplicate or an error already reported, so there is nothing to save.
            if (node == null)
            {
                return;
            }
            DataSaver ds = null;
            try
            {
                try
                {
                    // Save gets no previous session, so it neither copies last positions nor loads
                    // an open session; the saver starts from the node alone.
                    ds = Save(null, node);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Server '{0}' saving node info failed: {1}", ServerName, e);
                    errorList.Add(new Error(SeverityLevel.Error, ServerName, e.Message));
                    return;
                }

                // Agent work happens only when some action flag is set. A failure there is
                // reported but does not skip the second SaveSession, and the saver is disposed in
                // the finally whatever happens after it is created.
                if (Actions != AgentModeActions.None)
                {
                    try
                    {
                        PerformAgentActions(ds.Node, Actions, ct);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("Server '{0}' agent actions failed: {1}", ServerName, e);
                        errorList.Add(new Error(SeverityLevel.Error, ServerName, e.Message));
                    }
                    ds.SaveSession(true);
                }
            }
            finally
            {
                if (ds != null)
                    ds.Dispose();
            }
        }


        /// Saves server nodes into DataSession file
        private DataSaver Save(ServerSessions.Version4.ServerSession session, BaseNode node)
        {
            Tracer.TraceFormatInfo("Starting data saver for server '{0}' at {1}", node.ServerData.ServerName, DateTime.Now.ToLongTimeString());
            Tracer.TraceFormatInfo("Server '{0}' saving node info", node.ServerData.ServerName);

            // Creates the working directory if it is missing; an existing one is left as is.
            Directory.CreateDirectory(options.WorkingDir);

            var ds = new DataSaver(options.WorkingDir, node, options.ItemDisplayName, options.ItemType);

            // With a closed session, only the last-known configuration, custom registry keys and
            // event log positions carry over, plus the event offset when .NET is not used for
            // event logs; an open session is loaded whole.
            if (session != null && session.IsClosed)
            {
                ds.LastConfiguration = session.LastConfiguration;
                ds.LastCustomRegistryKeys = session.LastCustomRegistryKeys;
                ds.LastEventLogPositions = session.LastEventLogPositions;
                if (!options.UseDotNetToCollectEventLogs)
                    ds.AnalizedEventbasedOffset = session.AnalizedEventbasedOffset;
            }
            else if (session != null && !session.IsClosed)
            {
                ds.LoadSession(session, true);
            }

            // The saver gets its own deep copy of the node.
            ds.Node = Funcs.DeepCopy(node);

            // The session is written once here; DataGathering writes it again after agent actions.
            ds.SaveSession(false);

            return ds;
        }

        private void PerformAgentActions(BaseNode node, AgentModeActions actions, Ellavan.WSA.Common.ICancellationToken ct)
        {
            // Runs for either Deploy or Signal; if the agent id cannot be obtained, errors are
            // already reported and no settings are sent.
            if ((actions & (AgentModeActions.Deploy | AgentModeActions.Signal)) > 0)
            {
                // BuildAgent reports its own errors and returns null on failure, in which case no
                // settings are pushed.
                AgentId = BuildAgent(errorList);
                if (AgentId == null)
                    return;
                ForceAgent(ct, errorList);
            }
        }

        /// This method executes force and returns true on success
        /// Errors are presented in resulting session
        private bool ForceAgent(Ellavan.WSA.Common.ICancellationToken ct, IErrorListener errorMessages)
        {

            // Each plan config is deep-copied and gets ServerName added to its aliases if absent,
            // so the shared agentConfig list is never altered across calls.
            var newcosistored = new List<SCMLib.Agent.PlanConfig.Version3.AgentPlanConfig>();
            foreach (var acf in agentConfig)
            {
                var acc = Funcs.DeepCopy(acf);
                if (!acc.AgentAliases.Contains(ServerName))
                    acc.AgentAliases.Add(ServerName);
                newcosistored.Add(acc); // to be sure we do not change real reference
            }

            ClientSession session = null;
            try
            {
                session = new ClientSession(ServerName, "127.0.0.1");

                var ca = new AgentHelper(session);
                // The agent id is read again through this session and submitted before any token
                // or plan is sent.
                AgentId = ca.GetAgentId();
                this.submitter.Submit(AgentId);
                // A token is set only when the map holds no valid one. It uses the first plan
                // config's host address and port, so an empty agentConfig makes the indexer throw,
                // which the catch below reports as an agent operation error.
                if (!agentTokenMap.AgentHasValidToken(AgentId))
                {
                    var token = agentTokenMap.GenerateShortTermToken(AgentId, ServerName);
                    // We need host address and port to set agent token.
                    ca.ResetAgentToken(newcosistored[0].HostAddress, newcosistored[0].HostPort, token);
                }
                ca.PushPlans(newcosistored, forceInfoEnum);

                // The test result pairs a code with a message; code 0 means success.
                var res = ca.TestHostEndpoint(MonitoringPlanId);

                // Codes 401, 404 and 495 trigger one token renewal and a second test, with no
                // further retry. Example: the first test returns 401, a new short-term token is
                // set, the retest returns 0 and ForceSent becomes true.
                if (res.Item1 == 401 || res.Item1 == 404 || res.Item1 == 495)
                {
                    Tracer.TraceInfo($"Generating new token for {AgentId} due to Test EndPoint error ({res.Item1}, '{res.Item2}')...");
                    Tracer.TraceInfo($"New token generated.");
                    var token = agentTokenMap.GenerateShortTermToken(AgentId, ServerName);

                    // We need host address to set agent token.
                    ca.ResetAgentToken(newcosistored[0].HostAddress, newcosistored[0].HostPort, token);
                    res = ca.TestHostEndpoint(MonitoringPlanId);
                }

                // A nonzero code is added as an error but the method still returns true; only an
                // exception yields false, and PerformAgentActions ignores the result.
                if (res.Item1 != 0)
                {
                    var error = new Error(SeverityLevel.Error, ServerName, res.Item2);
                    errorMessages.Add(error);
                }
                else
                {
                    ForceSent = true;
                }
            }
            catch (Exception e)
            {
                // Any exception from the session, token, push or test steps is reported with the
                // agent operation message and yields false.
                var msg = Funcs.CurrentCultureFormatter(Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message);
                Tracer.TraceFormatInfo("Server '{0}' pushing config failed:{1}", ServerName, e);
                errorMessages.Add(new Error(SeverityLevel.Error, ServerName, msg));
                return false;
            }
            finally
            {
                if (session != null)
                    session.Dispose();
            }

            return true;
        }

        private string BuildAgent(IErrorListener errorMessages)
        {
            // When the WMI check says the server is the local host, no credentials are passed to
            // the deployment.
            var local = ServerHelper.CheckWmiLocalHost(ServerName, cred);
            var adp = new AgentDeploy(ServerName, local ? null : cred, options, globalProvider.GetSupportedAgentVersions(), errorMessages);
            ClientSession session = null;
            try
            {
                // PrepareAgent yields the session used only to read the agent id; it is disposed
                // right after. Any exception from deployment or from reading the id is reported
                // here and leads to a null return.
                session = adp.PrepareAgent();
                try
                {
                    var ca = new AgentHelper(session);
                    return ca.GetAgentId();
                }
                finally
                {
                    if (session != null)
                        session.Dispose();
                }
            }
            catch (Exception e)
            {
                var msg = Funcs.CurrentCultureFormatter(Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message);
                errorMessages.Add(new Error(SeverityLevel.Error, ServerName, msg));
            }
            return null;
        }

        private void CancelProcessing(object context, bool signalled)
        {
            // Thread pool callback for the outer token; the arguments are ignored and it simply
            // stops the processor.
            Stop();
        }
    }
}
