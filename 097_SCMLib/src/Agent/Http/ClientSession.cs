/*
 * Implements the agent side of a session with the host over HTTP or HTTPS, with one web request
 * per message. Open sends a NoOperation message, waits for the reply and takes the session id from
 * the session cookie that arrives with it; the shared CookieContainer then returns that cookie on
 * later requests. WriteMessage discards any pending request and creates a fresh one, and
 * ReceiveMessage reads that request's response and then aborts and clears it, so every send must
 * be followed by one receive. Close sends a closing message and then shuts the connection group
 * named after the session id.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using SCMLib;
using System.IO.Compression;


namespace SCMLib.Agent.Http
{
    /// <summary>
    /// Сессия на стороне Агента
    /// </summary>
    class ClientSession : Session
    {
        protected string serverName;
        protected int port;
        protected bool useGZipCompression;

        /// <summary>
        /// Both timeouts are in seconds and are passed to ReceiveMessage, which waits
        /// TimeSpan.FromSeconds(timeout). The open handshake therefore waits up to 10 seconds and
        /// the closing exchange up to 5.
        /// </summary>
        uint openTimeout = 10; // сек
        uint closeTimeout = 5; // сек

        /// <summary>
        /// Built once from the server name, port and scheme with an empty path. Every request
        /// targets this URI, and Open and Close use it to find the cookies and the ServicePoint.
        /// </summary>
        readonly UriBuilder servicePointUri;

        HttpWebRequest httpWebRequest;
        int readWriteTimeout = 30000;
        int connectionTimeout = 30000;

        /// <summary>
        /// All requests of this session share this container, so the session cookie received during
        /// Open is sent back on each later request. Open replaces it with an empty container when
        /// the handshake fails.
        /// </summary>
        CookieContainer m_cookieContainer;
        public ClientSession(string serverName, int port, bool useGZipCompression = true, bool useHttps = true)
        {
            this.serverName = serverName;
            this.port = port;
            this.useGZipCompression = useGZipCompression;

            this.servicePointUri = new UriBuilder
            {
                Host = serverName,
                Path = String.Empty,
                Port = port,
                Scheme = useHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
            };

            this.m_cookieContainer = new CookieContainer();
        }

        public string ServerName
        {
            get { return serverName; }
        }

        public int Port
        {
            get { return port; }
        }

        public bool UseGZipCompression
        {
            get { return useGZipCompression; }
        }
        public static byte[] StaticAgentToken { get; set; }
        /// <summary>
        /// The token is looked up by server name on every call, so a token stored for this server
        /// after the session was created is used by the next request.
        /// </summary>
        private byte[] GetToken()
        {
            return AgentConfigurator.GetAgentAuthToken(ServerName);
        }

        /// <summary>
        /// Открыть сессию
        /// </summary>
        public override Guid Open()
        {
            if (isOpened) throw new Exception("Сессия уже была открыта ранее");

            AgentMessage openAgentMessage;
            AgentMessage receiveMessage;

            try
            {
                // The flag is set before the handshake because WriteMessage and ReceiveMessage
                // refuse to run on a session that is not opened.
                isOpened = true;
                openAgentMessage = new AgentMessage(typeof(SCMLib.Agent.Operations.NoOperation));
                this.WriteMessage(openAgentMessage);
                receiveMessage = this.ReceiveMessage(openTimeout);
                if (receiveMessage.OperationStatus.Result == ResultType.Failure)
                {
                    throw new AgentOperationException(receiveMessage.OperationStatus.ResultException);
                }
                else if (receiveMessage.OperationStatus.Result == ResultType.UnknownSession)
                {
                    throw new UnknownSessionException(receiveMessage.OperationStatus.ResultException);
                }
            }
            catch (Exception)
            {
                isOpened = false;
                // On any failure the flag is cleared and cookies from the failed attempt are
                // dropped, so a later Open starts clean.
                this.m_cookieContainer = new CookieContainer();
                throw;
            }

            bool bCookieFounded = false;

            // Only the cookie named HostSession.SessionCookieName counts. If its value is not a
            // valid Guid, the loop stops, the session is treated as having no cookie, and Open
            // fails with InvalidOperationException.
            foreach (Cookie cookie in m_cookieContainer.GetCookies(servicePointUri.Uri))
            {
                if (cookie.Name == HostSession.SessionCookieName)
                {
                    try
                    {
                        sessionId = new Guid(cookie.Value);
                        bCookieFounded = true;
                        break;
                    }
                    catch
                    {
                        break;
                    }
                }
            }

            if (!bCookieFounded)
            {
                isOpened = false;
                throw new InvalidOperationException("Ошибка при получении куки");
            }

            return sessionId;
        }

        /// <summary>
        /// Закрыть сессию
        /// </summary>
        public override void Close()
        {
            if (!this.IsOpened)
            {
                return;
            }

            if (isClosed)
            {
                return;
            }

            // Errors in the closing exchange and in teardown are only traced, so Close does not
            // throw from these steps, and the finally block always marks the session closed.
            try
            {
                try
                {
                    AgentMessage absentSessionMessage =
                        new AgentMessage(typeof (Operations.Common.ClosingSession));
                    this.SendMessage(absentSessionMessage);
                    this.ReceiveMessage(closeTimeout);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("При закрытии сессии с сервером {0}:{1} произошла ошибка {2}",
                                           serverName, port, e);
                }

                if (httpWebRequest != null)
                {
                    httpWebRequest.Abort();
                }

                ServicePoint servicePoint = ServicePointManager.FindServicePoint(servicePointUri.Uri);
                if (servicePoint != null)
                {
                    // Requests are created with the session id as ConnectionGroupName, so this
                    // closes the kept-alive connections of this session only.
                    servicePoint.CloseConnectionGroup(sessionId.ToString());
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("При закрытии сессии с сервером {0}:{1} произошла ошибка {2}",
                                           serverName, port, e);
            }
            finally
            {
                isOpened = false;
                isClosed = true;
            }
        }

        public override AgentMessage ReceiveMessage(uint timeout)
        {
            if (!isOpened)
            {
                throw new InvalidOperationException("Попытка приема сообщений по закрытой сессии");
            }

            // Without a pending request from WriteMessage there is nothing to read, so null is
            // returned instead of waiting.
            if (httpWebRequest == null)
            {
                return null;
            }

            System.Net.WebResponse webResponse = null;
            Stream responseStream = null;

            try
            {
                var asyncResul = httpWebRequest.BeginGetResponse(null, null);
                // Waits on the asynchronous response for at most timeout seconds, for example 10
                // during Open. When the wait runs out, TimeoutException is thrown and the finally
                // block still aborts the request.
                if (!asyncResul.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(timeout)))
                {
                    throw new TimeoutException();
                }

                webResponse = httpWebRequest.EndGetResponse(asyncResul);

                responseStream = webResponse.GetResponseStream();
                byte[] bytes = null;
                // A known length is read in a loop because Read may return fewer bytes than asked.
                // With ContentLength 1200 and reads of 800 and 400, len goes 0, 800, 1200 and the
                // loop ends; a zero read before that throws EndOfStreamException.
                if (webResponse.ContentLength > 0)
                {
                    bytes = new byte[webResponse.ContentLength];
                    int len = 0;
                    do
                    {
                        var length = responseStream.Read(bytes, len, bytes.Length - len);
                        if (length <= 0)
                        {
                            throw new EndOfStreamException();
                        }
                        len += length;
                    } while (len != bytes.Length);
                }
                else if (webResponse.ContentLength == 0)
                {
                    throw new InvalidDataException("Tpf,ekf,bkxtgjcnm");
                }
                else if (webResponse.ContentLength < 0)
                {
                    // A negative ContentLength means the length is unknown, so the body is read
                    // byte by byte until the stream ends.
                    using (var memStream = new MemoryStream())
                    {
                        while (true)
                        {
                            var b = responseStream.ReadByte();
                            if (b == -1)
                            {
                                break;
                            }

                            memStream.WriteByte((byte)b);
                        }

                        bytes = memStream.ToArray();
                    }
                }

                var str = Encoding.UTF8.GetString(bytes);
                var res = XmlHelper.XmlDeserialize<AgentMessage>(str, Session.xs);
                // When deserialization yields null, the raw body is traced and null is returned to
                // the caller.
                if (res == null)
                {
                    Tracer.TraceFormatInfo(string.Format("[{0}] Unknown response: body = [{1}]", sessionId, str));
                }

                return res;
            }
            finally
            {
                if (responseStream != null)
                {
                    responseStream.Dispose();
                }
                else if (webResponse != null)
                {
                    webResponse.Close();
                }

                // The request is aborted and cleared after every receive, whether it succeeded or
                // threw, so a second ReceiveMessage without a new WriteMessage returns null.
                httpWebRequest.Abort();
                httpWebRequest = null;
            }
        }

        protected override void WriteMessage(AgentMessage message)
        {
            if (!isOpened)
            {
                throw new InvalidOperationException("Попытка отправки сообщений по закрытой сессии");
            }

            byte[] msgBytes = new byte[0];
            if (message != null)
            {
                msgBytes = Encoding.UTF8.GetBytes(XmlHelper.XmlSerialize(message, Session.xs));
            }

            // Any request left from an earlier write is aborted first, with errors only traced, so
            // at most one request is outstanding per session.
            if (httpWebRequest != null)
            {
                try
                {
                    httpWebRequest.Abort();
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("При закрытии предыдыдущей сессии с сервером {0}:{1} произошла ошибка {2}",
                                           serverName, port, e);
                }

                httpWebRequest = null;
            }

            httpWebRequest = CreateHttpWebRequest(sessionId.ToString());
            httpWebRequest.ContentLength = msgBytes.Length;
            using (var stream = httpWebRequest.GetRequestStream())
            {
                if (useGZipCompression)
                {
                    // leaveOpen is true, so disposing the GZipStream flushes the compressed data
                    // without closing the request stream; the outer using then closes it.
                    using (var gz = new GZipStream(stream, CompressionMode.Compress, true))
                    {
                        gz.Write(msgBytes, 0, msgBytes.Length);
                    }
                }
                else
                {
                    stream.Write(msgBytes, 0, msgBytes.Length);
                }
            }
        }

        protected override AgentMessage ReadMessage()
        {
            throw new NotSupportedException();
        }

        private HttpWebRequest CreateHttpWebRequest(string groupName)
        {
            var httpWebRequest = (HttpWebRequest) WebRequest.Create(this.servicePointUri.Uri);
            httpWebRequest.ServicePoint.ConnectionLimit = 10;
            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.ReadWriteTimeout = readWriteTimeout;
            httpWebRequest.Timeout = connectionTimeout;
            httpWebRequest.Method = Constants.HttpWebRequestMethod;
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            // When a token exists for the server, it is sent in a Basic Authorization header
            // holding the Base64 of the raw token bytes.
            if (GetToken() != null)
            {
                httpWebRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(GetToken(), Base64FormattingOptions.None));
            }
           
            // With compression on, the request names gzip in both Accept-Encoding and
            // Content-Encoding. Responses compressed with gzip or deflate are decompressed
            // automatically before ReceiveMessage reads them.
            if (useGZipCompression)
            {
                httpWebRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip");
                httpWebRequest.Headers.Add(HttpRequestHeader.ContentEncoding, "gzip");
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            httpWebRequest.CookieContainer = m_cookieContainer;
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.ConnectionGroupName = groupName;
            httpWebRequest.SendChunked = true;
            httpWebRequest.Proxy = null;
            httpWebRequest.KeepAlive = true;
            return httpWebRequest;
        }
    }
}
