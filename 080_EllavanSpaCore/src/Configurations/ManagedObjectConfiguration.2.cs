using System;
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Core.Configurations
{
    /// <summary>
    /// The exclusion and inclusion sets and the account, each loaded on first read and kept.
    /// </summary>
    internal partial class ManagedObjectConfiguration
    {
        /// <summary>
        /// The configuration files as the upgrade names them: under the item's folder
        /// ($(ItemPath)) or the product's configuration folder, and the element whose Version
        /// attribute the audit configuration file carries.
        /// </summary>
        internal partial struct Parameters
        {
            public const string ParamNameSpace = "AuditConfiguration";
            public const string AuditConfigFileNameExpression = @"$(ItemPath)\AuditConfiguration.xml";
            public const string ExcludedAccountsFileNameExpression = @"$(ItemPath)\OmitAccounts.txt";
            public const string ExcludedEventLogFileNameExpression = @"$(ItemPath)\OmitEventLog.txt";
            public const string DeploymentDataFileNameExpression = @"$(ItemPath)\DeploymentData.xml";
            public const string IncludedSiteCollectionsFileNameExpression = @"$(ItemPath)\IncludeSiteCollections.txt";
            public const string IncludedViewSitesFileNameExpression = @"$(ItemPath)\IncludeViewSites.txt";
            public const string ExcludedSiteCollectionsFileNameExpression = @"$(ItemPath)\OmitSiteCollections.txt";
            public const string ServiceConfigFileNameExpression = @"\Service.config";
            public const string ExcludedWebApplicationsFileNameExpression = @"\OmitWebApplications.txt";
            public const string AuditedSystemConfigFileNameExpression = @"\AuditedSystem.config";
        }

        public ManagedObjectConfiguration(Parameters parameters, Instances instances, ILockPolicy lockPolicy)
            : this(parameters, instances, lockPolicy, false)
        {
        }

        public HashSet<string> ExcludedWebApplications => _excludedWebApplications ?? (_excludedWebApplications = LoadExcludedWebApplications());

        public HashSet<string> ExcludedSiteCollections => _excludedSiteCollections ?? (_excludedSiteCollections = LoadExcludedSiteCollections());

        public HashSet<string> ExcludedViewSiteCollections => _excludedViewSiteCollections ?? (_excludedViewSiteCollections = LoadExcludedViewSiteCollections());

        public HashSet<string> ExcludedViewItemLocations => _excludedViewItemLocations ?? (_excludedViewItemLocations = LoadExcludedViewItemLocations());

        public HashSet<string> ExcludedSitItemLocations => _excludedSitItems ?? (_excludedSitItems = LoadExcludedSitItems());

        public HashSet<string> ExcludedSitSc => _excludedSitScItems ?? (_excludedSitScItems = LoadExcludedSitScItems());

        public HashSet<string> ExcludedAccounts => _excludedAccounts ?? (_excludedAccounts = LoadExcludedAccounts());

        public HashSet<OmitRule> ExcludedUIOmits => _excludedUIOmits ?? (_excludedUIOmits = LoadExcludedUIOmits());

        public HashSet<int> ExcludedEventLogIds => _excludedEventlogs ?? (_excludedEventlogs = LoadExcludedEventlogs());

        /// <summary>
        /// No file holds included web applications: the set starts empty.
        /// </summary>
        public HashSet<string> IncludedWebApplications => _includedItemLocations ?? (_includedItemLocations = new HashSet<string>(StringComparer.OrdinalIgnoreCase));

        public HashSet<string> IncludedSiteCollections => _includedSiteCollections ?? (_includedSiteCollections = LoadIncludedSiteCollections());

        public HashSet<string> IncludedViewSites => _includedViewSites ?? (_includedViewSites = LoadIncludedViewSites());

        public Ellavan.Spa.Common.Core.Configurations.Interfaces.Account Account => _account ?? (_account = LoadAccount());
    }
}
