/*
 * Forwards the configuration and lock members it exposes to the source configuration given to the
 * constructor. Each public property or operation calls a protected virtual hook (a Get or Set
 * method, or a Core method), and the base version of each hook reads, writes or invokes the
 * matching member of the source. A subclass can therefore intercept a single member by overriding
 * its hook, while every other member keeps passing straight through. Lock and Unlock are the
 * exception: they call the source directly, with no hook in between.
 */
using System.Collections.Generic;
using System.Security;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public class ManagedObjectConfigurationProxy : IManagedObjectConfiguration, ILockPolicy
    {
        /// <summary>
        /// Not checked for null here; a null source surfaces as a NullReferenceException on the
        /// first forwarded call.
        /// </summary>
        private readonly IManagedObjectConfiguration _sourceConfiguration;
        
        public ManagedObjectConfigurationProxy(IManagedObjectConfiguration source)
        {
            _sourceConfiguration = source;
        }

        /// <summary>
        /// Gives code in the same assembly the wrapped instance itself, bypassing any hooks a
        /// subclass overrides.
        /// </summary>
        internal IManagedObjectConfiguration Source => _sourceConfiguration;

        /// <summary>
        /// Expression-bodied properties run their hook on every access, so this level holds no
        /// value between calls.
        /// </summary>
        public string ServiceConfigFile => GetServiceConfigFile();

        public string ProviderConfigFile => GetProviderConfigFile();

        public string EventReceiverConfigFile => GetEventReceiverConfigFile();

        /// <summary>
        /// Each settable property pairs a getter hook with a setter hook, and overriding only one
        /// side changes only that direction; the cache subclass overrides both audit hooks but
        /// neither real-time hook.
        /// </summary>
        public AuditConfiguration RealTimeConfiguration
        {
            get { return GetRealTimeConfiguration(); }
            set { SetRealTimeConfiguration(value); }
        }

        public AuditConfiguration AuditConfiguration
        {
            get { return GetAuditConfiguration(); }
            set { SetAuditConfiguration(value); } 
        }

        public CommonConfiguration CommonConfiguration
        {
            get { return GetCommonConfiguration(); }
            set { SetCommonConfiguration(value); }
        }

        public DeliverySettings DeliverySettings
        {
            get { return GetDeliverySettings(); }
            set { SetDeliverySettings(value); }
        }

        public CustomAuditItems SelectedAuditItems
        {
            get { return GetSelectedAuditItems(); }
            set { SetSelectedAuditItems(value); }
        }

        public HashSet<string> ExcludedWebApplications => GetExcludedWebApplications();

        public HashSet<string> ExcludedSiteCollections => GetExcludedSiteCollections();

        public HashSet<string> ExcludedViewSiteCollections => GetExcludedViewSiteCollections();

        public HashSet<int> ExcludedEventLogIds => GetExcludedEventLogIds();

        public HashSet<string> ExcludedViewItemLocations => GetExcludedViewItemLocations();

        /// <summary>
        /// The hook's name differs from the property's, GetExcludedSitViewItemLocations, though it
        /// reads the source's ExcludedSitItemLocations; override that hook to change this property.
        /// </summary>
        public HashSet<string> ExcludedSitItemLocations => GetExcludedSitViewItemLocations();

        public HashSet<string> ExcludedSitSc => GetExcludedSitSc();

        public HashSet<string> ExcludedAccounts => GetExcludedAccounts();

        public HashSet<OmitRule> ExcludedUIOmits => GetExcludedUIOmits();

        public HashSet<string> IncludedSiteCollections => GetIncludedSiteCollections();

        public HashSet<string> IncludedViewSites => GetIncludedViewSites();

        public HashSet<string> IncludedWebApplications => GetIncludedWebApplications();

        public Account Account => GetAccount();

        /// <summary>
        /// Public operations delegate to a Core hook, so a subclass can add work around the source
        /// call while callers keep one entry point.
        /// </summary>
        public void UpdateConfiguration()
        {
            UpdateConfigurationCore();
        }

        public void ValidateConfiguration()
        {
            ValidateConfigurationCore();
        }

        /// <summary>
        /// Runs the virtual FlushAuditConfigurationCore: the base version forwards to the source's
        /// flush, but an override decides what happens instead.
        /// </summary>
        public void FlushAuditConfiguration()
        {
            FlushAuditConfigurationCore();
        }

        /// <summary>
        /// Not virtual, so locking acts on the source even when a subclass holds values locally.
        /// </summary>
        public void Lock()
        {
            _sourceConfiguration.Lock();
        }

        public void Unlock()
        {
            _sourceConfiguration.Unlock();
        }

        /// <summary>
        /// Base hooks add no logic of their own; each touches one member of the source, so an
        /// override that does not call base removes source access for that member entirely.
        /// </summary>
        protected virtual string GetServiceConfigFile()
        {
            return _sourceConfiguration.ServiceConfigFile;
        }

        protected virtual string GetProviderConfigFile()
        {
            return _sourceConfiguration.ProviderConfigFile;
        }

        protected virtual string GetEventReceiverConfigFile()
        {
            return _sourceConfiguration.EventReceiverConfigFile;
        }

        protected virtual AuditConfiguration GetRealTimeConfiguration()
        {
            return _sourceConfiguration.RealTimeConfiguration;
        }

        protected virtual void SetRealTimeConfiguration(AuditConfiguration value)
        {
            _sourceConfiguration.RealTimeConfiguration = value;
        }

        /// <summary>
        /// The cache subclass calls this base version only on its first read of the audit
        /// configuration.
        /// </summary>
        protected virtual AuditConfiguration GetAuditConfiguration()
        {
            return _sourceConfiguration.AuditConfiguration;
        }

        /// <summary>
        /// The cache subclass overrides this without calling it, so audit writes made through that
        /// subclass do not reach the source by this path.
        /// </summary>
        protected virtual void SetAuditConfiguration(AuditConfiguration value)
        {
            _sourceConfiguration.AuditConfiguration = value;
        }

        protected virtual CommonConfiguration GetCommonConfiguration()
        {
            return _sourceConfiguration.CommonConfiguration;
        }

        protected virtual void SetCommonConfiguration(CommonConfiguration value)
        {
            _sourceConfiguration.CommonConfiguration = value;
        }

        protected virtual DeliverySettings GetDeliverySettings()
        {
            return _sourceConfiguration.DeliverySettings;
        }

        protected virtual void SetDeliverySettings(DeliverySettings value)
        {
            _sourceConfiguration.DeliverySettings = value;
        }

        protected virtual CustomAuditItems GetSelectedAuditItems()
        {
            return _sourceConfiguration.SelectedAuditItems;
        }

        protected virtual void SetSelectedAuditItems(CustomAuditItems value)
        {
            _sourceConfiguration.SelectedAuditItems = value;
        }

        protected virtual HashSet<string> GetExcludedWebApplications()
        {
            return _sourceConfiguration.ExcludedWebApplications;
        }

        protected virtual HashSet<string> GetExcludedSiteCollections()
        {
            return _sourceConfiguration.ExcludedSiteCollections;
        }

        protected virtual HashSet<string> GetExcludedViewSiteCollections()
        {
            return _sourceConfiguration.ExcludedViewSiteCollections;
        }

        protected virtual HashSet<string> GetExcludedViewItemLocations()
        {
            return _sourceConfiguration.ExcludedViewItemLocations;
        }

        protected virtual HashSet<string> GetExcludedSitViewItemLocations()
        {
            return _sourceConfiguration.ExcludedSitItemLocations;
        }

        protected virtual HashSet<string> GetExcludedSitSc()
        {
            return _sourceConfiguration.ExcludedSitSc;
        }

        protected virtual HashSet<string> GetExcludedAccounts()
        {
            return _sourceConfiguration.ExcludedAccounts;
        }

        protected virtual HashSet<OmitRule> GetExcludedUIOmits()
        {
            return _sourceConfiguration.ExcludedUIOmits;
        }

        /// <summary>
        /// Unlike the other exclusion sets, event log ids are held as integers.
        /// </summary>
        protected virtual HashSet<int> GetExcludedEventLogIds()
        {
            return _sourceConfiguration.ExcludedEventLogIds;
        }

        protected virtual HashSet<string> GetIncludedSiteCollections()
        {
            return _sourceConfiguration.IncludedSiteCollections;
        }

        protected virtual HashSet<string> GetIncludedViewSites()
        {
            return _sourceConfiguration.IncludedViewSites;
        }

        protected virtual HashSet<string> GetIncludedWebApplications()
        {
            return _sourceConfiguration.IncludedWebApplications;
        }

        protected virtual Account GetAccount()
        {
            return _sourceConfiguration.Account;
        }

        protected virtual void UpdateConfigurationCore()
        {
            _sourceConfiguration.UpdateConfiguration();
        }

        protected virtual void ValidateConfigurationCore()
        {
            _sourceConfiguration.ValidateConfiguration();
        }

        /// <summary>
        /// The cache subclass replaces this direct forward with a check of its write counter.
        /// </summary>
        protected virtual void FlushAuditConfigurationCore()
        {
            _sourceConfiguration.FlushAuditConfiguration();
        }
    }
}
