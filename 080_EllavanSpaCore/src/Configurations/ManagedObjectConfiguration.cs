/*
 * Holds one managed object's configuration and caches each part of it. The parts are the main
 * configuration tree, the audit and real-time audit settings, the common settings, the selected
 * audit items, and sets of excluded and included locations, accounts, event logs and omit rules. A
 * Parameters value supplies the managed object node and every file name, and an Instances object
 * supplies the loaders and storages that read and write those files. The constructor loads each
 * part unless skipReload is true; after that, a getter loads a part on first read, and a null
 * cache field means that part is not loaded yet. Setters write through storage or into the
 * in-memory configuration tree, UpdateConfiguration reloads only parts already loaded, and
 * ValidateConfiguration loads every file once, restoring missing omit files from templates.
 */
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Loader;
using Ellavan.Spa.Common.Storage;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using IConfiguration = Ellavan.Spa.Core.Configurations.Interfaces.Configuration;

namespace Ellavan.Spa.Core.Configurations
{
    internal partial class ManagedObjectConfiguration : IManagedObjectConfiguration, ILockPolicy
    {
        /// <summary>
        /// Pairs the path of an omit file with the template text used to recreate it when the file
        /// is missing; both values are fixed at construction.
        /// </summary>
        internal class OmitFileInfo
        {
            private readonly string _fileName;
            private readonly string _template;

            public OmitFileInfo(string fileName, string template)
            {
                // An empty string is rejected here as well as null, and both cases throw
                // ArgumentNullException, so an instance always has two non-empty values.
                if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException(nameof(fileName));
                if (string.IsNullOrEmpty(template)) throw new ArgumentNullException(nameof(template));

                _fileName = fileName;
                _template = template;
            }

            public string FileName => _fileName;
            public string Template => _template;
        }

        /// <summary>
        /// Lists the omit files that ValidateConfiguration checks one by one through
        /// Enum.GetValues. A new member is checked automatically, but only if
        /// ManagedObjectConfigurationBuilder.GetOmitFileInfo returns info for it; a null result
        /// skips that member.
        /// </summary>
        internal enum OmitFileType
        {
            ExcludedWebApplications,
            ExcludedSiteCollections,
            ExcludedViewSiteCollections,
            ExcludedViewItemLocations,
            ExcludedSitItemLocations,
            ExcludedSitScItemLocations,
            ExcludedAccountsFileName,
            ExcludedEventLogFileName
        }

        internal partial struct Parameters
        {
            /// <summary>
            /// The node of the managed object that this configuration belongs to; the constructor
            /// rejects a Parameters value whose node is null, and the UI omit rules are loaded from
            /// its collector node.
            /// </summary>
            private IManagedObjectNode _managedObjectNode;

            /// <summary>
            /// Passed to the configuration helper when the configuration tree is loaded from the
            /// node.
            /// </summary>
            private string _centralAdministrationUrl;
            private string _serviceConfigFileName;
            private string _providerConfigFileName;
            private string _eventReceiverConfigFileName;
            private string _auditConfigFileName;
            private string _realTimeConfigFileName;
            /// <summary>
            /// Each file name below is the key handed to the matching loader or storage in
            /// Instances; the two kept in this class are ExcludedSitItemLocationsFileName and
            /// ExcludedSitScFileName.
            /// </summary>
            private string _excludedWebApplicationsFileName;
            private string _excludedSiteCollectionsFileName;
            private string _excludedViewSiteCollectionsFileName;
            private string _excludedViewItemLocationsFileName;
            private string _excludedSitItemLocationsFileName;
            private string _excludedSitScFileName;
            private string _excludedAccountsFileName;
            private string _excludedEventLogFileName;
            private string _deploymentDataFileName;
            private string _includedSiteCollectionsFileName;
            private string _includedViewSitesFileName;

            /// <summary>
            /// Carried with the other parameters but not read anywhere in this class.
            /// </summary>
            private HostItemKey _itemKey;

            public IManagedObjectNode ManagedObjectNode
            {
                get => _managedObjectNode;
                set => _managedObjectNode = value;
            }

            public string CentralAdministrationUrl
            {
                get => _centralAdministrationUrl;
                set => _centralAdministrationUrl = value;
            }

            public string ServiceConfigFileName
            {
                get => _serviceConfigFileName;
                set => _serviceConfigFileName = value;
            }

            public string ProviderConfigFileName
            {
                get => _providerConfigFileName;
                set => _providerConfigFileName = value;
            }

            public string EventReceiverConfigFileName
            {
                get => _eventReceiverConfigFileName;
                set => _eventReceiverConfigFileName = value;
            }

            public string AuditConfigFileName
            {
                get => _auditConfigFileName;
                set => _auditConfigFileName = value;
            }

            public string RealTimeConfigFileName
            {
                get => _realTimeConfigFileName;
                set => _realTimeConfigFileName = value;
            }

            public string ExcludedWebApplicationsFileName
            {
                get => _excludedWebApplicationsFileName;
                set => _excludedWebApplicationsFileName = value;
            }

            public string ExcludedSiteCollectionsFileName
            {
                get => _excludedSiteCollectionsFileName;
                set => _excludedSiteCollectionsFileName = value;
            }

            public string ExcludedViewSiteCollectionsFileName
            {
                get => _excludedViewSiteCollectionsFileName;
                set => _excludedViewSiteCollectionsFileName = value;
            }

            public string ExcludedViewItemLocationsFileName
            {
                get => _excludedViewItemLocationsFileName;
                set => _excludedViewItemLocationsFileName = value;
            }

            public string ExcludedSitItemLocationsFileName
            {
                get => _excludedSitItemLocationsFileName;
                set => _excludedSitItemLocationsFileName = value;
            }

            public string ExcludedSitScFileName
            {
                get => _excludedSitScFileName;
                set => _excludedSitScFileName = value;
            }

            public string ExcludedAccountsFileName
            {
                get => _excludedAccountsFileName;
                set => _excludedAccountsFileName = value;
            }

            public string ExcludedEventLogFileName
            {
                get => _excludedEventLogFileName;
                set => _excludedEventLogFileName = value;
            }

            public string DeploymentDataFileName
            {
                get => _deploymentDataFileName;
                set => _deploymentDataFileName = value;
            }

            public string IncludedSiteCollectionsFileName
            {
                get => _includedSiteCollectionsFileName;
                set => _includedSiteCollectionsFileName = value;
            }

            public string IncludedViewSitesFileName
            {
                get => _includedViewSitesFileName;
                set => _includedViewSitesFileName = value;
            }

            public HostItemKey ItemKey
            {
                get => _itemKey;
                set => _itemKey = value;
            }
        }

        /// <summary>
        /// Bundles the loaders and storages that read the configuration files. Most are keyed by a
        /// file name from Parameters; the UI omit loader is keyed by the collector node instead.
        /// Being a class, it is shared by reference with whoever built it, not copied.
        /// </summary>
        internal class Instances
        {
            private IContextLoader<string, HashSet<int>> _excludedEventLogsLoader;
            private IContextLoader<string, HashSet<string>> _excludedAccountsLoader;
            /// <summary>
            /// The only loader keyed by a node rather than a file path; it produces the omit rules
            /// from the collector node of the managed object.
            /// </summary>
            private IContextLoader<Ellavan.AuditCore.IACNode, HashSet<OmitRule>> _excludeUIOmitsLoader;
            private IContextLoader<string, HashSet<string>> _excludedSiteScLoader;
            private IContextLoader<string, HashSet<string>> _excludedWebApplicationsLoader;
            private IContextLoader<string, HashSet<string>> _excludedViewItemLocationsLoader;
            private IContextLoader<string, HashSet<string>> _excludedSitItemLocationsLoader;
            private IContextLoader<string, HashSet<string>> _excludedSitScLoader;
            private IContextLoader<string, HashSet<string>> _excludedViewSiteCollectionsLoader;
            /// <summary>
            /// Storages can both load and save, unlike the loaders, which are only read from here.
            /// </summary>
            private IContextStorage<string, DeploymentData> _deploymentDataStorage;

            private IContextStorage<string, AuditConfiguration> _auditConfigurationStorage;
            private IContextStorage<string, AuditConfiguration> _realtimeConfigurationStorage;
            private IContextLoader<string, HashSet<string>> _includedSiteCollectionsLoader;
            private IContextLoader<string, HashSet<string>> _includedViewSitesLoader;

            public IContextLoader<string, HashSet<int>> ExcludedEventLogsLoader
            {
                get => _excludedEventLogsLoader;
                set => _excludedEventLogsLoader = value;
            }

            public IContextLoader<string, HashSet<string>> ExcludedAccountsLoader
            {
                get => _excludedAccountsLoader;
                set => _excludedAccountsLoader = value;
            }

            public IContextLoader<Ellavan.AuditCore.IACNode, HashSet<OmitRule>> ExcludeUIOmitsLoader
            {
                get => _excludeUIOmitsLoader;
                set => _excludeUIOmitsLoader = value;
            }

            /// <summary>
            /// Backed by the field _excludedSiteScLoader; it is the loader used for the excluded
            /// site collections file, distinct from ExcludedSitScLoader.
            /// </summary>
            public IContextLoader<string, HashSet<string>> ExludedSiteCollectionsLoader
            {
                get => _excludedSiteScLoader;
                set => _excludedSiteScLoader = value;
            }

            public IContextLoader<string, HashSet<string>> ExcludedWebApplicationsLoader
            {
                get => _excludedWebApplicationsLoader;
                set => _excludedWebApplicationsLoader = value;
            }

            public IContextLoader<string, HashSet<string>> ExcludedViewItemLocationsLoader
            {
                get => _excludedViewItemLocationsLoader;
                set => _excludedViewItemLocationsLoader = value;
            }

            public IContextLoader<string, HashSet<string>> ExcludedSitItemLocationsLoader
            {
                get => _excludedSitItemLocationsLoader;
                set => _excludedSitItemLocationsLoader = value;
            }

            public IContextLoader<string, HashSet<string>> ExcludedSitScLoader
            {
                get => _excludedSitScLoader;
                set => _excludedSitScLoader = value;
            }

            public IContextLoader<string, HashSet<string>> ExcludedViewSiteCollectionsLoader
            {
                get => _excludedViewSiteCollectionsLoader;
                set => _excludedViewSiteCollectionsLoader = value;
            }

            public IContextStorage<string, DeploymentData> DeploymentDataStorage
            {
                get => _deploymentDataStorage;
                set => _deploymentDataStorage = value;
            }

            public IContextStorage<string, AuditConfiguration> AuditConfigurationStorage
            {
                get => _auditConfigurationStorage;
                set => _auditConfigurationStorage = value;
            }

            public IContextStorage<string, AuditConfiguration> RealtimeConfigurationStorage
            {
                get => _realtimeConfigurationStorage;
                set => _realtimeConfigurationStorage = value;
            }

            public IContextLoader<string, HashSet<string>> IncludedSiteCollectionsLoader
            {
                get => _includedSiteCollectionsLoader;
                set => _includedSiteCollectionsLoader = value;
            }

            public IContextLoader<string, HashSet<string>> IncludedViewSitesLoader
            {
                get => _includedViewSitesLoader;
                set => _includedViewSitesLoader = value;
            }
        }

        /// <summary>
        /// The configuration tree loaded from the managed object node. Common settings, delivery
        /// settings, the selected audit items and the account are read from it, and setters copy
        /// values into it.
        /// </summary>
        private IConfiguration _config;
        /// <summary>
        /// This and every other cache field below stays null until its part is loaded, so a null
        /// value means "load on next read".
        /// </summary>
        private AuditConfiguration _auditConfiguration;
        private AuditConfiguration _realTimeConfiguration;

        private CommonConfiguration _commonConfiguration;
        private CustomAuditItems _selectedAuditItems;
        private HashSet<string> _excludedWebApplications;
        private HashSet<string> _excludedSiteCollections;
        private HashSet<string> _excludedSitScItems;
        private HashSet<string> _excludedSitItems;
        private HashSet<string> _excludedViewSiteCollections;
        private HashSet<string> _excludedViewItemLocations;
        private HashSet<string> _excludedAccounts;
        private HashSet<OmitRule> _excludedUIOmits;
        private HashSet<int> _excludedEventlogs;
        private HashSet<string> _includedSiteCollections;
        private HashSet<string> _includedViewSites;
        /// <summary>
        /// Declared alongside the other sets but not assigned anywhere in this class.
        /// </summary>
        private HashSet<string> _includedItemLocations;

        /// <summary>
        /// Taken from the configuration tree by LoadAccount and refreshed only when it was already
        /// loaded.
        /// </summary>
        private Ellavan.Spa.Common.Core.Configurations.Interfaces.Account _account;

        /// <summary>
        /// Read only by InitOnce. The constructor assigns false to it whatever skipReload was
        /// passed.
        /// </summary>
        private readonly bool _skipReload;

        /// <summary>
        /// Parameters is a struct, so this field holds a private copy; later changes to the
        /// caller's value do not reach it, and GetParameters hands out a further copy.
        /// </summary>
        private readonly Parameters _parameters;
        private readonly Instances _instances;
        /// <summary>
        /// Lock and Unlock forward to this policy unchanged.
        /// </summary>
        private readonly ILockPolicy _lockPolicy;

        /// <summary>
        /// One logger shared by every instance of the class.
        /// </summary>
        private static readonly ILog s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Builds the configuration and, unless skipReload is true, loads every cached part
        /// straight away, so a load error surfaces here. With skipReload true, every cache starts
        /// null and each part is loaded on its first read.
        /// </summary>
        internal ManagedObjectConfiguration(Parameters parameters,
                                            Instances instances,
                                            ILockPolicy lockPolicy,
                                            bool skipReload)
        {
            // Checked through the struct property because Parameters is a value type and cannot
            // itself be null.
            if (parameters.ManagedObjectNode == null)
            {
                throw new ArgumentNullException(nameof(parameters.ManagedObjectNode));
            }

            if (instances == null) throw new ArgumentNullException(nameof(instances));

            _parameters = parameters;
            _instances = instances;
            _lockPolicy = lockPolicy;

            // The configuration tree is loaded first so that LoadCommonConfiguration,
            // LoadSelectedAuditItems and LoadAccount find _config already set and reuse it instead
            // of reading the node again.
            _config = skipReload ? null : LoadConfiguration();

            _auditConfiguration = skipReload ? null : LoadAuditConfiguration();
            _realTimeConfiguration = skipReload ? null : LoadRealTimeConfiguration();

            _commonConfiguration = skipReload ? null : LoadCommonConfiguration();

            _selectedAuditItems = skipReload ? null : LoadSelectedAuditItems();

            _excludedWebApplications = skipReload ? null : LoadExcludedWebApplications();
            _excludedSiteCollections = skipReload ? null : LoadExcludedSiteCollections();
            _excludedViewSiteCollections = skipReload ? null : LoadExcludedViewSiteCollections();
            _excludedViewItemLocations = skipReload ? null : LoadExcludedViewItemLocations();
            _excludedSitItems = skipReload ? null : LoadExcludedSitItems();
            _excludedSitScItems = skipReload ? null : LoadExcludedSitScItems();
            _excludedAccounts = skipReload ? null : LoadExcludedAccounts();
            _excludedUIOmits = skipReload ? null : LoadExcludedUIOmits();
            _excludedEventlogs = skipReload ? null : LoadExcludedEventlogs();

            _includedSiteCollections = skipReload ? null : LoadIncludedSiteCollections();
            _includedViewSites = skipReload ? null : LoadIncludedViewSites();

            _account = skipReload ? null : LoadAccount();

            // Assigned false regardless of the skipReload argument, which only decides whether the
            // caches above start filled or null.
            _skipReload = false;
        }

        /// <summary>
        /// Checks and loads every file for this object, using the parameters and instances given at
        /// construction; any failure propagates to the caller.
        /// </summary>
        public void ValidateConfiguration()
        {
            ValidateConfiguration(_parameters, _instances);
        }

        /// <summary>
        /// Returns a copy of the struct, so editing the result does not change this configuration.
        /// </summary>
        internal Parameters GetParameters() => _parameters;

        public string ServiceConfigFile => _parameters.ServiceConfigFileName;

        public string ProviderConfigFile => _parameters.ProviderConfigFileName;

        public string EventReceiverConfigFile => _parameters.EventReceiverConfigFileName;

        /// <summary>
        /// Lazily loaded from the audit configuration file. The setter saves to storage before
        /// updating the cache, so if Save throws, the cached value is left unchanged.
        /// </summary>
        public AuditConfiguration AuditConfiguration
        {
            get => _auditConfiguration ?? (_auditConfiguration = LoadAuditConfiguration());
            set
            {
                s_logger.DebugFormat(CultureInfo.InvariantCulture, "Save audit configuration to file: {0}", _parameters.AuditConfigFileName);

                _instances.AuditConfigurationStorage.Save(value, _parameters.AuditConfigFileName);
                _auditConfiguration = value;
            }
        }

        /// <summary>
        /// Same pattern as AuditConfiguration, but backed by the real-time configuration file and
        /// storage.
        /// </summary>
        public AuditConfiguration RealTimeConfiguration
        {
            get => _realTimeConfiguration ?? (_realTimeConfiguration = LoadRealTimeConfiguration());

            set
            {
                s_logger.DebugFormat(CultureInfo.InvariantCulture, "Save realtime configuration to file: {0}", _parameters.RealTimeConfigFileName);

                _instances.RealtimeConfigurationStorage.Save(value, _parameters.RealTimeConfigFileName);
                _realTimeConfiguration = value;
            }
        }

        /// <summary>
        /// Read lazily; on write, saves the deployment data to its file and then copies the
        /// remaining settings into the in-memory configuration tree.
        /// </summary>
        public CommonConfiguration CommonConfiguration
        {
            get => _commonConfiguration ?? (_commonConfiguration = LoadCommonConfiguration());

            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));

                s_logger.Debug("Setting ccommon configuration");

                // The tree must exist before UpdateConfiguration copies values into it; a caller
                // may set this property while _config is still null after a skipReload
                // construction.
                if (_config == null)
                {
                    _config = LoadConfiguration();
                }

                s_logger.DebugFormat(CultureInfo.InvariantCulture, "Save deployment data to file: {0}", _parameters.DeploymentDataFileName);
                // Only the deployment part is persisted through storage here: CreateDeploymentData
                // copies just State and LastDeployInfo from the deploy configuration.
                _instances.DeploymentDataStorage.Save(CreateDeploymentData(value.DeployConfiguration), _parameters.DeploymentDataFileName);

                UpdateConfiguration(value, _config);

                // The cache is replaced only after storage and the tree were updated, so an
                // exception from Save leaves the previous value in place.
                _commonConfiguration = value;
            }
        }

        /// <summary>
        /// Not cached: each read builds a new DeliverySettings from the configuration tree, so the
        /// result always reflects the tree's current values. The setter writes into the tree only
        /// and stores nothing of its own.
        /// </summary>
        public DeliverySettings DeliverySettings
        {
            get => CreateDeliverySettings(_config ?? (_config = LoadConfiguration()));

            set
            {
                s_logger.Debug("Setting delivery configuration");

                if (_config == null)
                {
                    _config = LoadConfiguration();
                }

                UpdateConfiguration(value, _config);
            }
        }

        /// <summary>
        /// Loaded lazily; the setter copies the items into the configuration tree's selected items
        /// and then caches the given object as is.
        /// </summary>
        public CustomAuditItems SelectedAuditItems
        {
            get => _selectedAuditItems ?? (_selectedAuditItems = LoadSelectedAuditItems());

            set
            {
                s_logger.Debug("Setting audit items");

                if (_config == null)
                {
                    _config = LoadConfiguration();
                }

                UpdateConfiguration(value, _config);
                _selectedAuditItems = value;
            }
        }

        /// <summary>
        /// Forwards to the lock policy supplied at construction.
        /// </summary>
        public void Lock()
        {
            _lockPolicy.Lock();
        }

        public void Unlock()
        {
            _lockPolicy.Unlock();
        }

        /// <summary>
        /// Reloads every cached part that is currently non-null from its source; parts still null
        /// stay unloaded and will be read on first access. The configuration tree is reloaded first
        /// so the later loaders that read _config see the fresh tree.
        /// </summary>
        public void UpdateConfiguration()
        {
            s_logger.Trace(@"Update configuration");

            if (_config != null) _config = LoadConfiguration();
            if (_auditConfiguration != null) _auditConfiguration = LoadAuditConfiguration();
            if (_realTimeConfiguration != null) _realTimeConfiguration = LoadRealTimeConfiguration();
            // LoadCommonConfiguration reuses _config, which was just refreshed above when it was
            // loaded, so the common settings are rebuilt from the new tree.
            if (_commonConfiguration != null) _commonConfiguration = LoadCommonConfiguration();

            if (_selectedAuditItems != null) _selectedAuditItems = LoadSelectedAuditItems();
            if (_excludedWebApplications != null) _excludedWebApplications = LoadExcludedWebApplications();
            if (_excludedSiteCollections != null) _excludedSiteCollections = LoadExcludedSiteCollections();
            if (_excludedViewSiteCollections != null) _excludedViewSiteCollections = LoadExcludedViewSiteCollections();
            if (_excludedViewItemLocations != null) _excludedViewItemLocations = LoadExcludedViewItemLocations();
            if (_excludedViewItemLocations != null) _excludedViewItemLocations = LoadExcludedViewItemLocations();
            if (_excludedAccounts != null) _excludedAccounts = LoadExcludedAccounts();
            if (_excludedUIOmits != null) _excludedUIOmits = LoadExcludedUIOmits();
            if (_excludedEventlogs != null) _excludedEventlogs = LoadExcludedEventlogs();
            if (_includedSiteCollections != null) _includedSiteCollections = LoadIncludedSiteCollections();
            if (_includedViewSites != null) _includedViewSites = LoadIncludedViewSites();
            if (_account != null) _account = LoadAccount();
        }

        public void FlushAuditConfiguration()
        {
        }

        /// <summary>
        /// Runs a full check of the object's files. The three main config files must exist, each
        /// omit file is recreated from its template if missing, and the deployment data file must
        /// exist. Every storage and loader is then asked to load its file, so a missing or
        /// unreadable file throws here instead of later.
        /// </summary>
        private static void ValidateConfiguration(Parameters parameters,
                                                  Instances instances)
        {
            FileUtils.CheckFileIsExists(parameters.ProviderConfigFileName);
            FileUtils.CheckFileIsExists(parameters.EventReceiverConfigFileName);
            FileUtils.CheckFileIsExists(parameters.ServiceConfigFileName);

            // The collector node is fetched once here and later passed to the UI omit loader,
            // which reads rules from the node rather than from a file.
            var node = parameters.ManagedObjectNode.GetSpaCollectorNode();

            // Runs before the loaders below, so a missing omit file is restored before its loader
            // tries to read it.
            foreach (OmitFileType omitFileType in ((OmitFileType[])Enum.GetValues(typeof(OmitFileType))))
            {
                CheckOmitFileNameExists(omitFileType, parameters);
            }

            FileUtils.CheckFileIsExists(parameters.DeploymentDataFileName);

            // The audit configuration is the only file whose version is compared; the real-time
            // configuration and the other files are only loaded.
            var auditConfiguration = instances.AuditConfigurationStorage.Load(parameters.AuditConfigFileName);
            // Any difference from the current version, older or newer, gives a nonzero CompareTo
            // result and throws VersionMismatchException with the expected and found versions.
            if (auditConfiguration.GetVersionNumber().CompareTo(AuditConfiguration.GetCurrentVersion()) != 0)
            {
                throw new VersionMismatchException(
                            AuditConfiguration.GetCurrentVersion(),
                            auditConfiguration.GetVersionNumber(),
                            "Configuration version is wrong or configuration is corrupted.");
            }

            // The results of these loads are discarded; each call only proves that its file can be
            // read.
            instances.RealtimeConfigurationStorage.Load(parameters.RealTimeConfigFileName);

            instances.DeploymentDataStorage.Load(parameters.DeploymentDataFileName);

            instances.ExcludedWebApplicationsLoader.Load(parameters.ExcludedWebApplicationsFileName);
            instances.ExludedSiteCollectionsLoader.Load(parameters.ExcludedSiteCollectionsFileName);

            instances.ExcludedViewSiteCollectionsLoader.Load(parameters.ExcludedViewSiteCollectionsFileName);
            instances.ExcludedViewItemLocationsLoader.Load(parameters.ExcludedViewItemLocationsFileName);

            instances.ExcludedAccountsLoader.Load(parameters.ExcludedAccountsFileName);
            instances.ExcludeUIOmitsLoader.Load(node);
            instances.ExcludedEventLogsLoader.Load(parameters.ExcludedEventLogFileName);

            instances.IncludedSiteCollectionsLoader.Load(parameters.IncludedSiteCollectionsFileName);
            instances.IncludedViewSitesLoader.Load(parameters.IncludedViewSitesFileName);
        }

        /// <summary>
        /// Restores one omit file when it is missing: looks up its path and template, does nothing
        /// if the builder has no info for this type or the file already exists, and otherwise
        /// creates it from the template.
        /// </summary>
        private static void CheckOmitFileNameExists(OmitFileType fileType,
                                                    Parameters p)
        {
            OmitFileInfo info = ManagedObjectConfigurationBuilder.GetOmitFileInfo(fileType, p);
            if (info == null)
            {
                return;
            }

            // An existing file is left untouched even if its content is empty or invalid; only a
            // missing file is recreated.
            if (File.Exists(info.FileName)) return;

            ManagedObjectConfigurationBuilder.CreateExcludeConfigurationFile(info);
            // Logged after creation, so the message appears only if CreateExcludeConfigurationFile
            // returned without throwing.
            s_logger.Info(string.Format("Excluded object file {0} not found. File will be restored.", fileType));
        }

        // (Re)load from storage.

        private AuditConfiguration LoadAuditConfiguration()
        {
            // Reads the audit configuration file through storage on every call; caching is done by
            // the callers.
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load audit configuration from file: {0}", _parameters.AuditConfigFileName);

            return _instances.AuditConfigurationStorage.Load(_parameters.AuditConfigFileName);
        }

        /// <summary>
        /// Builds delivery settings from the configuration tree: the daily start time, the report
        /// type converted by ConfigurationConverter, and one recipient for each entry in the
        /// report's recipient dictionary.
        /// </summary>
        private static DeliverySettings CreateDeliverySettings(IConfiguration x)
        {
            var y = new DeliverySettings
            {
                StartDailyReport = x.StartDailyTaskTime,
                ReportType = ConfigurationConverter.GetEmailReportType(x.ReportConfiguration.EmailReportType),
            };

            // Recipients come from the dictionary values; the keys are not carried into
            // DeliverySettings.
            y.Recipients.Assign(x.ReportConfiguration.Recipients.Select(r => ConfigurationConverter.CreateRecipient(r.Value)));

            return y;
        }

        /// <summary>
        /// Reads the real-time configuration file through its own storage.
        /// </summary>
        private AuditConfiguration LoadRealTimeConfiguration()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load realtime configuration from file: {0}", _parameters.RealTimeConfigFileName);

            return _instances.RealtimeConfigurationStorage.Load(_parameters.RealTimeConfigFileName);
        }

        /// <summary>
        /// Combines the configuration tree with deployment data read from its file. The tree is
        /// loaded if missing and then kept in _config, but the deployment data is read anew on each
        /// call.
        /// </summary>
        private CommonConfiguration LoadCommonConfiguration()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load common configuration");

            if (_config == null)
            {
                _config = LoadConfiguration();
            }

            var deploymentData = _instances.DeploymentDataStorage.Load(_parameters.DeploymentDataFileName);
            return ConfigurationConverter.GetCommonConfiguration(_config, deploymentData);
        }

        /// <summary>
        /// Collects the URLs of selected items whose object type is All. ToHashSet keeps each URL
        /// once, so two items with the same URL yield one entry.
        /// </summary>
        private HashSet<string> LoadSelectedAuditItemUrls()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load selected auditItems");

            if (_config == null)
            {
                _config = LoadConfiguration();
            }

            // Only the values of the SelectedItems dictionary are used; its keys are ignored.
            return _config.AuditConfiguration.SelectedItems
                          .Where(x => x.Value.ObjectType == Interfaces.SharePointObjectType.All)
                          .Select(x => x.Value.Url)
                          .ToHashSet();
        }

        /// <summary>
        /// Builds the selected audit items from one of two sources. If either included list has an
        /// entry, the items come from the included site collections and included view sites.
        /// Otherwise they are converted from the configuration tree's selected items.
        /// </summary>
        private CustomAuditItems LoadSelectedAuditItems()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load selected auditItems");

            CustomAuditItems items = new CustomAuditItems(CustomAuditItems.GetCurrentVersion());

            List<CustomAuditItem> list = new List<CustomAuditItem>();
            // The && operators bind tighter than ||, so this reads as "site collections non-empty,
            // or view sites non-empty". For example, two included site collections and no view
            // sites give two items, each a SiteCollection with audit type All.
            if (this.IncludedSiteCollections != null && this.IncludedSiteCollections.Any() ||
                 this.IncludedViewSites != null && this.IncludedViewSites.Any())
            {
                // Site collections get full auditing while view sites get view-only auditing on
                // web sites; within this branch, the tree's selected items are not consulted at
                // all.
                this.AddCustomAuditItems(list, this.IncludedSiteCollections, SharePointAuditType.All, SharePointObjectType.SiteCollection);
                this.AddCustomAuditItems(list, this.IncludedViewSites, SharePointAuditType.ViewOnly, SharePointObjectType.WebSite);
            }
            else
            {
                if (_config == null)
                {
                    _config = LoadConfiguration();
                }

                // Fallback used when both included lists are null or empty: every selected item in
                // the tree is converted, whatever its object type.
                list = _config.AuditConfiguration.SelectedItems.Select(x => ConfigurationConverter.CreateAuditItem(x.Value)).ToList();
            }
            // Has been filled by old or new items from file
            items.Items.Assign(list);

            return items;
        }


        /// <summary>
        /// Appends one CustomAuditItem per URL with the given object type and audit type; a null or
        /// empty set adds nothing, and set order decides the append order.
        /// </summary>
        private void AddCustomAuditItems(List<CustomAuditItem> list, HashSet<string> urls, SharePointAuditType auditType, SharePointObjectType objectType)
        {
            if (urls != null && urls.Any())
            {
                foreach (string url in urls)
                {
                    list.Add(new CustomAuditItem(url, objectType, auditType));
                }
            }
        }

        /// <summary>
        /// Each Load... method below logs the source and asks the matching loader for the file
        /// named in Parameters, returning the loader's set without keeping it; the callers store it
        /// in the cache field.
        /// </summary>
        private HashSet<string> LoadExcludedWebApplications()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load excluded webapps from file: {0}", _parameters.ExcludedWebApplicationsFileName);

            return _instances.ExcludedWebApplicationsLoader.Load(_parameters.ExcludedWebApplicationsFileName);
        }

        private HashSet<string> LoadExcludedSiteCollections()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load excluded sites from file: {0}", _parameters.ExcludedSiteCollectionsFileName);

            // Goes through ExludedSiteCollectionsLoader, which is the _excludedSiteScLoader field,
            // not the ExcludedSitScLoader used by LoadExcludedSitItems' neighbour
            // LoadExcludedSitScItems.
            return _instances.ExludedSiteCollectionsLoader.Load(_parameters.ExcludedSiteCollectionsFileName);
        }

        private HashSet<string> LoadExcludedViewSiteCollections()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load excluded view sites from file: {0}", _parameters.ExcludedViewSiteCollectionsFileName);

            return _instances.ExcludedViewSiteCollectionsLoader.Load(_parameters.ExcludedViewSiteCollectionsFileName);
        }

        private HashSet<string> LoadExcludedViewItemLocations()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load excluded view items from file: {0}", _parameters.ExcludedViewItemLocationsFileName);

            return _instances.ExcludedViewItemLocationsLoader.Load(_parameters.ExcludedViewItemLocationsFileName);
        }

        private HashSet<string> LoadExcludedSitItems()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load excluded sit items from file: {0}", _parameters.ExcludedSitItemLocationsFileName);

            return _instances.ExcludedSitItemLocationsLoader.Load(_parameters.ExcludedSitItemLocationsFileName);
        }

        private HashSet<string> LoadExcludedSitScItems()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load excluded sitSc items from file: {0}", _parameters.ExcludedSitScFileName);

            return _instances.ExcludedSitScLoader.Load(_parameters.ExcludedSitScFileName);
        }

        private HashSet<string> LoadExcludedAccounts()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load excluded accounts from file: {0}", _parameters.ExcludedAccountsFileName);

            return _instances.ExcludedAccountsLoader.Load(_parameters.ExcludedAccountsFileName);
        }

        private HashSet<OmitRule> LoadExcludedUIOmits()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load excluded ui omits");

            // Unlike the other exclusion loaders, this reads the omit rules from the managed
            // object's collector node, fetched again on every call.
            return _instances.ExcludeUIOmitsLoader.Load(_parameters.ManagedObjectNode.GetSpaCollectorNode());
        }

        /// <summary>
        /// Event log exclusions are returned as a set of integers, not strings.
        /// </summary>
        private HashSet<int> LoadExcludedEventlogs()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load excluded event logs from file: {0}", _parameters.ExcludedEventLogFileName);

            return _instances.ExcludedEventLogsLoader.Load(_parameters.ExcludedEventLogFileName);
        }

        private HashSet<string> LoadIncludedSiteCollections()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load included sites from file: {0}", _parameters.IncludedSiteCollectionsFileName);

            return _instances.IncludedSiteCollectionsLoader.Load(_parameters.IncludedSiteCollectionsFileName);
        }

        private HashSet<string> LoadIncludedViewSites()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load included view sites from file: {0}", _parameters.IncludedViewSitesFileName);

            var x = _instances.IncludedViewSitesLoader.Load(_parameters.IncludedViewSitesFileName);

            return x;
        }

        /// <summary>
        /// The account is part of the configuration tree, so this loads the tree if needed and
        /// returns its Account member.
        /// </summary>
        private Ellavan.Spa.Common.Core.Configurations.Interfaces.Account LoadAccount()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load Account");

            if (_config == null)
            {
                _config = LoadConfiguration();
            }

            return _config.Account;
        }

        /// <summary>
        /// Creates an empty configuration and fills it from the managed object's node through the
        /// configuration helper, using the central administration URL from Parameters. The node
        /// wrapper is disposed as soon as loading ends, so the returned object must not depend on
        /// it staying open.
        /// </summary>
        private IConfiguration LoadConfiguration()
        {
            s_logger.DebugFormat(CultureInfo.InvariantCulture, "Load configurations by {0}", _parameters.ManagedObjectNode.ManagedObjectName);

            var helper = new Core.Common.Configurations.ConfigurationHelper();
            var configuration = new IConfiguration(string.Empty);

            // The wrapper is created with the flag set to true and released by the using block
            // even when Load throws, in which case no configuration is returned.
            using (var node = new ManagedObjectNode2(_parameters.ManagedObjectNode.GetNode(), true))
            {
                helper.Load(node, configuration, _parameters.CentralAdministrationUrl, true);
            }

            return configuration;
        }

        // Storage data conversion.

        private static DeploymentData CreateDeploymentData(DeployConfiguration x)
        {
            var y = new DeploymentData();

            y.State = x.State;
            y.LastDeployInfo = x.LastDeployInfo;

            return y;
        }

        /// <summary>
        /// Copies the common settings field by field into the configuration tree; a new setting
        /// added to CommonConfiguration has no effect on the tree unless a line for it is added
        /// here.
        /// </summary>
        private static void UpdateConfiguration(CommonConfiguration x, IConfiguration y)
        {
            y.Enabled = x.IsProviderEnabled;
            y.AutomaticAuditConfiguration = x.AutomaticAuditConfiguration;
            y.EventServicePort = x.EventServicePort;
            // The names differ here: the report option ShowWorkstationInReports is stored as the
            // tree's CollectWorkstation flag.
            y.CollectWorkstation = x.ShowWorkstationInReports;
            y.CollectGroupMemberships = x.CollectGroupMemberships;
            y.EventsPerRequestCount = x.EventsPerRequestCount;
            y.AuditSecurityEvents = x.AuditSecurityEvents;
            y.AuditContentEvents = x.AuditContentEvents;

            y.CollectSnapshot = x.CollectSnapshot;

            y.AuditAllFarm = x.AuditAllFarm;
            y.AuditViewAllFarm = x.AuditViewAllFarm;

            y.CentralAdministrationUrl = x.CentralAdministrationUrl;

            y.ResolveMacAddress =  x.ResolveMacAddress;

            y.MaxThreadsForSites = x.MaxThreadsForSites;

            y.SynchronizeTimePeriod= x.SynchronizeTimePeriod;
            y.ConfigurationTimePeriod=x.ConfigurationTimePeriod;
            y.AsyncSetAudit=x.AsyncSetAudit;
            y.AsyncSetAuditTimeout=x.AsyncSetAuditTimeout;
            y.DailyForceUpdate=x.DailyForceUpdate;

            y.DelayTimePeriod = x.DelayTimePeriod;

            y.DefaultSiteCollectionLogRetention = x.DefaultSiteCollectionLogRetention;

            y.SynchronizationTaskWaitTimeout = x.SynchronizationTaskWaitTimeout;

            // Deployment statuses
            ConfigurationConverter.SetDeployConfiguration(x.DeployConfiguration, y.DeployConfiguration);
        }

        /// <summary>
        /// Writes the daily start time, the converted report type and the recipients into the tree.
        /// The recipients are converted to a set and merged with the existing recipient collection
        /// by the shared CopyItems helper, whose result replaces the collection.
        /// </summary>
        private static void UpdateConfiguration(DeliverySettings x, IConfiguration y)
        {
            y.StartDailyTaskTime = x.StartDailyReport;
            y.ReportConfiguration.EmailReportType = ConfigurationConverter.GetEmailReportType(x.ReportType);

            y.ReportConfiguration.Recipients.Assign(
                Ellavan.Spa.Common.Core.Configurations.ConfigurationHelper.CopyItems(
                    x.Recipients.Select(ConfigurationConverter.CreateRecipient).ToHashSet(),
                    y.ReportConfiguration.Recipients,
                    r => Guid.NewGuid()));
        }

        /// <summary>
        /// Replaces the tree's selected audit items with the given items after conversion, merging
        /// them with the current ones through CopyItems in the same way as the recipients above.
        /// </summary>
        private static void UpdateConfiguration(CustomAuditItems x, IConfiguration y)
        {
            y.AuditConfiguration.SelectedItems.Assign(
                Ellavan.Spa.Common.Core.Configurations.ConfigurationHelper.CopyItems(
                    x.Items.Select(ConfigurationConverter.CreateAuditItem).ToHashSet(),
                    y.AuditConfiguration.SelectedItems,
                    item => Guid.NewGuid()));
        }

        /// <summary>
        /// Stores the factory's result in the referenced field and returns it, when the field is
        /// null or _skipReload is false; otherwise it returns the field as it stands without
        /// calling the factory.
        /// </summary>
        private T InitOnce<T>(ref T x,
                              Func<T> y) where T : class
        {
            if (x == null || !_skipReload)
            {
                x = y.Invoke();
            }

            return x;
        }
    }
}
