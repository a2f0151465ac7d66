/*
 * Reads the WindowsServer license state from the configuration server and writes license usage
 * counts back to it. The read methods each fetch a node by path, hand it to LicenseUtils for the
 * check, and dispose the node when done, so every call does a fresh lookup. Writing goes through
 * PrepareUsageNode, which walks or builds the path of LicenseUsage root, audited system GUID and
 * scope, storing each parent it changes. WriteUsedLicensesCount then sets the counter on a
 * TotalLicenseCount child and stores the scope node.
 */
namespace SCMLib
{
    using Ellavan.AuditCore;
    using Ellavan.Common.AuditCore.ConfigurationServer;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public class LicenseHelper
    {
        public const string CounterName = "Windows Server servers";
        public const string LicenseCounterDisplayNameValue = "(TBD) Windows Server Computers";
        public const string LicenseCounterNameAttr = "CounterName";
        public const string LicenseCounterValueAttr = "LicenseCount";
        public const string LicenseUsageNodePathFormat = @"\LicenseUsage\{0}";
        public const string LicenseUsageRootName = @"\LicenseUsage";
        public const string TotalCounterScopeName = "TotalLicenseCount";

        /// <summary>
        /// A license with no expiry, shown by null from LicenseUtils.DaysLeft, reports
        /// long.MaxValue, so a check such as DaysLeft() &lt; 30 treats it as never expiring.
        /// Otherwise whole days are returned, so 2 days 23 hours gives 2.
        /// </summary>
        public static long DaysLeft()
        {
            ILicenseInfo info = GetLicenseInfo();
            TimeSpan? nullable = LicenseUtils.DaysLeft(info);
            if (!nullable.HasValue)
            {
                return long.MaxValue;
            }
            return nullable.Value.Days;
        }

        private static ILicenseInfo GetLicenseInfo()
        {
            ILicenseInfo licenseInfo;
            using (IACNode licensesNode = ConfigServerFactory.GetInstance().RetrieveByPath(Constants.LicensesNodePath))
            {
                licenseInfo = LicenseUtils.GetLicenseInfo(licensesNode, "WindowsServer");
            }
            return licenseInfo;
        }

        public static string GetLicenseType()
        {
            return GetLicenseInfo().Type;
        }

        public static bool IsExpiredOrUnavailable()
        {
            ILicenseInfo info = GetLicenseInfo();
            // True if either check holds.
            return (LicenseUtils.IsExpired(info) || LicenseUtils.IsUnavailable(info));
        }

        public static bool IsOutOfCompliance()
        {
            using (IACNode node = ConfigServerFactory.GetInstance().RetrieveByPath(Constants.LicensesNodePath))
            {
                return LicenseUtils.IsOutOfCompliance(node);
            }
        }

        public static bool IsRiskAssessmentEnabled()
        {
            using (IACNode node = ConfigServerFactory.GetInstance().RetrieveByPath(Constants.ProductLicenseState))
            {
                return LicenseUtils.IsRiskAssessmentEnabled(node);
            }
        }

        /// <summary>
        /// Returns null when the LicenseUsage root does not exist; it never creates the root
        /// itself, only the GUID and scope levels beneath it.
        /// </summary>
        private static IACNode PrepareUsageNode(IConfigServer configServer, string auditedSystemGuid, string scopeName)
        {
            // string.Format with no arguments leaves the text unchanged, so this looks up the
            // LicenseUsage root path.
            IACNode n = configServer.RetrieveByPathIfExists(string.Format(@"\LicenseUsage", new object[0]));
            if (n == null)
            {
                Tracer.TraceFormatInfo("IConfigServer doesn't have LicenseUsageNode node created at {0}", new object[0]);
                return null;
            }
            if (!n.ChildrenDict.TryGetValue(auditedSystemGuid, out IACNode node2))
            {
                node2 = n.AddChild(auditedSystemGuid);
                // The parent is stored right after each added child, so the new level is persisted
                // before the next level is added under it.
                configServer.Store(n, Ellavan.AuditCore.EnumStoreMode.esmUpdate);
            }
            if (!node2.ChildrenDict.TryGetValue(scopeName, out IACNode node3))
            {
                node3 = node2.AddChild(scopeName);
                configServer.Store(node2, Ellavan.AuditCore.EnumStoreMode.esmUpdate);
            }
            return node3;
        }

        /// <summary>
        /// Calling this again for the same GUID and scope reuses the existing TotalLicenseCount
        /// node and overwrites both attributes.
        /// </summary>
        public static void WriteUsedLicensesCount(IConfigServer configServer, Guid auditedSystemGuid, string scopeName, (string CounterName, int LicenseCount) counter)
        {
            IACNode node = PrepareUsageNode(configServer, auditedSystemGuid.ToString(), scopeName);
            if (!node.ChildrenDict.TryGetValue("TotalLicenseCount", out IACNode node2))
            {
                node2 = node.AddChild("TotalLicenseCount", "LicenseUsage");
            }
            node2.SetAttribute("CounterName", counter.CounterName);
            node2.SetAttribute("LicenseCount", counter.LicenseCount);
            configServer.Store(node, Ellavan.AuditCore.EnumStoreMode.esmUpdate);
        }
    }
}
