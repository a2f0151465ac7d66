/*
 * Checks the licence count against the Config Server. The connection comes from
 * ConfigServerFactory on first use and is reused for later checks.
 */
using Ellavan.AuditCore;

namespace FSCRLib.ConfServer
{
    partial class LicenseLoader
    {
        private IConfigServer configServer;
        protected IConfigServer CsConn
        {
            get
            {
                if(configServer == null)
                {
                    configServer = ConfigServerFactory.GetInstance();
                }
                return configServer;
            }
        }
        internal bool CheckLicenceCount()
        {
            return ValidateLicenceCount(CsConn);
        }
    }
}
