/*
 * Sends requests to the cluster's REST API over HTTP or HTTPS and returns the parsed responses.
 * Each public WriteRequest call opens its own session first, sends the real request with that
 * session's headers and cookies, parses the response into an IsiResultMessage, and then deletes
 * the session. CreateRequest is the single place where address, transport, timeouts,
 * authentication and headers are applied. Failed HTTP calls still yield a parsed message when the
 * error response has the expected content type, so server-side error lists reach IsiResult.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml;
    using System.Web;
    using System.Net.Security;

    internal class IsiConnection
    {
        private IsiConnectionParameters m_p;

        /// <summary>
        /// Doubled braces are literal braces under string.Format; {0} and {1} take the user name
        /// and password.
        /// </summary>
        internal const string TokenRequest = "{{ \"username\":\"{0}\",\"password\":\"{1}\",\"services\":[\"platform\"] }}";

        internal const string CsrfCookieName = "isicsrf";

        internal const string CsrfHeader = "X-CSRF-Token";

        /// <summary>
        /// Used only for Basic auth, so cookies set by the server persist across every request on
        /// this connection.
        /// </summary>
        private CookieContainer m_cookieContainer = new CookieContainer();

        public IsiConnection(IsiConnectionParameters p)
        {
            m_p = p;
        }

        /// <summary>
        /// The query argument is accepted but plays no part in building the URI.
        /// </summary>
        private HttpWebRequest CreateRequest
            (string relPath, string query, string method, WebHeaderCollection headersIn, CookieCollection cookies)
        {
            var ub = new UriBuilder();

            ub.Host = m_p.Server;
            ub.Port = m_p.Port;
            ub.Path = relPath;

            if (m_p.Transport == IsiTransportType.Https)
            {
                ub.Scheme = Uri.UriSchemeHttps;
                // The callback is assigned on the static ServicePointManager, so it governs
                // certificate checks for every HTTPS request in the process.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(FSSnapFunctions.ApproveServerCertificate);
            }
            else
            {
                ub.Scheme = Uri.UriSchemeHttp;
            }

            var req =
                (HttpWebRequest)WebRequest.Create(ub.Uri);

            // Allows up to 10 parallel connections to this host and sends bodies without waiting
            // for a 100-Continue reply.
            req.ServicePoint.ConnectionLimit = 10;
            req.ServicePoint.Expect100Continue = false;
            // Both limits are in milliseconds, so 30000 means 30 seconds for connecting and for
            // each read or write.
            req.ReadWriteTimeout = 30000;
            req.Timeout = 30000;

            req.Method = method;

            // With session auth, a fresh container per request means only the cookies passed in
            // are sent.
            if (m_p.AuthType == IsiAuthType.Basic)
            {
                // Basic Auth - Password transmitted in Base64
                req.Credentials = m_p.Credentials;
                req.PreAuthenticate = true;
                req.CookieContainer = m_cookieContainer;
            }
            else
            {
                // Session Auth
                req.CookieContainer = new CookieContainer();
            }

            // No proxy support
            req.Proxy = null;

            //Standard requests are suppose to be "KeepAlive"
            req.KeepAlive = true;

            // CookieContainter.Add fails on nulls
            req.CookieContainer.Add(cookies);

            var headers =
                new WebHeaderCollection();

            // Copying into a new collection leaves the caller's headers untouched when
            // Content-Type is removed below.
            headers.Add(headersIn);

            var contentType =
                headers[HttpRequestHeader.ContentType];

            // Content-Type is a restricted header for HttpWebRequest and must go through the
            // ContentType property, so it is moved out of the collection before the rest is added.
            if (!string.IsNullOrEmpty(contentType))
            {
                req.ContentType = contentType;
                headers.Remove(HttpRequestHeader.ContentType);
            }

            req.Referer = ub.Uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);

            req.Headers.Add(headers);

            return req;
        }

        /// <summary>
        /// Each call creates and deletes its own session, so calls are independent but each one
        /// costs three round trips.
        /// </summary>
        public IsiResultMessage WriteRequest(string relPath, string query, string requestBody)
        {
            HttpWebRequest req = null;
            Session session = null;

            try
            {
                session = AuthenticateSession();

                req =
                    CreateRequest(relPath, query, v.mv(0x3661581A), session.Headers(), session.Cookies());

                WriteRequest(req, requestBody);
                return new IsiResultMessage(IsiMessage.ReadFromXml(ReadMessage(req)));
            }
            finally
            {
                // A failure while deleting the session is only traced, so it cannot replace the
                // result being returned or the exception already propagating.
                try
                {
                    if (session != null)
                        DeleteSession(session);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(v.mv(0x3661580C), ex, m_p.Server);
                }
            }
        }

        /// <summary>
        /// Returns the session's cookies and, when the token cookie is present, a header carrying
        /// its value; later requests must send both.
        /// </summary>
        private Session AuthenticateSession()
        {
            HttpWebResponse resp = null;
            try
            {

            string relPath =
                        v.mv(0x3661582A);

            WebHeaderCollection headers = new WebHeaderCollection();
            headers.Add(HttpRequestHeader.ContentType, v.mv(0x366158CD));

            var username = m_p.Credentials.UserName;

            // When a domain is set, the login name becomes the domain, a separator and the user
            // name.
            if (!string.IsNullOrEmpty(m_p.Credentials.Domain))
            {
                username = (m_p.Credentials.Domain + v.mv(0x3661E2AF) + m_p.Credentials.UserName);
            }

            // JavaScriptStringEncode escapes quotes, backslashes and control characters, so
            // credentials containing them cannot break the request body.
            var body = string.Format(v.mv(0x366158FA), HttpUtility.JavaScriptStringEncode(username), HttpUtility.JavaScriptStringEncode(m_p.Credentials.Password));

            // An empty collection is passed because the cookie container cannot take null.
            var req =
                CreateRequest(relPath, null, v.mv(0x366158A0), headers, new CookieCollection());

            WriteRequest(req, body);
                using (resp = (HttpWebResponse)req.GetResponse())
                {

                    var cookies = resp.Cookies;
                    var tokenCookie = cookies[v.mv(0x36615F55)];

                    var hc = new WebHeaderCollection();
                    // Without the token cookie the session carries no extra header and holds only
                    // the cookies.
                    if (tokenCookie != null)
                    {
                        hc.Add(v.mv(0x36615F5B), tokenCookie.Value);
                    }
                    return new Session(hc, cookies);
                }
            }
            finally
            {
                if (resp != null)
                    resp.Dispose();
            }
        }

        /// <summary>
        /// Uses the same path as session creation, sends no body, and disposes the response at
        /// once, since only success matters.
        /// </summary>
        private void DeleteSession(Session session)
        {
            var relPath =
                v.mv(0x3661582A);

            var req = CreateRequest(relPath, null, v.mv(0x3661F0F4), session.Headers(), session.Cookies());

            WriteRequest(req, null);

            using (req.GetResponse()) { }
        }

        /// <summary>
        /// Null or empty bodies write nothing and leave ContentLength unset.
        /// </summary>
        protected void WriteRequest(HttpWebRequest req, string body)
        {
            byte[] buffer = null;
            Stream reqStream = null;

            try
            {
                if (!string.IsNullOrEmpty(body))
                {
                    var bytess =
                        Encoding.UTF8.GetBytes(body);

                    buffer = bytess;
                    // ContentLength is the UTF-8 byte count, not the character count: "é" counts
                    // as 2.
                    req.ContentLength = bytess.Length;

                    var reqStreamx =
                        req.GetRequestStream();

                    reqStream = reqStreamx;

                    reqStream.Write(buffer, 0, buffer.Length);
                }
            }

            catch
            {
                if (reqStream != null)
                    reqStream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Returns the parsed response, including error responses that carry the expected content
        /// type.
        /// </summary>
        protected XmlDocument ReadMessage(HttpWebRequest req)
        {
            WebResponse resp = null;
            Stream result = null;

            try
            {
                try
                {
                    var respx = req.GetResponse();
                    resp = respx;
                }
                catch (WebException ex)
                {
                    // Error responses with the expected content type are parsed like normal ones
                    // so their error list reaches the caller; anything else rethrows the
                    // WebException.
                    if (ex.Response != null && StringComparer.OrdinalIgnoreCase.Equals(ex.Response.ContentType, v.mv(0x366158CD)))
                        resp = ex.Response;
                    else
                        throw;
                }

                var result2 =
                    resp.GetResponseStream();

                result = result2;

                return IsiMessage.ReadFromStream(result);
            }

            finally
            {
                // Disposing the response stream is enough when it was obtained; otherwise the
                // response itself is closed.
                if (result != null)
                {
                    result.Dispose();
                }

                else if (resp != null)
                {
                    resp.Close();
                }
            }
        }

        /// <summary>
        /// Keeps the headers and cookies returned at login; both accessors hand out fresh copies,
        /// so requests that change them leave the stored session intact.
        /// </summary>
        private sealed class Session
        {
            private readonly CookieCollection _cookies;
            private readonly WebHeaderCollection _headers;
            public Session(WebHeaderCollection headers, CookieCollection cookies)
            {
                this._headers = headers;
                this._cookies = cookies;
            }

            public CookieCollection Cookies()
            {
                var c1 =
                    new CookieCollection();

                var c2 =
                    c1;

                var vc =
                    this;

                c2.Add(vc._cookies);

                return c1;
            }

            public WebHeaderCollection Headers()
            {
                var h1 =
                    new WebHeaderCollection();

                var h2 =
                    h1;

                var vc =
                    this;

                h2.Add(vc._headers);

                return h1;
            }
        }
    }
}
