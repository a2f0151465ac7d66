/*
 * Keeps the runtime state of one monitoring plan on the host: a cache of logon tokens keyed by
 * credential, maps from servers to monitored items, and listeners that receive health errors.
 * InitServersFromItems fills this state. For each item it logs on with the item's credential and
 * expands the item into servers under impersonation. It replaces the previous maps only when the
 * scan is free of discovery errors or some item has failed repeatedly. CreateAgentPlanConfig and
 * HasServersServingByThatAgent read serverToItemsForAgent, so they reflect the last committed
 * scan. RefreshToken and TryCopyImpersonationTokenByServer share credsToTokens, and Dispose
 * releases the cached tokens through ClearCredentials.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ellavan.WSA.Common;
using SCMLib.Agent;
using SCMLib.Agent.PlanConfig.Version3;
using SCMLib.ConfServer.DataCollection;
using SCMLib.Impersonation;
using SCMLib.NMC.PlanState.Version0;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version3;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;
using System.Net;
using SCMLib.Properties;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions.Listeners;


namespace SCMLib.HostImpl {
    internal class PlanInfo : BasePlanInfo, IPlanInfo, IDisposable
    {
        /// <summary>
        /// Consecutive failing scans an item may have before its discovery error is reported to the
        /// summary listener and the partial server maps are committed anyway; until then failures
        /// only go to the trace log.
        /// </summary>
        const int REGULAR_ERRORS_INLOG_ONLY_BAR = 5;

        public PlanInfo(string planId, SCMLib.NMC.PlanState.Version0.HostPlanState planState)
        {
            PlanId = planId;
            PlanState = planState;
        }

        public bool ValidLicense
        {
            get { return validLicense; }
            set { validLicense = value; }
        }
        /// <summary>
        /// Plan settings that drive token lifetime, agent mode and every value copied into the
        /// agent config; InitServersFromItems and CreateAgentPlanConfig expect this to be set
        /// before they are called.
        /// </summary>
        SCMLib.TaskInfo.Version3.CTaskInfo taskInfo;

        public SCMLib.TaskInfo.Version3.CTaskInfo TaskInfo
        {
            get { return taskInfo; }
            set { taskInfo = value; }
        }

        SCMLib.NMC.PlanState.Version0.IHostPlanState planState;

        public SCMLib.NMC.PlanState.Version0.IHostPlanState PlanState
        {
            get { return planState; }
            protected set { planState = value; }
        }

        AcruxDataMoveThread dataUploader;

        public SCMLib.ServerSessions.Listeners.IErrorListener SummaryErrorListener
        {
            get { return errorListener; }
            set { errorListener = value; }
        }

        public SCMLib.ServerSessions.Listeners.IErrorListener FilteredSummaryErrorListener
        {
            get { return filteredSummaryErrorListener; }
            set { filteredSummaryErrorListener = value; }
        }

        public SCMLib.ServerSessions.Listeners.IErrorListener FilteredErrorListener
        {
            get { return filteredErrorListener; }
            set { filteredErrorListener = value; }
        }

        public ItemDiscoveryErrorListener DiscoveryErrorListener
        {
            get { return discoveryErrorListener; }
            set { discoveryErrorListener = value; }
        }
        ItemDiscoveryErrorListener discoveryErrorListener;

        SCMLib.ServerSessions.Listeners.IErrorListener errorListener;
        SCMLib.ServerSessions.Listeners.IErrorListener filteredSummaryErrorListener;
        SCMLib.ServerSessions.Listeners.IErrorListener filteredErrorListener;

        /// <summary>
        /// Null when no uploader is running, because the null-conditional yields null rather than
        /// throwing.
        /// </summary>
        public System.Threading.WaitHandle AcruxDataUploaded => dataUploader?.WaitHandle;

        public EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State SummaryStatus
        {
            get { return PlanState.SummaryStatus; }
            set {
                PlanState.SummaryStatus = value;
            }
        }

        public EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State UiSummaryStatus
        {
            get { return PlanState.UiSummaryStatus; }
            set {
                PlanState.UiSummaryStatus = value;
            }
        }

        /// <summary>
        /// Items grouped by target server name, compared case-insensitively, in the shape sent to
        /// agents; replaced wholesale at the end of a committed InitServersFromItems run.
        /// </summary>
        ConcurrentDictionary<string, List<SCMLib.Agent.PlanConfig.Version2.MonitoringPlanItem>> serverToItemsForAgent = new ConcurrentDictionary<string, List<SCMLib.Agent.PlanConfig.Version2.MonitoringPlanItem>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Logon token cache keyed by credential through CredComparer, so equal credentials held in
        /// different objects share one cached logon.
        /// </summary>
        protected ConcurrentDictionary<System.Net.NetworkCredential, CredentialInfo> credsToTokens = new ConcurrentDictionary<System.Net.NetworkCredential, CredentialInfo>(new CredComparer());
        /// <summary>
        /// Per item Id count of consecutive scans whose discovery threw; reset only when a whole
        /// scan has no counted errors.
        /// </summary>
        Dictionary<string, int> discoveryErrors = new Dictionary<string, int>();
        /// <summary>
        /// Throttle window for the not-in-local-admins notice: within 10 minutes of the last one it
        /// goes to the every-scan listener instead of the summary listener.
        /// </summary>
        readonly TimeSpan _minDuration = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Timestamps older than 15 minutes are pruned from instanceName2NotificationTimestamp when
        /// a scan commits.
        /// </summary>
        readonly TimeSpan _maxDuration = TimeSpan.FromMinutes(15);
        Dictionary<System.Net.NetworkCredential, DateTime> instanceName2NotificationTimestamp = new Dictionary<System.Net.NetworkCredential, DateTime>(new CredComparer());

        /// <summary>
        /// Returns a duplicate made by ImpersonateHelper.DuplicateHandle, not the cached token, so
        /// the cache entry stays in place when the caller disposes its copy. It fails when the
        /// server has no items, or when that item's credential has no cached token.
        /// </summary>
        public bool TryCopyImpersonationTokenByServer(string serverName, out ImpersonationToken token)
        {
            token = null;
            System.Net.NetworkCredential credential;
            if (!TryFindCredentiaByServer(serverName, out credential))
                return false;
            CredentialInfo info;
            if (credsToTokens.TryGetValue(credential, out info))
            {
                token = SCMLib.Impersonation.ImpersonateHelper.DuplicateHandle(info.Token);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the credential of the first item recorded for the server; other items on the same
        /// server may carry different credentials, and those are ignored here.
        /// </summary>
        public bool TryFindCredentiaByServer(string serverName, out System.Net.NetworkCredential credential)
        {
            credential = null;
            List<ItemInfo> infos;
            if (serverToItems.TryGetValue(serverName, out infos))
            {
                if (infos.Count > 0)
                {
                    credential = infos.First().Credential;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Disposes each cached token before clearing, so no logon handle is left behind when the
        /// map empties.
        /// </summary>
        public void ClearCredentials()
        {
            foreach (CredentialInfo info in credsToTokens.Values)
                info.Dispose();
            credsToTokens.Clear();
        }

        /// <summary>
        /// The maps are built in locals first, so a scan that is not committed leaves the
        /// previously published maps untouched.
        /// </summary>
        internal void InitServersFromItems(IDictionary<SCMLib.TaskInfo.Version3.BaseEntry, System.Net.NetworkCredential> itemCreds,
            IDictionary<SCMLib.TaskInfo.Version3.BaseEntry, Ellavan.WSA.Common.ItemDisplayInfo> itemDisplayNames,
            SCMLib.ServerSessions.Listeners.IErrorListener errorListener, SCMLib.ServerSessions.Listeners.IErrorListener errorListenerEveryScan)
        {
            var serverToItems = new Dictionary<string, List<ItemInfo>>(StringComparer.OrdinalIgnoreCase);
            var serverToItemsForAgent = new Dictionary<string, List<SCMLib.Agent.PlanConfig.Version2.MonitoringPlanItem>>(StringComparer.OrdinalIgnoreCase);
            var itemIdToServers = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            var usedCreds = new HashSet<System.Net.NetworkCredential>(new CredComparer());
            bool hasDiscoveryErrors = false;
            foreach (var pair in itemCreds)
            {
                var itemIdentity = pair.Key;
                var cred = pair.Value;

                // Containers are traced with the account used, which helps when an AD container
                // expands to an unexpected server set.
                if (itemIdentity.ObjectSource is ADContainerSource)
                {
                    Tracer.TraceFormatInfo(Resources.ProcessingContainer, itemIdentity.ObjectSource.ToStringEx(), cred.UserName);
                }

                ItemDisplayInfo itemDisplayName;
                // Items without display info get an empty one; with a null Id their failures are
                // traced but never counted in discoveryErrors.
                if (!itemDisplayNames.TryGetValue(itemIdentity, out itemDisplayName))
                    itemDisplayName = new ItemDisplayInfo(null, null, null);

                try
                {
                    // Reuses a cached logon younger than MaxLogonTokenLifeTimeSeconds, otherwise
                    // logs on again; a failed logon throws into the catch below.
                    var credInfo = RefreshToken(cred, TimeSpan.FromSeconds(this.TaskInfo.MaxLogonTokenLifeTimeSeconds));
                    using (var context = new ImpersonationContext(credInfo.Token))
                    {
                        // The admin role check runs while impersonating, so it tests the service
                        // account rather than the host process. Items failing it are skipped, and
                        // their credential never reaches usedCreds, so its token is dropped from
                        // the cache on commit.
                        if (ImpersonateHelper.IsServiceAccount(cred) && !ImpersonateHelper.IsInLocalAdminRole())
                        {
                            var msg = String.Format(Resources.NotLocalAdminsGroupMember, cred.UserName);
                            var healthEvent = new HealthLogError(2015, SeverityLevel.Error, String.Empty, msg)
                            { ItemName = itemDisplayName.DisplayName, ItemId = itemDisplayName.Id };
                            var now = DateTime.UtcNow;
                            // Example: a notice sent at 12:00 makes a scan at 12:05 take the else
                            // branch, reporting to errorListenerEveryScan. A scan at 12:10
                            // satisfies the <= test, reports to errorListener again and moves the
                            // timestamp to 12:10.
                            if (!instanceName2NotificationTimestamp.ContainsKey(cred) || instanceName2NotificationTimestamp[cred] <= now - _minDuration)
                            {
                                Tracer.TraceInfo($"Item: '{itemIdentity.ObjectSource.ToStringEx()}', '{cred.UserName}' needs to be added to local admins group");
                                // Impersonation is suspended while the listener is called.
                                using (context.Suspend())
                                    errorListener.Add(healthEvent);
                                instanceName2NotificationTimestamp[cred] = now;
                                continue;
                            }
                            else
                                using (context.Suspend())
                                    errorListenerEveryScan.Add(healthEvent);
                            continue;
                        }
                        // Marks the credential as still needed so its cached token survives the
                        // cleanup after the loop; added before Refresh, so a later throw does not
                        // remove it.
                        usedCreds.Add(cred);

                        // Refresh runs under the item's impersonation, so ServerList is resolved
                        // with that account's access.
                        itemIdentity.Refresh();

                        var itemInfo = new ItemInfo() { Credential = credInfo.Credential, Displayinfo = itemDisplayName };
                        
                        // One ItemInfo object is shared across all servers of the item, while a
                        // separate MonitoringPlanItem is created per server because TargetServer
                        // differs.
                        foreach (var server in itemIdentity.ServerList)
                        {
                            AddItemInfo(serverToItems, itemIdToServers, server, itemInfo);
                            var itemForAgent = new SCMLib.Agent.PlanConfig.Version2.MonitoringPlanItem() { TargetServer = server, ItemDisplayName = itemDisplayName.DisplayName, ItemDisplayType = itemDisplayName.Type, ItemId = itemDisplayName.Id };
                            List<SCMLib.Agent.PlanConfig.Version2.MonitoringPlanItem> itemsForServer;
                            if (!serverToItemsForAgent.TryGetValue(server, out itemsForServer))
                            {
                                itemsForServer = new List<SCMLib.Agent.PlanConfig.Version2.MonitoringPlanItem>();
                                serverToItemsForAgent.Add(server, itemsForServer);
                            }
                            itemsForServer.Add(itemForAgent);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Example: an item failing on scans one to four is only traced with counts 1
                    // to 4; on the fifth consecutive failing scan num reaches 5 and a health error
                    // goes to errorListener, and it does so on every later failing scan.
                    if (!String.IsNullOrEmpty(itemDisplayName.Id))
                    {
                        hasDiscoveryErrors = true;
                        int num;
                        discoveryErrors.TryGetValue(itemDisplayName.Id, out num);
                        discoveryErrors[itemDisplayName.Id] = ++num;
                        var template = SCMLib.Properties.Resources.ComputerSourceDiscoveryError;
                        if (num >= 5)
                        {
                            string str = Funcs.CurrentCultureFormatter(template, itemDisplayName.DisplayName, ex.Message.Replace(Environment.NewLine, " "));
                            var healthEvent = new HealthLogError(2015, SeverityLevel.Error, string.Empty, str) {ItemName = itemDisplayName.DisplayName, ItemId = itemDisplayName.Id};
                            errorListener.Add(healthEvent);
                        }
                        // The running count is appended to the message as a third format argument.
                        Tracer.TraceFormatInfo(template + " ({2})", itemDisplayName.DisplayName, ex.Message.Replace(Environment.NewLine, " "), num);
                    }
                    else
                        Tracer.TraceFormatInfo(SCMLib.Properties.Resources.ComputerSourceDiscoveryError + " ", itemIdentity.ObjectSource.ToStringEx(), ex);
                }
            }

            // A scan with no counted errors means every earlier failure is resolved, so all
            // counters restart from zero.
            if (!hasDiscoveryErrors && discoveryErrors.Count > 0)
                discoveryErrors.Clear();

            // Commit rule: publish when there were no counted errors, or when at least one item
            // has reached the bar. Otherwise the last good maps stay in place, so a transient
            // failure does not drop that item's servers from agents. Errors on items with an empty
            // Id do not set hasDiscoveryErrors and so never block the commit.
            if (!hasDiscoveryErrors || discoveryErrors.Values.Any(v => v >= REGULAR_ERRORS_INLOG_ONLY_BAR))
            {
                this.serverToItemsForAgent.Clear();
                foreach (var pair in serverToItemsForAgent)
                    this.serverToItemsForAgent.TryAdd(pair.Key, pair.Value);
                this.serverToItems.Clear();
                foreach (var pair in serverToItems)
                    this.serverToItems.TryAdd(pair.Key, pair.Value);
                this.itemIdToServers.Clear();
                foreach (var pair in itemIdToServers)
                    this.itemIdToServers.TryAdd(pair.Key, pair.Value);
                // ToList takes a snapshot before removal, because the loop removes entries from
                // the dictionary whose keys it enumerates.
                foreach (System.Net.NetworkCredential unusedCred in
                    credsToTokens.Keys.Except(usedCreds, new CredComparer()).ToList())
                {
                    CredentialInfo eliminatedToken;
                    credsToTokens.TryRemove(unusedCred, out eliminatedToken);
                    eliminatedToken.Dispose();
                }

                // Keys are copied first, so entries can be removed during the loop.
                foreach (System.Net.NetworkCredential cred in instanceName2NotificationTimestamp.Keys.ToList())
                {
                    if (instanceName2NotificationTimestamp[cred] <= DateTime.UtcNow - _maxDuration)
                        instanceName2NotificationTimestamp.Remove(cred);
                }
            }
        }

        /// <summary>
        /// Returns the cached logon if its age is under lifeTime, otherwise disposes it and logs on
        /// again. Duration makes the age absolute, so a clock moved backwards still counts as
        /// elapsed time. With a lifetime of one hour, a 30-minute-old logon is reused and a
        /// 61-minute-old one is replaced; a zero lifetime never reuses.
        /// </summary>
        protected CredentialInfo RefreshToken(System.Net.NetworkCredential item, TimeSpan lifeTime)
        {
            CredentialInfo info;
            if (credsToTokens.TryGetValue(item, out info))
            {
                TimeSpan age = DateTime.UtcNow - info.LogonTime;
                if (age.Duration() < lifeTime)
                    return info;
                CredentialInfo tmp;
                credsToTokens.TryRemove(item, out tmp);
                info.Dispose();
            }

            ImpersonationToken token = null;
            // If the logon or the wrapper fails, the raw token is disposed here and the exception
            // goes to the caller; nothing is cached for that credential.
            try
            {
                token = ServerMonitor.CreateToken(item);
                info = new CredentialInfo(item, token);
                credsToTokens.TryAdd(item, info);
            }
            catch (Exception)
            {
                token?.Dispose();
                throw;
            }
            return info;
        }

        /// <summary>
        /// Prefers the configured endpoint name; an empty or null one falls back to this machine's
        /// FQDN.
        /// </summary>
        private string GetCurrentHubName(PlanInfo info)
        {
            string hubName = info.TaskInfo.NaAgentEndpointName;
            if (String.IsNullOrEmpty(hubName))
                hubName = ServerHelper.GetLocalFqdn();
            return hubName;
        }

        /// <summary>
        /// Builds the configuration for the agent known by agentAliases from the last committed
        /// serverToItemsForAgent plus TaskInfo settings and the omit lists. It is Active only when
        /// collection is enabled and the license is valid.
        /// </summary>
        public SCMLib.Agent.PlanConfig.Version3.AgentPlanConfig CreateAgentPlanConfig(IEnumerable<string> agentAliases)
        {
            var interval = ServerMonitor.GetDataCollectionInterval(this.TaskInfo);
            var res = new SCMLib.Agent.PlanConfig.Version3.AgentPlanConfig(this.PlanId)
            {
                Active = this.TaskInfo.CollectorEnabled && this.ValidLicense,
                Config = this.TaskInfo.Configuration,
                ConfigureAuditAuto = this.TaskInfo.ConfigureAuditOnServers,
                DataCollectionPeriodSeconds = (int)interval.TotalSeconds,
                HostAddress = GetCurrentHubName(this),
                HostPort = 9011
            };

            // A server's items are included when its hub from the compression list is one of the
            // aliases, or when agent mode is on and the server itself is an alias. Example:
            // aliases {agentA}; srv1 with hub agentA is included, srv2 with hub agentB is skipped,
            // and agentA itself is included only in agent mode. A null hub becomes an empty
            // string, which matches only an empty alias.
            foreach (var pair in serverToItemsForAgent)
            {
                var tmpHost = OmitListProvider.GetCompressionList().GetHub(pair.Key);
                string host = string.Empty;
                if (!string.IsNullOrEmpty(tmpHost))
                    host = tmpHost;
                if (!agentAliases.Contains(host, StringComparer.OrdinalIgnoreCase) && !(TaskInfo.AgentEnabled && agentAliases.Contains(pair.Key, StringComparer.OrdinalIgnoreCase)))
                    continue;
                foreach (var item in pair.Value)
                    res.ItemList.Add(item);
            }
            // The full alias list is copied even if no server matched, so the config can carry no
            // items.
            foreach (string alias in agentAliases)
                res.AgentAliases.Add(alias);
            res.MonitoringPlanName = this.TaskInfo.ManagedObjectUiName;

            //SIT
            res.SitEnabled = this.TaskInfo.SitSettings.Enabled && this.TaskInfo.ReportingSettings.Enabled;
            var sitInterval = ServerMonitor.GetSitCollectionInterval(this.TaskInfo);
            res.SitIntervalMinutes = (int)sitInterval.TotalMinutes;
            var maxServerInactivity = ServerMonitor.GetMaxTargerServerInactivity(this.TaskInfo);
            res.MaxTargerServerInactivityMinutes = (int)maxServerInactivity.TotalMinutes;
            res.AuditAutoConfPeriodMinutes = this.TaskInfo.AuditAutoConfPeriodMinutes;
            res.ServerDiscoverySlotCount = this.TaskInfo.AgentServerDiscoverySlotCount;
            res.ServerProcessingSlotCount = this.TaskInfo.AgentServerProcessingSlotCount;
            res.ConfigPullPeriodSeconds = this.TaskInfo.AgentConfigPullPeriodSeconds;
            res.ConfigPullRandomOffsetSeconds = this.TaskInfo.AgentConfigPullRandomOffsetSeconds;
            res.MaxConfigAgeSeconds = this.TaskInfo.AgentMaxConfigAgeSeconds;
            res.NoTargetConfigPullPeriodSeconds = this.TaskInfo.AgentNoTragetConfigPullPeriodSeconds;
            res.InactiveAgentConfigPullPeriodSeconds = this.TaskInfo.AgentInactiveAgentConfigPullPeriodSeconds;
            res.MaxLogonTokenLifeTimeSeconds = TaskInfo.MaxLogonTokenLifeTimeSeconds;
            res.MpRepopulationIntervalSeconds = TaskInfo.AgentMpRepopulationIntervalSeconds;
            res.CpuRate = TaskInfo.AgentCpuRate;
            res.CpuRateLimitEngine = TaskInfo.AgentCpuRateLimitEngine;
            res.EtsLogRemoveRetentionMinutes = TaskInfo.EtsLogRemoveRetentionMinutes;
            res.EtsLogRotationMaxBytes = TaskInfo.EtsLogRotationMaxBytes;
            res.UseDotNetToCollectEventLogs = TaskInfo.CollectEventLogsFineTuning;
            res.LogCollectingTimeoutMinutes = TaskInfo.LogCollectingTimeoutMinutes;
            res.RemoveOldSnapshotAndEventLogs = TaskInfo.RemoveOldSnapshotAndEventLogs;
            res.FreeSpaceLowLimitMB = TaskInfo.CriticalEmptySpace;
            res.SoftwareProviderSettings = TaskInfo.SoftwareProviderSettings;
            res.ActivityQueueStorage = TaskInfo.AgentActivityQueueStorage;
            res.HealthLogStorage = TaskInfo.AgentHealthLogStorage;
            res.AgentTraceLevel = TaskInfo.AgentTraceLevel;
            res.AgentWatchdogPolicy = TaskInfo.AgentWachdogPolicy;

            res.CompressionListLines.AddRange(OmitListProvider.GetCompressionList().GetLines());
            foreach (string omitLine in OmitListProvider.GetOmitCollectList().GetLines())
                res.OmitCollectLines.Add(omitLine);
            foreach (string omitLine in OmitListProvider.GetOmitSitCollectList().GetLines())
                res.OmitSitCollectLines.Add(omitLine);
            foreach (string omitLine in OmitListProvider.GetOmitErrorFilter().GetLines())
                res.OmitErrorLines.Add(omitLine);
            foreach (string omitLine in OmitListProvider.GetOmitReportList(null).GetLines())
                res.OmitReportLines.Add(omitLine);
            foreach (string omitLine in OmitListProvider.GetOmitStoreList(null).GetLines())
                res.OmitStoreLines.Add(omitLine);
            foreach (string omitLine in OmitListProvider.GetCustomRegistryKeysList().GetLines())
                res.CustomRegistryKeyLines.Add(omitLine);

            // TransitionMode follows AgentEnabled, which also gates the server-is-alias case in
            // the item filter above.
            if (this.TaskInfo.AgentEnabled)
                res.TransitionMode = SCMLib.Agent.PlanConfig.TransitionMode.AgentMode;
            else
                res.TransitionMode = SCMLib.Agent.PlanConfig.TransitionMode.AgentLess;
            return res;
        }

        /// <summary>
        /// Applies the same inclusion test as CreateAgentPlanConfig and stops at the first matching
        /// server; it returns false when no server has been committed yet.
        /// </summary>
        public bool HasServersServingByThatAgent(IEnumerable<string> alias)
        {
            foreach (string computer in serverToItemsForAgent.Keys)
            {
                var tmpHost = OmitListProvider.GetCompressionList().GetHub(computer);

                string host = string.Empty;
                if (!string.IsNullOrEmpty(tmpHost))
                    host = tmpHost;

                if (
                        !alias.Contains(host, StringComparer.OrdinalIgnoreCase)
                    &&  !(
                            this.TaskInfo.AgentEnabled
                        &&  alias.Contains(computer, StringComparer.OrdinalIgnoreCase)  
                        ))
                        continue;

                
                
                return true;
            }
            return false;
        }

        bool validLicense;

        bool disposed;

        /// <summary>
        /// The disposed flag makes repeated calls no-ops. Only the disposing path releases the
        /// cached tokens and stops the uploader; the other path just marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                ClearCredentials();
                if (dataUploader != null)
                {
                    dataUploader.Stop();
                    dataUploader.Dispose();
                }
            }
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

}
