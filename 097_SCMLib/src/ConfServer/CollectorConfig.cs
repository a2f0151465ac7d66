namespace SCMLib.ConfServer
{
    /// <summary>
    /// Wsa global configuration
    /// </summary>
    public class CollectorConfig
    {
        /// <summary>
        /// Must stay non-null: the public getters dereference it without a check, so assigning null
        /// makes them throw.
        /// </summary>
        WsaGlobalConfig m_wsaGlobalConfig = new WsaGlobalConfig();

        /// <summary>Builds new instance of the Wsa configution class.</summary>
        public CollectorConfig()
        { }

        /// <summary>
        /// Gets HTTP Thread count which is set for the host in service settings
        /// </summary>
        public int HostHttpThreadCount
        {
            get { return WsaGlobalConfig.HostHttpThreadCount; }
        }

        /// <summary>
        /// Gets custom SSL certificate settings
        /// </summary>
        public CustomCertificateType CustomCertificateInfo
        {
            // Returns the shared instance, not a copy.
            get { return WsaGlobalConfig.CustomCertificateInfo; }
        }

        internal WsaGlobalConfig WsaGlobalConfig
        {
            get { return m_wsaGlobalConfig; }
            set { m_wsaGlobalConfig = value; }
        }
    }
}
