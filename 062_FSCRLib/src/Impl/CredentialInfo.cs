using System;
using System.Net;
using FSCRLib.StaticReports.DataBase;

namespace FSCRLib.Impl
{
    /// <summary>
    /// Incapsulates NetworkCredential and impersonated Token
    /// </summary>
    class CredentialInfo : IDisposable
    {
        /// <summary>
        /// The credential is only held, never disposed; only the token is owned by this object.
        /// </summary>
        private NetworkCredential m_credential;
        private ImpersonationToken m_token;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="credential">NetworkCredential ot be incapsulated</param>
        /// <param name="token">ImpersonationToken ot be incapsulated</param>
        public CredentialInfo(NetworkCredential credential, ImpersonationToken token)
        {
            m_credential = credential;
            m_token = token;
        }

        /// <summary>
        /// Network credential
        /// </summary>
        public NetworkCredential Credential
        {
            get { return m_credential; }
        }

        /// <summary>
        /// ImpersonationToken
        /// </summary>
        internal ImpersonationToken Token
        {
            get { return m_token; }
        }


        #region IDisposable Members

        /// <summary>
        /// Complete implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// non-Complete implementation. It doesn't have destructor.
        /// </summary>
        /// <param name="disposing">shows if the method is called from Dispose (true), 
        /// or it is called from destructor (flase, never happens).</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The token may be null, for example when there is no impersonation. Only the
                // token is released here.
                if (m_token != null)
                {
                    m_token.Dispose();
                }
            }
        }
        #endregion
    }
}
