using System;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.AuditCore;

namespace Ellavan.ADA.Common.Settings
{
    /// <summary>What the audit wizard sets on a domain's controllers.</summary>
    public class AutoAuditSettings
    {
        /// <summary>The security log size the controllers need, in KB.</summary>
        public long MaxLogSizeKb { get; set; }
    }

    /// <summary>
    /// A task's audit-wizard settings: /ManagedObjects/{container}/AuditedSystems/{AD}/AutoAuditSettings,
    /// attribute MaxLogSizeKb (1 GB when not set).
    /// </summary>
    public class AutoAuditSettingsManager
    {
        public const long DefaultMaxLogSizeKb = 1048576;
        private readonly CTaskInfo task;

        public AutoAuditSettingsManager(CTaskInfo task)
        {
            this.task = task;
        }

        public AutoAuditSettings GetSettings()
        {
            var settings = new AutoAuditSettings { MaxLogSizeKb = DefaultMaxLogSizeKb };
            if (task == null)
            {
                return settings;
            }
            string path = string.Format("/ManagedObjects/{0}/AuditedSystems/{1}/AutoAuditSettings", task.ContainerId, ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid);
            using (IACNode node = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(path))
            {
                if (node != null)
                {
                    settings.MaxLogSizeKb = node.GetAttributeInt64("MaxLogSizeKb", DefaultMaxLogSizeKb);
                }
            }
            return settings;
        }
    }
}
