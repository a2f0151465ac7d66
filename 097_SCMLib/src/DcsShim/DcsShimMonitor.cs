/*
 * Tracks external shim processes that announce themselves through a listener, starting the
 * matching collection on the server monitor and recording each process under its DcsShimData key.
 * A polling loop on the monitor's own thread checks every recorded process about once a second,
 * writes the collection status through the status updater, and drops finished entries. The
 * shimProcesses dictionary is shared between the listener callbacks and that loop, so every access
 * takes a lock on it. The listener is started when the thread begins and stopped only after a stop
 * request ends the loop.
 */
using Ellavan.AuditCore;
using SCMLib.ConfServer.DataCollection;
using SCMLib.HostImpl;
using SCMLib.Impl;
using System;
using System.Collections.Generic;
using System.Threading;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.DcsShim
{
    public class DcsShimMonitor : ThreadWrapper
    {
        private DataCollectionStatusUpdater statusUpdater;
        private DcsShimListener listener;
        private DcsShimListenerServer listenerServer;
        private ServerMonitor serverMonitor;
        /// <summary>
        /// Keys are matched by DcsShimDataEqualityComparer, so a second start event for an equal
        /// key replaces the first entry instead of adding one.
        /// </summary>
        private Dictionary<DcsShimData, DcsShimProcess> shimProcesses = new Dictionary<DcsShimData, DcsShimProcess>(new DcsShimDataEqualityComparer());

        public DcsShimMonitor(ServerMonitor sm)
        {
            serverMonitor = sm;
            statusUpdater = new DataCollectionStatusUpdater(ConfigServerFactory.GetInstance());
            // The listener calls IsShimRunning to ask whether a given shim key and process id are
            // currently recorded here.
            listener = new DcsShimListener(new DcsShimListener.DcsShimCheckStateCallback(IsShimRunning));
            listener.DcsEvent += new DcsShimListener.DcsShimStartEventHandler(OnDcsShimStart);
            listenerServer = new DcsShimListenerServer();
        }

        protected override void ThreadImpl()
        {
            try
            {
                // A failure to start listening is only traced; the polling loop still runs over
                // whatever entries exist.
                listenerServer.StartListening(listener);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Unable to start DcsShim listener: {0}", new object[]
                {
                    ex
                });
            }
            while (!IsStopRequested)
            {
                try
                {
                    lock (shimProcesses)
                    {
                        // The loop iterates a copy because FinishCollection removes entries from
                        // shimProcesses, and changing a dictionary while enumerating it throws;
                        // the lock is re-entrant, so FinishCollection can take it again from here.
                        foreach (KeyValuePair<DcsShimData, DcsShimProcess> current in new Dictionary<DcsShimData, DcsShimProcess>(shimProcesses))
                        {
                            DcsShimData key = current.Key;
                            DcsShimProcess value = current.Value;
                            Dictionary<string, DataCollectionStatus> itemStatuses = GetItemStatuses(key.MpId, key.ItemId);
                            // A zero timeout makes this a non-blocking check: true when the shim
                            // process has exited or its cancellation event is set.
                            if (value.WaitForCancel(0))
                            {
                                Tracer.TraceInfo(key.ToString() + " exited");
                                // Status shims report under the audit-status node, Activity and
                                // Sit shims under the audit node.
                                StatusNodeName statusNodeName = (key.DataType == DataType.Status) ? StatusNodeName.WindowsServerAuditStatus : StatusNodeName.WindowsServerAudit;
                                statusUpdater.SetCollectionState(key.MpId, GetMpStatus(key.MpId), itemStatuses, statusNodeName);
                                FinishCollection(key);
                                continue;
                            }
                            // Reached only for shims still running; apart from an Activity shim
                            // during a forced run, every case below finishes the entry, so it is
                            // gone on the next pass.
                            switch (key.DataType)
                            {
                                case DataType.Activity:
                                    if (serverMonitor.IsForceInProgress(key.MpId))
                                    {
                                        // Items are emptied so that only the MP-level
                                        // RunInProgress state is written; the entry stays recorded
                                        // and is checked again on the next pass.
                                        itemStatuses.Clear();
                                        statusUpdater.SetCollectionState(key.MpId, DataCollectionStatus.RunInProgress, itemStatuses, StatusNodeName.WindowsServerAudit);
                                    }
                                    else
                                    {
                                        Tracer.TraceFormatInfo(key.ToString() + " still running. Must've been started by a previous instance, or has crashed.", new object[0]);
                                        statusUpdater.SetCollectionState(key.MpId, GetMpStatus(key.MpId), itemStatuses, StatusNodeName.WindowsServerAudit);

                                        Tracer.TraceFormatInfo("Set MP {0} status to {1}, on exiting ", new object[] { key.MpId, GetMpStatus(key.MpId) });
                                        foreach (var tstatus in itemStatuses)
                                        {
                                            Tracer.TraceFormatInfo("   item {0} status to {1}, on exiting ", new object[] { tstatus.Key, tstatus.Value });
                                        }

                                        FinishCollection(key);
                                    }
                                    break;
                                case DataType.Sit:
                                    FinishCollection(key);
                                    break;
                                case DataType.Status:
                                    statusUpdater.SetCollectionState(key.MpId, GetMpStatus(key.MpId), itemStatuses, StatusNodeName.WindowsServerAuditStatus);
                                    Tracer.TraceFormatInfo(key.ToString() + " still running. Must've been started by a previous instance, or has crashed.", new object[0]);
                                    FinishCollection(key);
                                    break;
                                default:
                                    // This throw is caught below, so an unsupported type is traced
                                    // and the loop pauses before its next pass.
                                    throw new Exception(string.Format("Internal error. DataType {0} is not supported", key.DataType));
                            }
                        }
                    }
                }
                catch (Exception ex2)
                {
                    Tracer.TraceFormatInfo("Exception caught in DcsShimMonitor thread: {0}", new object[]
                    {
                        ex2
                    });
                    // After an exception the thread waits 10 seconds here and then 1 more in the
                    // finally block, so about 11 seconds pass before the next attempt.
                    Thread.CurrentThread.Join(10000);
                }
                finally
                {
                    // Joining the current thread with a timeout never completes early, so it acts
                    // as a one-second pause between passes.
                    Thread.CurrentThread.Join(1000);
                }
            }
            try
            {
                // Stopping happens only after the loop ends, so start events keep arriving for as
                // long as the thread runs.
                listenerServer.StopListening();
            }
            catch (Exception ex3)
            {
                Tracer.TraceFormatInfo("Exception stopping DcsShim listener: {0}", new object[]
                {
                    ex3
                });
            }
        }

        /// <summary>
        /// True only when the key is recorded and its process id matches; with pid 4100 stored,
        /// asking for 4100 gives true and 4200 gives false.
        /// </summary>
        private bool IsShimRunning(DcsShimData data, int processId)
        {
            lock (shimProcesses)
            {
                DcsShimProcess dcsShimProcess;
                if (!shimProcesses.TryGetValue(data, out dcsShimProcess))
                {
                    return false;
                }
                return dcsShimProcess.Id == processId;
            }
        }

        private void OnDcsShimStart(object sender, DcsShimInfo info, DcsShimData data)
        {
            Tracer.TraceInfo("DCS shim starting for: " + data.ToString());
            switch (data.DataType)
            {
                case DataType.Activity:
                    // A forced Activity request is dropped while a forced run is already in
                    // progress for that MP, and in that case the shim is not recorded.
                    if (data.Force)
                    {
                        if (serverMonitor.IsForceInProgress(data.MpId))
                        {
                            Tracer.TraceFormatInfo(data.ToString() + " is running out of turn now. Unable to collect immediately. Ignoring request.", new object[0]);
                            return;
                        }
                        serverMonitor.Force(data.MpId);
                        Tracer.TraceInfo(data.ToString() + ": Collecting immediately");
                    }
                    else
                    {
                        serverMonitor.CollectActivityOutOfTurn(data.MpId, data.ItemId);
                    }
                    break;
                case DataType.Sit:
                    serverMonitor.CollectSitOutOfTurn(data.MpId, data.ItemId);
                    break;
                case DataType.Status:
                    // Status shims trigger no collection; they are only recorded so the loop can
                    // report their status.
                    break;
                default:
                    // Thrown before AddDcsShim, so a shim with an unsupported type is never
                    // recorded.
                    throw new Exception(string.Format("Internal error. DataType {0} is not supported", data.DataType));
            }
            AddDcsShim(info, data);
            Tracer.TraceInfo("DCS shim started successfully for: " + data.ToString());
        }

        /// <summary>
        /// Disposes the process wrapper and removes the entry; returns false without side effects
        /// when the key is not recorded.
        /// </summary>
        private bool FinishCollection(DcsShimData data)
        {
            Tracer.TraceInfo("Finishing collection: " + data.ToString());
            lock (shimProcesses)
            {
                DcsShimProcess dcsShimProcess;
                if (shimProcesses.TryGetValue(data, out dcsShimProcess))
                {
                    dcsShimProcess.Dispose();
                    shimProcesses.Remove(data);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any existing entry for an equal key is disposed and replaced by a wrapper for the newly
        /// reported process.
        /// </summary>
        private bool AddDcsShim(DcsShimInfo info, DcsShimData data)
        {
            try
            {
                lock (shimProcesses)
                {
                    DcsShimProcess dcsShimProcess;
                    if (shimProcesses.TryGetValue(data, out dcsShimProcess))
                    {
                        shimProcesses.Remove(data);
                        dcsShimProcess.Dispose();
                        Tracer.TraceInfo("Old DcsShim process was removed for: " + data.ToString());
                    }
                    // Construction throws if the process id is no longer running or the named
                    // event cannot be opened; the catch then returns false, and any old entry for
                    // this key has already been removed.
                    dcsShimProcess = new DcsShimProcess(info.ShimProcessId, info.CancellationEventName);
                    shimProcesses[data] = dcsShimProcess;
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(data.ToString() + ": Error adding new DcsShim - {0}", new object[]
                {
                    ex
                });
                return false;
            }
            return true;
        }

        private DataCollectionStatus GetMpStatus(string mpId)
        {
            DataCollectionStatus result;
            if (serverMonitor.TryGetStatus(mpId, out result))
            {
                return result;
            }
            // An MP with no status known to the server monitor is reported as Failed.
            return DataCollectionStatus.Failed;
        }

        /// <summary>
        /// Narrows the MP's item statuses to one item when possible: with {a: X, b: Y}, itemId "b"
        /// gives a new {b: Y}, while a null itemId or "c" gives both entries.
        /// </summary>
        private Dictionary<string, DataCollectionStatus> GetItemStatuses(string mpId, string itemId)
        {
            Dictionary<string, DataCollectionStatus> result;
            if (serverMonitor.TryGetItemStatus(mpId, out result))
            {
                if (itemId != null && result.ContainsKey(itemId))
                {
                    DataCollectionStatus status = result[itemId];
                    result = new Dictionary<string, DataCollectionStatus>
                    {
                        [itemId] = status
                    };
                }
                return result;
            }
            // No item statuses for the MP yields an empty dictionary, so callers never receive
            // null.
            return new Dictionary<string, DataCollectionStatus>();
        }
    }
}
