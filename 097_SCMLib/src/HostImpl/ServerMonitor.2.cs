using Ellavan.AuditCore;
using Ellavan.Common;
using Ellavan.Common.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.Common.Compression;
using Ellavan.WSA.ChangesProcessing;
using Ellavan.WSA.Common;
using SCMLib.Impersonation;
using SCMLib.ServerSessions.TaskState.Version0;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ConfServer = SCMLib.ConfServer;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;
using TimeSpan = System.TimeSpan;

namespace SCMLib.HostImpl
{
    using TaskInfo = SCMLib.TaskInfo.Version3;

    public partial class ServerMonitor : ThreadWrapper, IDisposable
    {
        private void PopulateGlobal(IEnumerable<string> serverTaskNames)
        {
            var mpIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var taskName in serverTaskNames)
            {
                var crntConfig = egh.GetActualConfiguration(taskName);
                if (crntConfig == null)
                    continue;
                if (crntConfig.CollectorEnabled)
                    ReadMpSettings(crntConfig);
                if (efr)
                    mpIds.Add(taskName);
            }
            // Servers of plans that are not in mpIds are taken out of every collection queue. When
            // efr is false, mpIds stays empty, so every server in every plan is suspended until
            // efr becomes true again.
            foreach (var psd in ActivityQueue.RemoveAllServersFromQueue(mpIds))
            {
                Tracer.TraceInfo("MP(id=" + psd.MonitoringPlanId + ") " + psd.ServerName + " server is removed from Activity collecting queue and is suspended");
            }
            foreach (var psd in SitQueue.RemoveAllServersFromQueue(mpIds))
            {
                Tracer.TraceInfo("MP(id=" + psd.MonitoringPlanId + ") " + psd.ServerName + " server is removed from SIT Collecting queue and is suspended");
            }
            foreach (var psd in AgentsQueue.RemoveAllServersFromQueue(mpIds))
            {
                Tracer.TraceInfo("MP(id=" + psd.MonitoringPlanId + ") " + psd.ServerName + " server is removed from Remote Agents Activity queue and is suspended");
            }
            // A plan that is missing from serverTaskNames is deleted from internal state
            // completely. A plan that is still configured but was not added to mpIds is only
            // stopped, and its credentials are cleared. Its state is kept, so a later pass can
            // resume it.
            foreach (var mpid in pik.Plans.Keys)
                if (!serverTaskNames.Contains(mpid))
                {
                    StopPlanProcessing(mpid);
                    pik.RemovePlan(mpid);
                    egk?.RemovePlan(mpid);
                    Tracer.TraceFormatInfo("MP(id={0}) removed from internal state", mpid);
                }
                else if (!mpIds.Contains(mpid))
                {
                    StopPlanProcessing(mpid);
                    pik.TryClearCredentials(mpid);
                    Tracer.TraceFormatInfo("MP(id={0}) was suspended by unusability", mpid);
                }
            // Plan storages are loaded once, on the first pass. This happens after the plans have
            // been added or removed above, so the set of keys matches the configuration. The efo
            // flag stops the load from running again on later passes.
            if (!efo)
            {
                psik.LoadPlanStorages(GetStorageDir(), pik.Plans.Keys, 1000, efz, ega, egf);
                efo = true;
            }
            // This is signalled only after the queues and plan state have been brought in line
            // with the configuration.
            efn.Set();
        }

        private void UpdateSpecificTaskMonitoringPlanInfo(string mpId)
        {
            var crntConfig = egh.GetActualConfiguration(mpId);
            if (crntConfig == null)
                return;
            ReadMpSettings(crntConfig);
        }

        private void ParseMpState(IPlanInfo mp)
        {
            var mpInfo = mp.TaskInfo;
            if (mpInfo.CollectorEnabled && mp.ServerCount == 0)
            {
                Tracer.TraceInfo("MP(id=" + mp.PlanId + "): " + Properties.Resources.STR_ERROR_NO_SUITABLE_OBJ_IN_MO);
            }
            foreach (var ps in mp.ServerCollection)
            {
                var serverSessionDir = ServerSessions.ServerSessionHelper.GetServerSessionDir(mpInfo.AuditArchivePath, mpInfo.ManagedObjectDirName, ps.ServerName);
                IReadOnlyServerTaskState stateInfo;
                if (!stsk.TryFindReadOnlyState(ps, out stateInfo))
                {
                    // A state loaded from disk has every component forced to Completed. Collection
                    // restarts from scratch, so no status saved by an earlier run is carried over
                    // as in-progress or failed.
                    var taskState = ServerTaskStateKeeper.LoadTaskState(serverSessionDir);
                    if (taskState == null)
                        taskState = new ServerTaskState(ps.MonitoringPlanId, ps.ServerName);
                    else
                        foreach (var c in taskState.ComponentStatuses.StatusComponentList)
                            c.Status = DataCollectionStatus.Completed;
                    // Adding a new server changes the count of servers in use, so the licence
                    // usage is recalculated.
                    stsk.Add(ps, taskState);
                    stateInfo = taskState;
                    LicenseUsage.MarkForUpdate();
                }

                ServerSessions.Version4.ServerSession session;
                if (!stsk.TryFindServerSession(ps, out session))
                {
                    var newSession = ServerSessions.ServerSessionHelper.LoadLastSession(serverSessionDir);
                    stsk.UpdateServerStateSession(ps, newSession);
                }

                // When a candidate name is migrated, the server is collected through
                // agentServerName instead of its own name. The same two-queue check as in the
                // agent-enabled branch applies.
                if (MigrateServerCandidateName(ps, out string agentServerName))
                {
                    // TryRemoveFromQueue returns true when the server was still in the queue and
                    // could be taken out. A false result is negated into "collected", and it means
                    // the server is still held by that queue. The switch to the agent queue only
                    // happens once neither the activity nor the SIT queue holds the server, so a
                    // server is never routed to two queues at once. A busy server is retried on a
                    // later pass.
                    var activityCollected = !CheckAndDeleteFromProcessing<IReadOnlyServerTaskState>(ActivityQueue, ps, SCMLib.ServerSessions.StatusComponent.Activity);
                    var sitCollected = !CheckAndDeleteFromProcessing<IReadOnlyServerTaskState>(SitQueue, ps, SCMLib.ServerSessions.StatusComponent.Sit);
                    // Propagate to Agent infrastructure
                    if (!activityCollected && !sitCollected && !AgentsQueue.Contains(ps))
                    {
                        var ai = rask.AddAgentServer(agentServerName);
                        // DateTime.MinValue means the agent has not connected yet. Inactivity
                        // checks can then treat it as unseen.
                        ai.LastAgentConnection = DateTime.MinValue;
                        string newAgentId;
                        if (ConvertToLicenseServer(ps, out newAgentId))
                            rask.UpdateAgentId(agentServerName, newAgentId, false);
                        stsk.UpdateAgentServerName(ps, agentServerName);
                        AgentsQueue.AddServerToQueue(ps, new Queue.ServerState<IReadOnlyServerTaskState>(ps, stateInfo));
                        Tracer.TraceInfo("MP(id=" + ps.MonitoringPlanId + ") " + ps.ServerName + " via " + agentServerName + " is switched to Agent interaction");
                    }
                }
                else if (mpInfo.AgentEnabled)
                {
                    //propagate toAgent infrastructure
                    var activityCollected = !CheckAndDeleteFromProcessing<IReadOnlyServerTaskState>(ActivityQueue, ps, SCMLib.ServerSessions.StatusComponent.Activity);
                    var sitCollected = !CheckAndDeleteFromProcessing<IReadOnlyServerTaskState>(SitQueue, ps, SCMLib.ServerSessions.StatusComponent.Sit);
                    if (!activityCollected && !sitCollected && !AgentsQueue.Contains(ps))
                    {
                        // register IAgent runtime state
                        var candidateName = ps.ServerName;
                        var ai = rask.AddAgentServer(candidateName);
                        ai.LastAgentConnection = DateTime.MinValue;
                        stsk.UpdateAgentServerName(ps, candidateName);
                        AgentsQueue.AddServerToQueue(ps, new Queue.ServerState<IReadOnlyServerTaskState>(ps, stateInfo));
                        Tracer.TraceInfo("MP(id=" + ps.MonitoringPlanId + ") " + ps.ServerName + " is switched to Agent interaction");
                    }
                }
                else
                {
                    // Moving back to direct collection works only once the agent queue has let go
                    // of the server. Until then, neither the activity queue nor the SIT queue is
                    // filled.
                    var agentCollected = !CheckAndDeleteFromProcessing<IReadOnlyServerTaskState>(AgentsQueue, ps, SCMLib.ServerSessions.StatusComponent.Agents);
                    if (!agentCollected && !ActivityQueue.Contains(ps))
                    {
                        stsk.UpdateStateSync(ps, true);
                        ActivityQueue.AddServerToQueue(ps, new Queue.ServerState<IReadOnlyServerTaskState>(ps, stateInfo));
                        Tracer.TraceInfo("MP(id=" + ps.MonitoringPlanId + ") " + ps.ServerName + " is switched to Activity collecting queue");
                    }
                    // SIT collection needs both SIT and reporting to be enabled. If either one is
                    // off, or the agent still holds the server, the server is taken out of the SIT
                    // queue.
                    if (!agentCollected && mpInfo.SitSettings.Enabled && mpInfo.ReportingSettings.Enabled)
                    {
                        if (!SitQueue.Contains(ps))
                        {
                            SitQueue.AddServerToQueue(ps, new Queue.ServerState<IReadOnlyServerTaskState>(ps, stateInfo));
                            Tracer.TraceInfo("MP(id=" + ps.MonitoringPlanId + ") " + ps.ServerName + " is switched to SIT Collecting queue");
                        }
                    }
                    else
                    {
                        CheckAndDeleteFromProcessing<IReadOnlyServerTaskState>(SitQueue, ps, SCMLib.ServerSessions.StatusComponent.Sit);
                    }
                }
                // Only one of the two main components is relevant to the server's current route. A
                // server in the agent queue never uses direct activity collection, and vice versa.
                // So the unused component is marked Completed here, which keeps it from holding
                // the server's overall status at pending or failed.
                if (!AgentsQueue.Contains(ps))
                    UpdateComponentStatus(SCMLib.ServerSessions.StatusComponent.Agents, ps, DataCollectionStatus.Completed, false);
                else
                    UpdateComponentStatus(SCMLib.ServerSessions.StatusComponent.Activity, ps, DataCollectionStatus.Completed, false);
                // Components that this plan does not use are reported as Completed, so they never
                // show as outstanding.
                if (!mp.TaskInfo.ConfigureAuditOnServers)
                    UpdateComponentStatus(SCMLib.ServerSessions.StatusComponent.AuditAutoConf, ps, DataCollectionStatus.Completed, false);
                if (!mp.TaskInfo.SitSettings.Enabled || !mp.TaskInfo.ReportingSettings.Enabled)
                    UpdateComponentStatus(SCMLib.ServerSessions.StatusComponent.Sit, ps, DataCollectionStatus.Completed, false);
            }
            // remove old from queues
            var toRemoveFromQueue = new HashSet<Queue.PlanServer>(new Queue.PlanServerComparer());
            // RemoveServersFromQueue evidently returns the queued servers of this plan that are no
            // longer in ServerCollection. The three results are merged with PlanServerComparer, so
            // a server that was in several queues is cleaned up only once.
            toRemoveFromQueue.UnionWith(ActivityQueue.RemoveServersFromQueue(mp.PlanId, mp.ServerCollection));
            toRemoveFromQueue.UnionWith(SitQueue.RemoveServersFromQueue(mp.PlanId, mp.ServerCollection));
            toRemoveFromQueue.UnionWith(AgentsQueue.RemoveServersFromQueue(mp.PlanId, mp.ServerCollection));
            foreach (var psd in toRemoveFromQueue)
            {
                // DateTime.MaxValue is passed as the activity time before the server's state is
                // removed.
                WriteActivityRecord(psd, DateTime.MaxValue, egj.Token);
                stsk.Remove(psd);
                LicenseUsage.MarkForUpdate();
                Tracer.TraceFormatInfo("MP(id={0}): {1} is removed from internal state", psd.MonitoringPlanId, psd.ServerName);
            }
        }

        private void ReadMpSettings(TaskInfo.CTaskInfo newSettings)
        {
            var mpId = newSettings.ManagedObjectGuid;
            var workingDir = GetMpDir(mpId);
            Tracer.TraceFormatInfo("Reading MonitoringTask (id={0}) settings", mpId);
            // oldSettings is null for a plan that is new. ItemNameProvider is built from it
            // anyway, so early errors can be reported before the new state exists.
            pik.Plans.TryGetValue(mpId, out PlanInfo oldSettings);
            var oldIp = new ItemNameProvider(oldSettings);
            var errorListener = new SCMLib.LogManagement.EventLogListener(this.ege, newSettings.ManagedObjectUiName, oldIp);
            var omitListProvider = omitListProviderSource.GetOmitListProvider(newSettings.ManagedObjectUiName, newSettings.OmitActivityRecords, errorListener);
            DataCollectionStatus auditArchiveStatus;
            // Plan creation, update, queue routing and storage update all happen under efi.
            // Another thread therefore never sees a plan whose queues and storage settings are out
            // of step.
            lock (efi)
            {
                if (!pik.Plans.ContainsKey(mpId))
                {
                    pik.CreatePlan(newSettings, workingDir);
                    egk?.CreatePlan(mpId, workingDir);
                }
                var newState = pik.UpadatePlan(workingDir, newSettings, efr, omitListProvider, errorListener);
                ParseMpState(newState);
                var availableItems = newSettings.EntryDisplayInfo.Values.Select(y => y.Id);
                pik.UpadatePlanState(newState, workingDir, availableItems);
                // Once the plan state is updated, later errors resolve item names against the new
                // state and no longer the old one.
                errorListener.ItemNameProvider = new ItemNameProvider(newState);

                var summaryErrorListener = SCMLib.Omits.ErrorOutputToListener.CreateCompositeErrorListener(
                    newState.ErrorListener, newState.SummaryErrorListener);
                var filteredErrorListener = newState.CreateFilteredErrorListener(summaryErrorListener);
                // A plan that has no storage settings of its own falls back to the global defaults
                // read in ReadGlobalSettings.
                psik.Update(mpId, newSettings.AuditArchivePath, newSettings.ActivityRecordCount,
                    newSettings.EnableActivitySummary, 
                    newSettings.ActivityQueueStorage ?? efz, 
                    newSettings.ActivitySummaryStorage ?? ega, 
                    filteredErrorListener);
            }
            // This is checked outside the lock, after the update. The archive status reflects any
            // output write error raised while the plan was being updated.
            auditArchiveStatus = (egi.HasOutputWriteError)
                       ? DataCollectionStatus.Failed : DataCollectionStatus.Completed;
            pik.UpdateComponentStatus(workingDir, mpId, SCMLib.ServerSessions.StatusComponent.AuditArchive, auditArchiveStatus);
        }

        private void ReadGlobalSettings()
        {
            var gcs = ConfServer.CollectorConfigLoader.ReadWsaGlobalConfigFromCs(egg);
            // The periods are configured in seconds. For example, 3600 becomes a TimeSpan of one
            // hour.
            rask.LongTermTokenPeriod = TimeSpan.FromSeconds(gcs.LongTermTokenPeriodSeconds);
            rask.ShortTermTokenPeriod = TimeSpan.FromSeconds(gcs.ShortTermTokenPeriodSeconds);
            egd = gcs.CustomCertificateInfo;

            efx = gcs.ServerProcessingSlotCount;
            efy = gcs.ServerDiscoverySlotCount;
            efz = new TaskInfo.TwinStorageSettings
            {
                WriterStorageBlockAr = gcs.DefaultActivityQueueStorage.WriterStorageBlockAr,
                ReaderStorageBlockAr = gcs.DefaultActivityQueueStorage.ReaderStorageBlockAr
            };
            ega = new TaskInfo.TwinStorageSettings
            {
                WriterStorageBlockAr = gcs.DefaultActivitySummaryStorage.WriterStorageBlockAr,
                ReaderStorageBlockAr = gcs.DefaultActivitySummaryStorage.ReaderStorageBlockAr
            };
            egb = new TaskInfo.TwinStorageSettings
            {
                WriterStorageBlockAr = gcs.DefaultAgentActivityQueueStorage.WriterStorageBlockAr,
                ReaderStorageBlockAr = gcs.DefaultAgentActivityQueueStorage.ReaderStorageBlockAr
            };
            egc = new TaskInfo.TwinStorageSettings
            {
                WriterStorageBlockAr = gcs.DefaultAgentHealthLogStorage.WriterStorageBlockAr,
                ReaderStorageBlockAr = gcs.DefaultAgentHealthLogStorage.ReaderStorageBlockAr
            };
            efp = gcs.HostCpuRate;
            // The trace level is changed only when it differs, so an unchanged setting does not
            // write a log line on every reload.
            if (Tracer.TraceLevel != gcs.HostTraceLevel)
            {
                Tracer.TraceInfo(string.Format("TraceLevel changed: Old = {0}, New = {1}", Tracer.TraceLevel, gcs.HostTraceLevel));
                Tracer.TraceLevel = gcs.HostTraceLevel;
            }
            var newTs = TimeSpan.FromHours(gcs.IPRangeServersIncludeInLicenseIntervalHours);
            if (efv != newTs)
            {
                Tracer.TraceInfo(Tracer.Level.Level50, string.Format("IPRangeServersIncludeInLicenseIntervalHours period changed:  Old = {0}, New = {1}", efv, newTs));
                efv = newTs;
            }

            newTs = TimeSpan.FromSeconds(gcs.MpRepopulationIntervalSeconds);
            if (efu != newTs)
            {
                Tracer.TraceInfo(Tracer.Level.Level50, string.Format("MpRepopulationIntervalSeconds period changed:  Old = {0}, New = {1}", efu, newTs));
                efu = newTs;
            }
            try
            {
                // The numeric setting is cast to the enum. If the cast throws, the error is logged
                // and efq keeps its previous value. The rest of the global settings have already
                // been applied by then.
                efq = (SCMLib.Throttling.CpuLimitEngine)gcs.HostCpuRateLimitEngine;
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Invalid host CPU rate limit engine {0}: {1}", gcs.HostCpuRateLimitEngine, ex);
            }
        }

        private void ApplyHostCpuRateLimit()
        {
            try
            {
                // A rate of zero or less leaves the current throttling unchanged. The throttler is
                // called only when the rate or the engine has changed.
                if (efp > 0)
                {
                    if (HostServices.Instance.CpuThrottlerInstance.Rate != efp ||
                        HostServices.Instance.RequestedCpuRateLimitEngine != efq)
                    {
                        Tracer.TraceFormatInfo("Applying host CPU rate limit {0} with engine {1}", efp, efq);
                        HostServices.Instance.RequestedCpuRateLimitEngine = efq;
                        // The engine that is actually applied may differ from the one requested,
                        // so both are traced.
                        var actual = HostServices.Instance.CpuThrottlerInstance.SetCpuRate(efp, efq);
                        Tracer.TraceFormatInfo("Host CPU rate limit {0} with engine {1} applied, actual engine: {2}", efp, efq, actual);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Unable to apply host CPU rate limit {0} with engine {1}: {2}", efp, efq, ex);
            }
        }

        internal LicenseUsageUpdater LicenseUsage
        {
            get
            {
                return efs;
            }
        }

        private void UpdateLicenseUsageFlags()
        {
            var newStatus = true;
            try
            {
                // If the licence status cannot be read, efr is treated as false. This suspends all
                // plans on the next PopulateGlobal pass until a later check succeeds.
                newStatus = !LicenseHelper.IsExpiredOrUnavailable();
            }
            catch (Exception ex) //if cannot get licence info, retry next time
            {
                Tracer.TraceFormatInfo("Unable to gan license expired info as {0}", ex);
                newStatus = false;
            }
            if (efr != newStatus)
            {
                Tracer.TraceFormatInfo("License Expired Status changed: Old = {0},  New = {1}", efr, newStatus);
                efr = newStatus;
            }
        }

        /// <summary>
        /// A value of zero maps to TimeSpan.Zero. Otherwise the value is converted from minutes, so
        /// 15 becomes 00:15:00.
        /// </summary>
        internal static TimeSpan GetSitCollectionInterval(TaskInfo.CTaskInfo info)
        {
            return info.SitSnapshotCollectionPeriodMinutes == 0 ?
                TimeSpan.Zero : TimeSpan.FromMinutes(info.SitSnapshotCollectionPeriodMinutes);
        }

        internal static TimeSpan GetDataCollectionInterval(TaskInfo.CTaskInfo info)
        {
            // A value of zero maps to TimeSpan.Zero. Otherwise the value is converted from
            // seconds, so 90 becomes 00:01:30.
            return info.DataCollectionPeriodSeconds == 0 ?
                TimeSpan.Zero : TimeSpan.FromSeconds(info.DataCollectionPeriodSeconds);
        }

        internal static TimeSpan GetMaxAgentInactivity(TaskInfo.CTaskInfo info)
        {
            return info.MaxAgentInactivityMinutes == 0 ?
                TimeSpan.Zero : TimeSpan.FromMinutes(info.MaxAgentInactivityMinutes);
        }

        internal static TimeSpan GetMaxTargerServerInactivity(TaskInfo.CTaskInfo info)
        {
            return info.MaxTargetServerInactivityMinutes == 0 ?
                TimeSpan.Zero : TimeSpan.FromMinutes(info.MaxTargetServerInactivityMinutes);
        }

        private string GetStorageDir() => Globals.ShortTermDir;
        internal string GetMpDir(string mpId) => Funcs.Combine(HostServices.GetMpStatusDir(GetStorageDir()), mpId);
        internal string GetMpTempDir(string mpId) => Funcs.Combine(HostServices.GetTempDir(GetStorageDir()), mpId);

        private void SendActivitySummaryEmail(string mpId, DataCollectionStatus collectionStatus, ICancellationToken token, 
            bool isFirstCollection, bool downloadLink, string workingDir, ServerSessions.Listeners.IErrorListener mailErrorListener)
        {
            if (!pik.Plans.TryGetValue(mpId, out PlanInfo mp))
                return;
            if (!psik.TryFindPlanStorageInfo(mpId, out IPlanStorageInfo psi))
                return;
            var storage = psi.ActivitySummaryStorage;
            // MoveItems runs before the email-settings check. The storage is emptied in the
            // finally block even when no email is sent, so summaries do not pile up for plans
            // without recipients.
            storage.MoveItems();
            var taskInfo = mp.TaskInfo;
            Mail.Email emailBuilder = null;
            TempPathCleaner reportDir = null;
            AuditArchive.AcNodeBinarySerializer binarySerializer = null;
            try
            {
                if (taskInfo.EmailAddresses.Count == 0)
                {
                    Tracer.TraceFormatInfo("MP(id={0}) has no email settings", mpId);
                    return;
                }
                reportDir = new TempPathCleaner(workingDir);
                System.IO.Directory.CreateDirectory(reportDir.TempDirectoryPath);

                var collectionState = NMC.NmcSessions.CollectionState.None;
                if (collectionStatus == DataCollectionStatus.Completed)
                    collectionState = NMC.NmcSessions.CollectionState.None;
                else if (collectionStatus == DataCollectionStatus.PartialCompleted)
                    collectionState = NMC.NmcSessions.CollectionState.Warning;
                else if (collectionStatus == DataCollectionStatus.Failed)
                    collectionState = NMC.NmcSessions.CollectionState.Error;

                emailBuilder = new Mail.Email(
                    new Mail.EmailData
                    {
                        EmailAddress = taskInfo.EmailAddresses,
                        HostName = ServerAnalysis.ServerHelper.MachineName,
                        MoGuid = mpId,
                        CompressAttachment = taskInfo.CompressAttachment,
                        IsAttachment = taskInfo.IsEmailAttachment,
                        PackType = downloadLink ? Mail.XSLTPackType.HtmlWithDownloadLink : Mail.XSLTPackType.Html,
                        WorkingDir = workingDir,
                        IsFirstCollection = isFirstCollection,
                        EmailErrorsOut = mailErrorListener,
                        DataCollectionState = collectionState
                    });
                binarySerializer = new AuditArchive.AcNodeBinarySerializer();
                // Items are read one at a time until the storage is empty. Cancellation is checked
                // between items.
                for(; ; )
                {
                    token.ThrowIfCancellationRequested();
                    var items = storage.GetItems(1);
                    if (items.Count == 0)
                        break;
                    var changes = AuditArchive.AcNodeBinarySerializer.ConvertFromBinary<IACNode>(items, binarySerializer);
                    emailBuilder.AddChangesData(AuditArchive.AcNodeBinarySerializer.NormalizeName(DisposeAfterEnumeration(changes)));
                }

                //if config is still the same, send email
                if (egh.GetActualConfiguration(mpId) != null)
                {
                    emailBuilder.Send(token);
                }
            }
            catch (OperationCanceledException)
            {
                Tracer.TraceFormatInfo("Preparation of report for the MP with id = {0} was cancelled by user or host stop process", mpId);
                throw;
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Error while building email-report for mp with id = {0}: {1}", mpId, ex);
                new ServerSessions.Listeners.ErrorsWoTargetListener(mailErrorListener)
                    .Add(new ServerSessions.Error(ServerSessions.SeverityLevel.Warning, string.Empty,
                    Funcs.CurrentCultureFormatter(Properties.Resources.STR_ERR_BUILD_REPORT, ex.Message)));
            }
            finally
            {
                binarySerializer?.Dispose();
                emailBuilder?.Dispose();
                reportDir?.Dispose();
                // Any items left over, for example after an error, are drained so they are not
                // sent again in the next summary. If cancellation arrives partway through, the
                // storage state is still saved before the exception is rethrown.
                try
                {
                    // to make it remove the items processed if they are on the disk
                    while (storage.GetItems(1).Count > 0)
                        token.ThrowIfCancellationRequested();
                    storage.Update();
                }
                catch (OperationCanceledException)
                {
                    // save states as clear operation is required, but we were asked to stop ASAP
                    storage.Update();
                    throw;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA2000:Dispose objects before losing scope",
            Justification = "impersonationTokenHolder is disposed in the owner")]
        internal static ImpersonationToken CreateToken(NetworkCredential credential)
        {
            // Under unit tests no logon is done, and a token with a zero handle is returned.
            if (UnitTestDetector.IsInUnitTest)
                return new ImpersonationToken(IntPtr.Zero);
            var account = ImpersonateHelper.SplitDomain(credential.UserName, credential.Password);
            // Logon type 9 is passed as given. The caller owns the returned token and must dispose
            // it.
            var result = ImpersonateHelper.CreateImpersonationToken(
                account.UserName, account.Domain, account.Password, 9);
            // The privileges are removed while the new token is being impersonated, so the change
            // applies to the thread using that token. A privilege that cannot be removed is
            // logged, and the token is still returned.
            using (new ImpersonationContext(result))
            {
                var removalPrivileges = new[] { "SeBackupPrivilege", "SeRestorePrivilege", "SeUndockPrivilege" };
                foreach (var p in removalPrivileges)
                {
                    var res = true;
                    Privileges.PrivilegeCounter.SetThreadPrivileges(p, ref res);
                    if (!res)
                    {
                        Tracer.TraceFormatInfo("privilege {0} has not been removed from thread", p);
                    }
                }
            }
            return result;
        }
    }
}
