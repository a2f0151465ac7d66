using v = FSCRLib.NetAppFunctions.Helper.NonSdk.yk;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk
{
    /// <summary>
    /// Provides access to the httpd.admin.enable, httpd.admin.ssl.enable options.
    /// </summary>
    internal class NaHttpdAdmin : NaConfigurator
    {
        /// <summary>
        /// Unlike NaCifsAudit, this class only reads the options; it never sets them.
        /// </summary>
        private FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.NaOptionManager naOptionManager;

        public NaHttpdAdmin(NaConnectionParameters conParam)
        {
            this.naOptionManager = new ApiWrappers.NaOptionManager(conParam);
        }

        /// <summary>
        /// Reads the option in one call to the storage system; the value is not cached.
        /// </summary>
        public bool Enable
        {
            get { return this.naOptionManager.GetBooleanOption(v.mv(912346915)); }
        }
        /// <summary>
        /// Controls whether the DataONTAP API uses SSL for creating API sessions. 
        /// This option only determines whether the DataOntap API listens to https connections in addition to http connections.
        /// </summary>
        public bool SslEanble
        {
            // Each read is a separate remote call, so reading several properties can return values
            // from different moments.
            get { return this.naOptionManager.GetBooleanOption(v.mv(912347098)); }
        }
        /// <summary>
        /// Controls access to the DataONTAP API.<para/>
        /// Set this option to true to prevent API access from any external host name or IP address. <para/>
        /// Set it to all to allow API from any external host name or IP addresses.
        /// </summary>
        public string Access
        {
            get { return this.naOptionManager.GetStringOption(v.mv(912347129)); }
        }
    }
}
