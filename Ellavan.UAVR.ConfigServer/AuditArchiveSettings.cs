using System;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;

namespace Ellavan.UAVR.ConfigServer
{
    /// <summary>
    /// The audit archive's settings node (its path and whether its custom account is used) and the
    /// audit inserter's archive storage (whether long-term archiving is on). A missing node reads
    /// as an empty path, no custom account and archiving on.
    /// </summary>
    public sealed class AuditArchiveSettings : IDisposable
    {
        private readonly IACNode settingsNode;
        private readonly IACNode storageNode;

        public AuditArchiveSettings(IACNode settingsNode, IACNode storageNode)
        {
            this.settingsNode = settingsNode;
            this.storageNode = storageNode;
        }

        public string ArchivePath => settingsNode?.GetAttributeString(ConfigSettingsConstants.AuditArchivePathAttribute, string.Empty) ?? string.Empty;

        public bool UseCustomAccount => settingsNode?.GetAttributeBool(ConfigSettingsConstants.UseCustomAccountAttribute, false) ?? false;

        public bool IsLongTermArchivingEnabled => storageNode?.GetAttributeBool(ConfigSettingsConstants.IsUsedAttribute, true) ?? true;

        public void Dispose()
        {
            settingsNode?.Dispose();
            storageNode?.Dispose();
        }
    }
}
