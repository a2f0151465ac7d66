using System;
using System.Net;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;

namespace Ellavan.UAVR.ConfigServer
{
    /// <summary>
    /// UAVR's common settings: a custom share for the session videos with its account, and the
    /// subfolder the sessions go to under the archive. A missing node reads as no custom share and
    /// the default subfolder.
    /// </summary>
    public sealed class UavrCommonConfigurationSettings : IDisposable
    {
        private readonly IACNode node;

        public UavrCommonConfigurationSettings(IACNode node)
        {
            this.node = node;
        }

        public bool UseCustomShare => node?.GetAttributeBool(ConfigSettingsConstants.UseCustomShareAttribute, false) ?? false;

        public string VideoShareUncPath => node?.GetAttributeString(ConfigSettingsConstants.VideoShareUncPathAttribute, string.Empty) ?? string.Empty;

        public NetworkCredential VideoShareCustomCredentials => new NetworkCredential(
            node?.GetAttributeString(ConfigSettingsConstants.VideoShareUserNameAttribute, string.Empty) ?? string.Empty,
            node?.GetAttributeString(ConfigSettingsConstants.VideoSharePasswordAttribute, string.Empty) ?? string.Empty);

        public string SessionStorageSubfolder => node?.GetAttributeString(ConfigSettingsConstants.SessionStorageSubfolderAttribute, ConfigSettingsConstants.DefaultSessionStorageSubfolder)
            ?? ConfigSettingsConstants.DefaultSessionStorageSubfolder;

        public void Dispose()
        {
            node?.Dispose();
        }
    }
}
