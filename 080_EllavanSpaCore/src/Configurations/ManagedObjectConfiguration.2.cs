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
