using System;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;

namespace Ellavan.IUT.Library.License
{
    /// <summary>
    /// The tracker's licence (ConfigurationManager.auditedSystemGuid) as the configuration
    /// server's licences node holds it, read once; none stored reads Unavailable.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        public LicenseManager(IConfigServer configServer)
        {
            using (IACNode licensesNode = configServer.RetrieveByPathIfExists(Constants.LicensesNodePath))
            {
                if (licensesNode == null)
                {
                    IsUnavailable = true;
                    return;
                }
                ILicenseInfo info = licensesNode.GetLicenseInfo(ConfigurationManager.auditedSystemGuid);
                TimeSpan? left = info.DaysLeft();
                Expired = info.IsExpired();
                IsEvaluation = info.IsEvaluation();
                IsFreeware = info.IsFreeware();
                IsUnavailable = info.IsUnavailable();
                DaysLeft = left.HasValue ? left.Value.Days : int.MaxValue;
            }
        }

        public bool Expired { get; }
        public bool IsEvaluation { get; }
        public bool IsFreeware { get; }
        public bool IsUnavailable { get; }
        public int DaysLeft { get; }
    }
}
