/*
 * Builds a LicenseData snapshot for one audit system from configuration nodes reached through the
 * root node. Each private check opens its node in a using block and disposes it before returning,
 * so one GetLicense call opens the licenses node twice and the product license state node once.
 * Expiry, availability, days left, compliance and the risk-assessment flag are each decided by a
 * LicenseUtils call.
 */
namespace Ellavan.Spa.Core.License
{
    using Ellavan.AuditCore;
    using Ellavan.Common.AuditCore.ConfigurationServer;
    using Ellavan.Spa.Common.Core.Configurations.Nodes;
    using Ellavan.Spa.Common.Core.License;
    using System;

    /// <summary>
    ///     Provides methods for working with the product license.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        private readonly string auditSystem;
        private readonly IRootNode rootNode;

        /// <summary>
        ///     Initializes a new instance of the <see cref="LicenseManager" /> class.
        /// </summary>
        /// <param name="auditSystem">
        ///     The audit system name.
        /// </param>
        /// <param name="rootNode">
        ///     The root node.
        /// </param>
        public LicenseManager(string auditSystem, IRootNode rootNode)
        {
            // Both null and empty names are rejected; the name selects which license
            // GetLicenseInfo reads.
            if (string.IsNullOrEmpty(auditSystem))
            {
                throw new ArgumentNullException(nameof(auditSystem));
            }

            this.rootNode = rootNode ?? throw new ArgumentNullException(nameof(rootNode));
            this.auditSystem = auditSystem;
        }

        /// <summary>
        ///     Retrieves the license information.
        /// </summary>
        /// <returns>
        ///     Represents the license information.
        /// </returns>
        public LicenseData GetLicense()
        {
            var licenseInfo = GetLicenseInfo();
            // When LicenseUtils.DaysLeft returns null, DaysLeft becomes long.MaxValue; otherwise
            // it is the Days of the returned value. The initializer runs top to bottom, so the
            // licenses node is reopened by CheckIsOutOfComplience after GetLicenseInfo has
            // disposed it.
            return new LicenseData
            {
                IsExpired = LicenseUtils.IsExpired(licenseInfo),
                IsUnavailable = LicenseUtils.IsUnavailable(licenseInfo),
                DaysLeft = LicenseUtils.DaysLeft(licenseInfo)?.Days ?? long.MaxValue,
                IsOutOfComplience = CheckIsOutOfComplience(),
                LicenseType = licenseInfo.Type,
                IsRiskAssessmentEnabled = CheckEnableRiskAssessmentInUI()
            };
        }

        private bool CheckEnableRiskAssessmentInUI()
        {
            using (var node = rootNode.GetProductLicenseStateNode())
            {
                return LicenseUtils.IsRiskAssessmentEnabled(node);
            }
        }

        private bool CheckIsOutOfComplience()
        {
            using (var node = rootNode.GetLicensesNode())
            {
                return LicenseUtils.IsOutOfCompliance(node);
            }
        }

        /// <summary>
        /// The returned info object is used in GetLicense after this node has been disposed.
        /// </summary>
        private ILicenseInfo GetLicenseInfo()
        {
            using (var node = rootNode.GetLicensesNode())
            {
                return LicenseUtils.GetLicenseInfo(node, this.auditSystem);
            }
        }
    }
}
