using System;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;
using ELMLib.Configuration;

namespace ELMLib.License
{
    /// <summary>
    /// The event log manager's licence (ConfigurationManager.auditedSystemGuid) as the configuration
    /// server's licences node holds it, read once; none stored reads Unavailable.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        public LicenseManager(IConfigServer configServer)
        {
            using (IACNode licensesNode = configServer.RetrieveByPathIfExists(Ellavan.Common.AuditCore.ConfigurationServer.Constants.LicensesNodePath))
            {
                if (licensesNode == null)
                {
                    IsUnavailable = true;
                    return;
                }
                ILicenseInfo info = licensesNode.GetLicenseInfo(ConfigurationManager.auditedSystemGuid);
                TimeSpan? left = info.DaysLeft();
                IsExpired = info.IsExpired();
                IsEvaluation = info.IsEvaluation();
                IsFreeware = info.IsFreeware();
                IsUnavailable = info.IsUnavailable();
                IsOutOfCompliance = licensesNode.IsOutOfCompliance();
                DaysLeft = left.HasValue ? left.Value.Days : int.MaxValue;
            }
        }

        public bool IsEvaluation { get; }
        public bool IsExpired { get; }
        public bool IsFreeware { get; }
        public bool IsUnavailable { get; }
        public bool IsOutOfCompliance { get; }
        public int DaysLeft { get; }
    }
}
