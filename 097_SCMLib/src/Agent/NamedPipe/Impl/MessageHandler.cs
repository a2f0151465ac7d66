/*
 * Runs the agent's named-pipe server. ThreadImpl starts the worker threads and creates one pipe
 * instance per allowed connection, each wrapped in a HostSession. It then polls every 500 ms,
 * moving sessions between three collections: oldSessions waiting for a client, activeSessions
 * opened and polled for data, and the sessionsForProcess queue holding sessions with a message
 * ready. Workers wait on _messagesReady, dequeue a session, read its message, pass it to
 * _opManager, send any reply, and return the session to activeSessions. Stop cancels _destroy,
 * which ends both the polling loop and the workers. activeSessions and sessionsForProcess are
 * locked because both the loop and the workers use them.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using SCMLib.ThreadManagement;
using System.Security.AccessControl;

namespace SCMLib.Agent.NamedPipe.Impl
{

    public class MessageHandler : ThreadWrapper, IDisposable
    {
        #region Consts

        internal const string DefaultPipeName = "EllavanAuditorForWindowsServerAgent";

        #endregion

        #region Fields
        bool disposed;
        string _pipeName;
        int _threadsNumber;
        int _waitConnectionMax;
        /// <summary>
        /// Kept only as references; the workers end themselves when the cancellation token fires.
        /// </summary>
        List<Thread> _workThreads = new List<Thread>();
        /// <summary>
        /// AutoResetEvent releases one waiting worker per Set; the cancellation source is shared by
        /// the polling loop and every worker.
        /// </summary>
        AutoResetEvent _messagesReady = new AutoResetEvent(false); Ellavan.WSA.Common.ICancellationTokenSource _destroy = new SCMLib.ThreadManagement.CancellationTokenSource();

        List<HostSession> oldSessions = new List<HostSession>();
        List<HostSession> activeSessions = new List<HostSession>();
        Queue<HostSession> sessionsForProcess = new Queue<HostSession>();

        OpManagerBase<HostSession> _opManager = new OpManagerBase<HostSession>();
        #endregion

        #region Constructor
        /*
         * PipeName - имя пайпа, по которому будет идти обмен
         * ThrNum - количество обработчиков запросов
         * ConnNum - количество возможных подключений
         */

        public MessageHandler(string pipeName, int thrNum, int connectionNum)
        {
            _pipeName = pipeName;
            _threadsNumber = thrNum;
            // The connection count sets both how many pipe instances are created and the maximum
            // server instance count passed to each of them.
            _waitConnectionMax = connectionNum;
        }

        #endregion

        #region Members

        public override void Stop()
        {
            base.Stop();
            // Cancelling signals the token's wait handle, which both the polling loop and the
            // workers wait on.
            _destroy.Cancel();
        }

        protected override void ThreadImpl()
        {
            try
            {
                // The source id is thread-local, so each worker sets it again in ProcessDataThr.
                Tracer.ThreadLocalSourceId = "8BA9D48E-221D-4892-88F9-63F659BA327F";
                ThreadImpl_();
            }
            catch (Exception ex)
            {
                // Exceptions inside the polling loop are caught there, so only setup failures end
                // up here and end this thread.
                Tracer.TraceFormatInfo(@"SCMLib.Agent.NamedPipe.Impl.MessageHandler.ThreadImpl error: {0}", ex);
            }
        }

        protected void ThreadImpl_()
        {
            var cancellationToken = _destroy.Token;
            // Workers start before any pipe exists and block on the event until a session is
            // queued; each one receives the token as its start argument.
            for (int i = 0; i < _threadsNumber; i++)
            {
                var thr = new Thread(ProcessDataThr);
                thr.IsBackground = true;

                _workThreads.Add(thr);
                thr.Start(cancellationToken);
            }

            for (int i = 0; i < _waitConnectionMax; i++)
            {
                PipeSecurity ps = new PipeSecurity();
                // Built-in Administrators get read/write access and the current process user gets
                // full control on each pipe instance.
                ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
                ps.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
                // Every instance shares one pipe name; with a connection count of 4, four
                // instances exist and up to four clients can be connected at once.
                HostSession connection = new HostSession(
                    new NamedPipeServerStream(_pipeName,
                        PipeDirection.InOut, _waitConnectionMax,
                        PipeTransmissionMode.Message, PipeOptions.Asynchronous, 0, 0, ps));

                // New sessions start unopened in oldSessions and are also registered with the op
                // manager.
                oldSessions.Add(connection);
                _opManager.AddSession(connection);
            }

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var temp_sessions = new List<HostSession>(oldSessions);// отдельный список, потому что в процессе можно удалять из списка start

                    foreach (var c in temp_sessions)
                    {
                        try
                        {
                            if (c.IsConnected)
                            {
                                oldSessions.Remove(c);

                                // Open assigns the session id logged below and resets the activity
                                // clock used by Overrunning.
                                c.Open();
                                Tracer.TraceFormatInfo(@"::AgentPipeHandler::. Connection opened. S{0}, client name {1}",
                                    c.SessionId, c.ClientComputerName);
                                lock (activeSessions)
                                {
                                    activeSessions.Add(c);
                                }
                                _opManager.AddSession(c);
                            }
                        }
                        catch (System.IO.IOException)
                        {
                            // The failed session is replaced by a new HostSession on the same pipe
                            // before it is disposed. The copy constructor flags the old session so
                            // its Dispose leaves the pipe open; reversing the order would close
                            // the pipe.
                            oldSessions.Remove(c);
                            _opManager.RemoveSession(c);
                            oldSessions.Add(new HostSession(c));
                            c.Dispose();
                        }
                    }
                    lock (activeSessions)
                        new List<HostSession>(activeSessions);

                    // A copy is iterated because the loop body removes entries and workers may add
                    // sessions back meanwhile.
                    foreach (var c in new List<HostSession>(activeSessions))
                    {
                        try
                        {
                            // More than 60 seconds without a received message recycles the session
                            // the same way as an IO failure.
                            if (c.Overrunning > TimeSpan.Zero)
                            {
                                Tracer.TraceFormatInfo(@"Session is timed out. SessionId: {0}", c.SessionId);
                                lock (activeSessions)
                                    activeSessions.Remove(c);

                                oldSessions.Add(new HostSession(c));
                                _opManager.RemoveSession(c);
                                c.Dispose();
                                continue;
                            }

                            // A disconnected session goes back to oldSessions as it is, without
                            // being recycled.
                            if (!c.IsConnected)
                            {
                                lock (activeSessions)
                                    activeSessions.Remove(c);
                                oldSessions.Add(c);
                                _opManager.RemoveSession(c);
                                continue;
                            }

                            if (c.IsMessageAvailable)
                            {
                                // Removed from activeSessions so the loop stops polling it while a
                                // worker handles it; it returns when the worker finishes.
                                lock (activeSessions)
                                    activeSessions.Remove(c);
                                lock (sessionsForProcess)
                                {
                                    sessionsForProcess.Enqueue(c);
                                    // The event is set under the queue lock, so a worker that
                                    // wakes finds the enqueued session.
                                    _messagesReady.Set();
                                }
                            }
                        }
                        catch (System.IO.IOException)
                        {
                            lock (activeSessions)
                                activeSessions.Remove(c);
                            oldSessions.Remove(c);
                            _opManager.RemoveSession(c);
                            oldSessions.Add(new HostSession(c));
                            c.Dispose();
                        }
                    }

                    // Waits 500 ms between passes but returns early once cancellation is
                    // signalled.
                    cancellationToken.WaitHandle.WaitOne(500);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(@"SCMLib.Agent.NamedPipe.Impl.MessageHandler.ThreadImpl error: {0}", ex);
                    // Any other error is logged and the loop pauses 5 seconds before the next
                    // pass.
                    cancellationToken.WaitHandle.WaitOne(5000);
                }
            }
        }

        private void ProcessDataThr(object tokenO)
        {
            try
            {
                Tracer.ThreadLocalSourceId = "8BA9D48E-221D-4892-88F9-63F659BA327F";
                ProcessDataThr_(tokenO);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(@"SCMLib.Agent.NamedPipe.Impl.MessageHandler.ProcessDataThr error: {0}", ex);
            }
        }

        private void ProcessDataThr_(object tokenO)
        {
            var token = tokenO as Ellavan.WSA.Common.ICancellationToken;
            var destroy = token.WaitHandle;
            var messageReady = _messagesReady;
            while (true)
            {
                // When both handles are signalled, WaitAny reports the lowest index, so
                // cancellation wins over pending work.
                if (WaitHandle.WaitAny(new WaitHandle[] { destroy, messageReady }) == 0)
                    break;

                HostSession session;
                lock (sessionsForProcess)
                {
                    if (sessionsForProcess.Count == 0)
                        continue;

                    session = sessionsForProcess.Dequeue();
                    // Each Set of the AutoResetEvent wakes only one worker, so if three sessions
                    // were queued, each worker that dequeues re-signals to wake the next.
                    if (sessionsForProcess.Count > 0)
                        _messagesReady.Set();
                }
                try
                {
                    // One second is the per-read timeout used while receiving the message.
                    ProcessData(session, TimeSpan.FromSeconds(1));
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(@"ProcessDataThr catch (System.IO.IOException ex) {0}", ex);
                }
                lock (activeSessions)
                {
                    // The session goes back to polling even if processing threw, so the loop can
                    // detect a disconnect or timeout on it.
                    activeSessions.Add(session);
                }
            }
        }


        #endregion

        #region Private Methods

        private void ProcessData(HostSession session, TimeSpan timeout)
        {
            if (!session.IsOpened) throw new ArgumentException("session расчитывается уже как открытый");
            AgentMessage message = null;
            try
            {
                // One second becomes a timeout of 1 for ReceiveMessage, which applies it to each
                // pipe read.
                message = session.ReceiveMessage((uint)timeout.TotalSeconds);
            }
            catch (TimeoutException) { }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(@"ProcessDataThr catch (System.IO.IOException ex) {0}", ex);
            }

            // A timeout or read error leaves the message null, so nothing is processed and no
            // reply is sent.
            if (message != null)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level50, @"::AgentPipeHandler::ProcessData::. 1 S{0}", session.SessionId);
                // The op manager builds the reply; a null reply means nothing is written back to
                // the client.
                var responseMessage = _opManager.ProcessMessage(session, message);
                Tracer.TraceFormatInfo(Tracer.Level.Level50, @"::AgentPipeHandler::ProcessData::. 2 S{0}", session.SessionId);
                if (responseMessage != null)
                {
                    Tracer.TraceFormatInfo(Tracer.Level.Level50, @"::AgentPipeHandler::ProcessData::. 3 S{0}", session.SessionId);
                    session.SendMessage(responseMessage);
                    Tracer.TraceFormatInfo(Tracer.Level.Level50, @"::AgentPipeHandler::ProcessData::. 4 S{0}", session.SessionId);
                }
            }
        }


        #endregion

        #region IDisposable Members

        // Create a method for a consumer to call to release resources  
        protected virtual void Dispose(bool disposing)
        {
            // Check for a Boolean value.  
            if (!disposed)
            {
                // If disposing is true, indicating  
                // that the Dispose method was called.  
                if (disposing)
                {
                    ((IDisposable)_destroy).Dispose();
                    _messagesReady.Close();
                    _opManager.Dispose();
                }

                // Indicate that the resources have been disposed.  
                disposed = true;
            }
        }

        public void Dispose()
        {
            // Dispose of the resources and indicate  
            // that the Dispose method was called.  
            Dispose(true);
        }
        #endregion
    }
}
