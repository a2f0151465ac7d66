/*
 * Runs an HTTP or HTTPS endpoint for agents. An accept thread, inherited from ThreadWrapper, takes
 * each incoming request and answers 401 unless its X-Server-Name header carries a token the agent
 * map accepts; accepted contexts go onto a shared queue. A fixed pool of background worker threads
 * drains that queue. Each worker binds a request to a HostSession, found by its SessionId cookie
 * or created for a cookieless request, passes the session's message to the op manager and sends
 * back any reply. The queue is locked and an auto-reset event wakes workers, while one
 * cancellation source, fired by Stop, ends both loops.
 */
using System;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using SCMLib.HostImpl;
using SCMLib.ServerSessions.AgentState;
using Ellavan.WSA.Common;
using SCMLib.ThreadManagement;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace SCMLib.Agent.Http.Impl
{
    public class MessageHandler : ThreadWrapper, IDisposable
    {
        /// <summary>
        /// Set as the thread-local trace source id on the accept thread and on every worker, so
        /// their trace lines carry the same tag.
        /// </summary>
        public const string TraceSource = "HttpMessageHandler";
        /// <summary>
        /// The handler itself listens on the port given to the constructor, not on this constant.
        /// </summary>
        public const int DefaultPort = 9011;

        private readonly int m_Port;
        /// <summary>
        /// Number of worker threads started by ThreadImpl_; with zero, requests are still accepted
        /// and queued but nothing dequeues them.
        /// </summary>
        private readonly int m_ThreadNumber;
        private readonly IAgentTokenMap m_AgentMap;
        private readonly bool m_UseSSL;

        private readonly List<Thread> m_Threads = new List<Thread>();
        /// <summary>
        /// Auto-reset, so each Set releases at most one waiting worker; several Sets before any
        /// wait collapse into a single signal.
        /// </summary>
        private readonly AutoResetEvent m_WaitHandle = new AutoResetEvent(false);
        private readonly ICancellationTokenSource m_CancellationToken = new SCMLib.ThreadManagement.CancellationTokenSource();
        /// <summary>
        /// Doubles as the lock object for every enqueue and dequeue.
        /// </summary>
        private readonly Queue<HttpListenerContext> m_Queue = new Queue<HttpListenerContext>();
        /// <summary>
        /// Shared by all workers; it is locked while a session is added and hung sessions are
        /// swept.
        /// </summary>
        private readonly OpManagerBase<HostSession> m_OpManager = new OpManager();

        /// <summary>
        /// Created only when the accept thread runs, so it is null before that, which is why
        /// Dispose closes it with a null check.
        /// </summary>
        private HttpListener m_Listener;
        private bool m_Disposed;

        public MessageHandler(int port, int thrNum, IAgentTokenMap agentMap, bool useSSL = true)
        {
            m_Port = port;
            m_ThreadNumber = thrNum;
            m_AgentMap = agentMap;
            m_UseSSL = useSSL;
        }

        /// <summary>
        /// Cancelling the token is what makes the WaitAny calls in the accept loop and in every
        /// worker return index 0 and exit.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            m_CancellationToken.Cancel();
        }

        /// <summary>
        /// Any exception escaping the accept loop ends this thread after being traced; the workers
        /// keep waiting until cancelled.
        /// </summary>
        protected override void ThreadImpl()
        {
            try
            {
                Tracer.ThreadLocalSourceId = TraceSource;
                ThreadImpl_();
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("<ERROR> [HTTP][Message Handler] has been stopped due to the fatal error: {0}", ex);
            }
        }

        protected void ThreadImpl_()
        {
            ICancellationToken cancellationToken = m_CancellationToken.Token;

            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(String.Format("{0}://*:{1}/", m_UseSSL ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, m_Port));

            // Workers are started before the listener, so the first accepted request already has a
            // consumer waiting.
            for (int i = 0; i < m_ThreadNumber; ++i)
            {
                Thread thr = new Thread(QueueListener) { IsBackground = true };
                m_Threads.Add(thr);
                thr.Start(cancellationToken);
            }

            m_Listener.Start();

            while (true)
            {
                IAsyncResult getResult = m_Listener.BeginGetContext(null, null);
                // Index 0 is the cancellation handle because it is first in the array; each
                // iteration starts exactly one asynchronous accept and waits on it.
                int index = WaitHandle.WaitAny(new[] { cancellationToken.WaitHandle, getResult.AsyncWaitHandle });
                if (index == 0)
                {
                    m_Listener.Stop();
                    return;
                }

                HttpListenerContext context = null;

                try
                {
                    // Errors from EndGetContext or from ValidateHost, such as a header value that
                    // is not Base64, go to the catch below, which traces them and moves on to the
                    // next request.
                    context = m_Listener.EndGetContext(getResult);

                    if (!ValidateHost(context))
                    {
                        // Rejected requests are closed at once with keep-alive off and never reach
                        // the queue or a session.
                        context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                        context.Response.KeepAlive = false;
                        context.Response.Close();
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("<ERROR> [HTTP][Message Handler] has been failed to get new message: {0}", ex);
                    continue;
                }

                lock (m_Queue)
                {
                    // This increment is balanced by the decrement in the worker's finally block,
                    // so the counter covers requests both waiting and being handled.
                    PerformanceCounters.AdjustEnqueuedHttpRequestCounter(true);
                    m_Queue.Enqueue(context);
                    m_WaitHandle.Set();
                }
            }
        }

        /// <summary>
        /// The header's values are searched for one that itself begins with "x-server-name:",
        /// ignoring case; for a value "X-Server-Name: &lt;base64&gt;" the trimmed remainder is
        /// Base64-decoded and checked against the agent map.
        /// </summary>
        private bool ValidateHost(HttpListenerContext context)
        {
            string[] serverHeaders = context.Request.Headers.GetValues("X-Server-Name");
            if (serverHeaders != null)
            {
                var serverHeader = serverHeaders.FirstOrDefault(x => x.StartsWith("x-server-name:", StringComparison.OrdinalIgnoreCase));
                if (serverHeader != null)
                {
                    var val = serverHeader.Substring("x-server-name:".Length).Trim();

                    // Good or unchecked tokens and stale ones are admitted, stale ones with a
                    // trace line; Unknown is refused, and any other result falls through to the
                    // no-token trace and refusal.
                    switch (m_AgentMap.CheckToken(Convert.FromBase64String(val)))
                    {
                        case TokenQuality.GoodOrNotChecked:
                            return true;
                        case TokenQuality.Stale:
                            Tracer.TraceFormatInfo(
                                String.Format("Agent (token Valid but out of date): {0} using server {1}", context.Request.RemoteEndPoint, val));
                            return true;
                        case TokenQuality.Unknown:
                            Tracer.TraceFormatInfo(
                                String.Format("Agent (token NotValid): {0} using server name {1}.", context.Request.RemoteEndPoint, val));
                            return false;
                    }
                }
            }
            Tracer.TraceFormatInfo(String.Format("Agent (no token) {0}", context.Request.RemoteEndPoint));
            return false;
        }

        /// <summary>
        /// Thread entry for each worker; a fatal error stops only this worker.
        /// </summary>
        private void QueueListener(object obj)
        {
            try
            {
                Tracer.ThreadLocalSourceId = TraceSource;
                QueueListener_(obj);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("<ERROR> [HTTP][Message Handler queue listener] HTTP Message Handler has been stopped by a fatal error: {0}", ex);
            }
        }

        private void QueueListener_(object obj)
        {
            ICancellationToken cancellationToken = obj as ICancellationToken;

            while (true)
            {
                // Index 0 means cancellation, so the worker leaves its loop; otherwise the event
                // signalled that the queue may hold work.
                if (WaitHandle.WaitAny(new[] { cancellationToken.WaitHandle, m_WaitHandle }) == 0)
                {
                    break;
                }

                HttpListenerContext context = null;

                lock (m_Queue)
                {
                    if (m_Queue.Count == 0)
                    {
                        // Another worker may already have taken the item, so this one goes back to
                        // waiting.
                        continue;
                    }

                    context = m_Queue.Dequeue();
                    if (m_Queue.Count > 0)
                    {
                        // Re-signals because auto-reset Sets collapse: if two requests were queued
                        // before any worker woke, this worker takes the first, sees one left and
                        // wakes another for it.
                        m_WaitHandle.Set();
                    }
                }

                try
                {
                    // Runs outside the queue lock so other workers can dequeue while this request
                    // is handled; a failure is traced and the worker continues.
                    QueueListener_HandleMessage(context);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("<ERROR> [HTTP][Message Handler queue listener] Message HTTP Agent Message Handler has failed to handle the message due to a crash: {0}", ex);
                }
                finally
                {
                    PerformanceCounters.AdjustEnqueuedHttpRequestCounter(false);
                }
            }
        }

        private void QueueListener_HandleMessage(HttpListenerContext context)
        {
            HostSession session = null;
            string cookieVal = null;
            // A request without cookies starts a new session; any request that has cookies must
            // name an existing one.
            if (context.Request.Cookies.Count == 0)
            {
                session = new HostSession(context);
                session.Open();
                Tracer.TraceFormatInfo("Client with session id {0} connected from {1}.", session.SessionId, session.ClientEndPoint);

                lock (m_OpManager)
                {
                    // when establishing a new connection, clean up hung sessions
                    m_OpManager.AddSession(session);
                    // Iterates a copy, so the loop does not depend on what CloseSessionByGuid does
                    // to AgentSessionList.
                    foreach (HostSession session2 in new List<HostSession>(m_OpManager.AgentSessionList))
                    {
                        // TryEnter skips sessions whose lock is held by a worker handling a
                        // message, so a session is never closed by the sweep in the middle of a
                        // request.
                        if (session2.Overrunning > TimeSpan.Zero && Monitor.TryEnter(session2))
                        {
                            try
                            {
                                Tracer.TraceFormatInfo("<WARN> [HTTP][Message Handler]!hello Session with id {0} looks like 'hunged', closing it due to the timeout error.", session2.SessionId);
                                m_OpManager.CloseSessionByGuid(session2.SessionId);
                            }
                            finally
                            {
                                Monitor.Exit(session2);
                            }
                        }
                    }
                }

                cookieVal = session.SessionId.ToString();
            }
            else
            {
                // Only the first cookie named exactly "SessionId" is used; the name comparison is
                // case-sensitive.
                foreach (Cookie c in context.Request.Cookies)
                {
                    if (c.Name == "SessionId")
                    {
                        cookieVal = c.Value;

                        Guid sessionId;
                        try
                        {
                            sessionId = new Guid(cookieVal);
                        }
                        catch
                        {
                            // A value that is not a Guid leaves session null, so the request is
                            // refused below with the raw cookie value in the trace.
                            break;
                        }

                        session = m_OpManager.SearchSessionByGuid(sessionId);

                        break;
                    }
                }
            }

            // Reached when a cookied request has no SessionId cookie, a malformed one, or an id
            // the op manager does not know.
            if (session == null)
            {
                Tracer.TraceFormatInfo("Cookie/token with {0} from endpoint {1} not found. Request rejected.", cookieVal, context.Request.RemoteEndPoint);
                HostSession.MakeUnknownSessionResponse(context, cookieVal);
                return;
            }

            // Serializes requests for one session across workers and holds off the hung-session
            // sweep's TryEnter.
            lock (session)
            {
                session.Context = context;
                // The 5 is passed to ReceiveMessage as given.
                AgentMessage messageToProcess = session.ReceiveMessage(5);

                AgentMessage response = m_OpManager.ProcessMessage(session, messageToProcess);

                if (response != null)
                {
                    session.SendMessage(response);
                }

                // The close flag is set by the closing-session operation or by
                // OpManager.FilterResponse, and the close runs only after the reply has been sent.
                if (session.IsCloseRequested)
                {
                    m_OpManager.CloseSessionByGuid(session.SessionId);
                }
            }
        }

        /// <summary>
        /// A second call returns at once because of m_Disposed; the listener, wake event, token
        /// source and op manager are released only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_Disposed) { return; }

            if (disposing)
            {
                m_Listener?.Close();
                m_WaitHandle?.Close();
                (m_CancellationToken as IDisposable)?.Dispose();

                m_OpManager?.Dispose();
            }

            m_Disposed = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
