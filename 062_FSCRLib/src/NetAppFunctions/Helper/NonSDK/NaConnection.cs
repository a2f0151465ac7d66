/*
 * Sends a NaMessage to the storage system over HTTP or HTTPS and turns the reply into a
 * ResultMessage. Each WriteRequest call builds a fresh HttpWebRequest through
 * CreateHttpWebRequest, reading the server, transport and credentials from the parameters given to
 * the constructor. One CookieContainer is shared by every request from the same instance, so
 * cookies carry over between calls. Sending and receiving sit in separate try blocks, so whichever
 * stream has been opened is released if its stage fails.
 */
using System;
using System.IO;
using System.Net;
using Ellavan.PELVEVO.SessionInterfaces;
using v = FSCRLib.NetAppFunctions.Helper.NonSdk.yk;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk
{
    /// <summary>
    /// Sends requests to the Data ONTAP system.
    /// </summary>
    public class NaConnection
    {
        #region Public Properties

        #endregion //Public Properties

        #region Internal Properties
        NaConnectionParameters naConnParams;
        #endregion //Internal Properties

        #region Constructors

        /// <summary>
        /// Instantiates a new connection with the specified connection parameters.
        /// </summary>
        /// <param name="connParam"></param>
        public NaConnection(NaConnectionParameters connParam)
        {
            if (connParam == null)
                throw new ArgumentNullException(v.mv(912346933));

            // Only the reference is stored, so changes made later to the same parameters object
            // show up in the next request.
            this.naConnParams = connParam;
        }

        #endregion //Constructors

        #region Methods

        /// <summary>
        /// Creates and initializes the HttpWebRequest object.
        /// </summary>
        /// <returns></returns>
        private HttpWebRequest CreateHttpWebRequest()
        {
            UriBuilder builder = new UriBuilder();
            builder.Host = naConnParams.Server;
            builder.Path = v.mv(912344984);
            // If Transport is neither Http nor Https, no scheme is set here and UriBuilder keeps
            // its default of http.
            switch (naConnParams.Transport)
            {
                case NaTransportType.Http:
                    builder.Scheme = Uri.UriSchemeHttp;
                    break;

                case NaTransportType.Https:
                    builder.Scheme = Uri.UriSchemeHttps;
                    break;
            }

            WebRequest webReq = WebRequest.Create(builder.Uri);
            HttpWebRequest httpWebRequest = (HttpWebRequest)webReq;
            // The connection limit and the disabled 100-Continue handshake apply to the
            // ServicePoint shared by all requests to this host. With 100-Continue off, the body is
            // sent at once instead of after the server's interim reply.
            httpWebRequest.ServicePoint.ConnectionLimit = 10;
            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.ReadWriteTimeout = 30000;
            httpWebRequest.Timeout = 30000;
            httpWebRequest.Method = v.mv(912349344);
            httpWebRequest.ContentType = v.mv(912344657);
            httpWebRequest.Credentials = naConnParams.Credentials;
            httpWebRequest.CookieContainer = this.cookieCollection;
            // PreAuthenticate sends the credentials with later requests to the same URI without
            // first waiting for a 401 challenge. A null Proxy bypasses any system proxy.
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.Proxy = null;
            httpWebRequest.KeepAlive = true;
            return httpWebRequest;
        }

        /// <summary>
        /// Shared by all requests from this connection, so session cookies set by one reply are
        /// sent on the next request.
        /// </summary>
        private CookieContainer cookieCollection = new CookieContainer();
        /// <summary>
        /// Writes the NetApp message and reads the response from the Data ONTAP system.
        /// </summary>
        /// <param name="message"></param>
        /// <returns>A result returned from the DataOntap system</returns>
        public ResultMessage WriteRequest(NaMessage message)
        {
            if (message == null) throw new ArgumentNullException(v.mv(912346942));
            // Enable v-filer tunneling
            if (this.naConnParams.VFilerName != null)
                message.EnableVFilerTunneling(this.naConnParams.VFilerName);

            // Built before the request body is written, so the request already carries the vfiler
            // tunneling attributes when that applies.
            HttpWebRequest httpWebRequest = CreateHttpWebRequest();

            Stream requestStream = null;
            try
            {
                // ContentLength must be set before GetRequestStream opens the body. It is taken
                // from message.Length, the ASCII byte count of the message text.
                httpWebRequest.ContentLength = message.Length;
                requestStream = httpWebRequest.GetRequestStream();
                message.Write(requestStream);
            }
            catch
            {
                // Releases the request stream only on failure, then rethrows the original
                // exception unchanged.
                if (requestStream != null)
                    requestStream.Dispose();
                throw;
            }

            WebResponse response = null;
            Stream responseStream = null;

            try
            {
                response = httpWebRequest.GetResponse();
                responseStream = response.GetResponseStream();
                return new ResultMessage(NaMessage.ReadFromStream(responseStream));
            }
            finally
            {
                // Disposing the response stream is enough when it was obtained. The response is
                // closed directly only if getting the stream failed.
                if (responseStream != null)
                    responseStream.Dispose();
                else if (response != null)
                    response.Close();
            }
        }
        #endregion //Methods
    }
}
