using System;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;

namespace Ellavan.UAVR.ConfigServer
{
    /// <summary>
    /// The audit archive's custom account, as the configurator stores it on the AuditArchive node.
    /// </summary>
    public sealed class AuditArchiveCredentials : IDisposable
    {
        private readonly IACNode node;

        public AuditArchiveCredentials(IACNode node)
        {
            this.node = node;
        }

        public string Account => node?.GetAttributeString(ConfigSettingsConstants.AccountNameAttribute, string.Empty) ?? string.Empty;

        public string Password => node?.GetAttributeString(ConfigSettingsConstants.AccountPasswordAttribute, string.Empty) ?? string.Empty;

        public void Dispose()
        {
            node?.Dispose();
        }
    }
}
