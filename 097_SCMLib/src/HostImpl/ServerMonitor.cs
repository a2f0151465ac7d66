/*
 * Moves monitored servers through a repeating cycle kept in three server queues (ActivityQueue,
 * SitQueue, AgentsQueue): waiting, queued for discovery, in discovery, queued for processing,
 * processing, and back to waiting. MoveWaiting admits waiting servers to the discovery queue.
 * PerformDiscovery settles finished or timed-out connection checks and then begins new ones up to
 * a cap. StartProcessing reaps processor threads that have stopped and then starts new processors
 * up to another cap. Each stage is one generic helper that takes callbacks, so a single loop
 * serves all three queues, and each queue supplies its own decisions, status updates and failure
 * handling.
 */
namespace SCMLib.HostImpl
{
    using Ellavan.WSA;
    using Ellavan.WSA.Common;
    using remotinghost;
    using SCMLib.HostImpl.Queue;
    using SCMLib.Impersonation;
    using SCMLib.ServerSessions;
    using SCMLib.ServerSessions.AgentState;
    using SCMLib.ServerSessions.TaskState.Version0;
    using SCMLib.TaskInfo.Version3;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class ServerMonitor : ThreadWrapper, IDisposable
    {
        /// <summary>
        /// For every waiting server whose plan still has task info, runs the queue's expiry
        /// callback first and its fallback only when the server is not due or the expiry callback
        /// returns false.
        /// </summary>
        private void MoveWaiting()
        {
            // Activity servers that are due are always admitted; the callback returns true so
            // TryForceDiscovery is not consulted for them.
            this.MoveFromWaitingToDiscoveryQueue<IReadOnlyServerTaskState>(this.ActivityQueue, (queue, server, now, state) =>
            {
                Tracer.TraceFormatInfo(StringTable.Get(-1183016645), new object[]
                {
                    server.MonitoringPlanId,
                    server.ServerName
                });
                // Recorded before the move, so the attempt time is updated even when the queue
                // refuses the move.
                UpdateLastAttempt(server, now, false);
                if (!queue.MoveFromWaitingToDiscoveryQueue(server))
                {
                    Tracer.TraceFormatInfo(StringTable.Get(-1183016455), new object[]
                    {
                        server.MonitoringPlanId,
                        server.ServerName
                    });
                }
                return true;
            }, this.TryForceDiscovery);
            // This expiry callback returns false, so TryForceSit decides for every Sit server,
            // whether or not CheckServerForStart reports it as due.
            this.MoveFromWaitingToDiscoveryQueue<IReadOnlyServerTaskState>(this.SitQueue, (queue, server, now, state) => false, this.TryForceSit);
            this.MoveFromWaitingToDiscoveryQueue<IReadOnlyServerTaskState>(this.AgentsQueue, (queue, server, now, state) =>
            {
                // An agents-queue entry whose agent is unknown to rask throws out of the whole
                // loop, so the servers after it in this pass are not visited.
                if (!rask.TryFindByName(state.AgentServerName, out var agentState))
                {
                    throw new ArgumentOutOfRangeException(StringTable.Get(-1183043339), state.AgentServerName, state.ServerName);
                }
                // The agent state is locked so the deploy timestamps read and written below stay
                // consistent with other users of the same agent object.
                lock (agentState)
                {
                    Tracer.TraceFormatInfo(StringTable.Get(-1183039428), new object[]
                    {
                        server.MonitoringPlanId,
                        server.ServerName,
                        state.AgentServerName
                    });
                    UpdateLastAttempt(server, now, false);
                    // When a path already exists for the plan, the server is left in waiting and
                    // no deploy attempt is recorded; true still suppresses the fallback callback.
                    if (this.CheckIfPathExistsForPlan(server, out var path))
                    {
                        Tracer.TraceFormatInfo(StringTable.Get(-1183038689), new object[]
                        {
                            server.MonitoringPlanId,
                            server.ServerName
                        });
                        return true;
                    }
                    Tracer.TraceFormatInfo(StringTable.Get(-1183039235), new object[]
                    {
                        server.MonitoringPlanId,
                        server.ServerName
                    });
                    // The deploy attempt is stamped before the move, which starts the redeploy
                    // interval that the fallback below measures from.
                    rask.UpdateLastAttemptToDeploy(agentState, now, false);
                    if (!queue.MoveFromWaitingToDiscoveryQueue(server))
                    {
                        Tracer.TraceFormatInfo(StringTable.Get(-1183039300), new object[]
                        {
                            server.MonitoringPlanId,
                            server.ServerName,
                            state.AgentServerName
                        });
                    }
                    return true;
                }
            }, (queue, server, now, state) =>
            {
                // Fallback for agent servers that are not due: forces a redeploy only when the
                // agent has gone quiet for long enough.
                if (!rask.TryFindByName(state.AgentServerName, out var agentState))
                {
                    throw new ArgumentOutOfRangeException(StringTable.Get(-1183043339), state.AgentServerName, state.ServerName);
                }
                lock (agentState)
                {
                    DateTime lastConnection = agentState.LastAgentConnection;
                    // Duration() makes both spans absolute, so a timestamp later than now still
                    // counts as elapsed time instead of a negative span.
                    TimeSpan sinceConnection = (now - lastConnection).Duration();
                    TimeSpan sinceDeploy = (now - agentState.LastAttemptToDeploy).Duration();
                    TimeSpan redeployInterval = this.GetAgentRedeployInterval(server.MonitoringPlanId);
                    TimeSpan connectionTimeout = this.GetAgentConnectionTimeout(server.MonitoringPlanId);
                    // All four conditions must hold, and a zero interval or zero timeout turns
                    // forced redeploy off. Example: interval 1h, timeout 10min, last deploy 2h ago
                    // and last connection 30min ago passes; a connection 5min ago does not.
                    if ((sinceDeploy >= redeployInterval) && (redeployInterval != TimeSpan.Zero) && (sinceConnection >= connectionTimeout) && (connectionTimeout != TimeSpan.Zero))
                    {
                        Tracer.TraceFormatInfo(StringTable.Get(-1183038504), new object[]
                        {
                            server.MonitoringPlanId,
                            server.ServerName,
                            state.AgentServerName,
                            connectionTimeout,
                            lastConnection.ToString(StringTable.Get(-1183016920))
                        });
                        rask.UpdateLastAttemptToDeploy(agentState, now, false);
                        if (!queue.MoveFromWaitingToDiscoveryQueue(server))
                        {
                            Tracer.TraceFormatInfo(StringTable.Get(-1183039300), new object[]
                            {
                                server.MonitoringPlanId,
                                server.ServerName,
                                state.AgentServerName
                            });
                        }
                        return true;
                    }
                    // When no redeploy is forced, an agent that connected within the timeout and
                    // not before the last completed deploy marks the Agents component Completed.
                    if ((sinceConnection <= connectionTimeout) && (lastConnection >= agentState.LastCompletedAttemptToDeploy))
                    {
                        UpdateComponentStatus(ServerSessions.StatusComponent.Agents, server, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State.Completed, true);
                    }
                    // The caller ignores this return value; false only means the server stays in
                    // waiting.
                    return false;
                }
            });
        }

        /// <summary>
        /// Walks the waiting queue in time order. A plan with no task info is traced and skipped,
        /// so its servers stay in waiting.
        /// </summary>
        internal void MoveFromWaitingToDiscoveryQueue<T>(
          ServerQueue<T> queue,
          Func<ServerQueue<T>, PlanServer, DateTime, T, bool> func1ServerWaitingTimeExpired,
          Func<ServerQueue<T>, PlanServer, DateTime, T, bool> func2ServerCheckForStart)
          where T : ICloneable
        {
            foreach (KeyValuePair<PlanServer, ServerState<T>> keyValuePair in queue.SortWaitingQueueByTime())
            {
                PlanServer key = keyValuePair.Key;
                T state = keyValuePair.Value.State;
                CTaskInfo taskInfo;
                if (!this.pik.TryFindTaskInfo(key.MonitoringPlanId, out taskInfo))
                {
                    Tracer.TraceFormatInfo(StringTable.Get(-1183016682), new object[]
                    {
                        key.MonitoringPlanId
                    });
                }
                else
                {
                    // One UtcNow per server is shared by both callbacks, so their time checks and
                    // stamps agree.
                    DateTime dateTime = DateTime.UtcNow;
                    // Short-circuit order matters: func1 runs only when CheckServerForStart is
                    // true, and func2 runs when that check fails or func1 returns false.
                    if (!this.CheckServerForStart(key) || !func1ServerWaitingTimeExpired(queue, key, dateTime, state))
                        func2ServerCheckForStart(queue, key, dateTime, state);
                }
            }
        }

        /// <summary>
        /// Settles servers in discovery. Completed checks go to the processing queue, and failed or
        /// timed-out checks go back to waiting and are reported. Checks that are still pending are
        /// left for a later pass.
        /// </summary>
        internal static void MoveFromDiscoveryToProcessingQueue<T>(
          ServerQueue<T> queue,
          Action<PlanServer> actionOnServerOnline,
          Action<PlanServer, string> actionOnDiscoveryFail)
          where T : ICloneable
        {
            // Works on a copy because the moves below change the discovery set while it is
            // enumerated.
            foreach (KeyValuePair<PlanServer, IServerDiscoveryState> keyValuePair in queue.CopyServersInDiscovery())
            {
                PlanServer key = keyValuePair.Key;
                IServerDiscoveryState serverDiscoveryState = keyValuePair.Value;
                if (serverDiscoveryState.IsCompleted)
                {
                    try
                    {
                        // Ends the connection first. If that throws, control goes to the catch
                        // below and the server returns to waiting instead of advancing.
                        serverDiscoveryState.EndConnection(true);
                        Tracer.TraceFormatInfo(StringTable.Get(-1183042907), new object[]
                        {
                            key.MonitoringPlanId,
                            key.ServerName,
                            serverDiscoveryState.Server,
                            queue.QueueName
                        });
                        if (queue.MoveFromDiscoveryToProcessingQueue(key))
                        {
                            // The online callback has its own try, so a failing callback is only
                            // traced and does not push an already-advanced server back to waiting.
                            try
                            {
                                actionOnServerOnline(key);
                            }
                            catch (Exception ex)
                            {
                                Tracer.TraceFormatInfo(string.Format(StringTable.Get(-1183036060), key.MonitoringPlanId, key.ServerName, ex), Array.Empty<object>());
                            }
                        }
                        else
                        {
                            Tracer.TraceFormatInfo(StringTable.Get(-1183035954), new object[]
                            {
                                key.MonitoringPlanId,
                                key.ServerName,
                                serverDiscoveryState.Server,
                                queue.QueueName
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo(StringTable.Get(-1183036012), new object[]
                        {
                            key.MonitoringPlanId,
                            key.ServerName,
                            serverDiscoveryState.Server,
                            ex.Message
                        });
                        // The failure callback runs even if the move back to waiting is refused.
                        if (!queue.MoveFromDiscoveryToWaitingQueue(key))
                        {
                            Tracer.TraceFormatInfo(StringTable.Get(-1183036333), new object[]
                            {
                                key.MonitoringPlanId,
                                key.ServerName,
                                serverDiscoveryState.Server,
                                queue.QueueName
                            });
                        }
                        actionOnDiscoveryFail(key, ex.Message);
                    }
                }
                else if (serverDiscoveryState.IsTimeOut)
                {
                    Tracer.TraceFormatInfo(StringTable.Get(-1183036358), new object[]
                    {
                        key.MonitoringPlanId,
                        key.ServerName,
                        serverDiscoveryState.Server
                    });
                    if (!queue.MoveFromDiscoveryToWaitingQueue(key))
                    {
                        Tracer.TraceFormatInfo(StringTable.Get(-1183036333), new object[]
                        {
                            key.MonitoringPlanId,
                            key.ServerName,
                            serverDiscoveryState.Server,
                            queue.QueueName
                        });
                    }
                    // A TimeoutException is built only for its standard message, so timeouts reach
                    // the failure callback in the same form as other errors.
                    actionOnDiscoveryFail(key, new TimeoutException().Message);
                }
            }
        }

        /// <summary>
        /// Begins new discovery connections in queue time order until DiscoveryActiveCount reaches
        /// serversInDiscoveryMaxCount. Example: a cap of 5 with 5 active begins none.
        /// </summary>
        internal static void MoveFromDiscoveryQueueToDiscovery<T>(
          ServerQueue<T> queue,
          int serversInDiscoveryMaxCount,
          Func<PlanServer, PlanInfo, string> funcGetDeploymentServerName)
          where T : ICloneable
        {
            foreach (PlanServer planServer in queue.SortDiscoveryQueueByTime().Select(kp => kp.Key))
            {
                if (queue.DiscoveryActiveCount >= serversInDiscoveryMaxCount)
                    break;
                // The callback is always given a null PlanInfo here; a null result makes the check
                // connect to the plan server's own name.
                string deploymentServerName = funcGetDeploymentServerName(planServer, null);
                IServerDiscoveryState discoveryState = ServerDiscoveryState.CreateInstance(deploymentServerName ?? planServer.ServerName, eft);
                if (!queue.MoveFromDiscoveryQueueToDiscovery(planServer, discoveryState))
                {
                    Tracer.TraceFormatInfo(
                        StringTable.Get(-1183036180),
                        new object[]
                        {
                            planServer.MonitoringPlanId,
                            planServer.ServerName,
                            deploymentServerName,
                            queue.QueueName
                        });
                    // A refused move leaves the new state unowned, so it is disposed here instead
                    // of leaking its connection resources.
                    discoveryState.Dispose();
                }
                else
                {
                    // The connection begins only after the queue holds the state, so any later
                    // pass that copies the discovery set can see and settle it.
                    discoveryState.BeginConnection();
                    Tracer.TraceFormatInfo(StringTable.Get(-1183035570),
                        new object[]
                        {
                            planServer.MonitoringPlanId,
                            planServer.ServerName,
                            deploymentServerName
                        });
                }
            }
        }

        /// <summary>
        /// Settles finished discoveries on all three queues before beginning new ones in the same
        /// pass. Activity success runs OnDiscoverySucceeded, Sit and agents success do nothing, and
        /// each queue has its own failure handler.
        /// </summary>
        private void PerformDiscovery(ICancellationToken cancelationToken)
        {
            ServerMonitor.MoveFromDiscoveryToProcessingQueue<IReadOnlyServerTaskState>(this.ActivityQueue, this.OnDiscoverySucceeded, this.OnDiscoveryFailed);
            ServerMonitor.MoveFromDiscoveryToProcessingQueue<IReadOnlyServerTaskState>(this.SitQueue, _ => { }, this.OnSitFailed);
            ServerMonitor.MoveFromDiscoveryToProcessingQueue<IReadOnlyServerTaskState>(this.AgentsQueue, _ => { }, this.OnAgentDeploymentFailed);
            // Activity and Sit discover the server itself, while agents discover the machine
            // returned by GetAgent. All three share the cap efy.
            ServerMonitor.MoveFromDiscoveryQueueToDiscovery<IReadOnlyServerTaskState>(this.ActivityQueue, this.efy, (serverId, _) => null);
            ServerMonitor.MoveFromDiscoveryQueueToDiscovery<IReadOnlyServerTaskState>(this.SitQueue, this.efy, (serverId, _) => null);
            ServerMonitor.MoveFromDiscoveryQueueToDiscovery<IReadOnlyServerTaskState>(this.AgentsQueue, this.efy, new Func<PlanServer, PlanInfo, string>(this.GetAgent));
        }

        /// <summary>
        /// Reaps processing entries whose thread is no longer alive and returns them to waiting.
        /// The handler gets the finished thread so it can read results from it.
        /// </summary>
        internal static void MoveFromProcessingToWaiting<T>(
          ServerQueue<T> queue,
          Action<PlanServer, object> actionHandleThreadStatus)
          where T : ICloneable
        {
            // Iterates a copy because entries are moved out while looping.
            foreach (KeyValuePair<PlanServer, ThreadWrapper> keyValuePair in queue.CopyServersInProcessing())
            {
                if (!keyValuePair.Value.IsAlive)
                {
                    if (!queue.MoveFromProcessingToWaiting(keyValuePair.Key))
                    {
                        Tracer.TraceFormatInfo(
                            StringTable.Get(-1183035638),
                            new object[]
                            {
                                keyValuePair.Key.MonitoringPlanId,
                                keyValuePair.Key.ServerName,
                                queue.QueueName
                            });
                    }
                    Tracer.TraceFormatInfo(StringTable.Get(-1183035430), new object[]
                    {
                        keyValuePair.Key.MonitoringPlanId,
                        keyValuePair.Key.ServerName,
                        queue.QueueName
                    });
                    // The handler runs even when the move to waiting is refused, so status is
                    // still reported.
                    actionHandleThreadStatus(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }

        /// <summary>
        /// Reaps finished processors on all three queues before starting new ones, so a server that
        /// just finished is back in waiting before new processors are admitted in this pass.
        /// </summary>
        private void StartProcessing(ICancellationToken cancelationToken, RemoteActivatorManager activatorManager)
        {
            ServerMonitor.MoveFromProcessingToWaiting<IReadOnlyServerTaskState>(this.ActivityQueue, this.OnDiscoveryCompleted);
            // Sit completion copies the processor's own Status into the Sit component and then
            // refreshes the critical-error status for the server.
            ServerMonitor.MoveFromProcessingToWaiting<IReadOnlyServerTaskState>(this.SitQueue, (key, thread) =>
            {
                ServerSitProcessor serverSitProcessor = thread as ServerSitProcessor;
                UpdateComponentStatus(StatusComponent.Sit, key, serverSitProcessor.Status, true);
                this.UpdateCriticalErrorsStatus(key, true);
            });
            ServerMonitor.MoveFromProcessingToWaiting<IReadOnlyServerTaskState>(this.AgentsQueue, this.OnAgentDeploymentCompleted);
            this.ProcessActivity(cancelationToken, activatorManager);
            this.ProcessSit(cancelationToken);
            this.ProcessAgentSit(cancelationToken);
        }

        /// <summary>
        /// Starts activity processors through ServerProcessorFactory. Like the Sit and agent
        /// variants below, it shares the cap efx and passes a no-op after-start action.
        /// </summary>
        private void ProcessActivity(ICancellationToken cancelationToken, RemoteActivatorManager connectionManager)
        {
            this.ProcessPlans<ServerProcessor>(this.ActivityQueue, this.efx, (serverId, state, planInfo) => this.ServerProcessorFactory(serverId, state, planInfo, cancelationToken, connectionManager), (serverId, state, planInfo, processor) => { });
        }

        private void ProcessSit(ICancellationToken cancelationToken)
        {
            this.ProcessPlans<ServerSitProcessor>(this.SitQueue, this.efx, (serverId, state, planInfo) => this.SitServerProcessorFactory(serverId, state, planInfo, cancelationToken), (serverId, state, planInfo, processor) => { });
        }

        private void ProcessAgentSit(ICancellationToken cancelationToken)
        {
            this.ProcessPlans<ServerAgentProcessor>(this.AgentsQueue, this.efx, (serverId, state, planInfo) => this.AgentServerProcessorFactory(serverId, state, planInfo, cancelationToken), (serverId, state, planInfo, processor) => { });
        }

        /// <summary>
        /// Starts processors for queued servers in time order until ActiveCount reaches
        /// serversInProcessingMax. Servers whose plan is missing from pik.Plans, or for which the
        /// factory returns null, are skipped and stay queued.
        /// </summary>
        private void ProcessPlans<TProcessor>(
          BaseServerQueue<IReadOnlyServerTaskState> queue,
          int serversInProcessingMax,
          Func<PlanServer, ServerState<IReadOnlyServerTaskState>, IPlanInfo, TProcessor> funcStart,
          Action<PlanServer, ServerState<IReadOnlyServerTaskState>, IPlanInfo, TProcessor> actionAfterProcessorStart)
          where TProcessor : ThreadWrapper
        {
            foreach (KeyValuePair<PlanServer, ServerState<IReadOnlyServerTaskState>> keyValuePair in queue.SortProcessingQueueByTime())
            {
                PlanServer key = keyValuePair.Key;
                ServerState<IReadOnlyServerTaskState> state = keyValuePair.Value;
                if (queue.ActiveCount >= serversInProcessingMax)
                    break;
                PlanInfo planInfo;
                if (!this.pik.Plans.TryGetValue(state.MonitoringPlanId, out planInfo))
                {
                    Tracer.TraceFormatInfo(StringTable.Get(-1183016682), new object[]
                    {
                        state.MonitoringPlanId
                    });
                }
                else
                {
                    TProcessor processor = funcStart(key, state, planInfo);
                    if (processor != null)
                    {
                        // The processor is registered in the queue before it is started; if
                        // registration is refused it is never started.
                        if (!queue.MoveFromProcessingQueueToProcessing(key, processor))
                        {
                            Tracer.TraceFormatInfo(
                                StringTable.Get(-1183035518),
                                new object[]
                                {
                                    key.MonitoringPlanId,
                                    key.ServerName,
                                    queue.QueueName
                                });
                        }
                        else
                        {
                            actionAfterProcessorStart(key, state, planInfo, processor);
                            // Under unit tests no thread is started and no impersonation takes
                            // place, but the success trace below is still written.
                            if (!UnitTestDetector.IsInUnitTest)
                            {
                                ImpersonationToken token = null;
                                try
                                {
                                    if (!planInfo.TryCopyImpersonationTokenByServer(state.ServerName, out token))
                                    {
                                        Tracer.TraceFormatInfo(StringTable.Get(-1183035823), new object[]
                                        {
                                            state.MonitoringPlanId,
                                            state.ServerName
                                        });
                                        // Without a token the processor is not started and the
                                        // success trace is skipped; the finally block still runs.
                                        continue;
                                    }
                                    // Start runs inside the impersonation context, so the new
                                    // thread is launched under the plan's identity for that
                                    // server.
                                    using (new ImpersonationContext(token))
                                    {
                                        processor.Start();
                                    }
                                }
                                finally
                                {
                                    // The copied token is disposed after Start returns, or after a
                                    // failure, and is null-safe when no copy was made.
                                    token?.Dispose();
                                }
                            }
                            Tracer.TraceFormatInfo(
                                StringTable.Get(-1183035877),
                                new object[]
                                {
                                    key.MonitoringPlanId,
                                    key.ServerName,
                                    queue.QueueName
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing while the server is in processing. Otherwise it
        /// removes the server from the queue and returns true. The component is marked Completed
        /// only if a removal actually happened, but true is returned even when there was nothing to
        /// remove.
        /// </summary>
        private bool CheckAndDeleteFromProcessing<T>(
          BaseServerQueue<T> queue,
          PlanServer key,
          StatusComponent component)
          where T : IReadOnlyBaseTaskState
        {
            if (queue.IsServerInProcessing(key))
            {
                Tracer.TraceInfo(StringTable.Get(-1183035699) + key.MonitoringPlanId + StringTable.Get(-1183035688) + key.ServerName + StringTable.Get(-1183035750) + queue.QueueName + StringTable.Get(-1183009011));
                return false;
            }
            if (queue.RemoveServerFromQueue(key))
            {
                Tracer.TraceInfo(StringTable.Get(-1183035699) + key.MonitoringPlanId + StringTable.Get(-1183035688) + key.ServerName + StringTable.Get(-1183035666) + queue.QueueName + StringTable.Get(-1183009011));
                UpdateComponentStatus(component, key, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State.Completed, false);
            }
            return true;
        }
    }
}
