using System;
using System.Globalization;
using Ellavan.AuditCore;

namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    /// <summary>
    /// Reads licences from the licences node (Constants.LicensesNodePath): each audited system's
    /// child holds a LicenseInfo node with Type and ExpirationDate (ISO UTC text, or INT_MAX for
    /// none), as the configurator writes them.
    /// </summary>
    public static class LicenseUtils
    {
        private const string TrialType = "Trial";
        private const string FreewareType = "Freeware";
        private const string UnavailableType = "Unavailable";

        private sealed class LicenseInfo : ILicenseInfo
        {
            public string Type { get; set; }
            public DateTime ExpirationDate { get; set; }
            public int? LicenseCount { get; set; }
            public DateTime? MaintenanceExpirationDate { get; set; }
        }

        /// <summary>
        /// A system with no licence node reads as Unavailable.
        /// </summary>
        public static ILicenseInfo GetLicenseInfo(this IACNode licensesNode, string auditSystem)
        {
            using (IACNode systemNode = licensesNode.CheckChildByName(auditSystem))
            using (IACNode infoNode = systemNode?.CheckChildByName("LicenseInfo"))
            {
                if (infoNode == null)
                    return new LicenseInfo { Type = UnavailableType, ExpirationDate = DateTime.MaxValue, LicenseCount = 0 };

                string expiration = infoNode.GetAttributeString("ExpirationDate", "INT_MAX");
                return new LicenseInfo
                {
                    Type = infoNode.GetAttributeString("Type", UnavailableType),
                    ExpirationDate = expiration.Equals("INT_MAX", StringComparison.OrdinalIgnoreCase)
                        ? DateTime.MaxValue
                        : DateTime.Parse(expiration, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                    LicenseCount = ReadCount(infoNode.GetAttributeString("LicenseCount", "INT_MAX")),
                    MaintenanceExpirationDate = ReadDate(infoNode.GetAttributeString("MaintenanceExpirationDate", "INT_MAX"))
                };
            }
        }

        /// <summary>
        /// The licence's count as the configurator writes it: INT_MAX (unlimited) reads as null.
        /// </summary>
        private static int? ReadCount(string count)
        {
            if (count.Equals("INT_MAX", StringComparison.OrdinalIgnoreCase))
                return null;
            return int.Parse(count, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An ISO UTC date as the configurator writes it: INT_MAX (never) reads as null.
        /// </summary>
        private static DateTime? ReadDate(string date)
        {
            if (date.Equals("INT_MAX", StringComparison.OrdinalIgnoreCase))
                return null;
            return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// Time left until the licence expires (negative once past); null when it never expires.
        /// </summary>
        public static TimeSpan? DaysLeft(this ILicenseInfo licenseInfo)
        {
            DateTime expiration = ((LicenseInfo)licenseInfo).ExpirationDate;
            if (expiration == DateTime.MaxValue)
                return null;
            return expiration - DateTime.UtcNow;
        }

        public static bool IsExpired(this ILicenseInfo licenseInfo)
        {
            TimeSpan? left = DaysLeft(licenseInfo);
            return left.HasValue && left.Value <= TimeSpan.Zero;
        }

        public static bool IsEvaluation(this ILicenseInfo licenseInfo)
        {
            return licenseInfo.Type == TrialType;
        }

        public static bool IsFreeware(this ILicenseInfo licenseInfo)
        {
            return licenseInfo.Type == FreewareType;
        }

        public static bool IsUnavailable(this ILicenseInfo licenseInfo)
        {
            return licenseInfo.Type == UnavailableType;
        }

        /// <summary>
        /// The licence server marks the licences node OutOfCompliance when the licences in use
        /// exceed those bought.
        /// </summary>
        public static bool IsOutOfCompliance(this IACNode licensesNode)
        {
            return licensesNode.GetAttributeBool("OutOfCompliance", false);
        }

        /// <summary>
        /// Whether the product licence state (a missing node: no) turns on risk assessment.
        /// </summary>
        public static bool IsRiskAssessmentEnabled(this IACNode productLicenseStateNode)
        {
            return productLicenseStateNode != null && productLicenseStateNode.GetAttributeBool("EnableRiskAssessment", false);
        }
    }
}
