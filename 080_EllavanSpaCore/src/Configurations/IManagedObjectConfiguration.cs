/*
 * Describes the configuration of a managed instance. It gives the paths of its service, provider
 * and event receiver config files, settable audit, real-time, common and delivery settings with
 * selected audit items, sets of excluded and included items, and an account. It also carries a
 * lock policy and methods that update, validate and flush the configuration.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;

namespace Ellavan.Spa.Core.Configurations
{
    public interface IManagedObjectConfiguration : ILockPolicy
    {
        string ServiceConfigFile { get; }
        string ProviderConfigFile { get; }
        string EventReceiverConfigFile { get; }

        AuditConfiguration RealTimeConfiguration { get; set; }
		AuditConfiguration AuditConfiguration { get; set; }
		CommonConfiguration CommonConfiguration { get; set; }
		DeliverySettings DeliverySettings { get; set; }
		CustomAuditItems SelectedAuditItems { get; set; }

		/// <summary>
		/// These sets have only getters, but the HashSet contents stay mutable, so callers change
		/// exclusions in place rather than by swapping the set.
		/// </summary>
		HashSet<string> ExcludedWebApplications { get; }
		HashSet<string> ExcludedSiteCollections { get; }
		HashSet<string> ExcludedViewSiteCollections { get; }

		HashSet<string> ExcludedViewItemLocations { get; }
		HashSet<string> ExcludedSitItemLocations { get; }

		HashSet<string> ExcludedSitSc { get; }
		HashSet<string> ExcludedAccounts { get; }
		HashSet<OmitRule> ExcludedUIOmits { get; }
		HashSet<Int32> ExcludedEventLogIds { get; }

		/// <summary>
		/// Inclusion sets for web applications, site collections and view sites, kept apart from
		/// the exclusion sets above.
		/// </summary>
		HashSet<string> IncludedWebApplications { get; }
		HashSet<string> IncludedSiteCollections { get; }
		HashSet<string> IncludedViewSites { get; }

        Account Account { get; }

        void UpdateConfiguration();
        void ValidateConfiguration();
		void FlushAuditConfiguration();
    }
}
