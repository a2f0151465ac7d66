using System;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// The configuration server's root nodes the Spa services read.
    /// </summary>
    public interface IRootNode : IDisposable
    {
        IACNode GetLicensesNode();

        IACNode GetProductLicenseStateNode();

        IACNode GetConfigurationNode();

        IACNode GetAuditArchiveNode();
    }

    public class RootNode : IRootNode
    {
        private readonly IConfigServer configServer;

        public RootNode(IConfigServer configServer)
        {
            if (configServer == null) throw new ArgumentNullException("configServer");
            this.configServer = configServer;
        }

        public IACNode GetLicensesNode()
        {
            return configServer.RetrieveByPath(Constants.LicensesNodePath);
        }

        /// <summary>
        /// Null where the configuration holds no licence state.
        /// </summary>
        public IACNode GetProductLicenseStateNode()
        {
            return configServer.RetrieveByPathIfExists(Constants.ProductLicenseStatePath);
        }

        public IACNode GetConfigurationNode()
        {
            return configServer.RetrieveByPath(Interfaces.Nodes.ManagedObjects.Root);
        }

        public void Dispose()
        {
        }

        public IACNode GetAuditArchiveNode()
        {
            return configServer.RetrieveByPathIfExists(Interfaces.Nodes.AuditArchiveRoot.Path);
        }
    }
}

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// Which credentials a managed object's node gives the collector: none, or its own account.
    /// </summary>
    public enum CredentialsType
    {
        None,
        Account
    }
}
