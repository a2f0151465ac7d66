/*
 * Runs a background thread that uploads saved server sessions (SIT data) for each registered plan
 * to that plan's host. Add registers a plan's endpoint and seeds its queue with sessions already
 * on disk, oldest first. The consumer's AddServerSnapshot copies a new snapshot into the task's
 * SIT folder, saves the session, enqueues it and signals the thread. Each pass uploads the head of
 * every non-empty plan queue in chunks, dequeues it only after success, then deletes its files.
 * When every queue is empty the thread sleeps until new work arrives or Stop cancels the token.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Ellavan.WSA.Common;
using SCMLib.Agent.Http;
using SCMLib.Agent.Http.Operations;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using SCMLib.ServerSessions.Version4;

namespace SCMLib.Agent.Impl
{
    public class SitUploader : ThreadWrapper, IDisposable
    {
        #region Payload

        /// <summary>
        /// One queued session, together with the plan and the task whose SIT folder holds its
        /// files.
        /// </summary>
        private sealed class ServerSessionData
        {
            private ServerSession serverSession;

            private string planId;

            private Guid taskId;

            public ServerSession ServerSession
            {
                get { return serverSession; }
            }

            public void SetServerSession(ServerSession value)
            {
                serverSession = value;
            }

            public string PlanId
            {
                get { return planId; }
            }

            public void SetPlanId(string value)
            {
                planId = value;
            }

            public Guid TaskId
            {
                get { return taskId; }
            }

            public void SetTaskId(Guid value)
            {
                taskId = value;
            }
        }


        /// <summary>
        /// Sorts ascending by session start time, so older sessions are uploaded first.
        /// </summary>
        private sealed class ServerSessionByTime : IComparer<ServerSessionData>
        {
            public int Compare(ServerSessionData left, ServerSessionData right)
            {
                return DateTime.Compare(left.ServerSession.SessionTime.Start, right.ServerSession.SessionTime.Start);
            }
        }


        /// <summary>
        /// Per-plan upload state. SessionData is shared by the consumer and the upload thread, and
        /// both lock on the queue object itself. Add stores the plan id in TaskId, and the thread
        /// passes it to GetMpTempDir.
        /// </summary>
        private sealed class UploadInfo
        {
            private string taskId;

            private string ip;

            private int port;

            private IErrorListener errors;

            private Queue<ServerSessionData> sessionData;

            public string TaskId
            {
                get { return taskId; }
            }

            public void SetTaskId(string value)
            {
                taskId = value;
            }

            public string Ip
            {
                get { return ip; }
            }

            public void SetIp(string value)
            {
                ip = value;
            }

            public int Port
            {
                get { return port; }
            }

            public void SetPort(int value)
            {
                port = value;
            }

            public IErrorListener Errors
            {
                get { return errors; }
            }

            public void SetErrors(IErrorListener value)
            {
                errors = value;
            }

            public Queue<ServerSessionData> SessionData
            {
                get { return sessionData; }
            }

            public void SetSessionData(Queue<ServerSessionData> value)
            {
                sessionData = value;
            }
        }


        private sealed class ServerSessionConsumer : IServerSessionConsumer
        {
            private SitUploader parent;

            public ServerSessionConsumer(SitUploader parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Throws if the plan was never added, if the session has no snapshots, or if no task
            /// matches the plan and server. Only the first snapshot file is copied, overwriting any
            /// earlier copy. The files are written before the session is enqueued, so the thread
            /// can always find them.
            /// </summary>
            public void AddServerSnapshot(ServerSession serverSession, string tempPath, string planId)
            {
                UploadInfo info;

                lock (parent.clientPlansToParse)
                {
                    if (!parent.clientPlansToParse.TryGetValue(planId, out info))
                    {
                        throw new ArgumentOutOfRangeException(ServerAgentResource.UploadInfoNotFoundKey, planId,
                            null);
                    }
                }

                if (serverSession.SystemSnapshots.Count == 0)
                    throw new ArgumentException();

                string sourceFileName = serverSession.SystemSnapshots[0].FileName;

                Guid taskId;

                if (
                    !TaskMonitor.TaskMonitorInstance.TryFindTaskByPlanServer(new SCMLib.HostImpl.Queue.PlanServer(planId,
                        serverSession.ServerName), out taskId))
                {
                    throw new ArgumentOutOfRangeException(ServerAgentResource.TaskNotFoundKey,
                        Funcs.CultureFormatter(CultureInfo.InvariantCulture, ServerAgentResource.TaskNotFound, planId, serverSession.ServerName), null);
                }

                string taskTempPath = AgentConfigurator.GetTaskSitDataPath(taskId);

                Directory.CreateDirectory(taskTempPath);
                File.Copy(Funcs.Combine(tempPath, sourceFileName), Funcs.Combine(taskTempPath, sourceFileName), true);

                ServerSessionLoader.SaveToFile(serverSession, Funcs.Combine(taskTempPath, serverSession.FileName));


                lock (info.SessionData)
                {
                    ServerSessionData data = new ServerSessionData();

                    data.SetPlanId(planId);
                    data.SetServerSession(serverSession);
                    data.SetTaskId(taskId);

                    info.SessionData.Enqueue(data);
                }

                // Wakes the upload thread if it is waiting because all queues were empty.
                parent.setEvent.Set();
            }
        }

        #endregion

        private ServerSessionConsumer consumer;

        private bool disposed;

        /// <summary>
        /// Auto-reset: several Sets before a wait collapse into one wake-up. That is enough because
        /// each pass rescans every queue.
        /// </summary>
        private AutoResetEvent setEvent = new AutoResetEvent(false);

        private Dictionary<string, UploadInfo> clientPlansToParse = new Dictionary<string, UploadInfo>();

        private SCMLib.ThreadManagement.CancellationTokenSource cts = new SCMLib.ThreadManagement.CancellationTokenSource();
        /// <summary>
        /// Pause after a failed upload before the thread moves on.
        /// </summary>
        readonly TimeSpan errorTimeout = TimeSpan.FromSeconds(30);

        public SitUploader()
        {
            consumer = new ServerSessionConsumer(this);
        }

        /// <summary>
        /// Throws if the plan id is already registered, since Dictionary.Add rejects duplicate
        /// keys. Existing sessions are loaded while the lock is held.
        /// </summary>
        internal void Add(string planId, string ip, int port, IErrorListener errorListener)
        {
            lock (clientPlansToParse)
            {
                UploadInfo info = new UploadInfo();

                info.SetIp(ip);
                info.SetPort(port);
                info.SetErrors(new ErrorsWoTargetListener(errorListener));
                info.SetTaskId(planId);
                info.SetSessionData(ItemsSorted(planId));

                clientPlansToParse.Add(planId, info);
                setEvent.Set();
            }
        }

        protected override void ThreadImpl()
        {
            ICancellationToken token = cts.Token;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    List<UploadInfo> values;
                    lock (clientPlansToParse)
                    {
                        // Copies the plans so Add and the consumer can take the lock while uploads
                        // run.
                        values = new List<UploadInfo>(clientPlansToParse.Values);
                    }

                    bool isGoEmpty = true;
                    foreach (UploadInfo info in values)
                    {
                        Queue<ServerSessionData> queue = info.SessionData;

                        lock (queue)
                        {
                            // At most one session per plan is uploaded per pass, so plans take
                            // turns instead of one plan draining first.
                            if (info.SessionData.Count == 0)
                            {
                                continue;
                            }
                        }

                        // Any non-empty queue forces another pass without waiting, including after
                        // a failed upload, so the failed item is retried next pass.
                        isGoEmpty = false;
                        try
                        {
                            token.ThrowIfCancellationRequested();

                            using (SCMLib.Agent.Http.ClientSession client = new SCMLib.Agent.Http.ClientSession(info.Ip, info.Port, true, AgentConfigurator.UseSSL2Host))
                            {
                                ServerSessionData top = null;

                                lock (queue)
                                {
                                    // Peeks rather than dequeues, so a failed upload leaves the
                                    // session at the head for retry.
                                    top = info.SessionData.Peek();
                                }
                                string tempRoot = TaskMonitor.TaskMonitorInstance.GetMpTempDir(info.TaskId);

                                UploadSitData(top, client, tempRoot, token);

                                lock (queue)
                                {
                                    info.SessionData.Dequeue();
                                }

                                // Files are removed only after a successful upload and dequeue; a
                                // failure keeps them on disk.
                                ServerSessionHelper.RemoveSessionData(AgentConfigurator.GetTaskSitDataPath(top.TaskId), top.ServerSession);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation ends the thread outright.
                            return;
                        }
                        catch (Exception ae)
                        {
                            Tracer.TraceFormatInfo(@"{0} {1}", info.TaskId, ae);
                            info.Errors.Add(new Error(SeverityLevel.Error, string.Empty, ae.Message));
                            // Waits up to 30 seconds, or less if cancelled, then continues with
                            // the next plan.
                            token.WaitHandle.WaitOne(errorTimeout);
                        }
                    }

                    // WaitAny returns 0 for the cancellation handle, which ends the loop; 1 for
                    // setEvent, which starts a new pass.
                    if (isGoEmpty == true && WaitHandle.WaitAny(new WaitHandle[] { token.WaitHandle, setEvent }) == 0)
                    {
                        break;
                    }
                }
                catch (Exception outerException)
                {
                    Tracer.TraceFormatInfo(ServerAgentResource.UploadSitThreadExceptionKey, outerException);
                    // Errors outside the per-plan handling are traced and followed by a 10-second
                    // pause before the next pass.
                    token.WaitHandle.WaitOne(10000);
                }
            }
        }

        /// <summary>
        /// Serializes the session into a random directory under tempRoot, then streams it in 256 KB
        /// messages that share one DataStreamId. Remainder carries the bytes still to send: a 600
        /// KB file goes out as 256, 256 and 88 KB with remainders 352256, 90112 and 0. The temp
        /// directory is removed in the finally block.
        /// </summary>
        private void UploadSitData(ServerSessionData serverData, ClientSession client, string tempRoot, ICancellationToken token)
        {
            AgentHelper helper = new AgentHelper(client);
            SendSitDataOperation.SitDataPayload messageParams = new SendSitDataOperation.SitDataPayload
            {
                AgentId = AgentConfigurator.AgentId,
                DataStreamId = Guid.NewGuid(),
                MonitoringPlanId = serverData.PlanId
            };

            TempPathCleaner cleaner = null;

            try
            {
                cleaner = new TempPathCleaner(Funcs.Combine(tempRoot, System.IO.Path.GetRandomFileName()));

                Directory.CreateDirectory(cleaner.TempDirectoryPath);

                string sitFilePath = Funcs.Combine(cleaner.TempDirectoryPath, ServerAgentResource.TempSitCopyFile);

                ServerSessionHelper.Serialize(serverData.ServerSession, AgentConfigurator.GetTaskSitDataPath(serverData.TaskId), sitFilePath);

                byte[] dataBuffer = new byte[256 * 1024];
                long totalReadBytes = 0;
                using (FileStream sitFile = new FileStream(sitFilePath, FileMode.Open))
                {
                    // An empty file sends no message at all, because the loop does not run when
                    // the length is 0.
                    while (totalReadBytes != sitFile.Length)
                    {
                        if (token.IsCancellationRequested)
                        {
                            // On cancellation a message with Remainder -1 is sent before throwing;
                            // it still carries the previous chunk's Data.
                            messageParams.Remainder = -1;
                            helper.SendSitData(messageParams);
                            token.ThrowIfCancellationRequested();
                        }

                        int readBytes = sitFile.Read(dataBuffer, 0, dataBuffer.Length);
                        // Copies exactly the bytes read, so the last short chunk is not padded
                        // with stale buffer contents.
                        messageParams.Data = new byte[readBytes];
                        Array.Copy(dataBuffer, messageParams.Data, readBytes);
                        totalReadBytes += readBytes;
                        messageParams.Remainder = sitFile.Length - totalReadBytes;
                        helper.SendSitData(messageParams);
                    }
                }
            }
            finally
            {
                if (cleaner != null)
                {
                    cleaner.Dispose();
                }
            }
        }

        public override void Stop()
        {
            base.Stop();
            // Cancelling also ends the thread's WaitAny and its error pauses early.
            cts.Cancel();
        }


        public IServerSessionConsumer Consumer
        {
            get { return consumer; }
        }

        /// <summary>
        /// Collects the saved sessions of every task the TaskMonitor lists under this plan and
        /// returns them oldest first. Sessions with equal start times have no guaranteed order,
        /// because List.Sort is unstable.
        /// </summary>
        private Queue<ServerSessionData> ItemsSorted(string planId)
        {
            Queue<ServerSessionData> result = new Queue<ServerSessionData>();

            List<ServerSessionData> files = new List<ServerSessionData>();

            foreach (KeyValuePair<Guid, string> task in TaskMonitor.TaskMonitorInstance.TaskList)
            {
                if (task.Value == planId)
                {
                    foreach (ServerSession session in ServerSessionHelper.GetServerSessions(AgentConfigurator.GetTaskSitDataPath(task.Key)))
                    {
                        ServerSessionData data = new ServerSessionData();

                        data.SetPlanId(task.Value);
                        data.SetServerSession(session);
                        data.SetTaskId(task.Key);

                        files.Add(data);
                    }
                }
            }

            files.Sort(new ServerSessionByTime());

            foreach (ServerSessionData data in files)
            {
                result.Enqueue(data);
            }

            return result;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the event and the cancellation source once; later calls do nothing. It does not
        /// stop the thread, so Stop should be called first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (setEvent != null)
                    {
                        setEvent.Close();
                    }

                    if (cts != null)
                    {
                        cts.Dispose();
                    }
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
