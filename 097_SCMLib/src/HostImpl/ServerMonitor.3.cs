/*
 * Tracks forced updates for monitoring plans and reacts to the outcomes of per-server discovery,
 * SIT and agent deployment runs. A forced update is a request time plus a per-server state map,
 * kept in forcedUpdateList and always read or changed under a lock on that dictionary. The saving
 * time for a server is recorded as it starts saving, and the saved time once it finishes. When
 * every listed server has saved data newer than the request, the entry's completion routine runs.
 * CompleteForcedUpdate waits for activity uploads, writes the session and the end-of-collection
 * event, and resets the plan's summary status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using SCMLib.LogManagement;
using SCMLib.NMC;
using SCMLib.ServerAnalysis;
using SCMLib.HostImpl.AuditArchive;
using SCMLib.HostImpl.Queue;
using SCMLib.Omits;
using SCMLib.Properties;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.AgentState.Version1;
using SCMLib.ServerSessions.Listeners;
using SCMLib.ServerSessions.TaskState.Version0;
using SCMLib.TaskInfo.Version3;
using SCMLib.ThreadManagement;
using SCMLib.UsageStatistics;
using SCMLib.ConfServer.DataCollection;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.HostImpl
{
    public partial class ServerMonitor : ThreadWrapper, IDisposable
    {
        /// <summary>
        /// True only when the plan has a forced-update entry, that entry lists this server, and the
        /// server's last saved audit data is older than the request time. A plan with no entry, or
        /// a server not in the entry, gives false.
        /// </summary>
        private bool IsForcedUpdatePending(PlanServer planServer)
        {
            bool result;
            lock (this.forcedUpdateList)
            {
                ServerMonitor.ForcedUpdateInfo forcedUpdateInfo;
                SCMLib.ServerSessions.TaskState.Version0.ServerTaskState serverTaskState;
                result = (this.forcedUpdateList.TryGetValue(planServer.MonitoringPlanId, out forcedUpdateInfo) && forcedUpdateInfo.Servers.TryGetValue(planServer.ServerName, out serverTaskState) && serverTaskState.LastSavedAuditData < forcedUpdateInfo.Time);
            }
            return result;
        }

        /// <summary>
        /// Reports servers whose audit data processing has run too long for a pending forced
        /// update, then calls ehe for each such server with false.
        /// </summary>
        private void CheckForcedUpdateTimeouts()
        {
            lock (this.forcedUpdateList)
            {
                foreach (KeyValuePair<string, ServerMonitor.ForcedUpdateInfo> keyValuePair in this.forcedUpdateList)
                {
                    // Called before the plan lookup below, so a plan id with no task info throws
                    // ArgumentOutOfRangeException out of the loop; the lock is released as the
                    // exception leaves it.
                    TimeSpan timeSpan = this.GetAuditDataProcessingTimeout(keyValuePair.Key);
                    PlanInfo planInfo;
                    // A zero timeout turns the check off for that plan, and plans missing from
                    // pik.Plans are skipped.
                    if (this.pik.Plans.TryGetValue(keyValuePair.Key, out planInfo) && !(timeSpan == TimeSpan.Zero))
                    {
                        foreach (SCMLib.ServerSessions.TaskState.Version0.ServerTaskState serverTaskState in keyValuePair.Value.Servers.Values)
                        {
                            // Selects servers that started saving at or after the request time but
                            // have not yet saved past it. Example: request 10:00, saving started
                            // 10:05, last saved 09:50.
                            if (serverTaskState.AgentServerName != null && !(serverTaskState.SavingAuditData < keyValuePair.Value.Time) && !(serverTaskState.LastSavedAuditData >= keyValuePair.Value.Time))
                            {
                                // Duration() makes the gap absolute, so a saving time ahead of the
                                // clock counts by its size too. With the example above, a 30
                                // minute timeout and now at 10:40, the gap is 40 minutes, which is
                                // at least 30, so an error is reported. No state changes here, so
                                // the server qualifies again on each call until its saved time
                                // passes the request time.
                                if ((DateTime.UtcNow - serverTaskState.SavingAuditData).Duration() >= timeSpan)
                                {
                                    Tracer.TraceFormatInfo("Discovery of '{0}' on server '{1}' (source: agent host '{2}') exceeded validity date ({3}: '{4}') during audit data processing.", new object[]
                                    {
                                        keyValuePair.Key,
                                        serverTaskState.ServerName,
                                        serverTaskState.AgentServerName,
                                        timeSpan,
                                        serverTaskState.SavingAuditData.ToString("O")
                                    });
                                    Error error = new SCMLib.ServerSessions.Error(SCMLib.ServerSessions.SeverityLevel.Error, serverTaskState.ServerName, Resources.AuditDataProcessingIsTakingTooLong);
                                    // Routes the error into UpdateComponentStatus for this
                                    // server's Activity component, alongside the plan's summary
                                    // and error listeners.
                                    ServerScopeErrorListener listener = new ServerScopeErrorListener(new Action<StatusComponent, PlanServer, DataCollectionStatus, bool>(this.UpdateComponentStatus), new PlanServer(serverTaskState.MonitoringPlanId, serverTaskState.ServerName), StatusComponent.Activity, true);
                                    SCMLib.ServerSessions.Listeners.IErrorListener listener2 = ErrorOutputToListener.CreateCompositeErrorListener(new SCMLib.ServerSessions.Listeners.IErrorListener[]
                                    {
                                        planInfo.SummaryErrorListener,
                                        listener,
                                        planInfo.ErrorListener
                                    });
                                    planInfo.CreateFilteredErrorListener(listener2).Add(error);
                                    this.ehe(new PlanServer(keyValuePair.Key, serverTaskState.ServerName), false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the time a server began saving audit data for a pending forced update. A plan
        /// with no entry or an unlisted server is a no-op.
        /// </summary>
        private void UpdateSavingAuditData(PlanServer planServer, DateTime savingTime)
        {
            lock (this.forcedUpdateList)
            {
                ServerMonitor.ForcedUpdateInfo forcedUpdateInfo;
                if (this.forcedUpdateList.TryGetValue(planServer.MonitoringPlanId, out forcedUpdateInfo))
                {
                    SCMLib.ServerSessions.TaskState.Version0.ServerTaskState serverTaskState;
                    if (!forcedUpdateInfo.Servers.TryGetValue(planServer.ServerName, out serverTaskState))
                    {
                        return;
                    }
                    serverTaskState.SavingAuditData = savingTime;
                    // When the server is served through an agent, every listed server whose agent
                    // name is one of that agent's aliases gets the same saving time. Those servers
                    // share one upload, so they are tracked as a group.
                    if (serverTaskState.AgentServerName != null)
                    {
                        RemoteAgentState remoteAgentState;
                        if (this.rask.TryFindByName(serverTaskState.AgentServerName, out remoteAgentState))
                        {
                            foreach (SCMLib.ServerSessions.TaskState.Version0.ServerTaskState serverTaskState2 in forcedUpdateInfo.Servers.Values)
                            {
                                if (remoteAgentState.AgentAliases.Contains(serverTaskState2.AgentServerName))
                                {
                                    serverTaskState2.SavingAuditData = savingTime;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the saved time for one server, then checks whether the whole forced update is
        /// done. Completion runs under the lock, and the entry is not removed here;
        /// RemoveForcedUpdate does that.
        /// </summary>
        private void UpdateLastSavedAuditData(PlanServer planServer, DateTime savedTime, Ellavan.WSA.Common.ICancellationToken cancellationToken)
        {
            lock (this.forcedUpdateList)
            {
                ServerMonitor.ForcedUpdateInfo forcedUpdateInfo;
                if (this.forcedUpdateList.TryGetValue(planServer.MonitoringPlanId, out forcedUpdateInfo))
                {
                    SCMLib.ServerSessions.TaskState.Version0.ServerTaskState serverTaskState;
                    if (forcedUpdateInfo.Servers.TryGetValue(planServer.ServerName, out serverTaskState))
                    {
                        serverTaskState.LastSavedAuditData = savedTime;
                    }
                    // Any listed server still older than the request time ends the check early. An
                    // entry with no servers passes straight through and runs the completion
                    // routine.
                    foreach (SCMLib.ServerSessions.TaskState.Version0.ServerTaskState serverTaskState2 in forcedUpdateInfo.Servers.Values)
                    {
                        if (serverTaskState2.LastSavedAuditData < forcedUpdateInfo.Time)
                        {
                            return;
                        }
                    }
                    // The routine is given this.egj.Token, not the cancellationToken parameter.
                    forcedUpdateInfo.RunCompletitionRoutine(this, this.egj.Token);
                }
            }
        }

        /// <summary>
        /// Cancels the completion routine before dropping the entry, so a routine already scheduled
        /// for this plan is not left running. An unknown plan id does nothing.
        /// </summary>
        private void RemoveForcedUpdate(string planId)
        {
            lock (this.forcedUpdateList)
            {
                ServerMonitor.ForcedUpdateInfo forcedUpdateInfo;
                if (this.forcedUpdateList.TryGetValue(planId, out forcedUpdateInfo))
                {
                    forcedUpdateInfo.CancelCompletitionRoutine();
                    this.forcedUpdateList.Remove(planId);
                }
            }
        }

        /// <summary>
        /// Promotes the recorded saving time to the last saved time, without the completion check
        /// that UpdateLastSavedAuditData does. A missing plan entry or unlisted server leaves
        /// everything unchanged.
        /// </summary>
        private void CommitSavingAuditData(PlanServer planServer)
        {
            lock (this.forcedUpdateList)
            {
                ServerMonitor.ForcedUpdateInfo forcedUpdateInfo;
                if (this.forcedUpdateList.TryGetValue(planServer.MonitoringPlanId, out forcedUpdateInfo))
                {
                    SCMLib.ServerSessions.TaskState.Version0.ServerTaskState serverTaskState;
                    if (!forcedUpdateInfo.Servers.TryGetValue(planServer.ServerName, out serverTaskState))
                    {
                        return;
                    }
                    serverTaskState.LastSavedAuditData = serverTaskState.SavingAuditData;
                    // Like UpdateSavingAuditData, commits every server reached through an alias of
                    // the same agent. Each of those servers copies its own saving time.
                    if (serverTaskState.AgentServerName != null)
                    {
                        RemoteAgentState remoteAgentState;
                        if (this.rask.TryFindByName(serverTaskState.AgentServerName, out remoteAgentState))
                        {
                            foreach (SCMLib.ServerSessions.TaskState.Version0.ServerTaskState serverTaskState2 in forcedUpdateInfo.Servers.Values)
                            {
                                if (remoteAgentState.AgentAliases.Contains(serverTaskState2.AgentServerName))
                                {
                                    serverTaskState2.LastSavedAuditData = serverTaskState2.SavingAuditData;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the plan's task info and hands it to ehu. An unknown plan throws
        /// ArgumentOutOfRangeException, not a zero timeout.
        /// </summary>
        private TimeSpan GetAuditDataProcessingTimeout(string planId)
        {
            CTaskInfo ctaskInfo;
            if (!this.pik.TryFindTaskInfo(planId, out ctaskInfo))
            {
                throw new ArgumentOutOfRangeException("planId", planId, null);
            }
            return this.ehu(ctaskInfo);
        }

        /// <summary>
        /// Finishes a forced update for one plan. It flushes errors, starts waiting for uploads,
        /// sends the activity summary, and saves a session. It then waits up to an hour each for AD
        /// processing and for the audit data upload. The finally block always writes the end event,
        /// saves the state and restores the flush delay. The method returns quietly when the plan
        /// or its storage info is unknown.
        /// </summary>
        private void CompleteForcedUpdate(string planId, Ellavan.WSA.Common.ICancellationToken cancellationToken)
        {
            PlanInfo planInfo;
            if (!this.pik.Plans.TryGetValue(planId, out planInfo))
            {
                return;
            }
            IPlanStorageInfo planStorageInfo;
            if (!this.psik.TryFindPlanStorageInfo(planId, out planStorageInfo))
            {
                return;
            }
            IAsyncResult asyncResult = null;
            // Flushes aggregated errors first, so they reach the plan's listeners before the
            // summary is built.
            this.SeverityNoneErrorsAggregator.ForceFlush(planInfo);
            MpScopeErrorListener mpScopeErrorListener = new MpScopeErrorListener(this.GetMpDir(planId), this.pik, planId, StatusComponent.MpForced);
            // The MpForced component status at the end is taken from mpScopeErrorListener, so it
            // must take part in this composite.
            SCMLib.ServerSessions.Listeners.IErrorListener errorToWrite = ErrorOutputToListener.CreateCompositeErrorListener(new SCMLib.ServerSessions.Listeners.IErrorListener[]
            {
                planInfo.ErrorListener,
                mpScopeErrorListener,
                planInfo.SummaryErrorListener
            });
            SCMLib.ServerSessions.Listeners.IErrorListener errorListener = planInfo.CreateFilteredErrorListener(errorToWrite);
            try
            {
                // Zero delay while waiting; the finally block restores 30 seconds whether the wait
                // ends, times out or throws.
                this.egi.FlushDelay = TimeSpan.Zero;
                // Begins the upload wait before the summary work, and only waits on its handle
                // later. The finally block calls EndWaitForUpload only if this call returned a
                // result.
                asyncResult = planStorageInfo.ActivityQueueIo.BeginWaitForUpload(null, null);
                Tracer.TraceFormatInfo("[SUMMARY] Creating session for plan '{0}'.", new object[]
                {
                    planId
                });
                Tracer.TraceFormatInfo("[SUMMARY] Waiting for", new object[]
                {
                    planId,
                    planStorageInfo.EnqueCounter,
                    planStorageInfo.UploadCounter
                });
                CTaskInfo taskInfo = planInfo.TaskInfo;
                string nmcSessionPath = SessionHelper.GetNmcSessionPath(taskInfo.AuditArchivePath, taskInfo.ManagedObjectDirName);
                if (taskInfo.EnableActivitySummary)
                {
                    Tracer.TraceFormatInfo("[SUMMARY] Summary for plan '{0}' enabled on Required step - checking if plan was already run - #1", new object[]
                    {
                        planId
                    });
                    // Counted before SaveNmcSession below adds a new session. So firstRun is true
                    // only when no session was there before this update.
                    bool firstRun = SessionHelper.GetNmcSessions(nmcSessionPath).Count == 0;
                    string text = Funcs.Combine(this.GetMpTempDir(planId), Path.GetRandomFileName());
                    Tracer.TraceFormatInfo("[SUMMARY] Creating Activity report for plan '{0}'. status: {1}.", new object[]
                    {
                        planId,
                        planInfo.SummaryStatus
                    });
                    this.SendActivitySummaryEmail(planId, planInfo.SummaryStatus, cancellationToken, firstRun, !this.efr, text, errorListener);
                    // The toggles here only change the flag for later runs. An enabled summary
                    // with no email addresses is switched off, and a disabled one with addresses
                    // is switched on.
                    if (taskInfo.EmailAddresses.Count == 0)
                    {
                        Tracer.TraceFormatInfo("[SUMMARY] Summary for plan '{0}' does not tag email adresses - Activity Summary processing is disabled", new object[]
                        {
                            planId
                        });
                        taskInfo.EnableActivitySummary = false;
                    }
                }
                else
                {
                    Tracer.TraceFormatInfo("[SUMMARY] Summary for plan '{0}' disabled after Required step.", new object[]
                    {
                        planId
                    });
                    if (taskInfo.EmailAddresses.Count > 0)
                    {
                        Tracer.TraceFormatInfo("[SUMMARY] Summary for plan '{0}' tag email adresses - initializing Activity Summary processing", new object[]
                        {
                            planId
                        });
                        taskInfo.EnableActivitySummary = true;
                    }
                }
                Tracer.TraceFormatInfo("[sessions] Creating session for plan '{0}'.", new object[]
                {
                    planId
                });
                // A failed session save or cleanup is reported as a warning for the local server
                // and does not stop the update.
                try
                {
                    SessionHelper.SaveNmcSession(SessionHelper.CreateNmcSession(taskInfo), nmcSessionPath);
                    // Runs after the new session is saved, so the kept sessions include it.
                    SessionHelper.DeleteOldSessionsExceptTwo(taskInfo.AuditArchivePath, taskInfo.ManagedObjectDirName);
                }
                catch (Exception ex)
                {
                    string server = ServerHelper.GetServer();
                    errorListener.Add(new Error(SeverityLevel.Warning, server, string.Format(Resources.ErrorSaveSession, server, ex.Message)));
                    Tracer.TraceFormatInfo(Resources.ErrorSaveSession, new object[]
                    {
                        server,
                        string.Format("{0}\nSessionPath:{1}", ex, nmcSessionPath)
                    });
                }
                // The same one hour limit applies to each wait on its own, so the two waits
                // together can take up to two hours.
                TimeSpan timeout = TimeSpan.FromHours(1.0);
                if (planInfo.AcruxDataUploaded != null)
                {
                    Tracer.TraceFormatInfo("[SUMMARY] Waiting for completion of AD processing for plan '{0}'.", new object[]
                    {
                        planId
                    });
                    // WaitAny returns the lowest signalled index, so cancellation wins when it is
                    // set together with the AD signal. Each outcome is only traced; the method
                    // goes on in all cases.
                    int num = WaitHandle.WaitAny(new WaitHandle[]
                    {
                        cancellationToken.WaitHandle,
                        planInfo.AcruxDataUploaded
                    }, timeout);
                    if (num == WaitHandle.WaitTimeout)
                    {
                        Tracer.TraceFormatInfo("[SUMMARY] Timeout '{1}' occured while waiting for AD processing for plan '{0}'.", new object[]
                        {
                            planId,
                            timeout
                        });
                    }
                    else if (num == 0)
                    {
                        Tracer.TraceFormatInfo("[SUMMARY] Cancellation requested while waiting for AD processing for plan '{0}'.", new object[]
                        {
                            planId
                        });
                    }
                    else if (num == 1)
                    {
                        Tracer.TraceFormatInfo("[SUMMARY] Done waiting for AD processing for plan '{0}'.", new object[]
                        {
                            planId
                        });
                    }
                }
                Tracer.TraceFormatInfo("[SUMMARY] Waiting for audit data uploading for plan '{0}'.", new object[]
                {
                    planId
                });
                // Index 1 is the only case that shifts the last uploaded audit data. A timeout,
                // cancellation or uploader write error (index 2) leaves it as it was.
                int num2 = WaitHandle.WaitAny(new WaitHandle[]
                {
                    cancellationToken.WaitHandle,
                    asyncResult.AsyncWaitHandle,
                    this.egi.OutputWriteError
                }, timeout);
                switch (num2)
                {
                    case WaitHandle.WaitTimeout:
                        Tracer.TraceFormatInfo("[SUMMARY] Timeout '{1}' occured while waiting for audit data uploading for plan '{0}'.", new object[]
                        {
                            planId,
                            timeout
                        });
                        break;
                    case 0:
                        Tracer.TraceFormatInfo("[SUMMARY] Cancellation requested while waiting for audit data uploading for plan '{0}'.", new object[]
                        {
                            planId
                        });
                        break;
                    case 1:
                        Tracer.TraceFormatInfo("[SUMMARY] Done waiting for audit data uploading for plan '{0}'.", new object[]
                        {
                            planId
                        });
                        this.stsk.ShiftLastUploadedAuditData(planId);
                        break;
                    case 2:
                        Tracer.TraceFormatInfo("[SUMMARY] AuditData upload error in the Uploader for plan '{0}'.", new object[]
                        {
                            planId
                        });
                        break;
                }
                // A Completed summary is downgraded to Failed if any of the plan's servers found
                // in SitQueue has a failed Sit component. Other statuses are left as they are.
                if (planInfo.SummaryStatus == DataCollectionStatus.Completed)
                {
                    foreach (PlanServer planServer in planInfo.ServerCollection)
                    {
                        ServerState<IReadOnlyServerTaskState> serverState;
                        if (this.SitQueue.TryGetServerState(planServer, out serverState) && serverState.State.GetComponentStatus(SCMLib.ServerSessions.StatusComponent.Sit) == DataCollectionStatus.Failed)
                        {
                            planInfo.SummaryStatus = DataCollectionStatus.Failed;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Tracer.TraceFormatInfo("[SUMMARY] Cancellation requested for plan '{0}'.", new object[]
                {
                    planId
                });
            }
            finally
            {
                Tracer.TraceFormatInfo("[SUMMARY] Waiting for", new object[]
                {
                    planId,
                    planStorageInfo.EnqueCounter,
                    planStorageInfo.UploadCounter
                });
                if (asyncResult != null)
                {
                    planStorageInfo.ActivityQueueIo.EndWaitForUpload(asyncResult);
                }
                Tracer.TraceFormatInfo("[SUMMARY] All data has been saved after processing of request mode '{0}' for plan '{1}' - set summary status to 'Preparing' and prepare completion routine for forced update.", new object[]
                {
                    planId,
                    planInfo.SummaryStatus
                });
                // Written before the status is reset below, so the event reflects the real outcome
                // of this update.
                this.WriteEndDataCollectionEvent(planInfo.SummaryStatus, planInfo.TaskInfo.ManagedObjectUiName);
                // Resets the summary status after the event is written, so the next collection
                // starts from Completed. It is then saved with the plan state.
                planInfo.SummaryStatus = DataCollectionStatus.Completed;
                this.pik.TrySavePlanState(this.GetMpDir(planId), planId);
                this.pik.UpdateComponentStatus(this.GetMpDir(planId), planInfo, StatusComponent.MpForced, mpScopeErrorListener.Status);
                this.egi.FlushDelay = TimeSpan.FromSeconds(30.0);
            }
        }

        /// <summary>
        /// Maps the final status to one general event. Completed gives EndDataCollection,
        /// PartialCompleted gives the warning variant, and any other value (for example Failed)
        /// gives the with-errors variant.
        /// </summary>
        private void WriteEndDataCollectionEvent(DataCollectionStatus status, string managedObjectName)
        {
            DataCollectionStatus dataCollectionStatus = status;
            if (dataCollectionStatus != DataCollectionStatus.Completed && dataCollectionStatus != DataCollectionStatus.PartialCompleted)
            {
                this.ege.WriteGeneralEvent(GeneralEvents.EndDataCollectionWithErrors(managedObjectName));
            }
            else if (dataCollectionStatus == DataCollectionStatus.Completed)
            {
                this.ege.WriteGeneralEvent(GeneralEvents.EndDataCollection(managedObjectName));
            }
            else if (dataCollectionStatus == DataCollectionStatus.PartialCompleted)
            {
                this.ege.WriteGeneralEvent(GeneralEvents.EndDataCollectionWithWarning(managedObjectName));
            }
        }

        /// <summary>
        /// Gives false and a null directory when the plan has no task info. Otherwise it builds the
        /// path from the plan's audit archive path, managed object dir name and server name.
        /// </summary>
        private bool TryGetServerSessionDir(PlanServer planServer, out string sessionDir)
        {
            sessionDir = null;
            CTaskInfo ctaskInfo;
            if (!this.pik.TryFindTaskInfo(planServer.MonitoringPlanId, out ctaskInfo))
            {
                return false;
            }
            sessionDir = ServerSessionHelper.GetServerSessionDir(ctaskInfo.AuditArchivePath, ctaskInfo.ManagedObjectDirName, planServer.ServerName);
            return true;
        }

        /// <summary>
        /// Decides whether a server's audit data is too old and must be forced to the front of the
        /// discovery queue. Example: period 12h, last save 13h ago, so it is forced and returns
        /// true; last save 5h ago returns false.
        /// </summary>
        private bool TryForceDiscovery(ServerQueue<IReadOnlyServerTaskState> queue, PlanServer planServer, DateTime now, IReadOnlyServerTaskState state)
        {
            TimeSpan timeSpan = this.egu(planServer.MonitoringPlanId);
            if ((now - state.LastSavedAuditData).Duration() < timeSpan)
            {
                return false;
            }
            // A zero period is never below the gap, so it reaches here; zero then means forcing is
            // off and false is returned.
            if (timeSpan != TimeSpan.Zero)
            {
                Tracer.TraceFormatInfo("Discovery of '{0}' on server '{1}' was not performed for more than specified validity period {2} (DiscoveryDate: '{3}') - forcing update.", new object[]
                {
                    planServer.MonitoringPlanId,
                    planServer.ServerName,
                    timeSpan,
                    state.LastSavedAuditData.ToString("O")
                });
                this.UpdateLastAttempt(planServer, now, false);
                // True is returned even when the move fails, because the attempt time was already
                // updated.
                if (!queue.MoveFromWaitingToDiscoveryQueue(planServer))
                {
                    Tracer.TraceFormatInfo("Discovery for plan '{0}' on server '{1}' failed to be placed on the queue head for forced update.", new object[]
                    {
                        planServer.MonitoringPlanId,
                        planServer.ServerName
                    });
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same staleness rule as TryForceDiscovery, but for SIT data, using egv and
        /// UpdateSitTimes. Returns false on every path, including after requeueing.
        /// </summary>
        private bool TryForceSit(ServerQueue<IReadOnlyServerTaskState> queue, PlanServer planServer, DateTime now, IReadOnlyServerTaskState state)
        {
            TimeSpan timeSpan = (now - state.LastSavedSitData).Duration();
            TimeSpan timeSpan2 = this.egv(planServer.MonitoringPlanId);
            if (timeSpan < timeSpan2)
            {
                return false;
            }
            if (timeSpan2 != TimeSpan.Zero)
            {
                Tracer.TraceFormatInfo("SIT for '{0}' on server '{1}' was not performed for more than specified validity period {2} (SitDate: '{3}') - forcing update.", new object[]
                {
                    planServer.MonitoringPlanId,
                    planServer.ServerName,
                    timeSpan2,
                    state.LastSavedSitData.ToString("O")
                });
                this.UpdateSitTimes(planServer, now, false);
                if (!queue.MoveFromWaitingToDiscoveryQueue(planServer))
                {
                    Tracer.TraceFormatInfo("Forced SIT for plan '{0}' on server '{1}' failed to be placed on the queue head for forced update.", new object[]
                    {
                        planServer.MonitoringPlanId,
                        planServer.ServerName
                    });
                }
            }
            return false;
        }

        private void OnDiscoverySucceeded(PlanServer planServer)
        {
            this.stsk.UpdateDiscoverySuccessDate(planServer, System.DateTime.UtcNow);
        }

        /// <summary>
        /// Reports a discovery failure for a known server and then calls ehe with false. An unknown
        /// state or a false result from eht returns early, and ehe is not called.
        /// </summary>
        private void OnDiscoveryFailed(PlanServer planServer, string reason)
        {
            IReadOnlyServerTaskState state;
            if (!this.stsk.TryFindReadOnlyState(planServer, out state))
            {
                return;
            }
            SCMLib.ServerSessions.Listeners.IErrorListener eventListener;
            if (!this.eht(planServer, StatusComponent.Activity, false, out eventListener))
                return;

            // The failure time is only recorded when ehs returns true. Whether a forced update is
            // pending is passed in, so ehs can take it into account.
            if (this.ehs(planServer, state, this.IsForcedUpdatePending(planServer), reason, eventListener))
            {
                this.stsk.UpdateLastReportedDiscoveryFailure(planServer, DateTime.UtcNow);
            }
            this.ehe(planServer, false);
        }

        /// <summary>
        /// Same flow as OnDiscoveryFailed for the Sit component. It passes false for the pending
        /// flag, records its time through UpdateLastReportedDiscoveryFailure, and ends with ehb
        /// instead of ehe.
        /// </summary>
        private void OnSitFailed(PlanServer planServer, string reason)
        {
            IReadOnlyServerTaskState readOnlyServerTaskState;
            if (!this.stsk.TryFindReadOnlyState(planServer, out readOnlyServerTaskState))
            {
                return;
            }
            SCMLib.ServerSessions.Listeners.IErrorListener eventListener;
            if (!this.eht(planServer, StatusComponent.Sit, false, out eventListener))
            {
                return;
            }
            if (this.ehs(planServer, readOnlyServerTaskState, false, reason, eventListener))
            {
                this.stsk.UpdateLastReportedDiscoveryFailure(planServer, DateTime.UtcNow);
            }
            this.ehb(planServer, false);
        }

        /// <summary>
        /// Reports through ehs with true and ignores its result. The deployment attempt is marked
        /// unsuccessful under the server's agent name before ehe is called.
        /// </summary>
        private void OnAgentDeploymentFailed(PlanServer planServer, string reason)
        {
            IReadOnlyServerTaskState readOnlyServerTaskState;
            if (!this.stsk.TryFindReadOnlyState(planServer, out readOnlyServerTaskState))
            {
                return;
            }
            SCMLib.ServerSessions.Listeners.IErrorListener eventListener;
            if (!this.eht(planServer, StatusComponent.Agents, false, out eventListener))
            {
                return;
            }
            this.ehs(planServer, readOnlyServerTaskState, true, reason, eventListener);
            this.rask.UpdateLastCompletedAttemptToDeploy(readOnlyServerTaskState.AgentServerName, false);
            this.ehe(planServer, false);
        }

        /// <summary>
        /// processor must be a ServerProcessor; any other type makes the cast give null and the
        /// next line throw. The session copy is stored before the component statuses are updated.
        /// </summary>
        private void OnDiscoveryCompleted(PlanServer planServer, object processor)
        {
            ServerProcessor serverProcessor = processor as ServerProcessor;
            this.stsk.UpdateServerStateSession(planServer, serverProcessor.SessionCopy);
            this.egz(planServer, false, true);
            this.UpdateComponentStatus(SCMLib.ServerSessions.StatusComponent.Activity, planServer, serverProcessor.ActivityStatus, true);
            this.UpdateComponentStatus(SCMLib.ServerSessions.StatusComponent.AuditAutoConf, planServer, serverProcessor.AuditAutoConfStatus, true);
            IServerTaskState serverTaskState;
            // DateTime.MinValue means audit data was never saved, so no duration is recorded. egk
            // may be null, in which case the counter is skipped.
            if (this.stsk.TryFindState(planServer, out serverTaskState) && serverTaskState.LastSavedAuditData != DateTime.MinValue)
            {
                DateTime utcNow = DateTime.UtcNow;
                this.egk?.UpdateDurationCounter(planServer.MonitoringPlanId, "ActivityArchiveSaveDuration", utcNow - serverTaskState.LastSavedAuditData);
            }
            this.ehe(planServer, true);
        }

        /// <summary>
        /// processor must be a ServerAgentProcessor. A non-empty AgentId counts as success: the
        /// agent id and connection time are stored, and the deploy attempt is recorded as
        /// successful.
        /// </summary>
        private void OnAgentDeploymentCompleted(PlanServer planServer, object processor)
        {
            ServerAgentProcessor serverAgentProcessor = processor as ServerAgentProcessor;
            bool flag = !string.IsNullOrEmpty(serverAgentProcessor.AgentId);
            if (flag)
            {
                this.rask.UpdateAgentId(serverAgentProcessor.ServerName, serverAgentProcessor.AgentId, true);
                this.UpdateLastAgentConnection(serverAgentProcessor.AgentId, DateTime.UtcNow, true);
            }
            this.UpdateComponentStatus(SCMLib.ServerSessions.StatusComponent.Agents, planServer, serverAgentProcessor.Status, true);
            this.rask.UpdateLastCompletedAttemptToDeploy(serverAgentProcessor.ServerName, flag);
            // ehe is called with true only when the processor did not send a force.
            if (!serverAgentProcessor.ForceSent)
            {
                this.ehe(planServer, true);
            }
        }

        /// <summary>
        /// Lazily yields each node and disposes it when the caller asks for the next one. A node
        /// must not be used after moving on. Each node must implement IDisposable, or the cast
        /// throws. If the caller stops early, the last yielded node is not disposed here.
        /// </summary>
        internal static IEnumerable<IACNode> DisposeAfterEnumeration(IEnumerable<IACNode> nodes)
        {
            foreach (IACNode node in nodes)
            {
                yield return node;
                ((IDisposable)node).Dispose();
            }
        }
    }
}
