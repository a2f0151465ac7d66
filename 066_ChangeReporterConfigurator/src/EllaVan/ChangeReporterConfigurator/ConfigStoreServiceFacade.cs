/*
 * Reads audit configuration from the config server for the configurator and watches that
 * configuration for changes. ConfigStorePaths holds the node and attribute names, plus a few
 * slash-joined paths, used to address the configuration tree. ConfigStoreServiceFacade chooses a
 * store provider from a registry value and builds its helper services in the constructor. Each
 * read then looks up the needed child node of the store root, caches it, and passes it to the
 * helper that parses it. ConfigurationSubscription is a base class: subclasses supply the
 * subscriptions and a filter, and it raises ConfigurationChanged for each change the filter
 * accepts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Diagnostics;
using Ellavan.AuditCore;
using System.Data.Common;
using System.Collections;
using Microsoft.Win32;
using EllaVan.ChangeReporterConfigurator.Utils;



namespace EllaVan.ChangeReporterConfigurator
{
    /// <summary>
    /// Names of nodes and attributes in the configuration tree, shared by everything that walks it.
    /// The same text, such as "Name", "AccountInfo" or "UserName", appears under several constants
    /// because attribute names only have to be unique within their own node.
    /// </summary>
    public static class ConfigStorePaths
    {
        /// <summary>
        /// These top-level names are the keys the facade passes to ChildrenDict on the store root
        /// or on CommonSettings. Renaming one without changing the stored tree breaks that lookup.
        /// </summary>
        public static readonly string ConfigurationRootName = @"Configuration";
        public static readonly string AuditIntelligenceUIRootName = @"Analytics UI";
        public static readonly string ManagedObjectsRootName = @"ManagedObjects";
        public static readonly string CommonSettingsRootName = @"CommonSettings";
        public static readonly string SmtpSettingsRootName = @"SmtpSettings";
        public static readonly string AuditArchiveSettingsRootName = @"AuditArchiveSettings";
        public static readonly string ManagedObjectNameAttribute = @"Name";
        public static readonly string ManagedObjectTypeGuidAttribute = @"MOType";
        public static readonly string ManagedObjectAccountInfoNode = @"AccountInfo";
        public static readonly string ManagedObjectUseDefaultAccountAttribute = @"UseDefaultAccount";
        public static readonly string ManagedObjectUserNameAttribute = @"UserName";
        public static readonly string ManagedObjectPasswordAttribute = @"Password";
        /// <summary>
        /// From here to the IP range constants the fields are const, so their values are compiled
        /// into any assembly that uses them. The static readonly fields elsewhere are read at run
        /// time instead, so a change to a const needs callers rebuilt too.
        /// </summary>
        public const string ComputerCollectionItemsNode = @"ComputerCollectionItems";
        public const string ComputerCollectionItemsPlatformIdAttribute = @"PlatformId";
        public const string ComputerNameSourceNode = @"ComputerNameSource";
        public const string ComputerNameSourceNameAttribute = @"Name";
        public const string WindowsFileShareSourceNode = @"WindowsFileShareSource";
        public const string WindowsFileShareSourceNameAttribute = @"Name";
        public const string SQLInstanceSourceNode = @"SQLInstanceSource";
        public const string SQLInstanceSourceNameAttribute = @"Name";
        public const string OracleInstanceSourceNode = @"OracleInstanceSource";
        public const string OracleInstanceSourceNameAttribute = @"Name";
        /// <summary>
        /// The account info child of a source node reuses the same UserName and Password attribute
        /// names as the managed object account info above.
        /// </summary>
        public const string OracleInstanceSourceAccountInfoNode = @"AccountInfo";
        public const string OracleInstanceSourceAccountInfoUsernameAttribute = @"UserName";
        public const string OracleInstanceSourceAccountInfoPasswordAttribute = @"Password";
        public const string ADContainerSourceNode = @"ADContainerSource";
        public const string ADContainerSourceCanonicalNameAttribute = @"CanonicalName";
        public const string ADContainerSourceAsynchronousAttribute = @"Asynchronous";
        public const string ADContainerSourcePageSizeAttribute = @"PageSize";
        public const string ADContainerSourceTimeoutAttribute = @"Timeout";
        public const string ADContainerSourceExcludeContainersAttribute = @"ExcludeContainers";
        public const string ADContainerSourceComputerTypeAttribute = @"ComputerType";
        /// <summary>
        /// The file-server source nodes that follow share ServerName, AuditAllShares and
        /// UncPathTails. Each adds its own extra attributes such as ShareLogPath or a management
        /// server name.
        /// </summary>
        public const string FromFileNode = @"FromFile";
        public const string FromFilePathAttribute = @"Path";
        public const string CelerraFileServerSourceNode = @"CelerraFileServerSource";
        public const string CelerraFileServerSourceServerNameAttribute = @"ServerName";
        public const string CelerraFileServerSourceAuditAllSharesAttribute = @"AuditAllShares";
        public const string CelerraFileServerSourceUncPathTailsAttribute = @"UncPathTails";
        public const string NetAppFileServerSourceNode = @"NetAppFileServerSource";
        public const string NetAppFileServerSourceServerNameAttribute = @"ServerName";
        public const string NetAppFileServerSourceAuditAllSharesAttribute = @"AuditAllShares";
        public const string NetAppFileServerSourceUncPathTailsAttribute = @"UncPathTails";
        public const string NetAppFileServerSourceConTypeAttribute = @"ConType";
        public const string NetAppFileServerSourceShareLogPathAttribute = @"ShareLogPath";
        public const string NetAppFileServerSourceMgmtServerNameAttribute = @"MgmtServerName";
        public const string NetAppFileServerSourceAccountInfoNode = @"AccountInfo";
        public const string NetAppFileServerSourceAccountInfoUsernameAttribute = @"UserName";
        public const string NetAppFileServerSourceAccountInfoPasswordAttribute = @"Password";
        public const string IsilonFileServerSourceNode = @"IsilonFileServerSource";
        public const string IsilonFileServerSourceServerNameAttribute = @"ServerName";
        public const string IsilonFileServerSourceAuditAllSharesAttribute = @"AuditAllShares";
        public const string IsilonFileServerSourceUncPathTailsAttribute = @"UncPathTails";
        public const string IsilonFileServerSourceShareLogPathAttribute = @"ShareLogPath";
        public const string IsilonFileServerSourceSystemZoneURLAttribute = @"SystemZoneURL";
        public const string IsilonFileServerSourceServerZoneNameAttribute = @"ServerZoneName";
        /// <summary>
        /// An IP range source is described by a start and end address. Addresses to leave out sit
        /// under a separate ExcludeRanges child node.
        /// </summary>
        public const string IPRangeSourceNode = "IPRangeSource";
        public const string IPRangeSourceExcludeRangesNode = "ExcludeRanges";
        public const string IPRangeSourceStartIPAttribute = "StartIP";
        public const string IPRangeSourceEndIPAttribute = "EndIP";

        /// <summary>
        /// Attributes of each audited system node. The Agents, Membership, Logon and StateInTime
        /// child nodes below each carry their own Enabled flag.
        /// </summary>
        public static readonly string AuditedSystemsRootName = @"AuditedSystems";
        public static readonly string AuditedSystemsEnabledAttribute = @"Enabled";
        public static readonly string AuditedSystemsAutoAuditAttribute = @"AutoAudit";
        public static readonly string AuditedSystemRawConfigurationAttribute = @"RawConfiguration";
        public static readonly string AuditedSystemNodeType = @"AuditedSystem";

        public static readonly string ScopeItemsNode = @"ScopeItems";

        public static readonly string AgentsNode = @"Agents";
        public static readonly string AgentsEnabledAttribute = @"Enabled";

        public static readonly string MembershipNode = @"Membership";
        public static readonly string MembershipEnabledAttribute = @"Enabled";

        public static readonly string LogonNode = @"Logon";
        public static readonly string LogonEnabledAttribute = @"Enabled";

        public static readonly string StateInTimeNode = @"StateInTime";
        public static readonly string StateInTimeEnabledAttribute = @"Enabled";

        /// <summary>
        /// Attribute names read from the SmtpSettings node under CommonSettings. SmtpUseSsl and
        /// SmtpUseImplicitSsl are separate attributes.
        /// </summary>
        public static readonly string SmtpServerAttribute = @"SmtpServer";
        public static readonly string SmtpPortAttribute = @"SmtpPort";
        public static readonly string SmtpFromAddressAttribute = @"SmtpFromAddress";
        public static readonly string SmtpUseAuthenticationAttribute = @"SmtpUseAuthentication";
        public static readonly string SmtpUserNameAttribute = @"SmtpUserName";
        public static readonly string SmtpPasswordAttribute = @"SmtpPassword";
        public static readonly string SmtpUseSslAttribute = @"SmtpUseSsl";
        public static readonly string SmtpUseImplicitSslAttribute = @"SmtpUseImplicitSsl";
        public static readonly string SendHealthAlertsToAttribute = @"SendHealthAlertsTo";

        /// <summary>
        /// Attribute names read from the AuditArchiveSettings node that GetAuditArchiveSettingsNode
        /// returns.
        /// </summary>
        public static readonly string AuditArchivePathAttribute = @"AuditArchivePath";
        public static readonly string AuditArchiveRetentionAttribute = @"AuditArchiveRetention";
        public static readonly string AuditArchiveSessionRetentionAttribute = @"AuditArchiveSessionRetention";

        public static readonly string AccountInfoRootName = @"AccountInfo";
        public static readonly string AccountInfoUsernameAttribute = @"UserName";
        public static readonly string AccountInfoPasswordAttribute = @"Password";

        /// <summary>
        /// Attribute names inside CommonSettings/SQLReportingSettings, the node that
        /// ReadSQLReportingSettingsNode hands to the store manager.
        /// </summary>
        public static readonly string SQLReportingSettingsRootName = @"SQLReportingSettings";
        public static readonly string SQLReportingSettingsEnabledAttribute = @"Enabled";
        public static readonly string SQLReportingSettingsSqlServerInstanceAttribute = @"SqlServerInstance";
        public static readonly string SQLReportingSettingsWindowsAuthenticationAttribute = @"WindowsAuthentication";
        public static readonly string SQLReportingSettingsUsernameAttribute = @"UserName";
        public static readonly string SQLReportingSettingsPasswordAttribute = @"Password";
        public static readonly string SQLReportingSettingsReportServerUrlAttribute = @"ReportServerUrl";
        public static readonly string SQLReportingSettingsReportManagerUrlAttribute = @"ReportManagerUrl";
        public static readonly string SQLReportingSettingsUseDefaultAttribute = @"UseDefault";
        public static readonly string SQLReportingSettingsDatabaseAttribute = @"Database";
        public static readonly string SQLReportingSettingsReportServerUserNameAttribute = @"ReportServerUserName";
        public static readonly string SQLReportingSettingsReportServerPasswordAttribute = @"ReportServerPassword";

        /// <summary>
        /// Retention is a child of CommonSettings, found by ReadRetentionNode, with an Enabled flag
        /// and a day count.
        /// </summary>
        public static readonly string RetentionNode = @"Retention";
        public static readonly string RetentionEnabledAttribute = @"Enabled";
        public static readonly string RetentionDaysAttribute = @"Days";

        public static readonly string ReportPresetMetaStoresName = @"ReportPresetMetaStores";

        /// <summary>
        /// MetaInformation is a direct child of the store root. The constructor passes it to the
        /// meta store service, the store manager and the subscription store, and per-collector
        /// entries sit under Collectors.
        /// </summary>
        public static readonly string MetaInformationRootName = @"MetaInformation";
        public static readonly string MetaInformationCollectorsName = @"Collectors";
        public static readonly string MetaInformationCollectorInternalNameAttribute = @"InternalName";
        public static readonly string MetaInformationCollectorReportingSettingsNode = @"ReportingSettings";
        public static readonly string MetaInformationCollectorDefaultDatabaseName = @"DefaultDatabaseName";
        public static readonly string MetaInformationCollectorDatabaseVersion = @"DatabaseVersion";
        public static readonly string MetaInformationCollectorCollectorCode = @"CollectorCode";
        public static readonly string MetaInformationCollectorCompatibleCodes = @"CompatibleCodes";
        public static readonly string MetaInformationCollectorAllowWriteToArchive = @"AllowWriteToArchive";
        public static readonly string MetaInformationCollectorCustomScriptName = @"CustomScriptName";
        public static readonly string MetaInformationCollectorTaskUseDataProcessingAccount = @"TaskUseDataProcessingAccount";

        public static readonly string MetaInformationDefaultSettingsName = @"DefaultSettings";
        public static readonly string MetaInformationDefaultSettingsReportingSettingsNode = @"ReportingSettings";
        public static readonly string MetaInformationDefaultSettingsDefaultDatabaseName = @"DefaultDatabaseName";
        public static readonly string MetaInformationDefaultSettingsDatabaseVersion = @"DatabaseVersion";
        /// <summary>
        /// License attributes stored with each collector's meta information.
        /// </summary>
        public static readonly string MetaInformationCollectorLicenseInfo = @"LicenseInfo";
        public static readonly string MetaInformationCollectorLicenseRegistryKey = @"LicenseRegistryKey";
        public static readonly string MetaInformationCollectorLicenseProductCodes = @"LicenseProductCodes";

        public static readonly string ConsoleSettingsRootName = @"ConsoleSettings";
        public static readonly string FoldersRootName = @"Folders";
        public static readonly string FolderNameAttribute = @"Name";
        public static readonly string FolderTypeAttribute = @"Type";
        public static readonly string UsersRootName = @"Users";
        public static readonly string UserSidAttribute = @"UserSid";
        public static readonly string DisplayNameAttribute = @"DisplayName";
        public static readonly string AboutInfoRootNode = @"AboutInfo";
        public static readonly string NotifyAboutNewVersionAttribute = @"NotifyAboutNewVersion";

        /// <summary>
        /// Subscription names live under the UI root rather than under Configuration. See
        /// ReadSubscriptionsNode for how that node is located.
        /// </summary>
        public static readonly string SubscriptionsRootName = @"Subscriptions";
        public static readonly string SubscriptionNameAttribute = @"Name";
        public static readonly string SubscriptionEmailSubjectAttribute = @"EmailSubject";
        public static readonly string SubscriptionAuditedSystemIDAttribute = @"AuditedSystemID";
        public static readonly string SubscriptionManagedObjectIDAttribute = @"ManagedObjectID";
        public static readonly string SubscriptionDescriptionAttribute = @"Description";
        public static readonly string SubscriptionEnabledAttribute = @"Enabled";
        public static readonly string SubscriptionReportIDAttribute = @"ReportID";
        public static readonly string SubscriptionReportDeliveryFormatAttribute = @"ReportDeliveryFormat";
        public static readonly string SubscriptionDoNotSendEmptyReportsAttribute = @"DoNotSendEmptyReports";
        public static readonly string SubscriptionReportParametersRootName = @"ReportParameters";
        public static readonly string SubscriptionReportParameterNameAttribute = @"Name";
        public static readonly string SubscriptionReportParameterDataTypeAttribute = @"DataType";
        public static readonly string SubscriptionReportParameterValuesAttribute = @"Value";
        public static readonly string SubscriptionEmailRecipientsRootName = @"EmailRecipients";
        public static readonly string SubscriptionEmailRecipientValueAttribute = @"Value";
        public static readonly string SubscriptionEmailRecipientEnabledAttribute = @"Enabled";
        public static readonly string SubscriptionDeliveryRootName = @"SubscriptionDelivery";
        public static readonly string SubscriptionDeliveryFileServerNode = @"FileServer";
        public static readonly string SubscriptionDeliveryOptionAttribute = @"Option";
        public static readonly string SubscriptionDeliveryFileServerPathAttribute = @"FileServerPath";

        /// <summary>
        /// Schedule attributes of a subscription. The daily, weekly and monthly types are separate
        /// child nodes, each using the Every, DayOfWeek, DayOfMonth or Month attributes that apply
        /// to it.
        /// </summary>
        public static readonly string SubscriptionScheduleRootName = @"Schedule";
        public static readonly string SubscriptionScheduleStartDateTimeAttribute = @"StartDateTime";
        public static readonly string SubscriptionScheduleLastRunAttribute = @"LastRun";
        public static readonly string SubscriptionScheduleDailyTypeNode = @"DailyType";
        public static readonly string SubscriptionScheduleWeeklyTypeNode = @"WeeklyType";
        public static readonly string SubscriptionScheduleMonthlyTypeNode = @"MonthlyType";
        public static readonly string SubscriptionScheduleEveryDaysAttribute = @"EveryDays";
        public static readonly string SubscriptionScheduleDayOfWeekAttribute = @"DayOfWeek";
        public static readonly string SubscriptionScheduleDayOfMonthAttribute = @"DayOfMonth";
        public static readonly string SubscriptionScheduleMonthAttribute = @"Month";

        /// <summary>
        /// Static readonly fields initialise in declaration order, so these composite paths must
        /// stay below the fields they join, or the missing parts would format as empty. This one
        /// yields "Configuration/CommonSettings/SQLReportingSettings".
        /// </summary>
        public static readonly string SQLReportingSettingsPath =
            string.Format(@"{0}/{1}/{2}", ConfigurationRootName, CommonSettingsRootName, SQLReportingSettingsRootName);

        /// <summary>
        /// Yields "Configuration/ManagedObjects".
        /// </summary>
        public static readonly string ManagedObjectsPath =
            string.Format(@"{0}/{1}", ConfigurationRootName, ManagedObjectsRootName);

        /// <summary>
        /// Despite its name, this joins the AccountInfo root name and yields
        /// "Configuration/CommonSettings/AccountInfo".
        /// </summary>
        public static readonly string ScheduleSettingsPath =
            string.Format(@"{0}/{1}/{2}", ConfigurationRootName, CommonSettingsRootName, AccountInfoRootName);
    }


    /// <summary>
    /// The configurator's access point to stored configuration. It builds and owns one instance of
    /// each helper service, hands out those instances, and forwards read calls with the right
    /// cached node.
    /// </summary>
    public class ConfigStoreServiceFacade : IConfigStoreService, IDisposable
    {
        /// <summary>
        /// The constructor chooses the provider first and assigns it outside the try block, because
        /// the store manager built afterwards takes it as an argument.
        /// </summary>
        public ConfigStoreServiceFacade()
        {
            // The default provider is used unless the registry value exists and equals zero.
            bool useDefaultProvider = true;
            try
            {
                // If the key is absent, OpenSubKey returns null and the GetValue call throws. The
                // empty catch below swallows that, leaving the default provider selected. A value
                // that is not an int fails the cast and is handled the same way.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"REGISTRY_KEY_PATH"))
                {
                    object value = key.GetValue(@"REGISTRY_VALUE_NAME");
                    if (value != null)
                    {
                        // Any nonzero int, for example 1, keeps the default provider, and only 0
                        // selects the alternate one.
                        useDefaultProvider = (int)value != 0;
                    }
                }
            }
            catch
            {
            }

            if (useDefaultProvider)
            {
                _storeProvider = new DefaultConfigStoreProvider();
            }
            else
            {
                _storeProvider = new AlternateConfigStoreProvider();
            }

            // Each ReadMetaInformationNode call after the first returns the cached node, so all
            // three consumers get the same instance. The first call reads the store root through
            // _storeCfg, which is already set because field initialisers run before the
            // constructor body.
            try
            {
                // The repository built here is only given to the store manager.
                var repository = new FileRepository(new XmlFile(new PathProvider()));
                _auditedSystemsMetaStoreService = new AuditedSystemsMetaStoreService(ReadMetaInformationNode());
                _storeMgr = new ReadWriteConfigStoreMgr(_storeProvider, ReadMetaInformationNode(), repository);
                // Subscription read errors are not thrown from here. They are collected per call,
                // as ReadSubscriptions shows.
                _subscriptionsService = new SubscriptionStore(new SilentNodeListener(), new ExceptionWrappingStore(), ReadMetaInformationNode(), ConfigServer);
                _licensesService = new LicenseRepository(ConfigServer);
                _auditArchiveAccountService = new AuditArchiveAccountStore(ConfigServer, GetAuditArchiveSettingsNode());
                _auditContainerService = new ContainerReader(ReadManagedObjectsRootNode());
            }
            catch (Hrx ex)
            {
                // Only Hrx is caught and passed to ConfigStoreException.Throw. Any other exception
                // from building the services reaches the caller unchanged.
                ConfigStoreException.Throw(ex);
            }
        }

        /// <summary>
        /// Calls the factory on every access rather than keeping its own copy. The helpers built in
        /// the constructor each receive the value returned at that moment.
        /// </summary>
        public IConfigServer ConfigServer
        {
            get
            {
                return ConfigServerFactory.GetInstance();
            }
        }

        /// <summary>
        /// Lazily filled caches of tree nodes. Each is set the first time its accessor finds the
        /// node and is then reused for the life of the facade, so later changes on the server do
        /// not replace these references.
        /// </summary>
        private IACNode _storeNode;
        private IACNode _managedObjectsNode;
        private IACNode _commonSettingsNode;
        private IACNode _smtpSettingsNode;
        private IACNode _auditArchiveSettingsNode;
        private IACNode _accountInfoNode;
        private IACNode _sqlReportingSettingsNode;
        private IACNode _metaInformationNode;
        private IACNode _subscriptionsNode;
        private IACNode _retentionSettingsNode;
        
        /// <summary>
        /// Helper services created once in the constructor. Several are handed out directly by the
        /// Get...Service methods.
        /// </summary>
        private readonly IConfigStoreProvider _storeProvider;
        private readonly ReadWriteConfigStoreMgr _storeMgr;
        private readonly SubscriptionStore _subscriptionsService;
        private readonly LicenseRepository _licensesService;
        private readonly AuditArchiveAccountStore _auditArchiveAccountService;
        private readonly ContainerReader _auditContainerService;
        private readonly AuditedSystemsMetaStoreService _auditedSystemsMetaStoreService;
        private readonly ConfigStore _storeCfg = new ConfigStore();

        /// <summary>
        /// Reads the store root once through _storeCfg. Every other node accessor starts from this
        /// cached root or from the cached CommonSettings node.
        /// </summary>
        private IACNode GetStoreNode()
        {
            return _storeNode ?? (_storeNode = _storeCfg.Get());
        }

        /// <summary>
        /// Looks up the child by name on the cached root. The ?? assignment stores the result, so
        /// the dictionary is consulted only on the first call.
        /// </summary>
        private IACNode ReadManagedObjectsRootNode()
        {
            return _managedObjectsNode ??
                   (_managedObjectsNode = GetStoreNode().ChildrenDict[ConfigStorePaths.ManagedObjectsRootName]);
        }

        private IACNode ReadCommonSettingsNode()
        {
            return _commonSettingsNode ??
                   (_commonSettingsNode = GetStoreNode().ChildrenDict[ConfigStorePaths.CommonSettingsRootName]);
        }

        /// <summary>
        /// Goes through ReadCommonSettingsNode, so the first SMTP read also fills the
        /// CommonSettings cache that the other CommonSettings accessors then share.
        /// </summary>
        private IACNode ReadSMTPCommonSettingsNode()
        {
            return _smtpSettingsNode ??
                   (_smtpSettingsNode = ReadCommonSettingsNode().ChildrenDict[ConfigStorePaths.SmtpSettingsRootName]);
        }

        private IACNode GetAuditArchiveSettingsNode()
        {
            return _auditArchiveSettingsNode ??
                   (_auditArchiveSettingsNode =
                    ReadCommonSettingsNode().ChildrenDict[ConfigStorePaths.AuditArchiveSettingsRootName]);
        }

        private IACNode ReadAccountInfoCommonSettingsNode()
        {
            return _accountInfoNode ??
                   (_accountInfoNode = ReadCommonSettingsNode().ChildrenDict[ConfigStorePaths.AccountInfoRootName]);
        }

        private IACNode ReadSQLReportingSettingsNode()
        {
            return _sqlReportingSettingsNode ??
                   (_sqlReportingSettingsNode =
                    ReadCommonSettingsNode().ChildrenDict[ConfigStorePaths.SQLReportingSettingsRootName]);
        }

        private IACNode ReadMetaInformationNode()
        {
            return _metaInformationNode ??
                   (_metaInformationNode = GetStoreNode().ChildrenDict[ConfigStorePaths.MetaInformationRootName]);
        }

        /// <summary>
        /// Unlike the other accessors, this one asks the config server for a path instead of
        /// walking ChildrenDict from the store root. It uses an explicit null check because the
        /// result can be null.
        /// </summary>
        private IACNode ReadSubscriptionsNode()
        {
            if (_subscriptionsNode == null)
            {
                // Path.Combine joins the two names with the platform directory separator. On
                // Windows that gives "Analytics UI\Subscriptions", not the "/" form used in
                // ConfigStorePaths.
                string path = System.IO.Path.Combine(ConfigStorePaths.AuditIntelligenceUIRootName,
                    ConfigStorePaths.SubscriptionsRootName);
                // When the node does not exist the cache stays null, so the next call asks the
                // server again instead of keeping the miss.
                _subscriptionsNode = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(path);
            }
            return _subscriptionsNode;
        }

        private IACNode ReadRetentionNode()
        {
            return _retentionSettingsNode ??
                   (_retentionSettingsNode = ReadCommonSettingsNode().ChildrenDict[ConfigStorePaths.RetentionNode]);
        }


        /// <summary>
        /// The four Read...Settings methods share one pattern: find and cache the node, then let
        /// the store manager parse it.
        /// </summary>
        public SQLReportingSettings ReadSQLReportingSettings()
        {
            return _storeMgr.ReadSQLReportingSettings(ReadSQLReportingSettingsNode());
        }

        public RepositorySettings ReadAuditArchiveSettings()
        {
            return _storeMgr.ReadAuditArchiveSettings(GetAuditArchiveSettingsNode());
        }

        public SMTPSettings ReadSmtpSettings()
        {
            return _storeMgr.ReadSmtpSettings(ReadSMTPCommonSettingsNode());
        }

        public RetentionSettings ReadDatabaseRetentionSettings()
        {
            return _storeMgr.ReadDatabaseRetentionSettings(ReadRetentionNode());
        }

        /// <summary>
        /// Subscriptions that fail to read are reported through the local error list rather than
        /// thrown. Each error is wrapped as a NoCriticalError and appended to the caller's list,
        /// which must not be null. Entries already in that list are kept.
        /// </summary>
        public SubscriptionsRoot ReadSubscriptions(IList<NoCriticalError> noCriticalErrors)
        {
            IList<SubscriptionErrorException> errors = new List<SubscriptionErrorException>();
            SubscriptionsRoot ret = _subscriptionsService.ReadSubscriptions(ReadSubscriptionsNode(),
                ReadManagedObjectsRootNode(), errors);
            // If two subscriptions fail, two NoCriticalError entries are added, in the order the
            // subscription store reported them.
            foreach (var e in errors)
            {
                noCriticalErrors.Add(new NoCriticalError(e));
            }
            return ret;
        }

        /// <summary>
        /// Same as ReadSubscriptions but limited to one subscription id, and it still returns a
        /// SubscriptionsRoot. Errors are reported the same way.
        /// </summary>
        public SubscriptionsRoot ReadSubscription(Guid subscriptionId, IList<NoCriticalError> noCriticalErrors)
        {
            IList<SubscriptionErrorException> errors = new List<SubscriptionErrorException>();
            SubscriptionsRoot ret = _subscriptionsService.ReadSubscription(
                subscriptionId, ReadSubscriptionsNode(), ReadManagedObjectsRootNode(), errors);
            foreach (var e in errors)
            {
                noCriticalErrors.Add(new NoCriticalError(e));
            }
            return ret;
        }

        /// <summary>
        /// Returns the instance built in the constructor, so every caller shares one license
        /// repository.
        /// </summary>
        public ILicensesService GetLicensesService()
        {
            return _licensesService;
        }

        public IAuditArchiveAccountService GetAuditArchiveAccountService()
        {
            return _auditArchiveAccountService;
        }

        public IContainerService GetContainerService()
        {
            return _auditContainerService;
        }

        /// <summary>
        /// Forwards to the meta store service, which was given the MetaInformation node when the
        /// facade was built.
        /// </summary>
        public IEnumerable<AuditedSystemMetaStoreData> ReadAuditedSystemsMetaStore()
        {
            return _auditedSystemsMetaStoreService.ReadAuditedSystemsMetaStore();
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }


    /// <summary>
    /// Base class for reacting to configuration changes. Subclasses create the server subscriptions
    /// and decide, modification by modification, whether a change matters. Callers listen on
    /// ConfigurationChanged and call Subscribe, then Unsubscribe or Dispose.
    /// </summary>
    public abstract class ConfigurationSubscription : IConfigurationSubscription, IDisposable
    {
        /// <summary>
        /// The filter run for each modification. Returning true raises ConfigurationChanged for
        /// that modification, and bInitialData is passed through from the subscription's trigger.
        /// </summary>
        protected abstract bool Trigger(IConfigServerSubscription subscription, bool bInitialData,
            ISubscribeModification subscriptionModification);

        /// <summary>
        /// Called on every Subscribe, so it should return new subscriptions each time rather than
        /// ones that are already running.
        /// </summary>
        protected abstract IEnumerable<Ellavan.AuditCore.IConfigServerSubscription> CreateSubscriptions();
        /// <summary>
        /// The subscriptions currently attached. Unsubscribe uses this list to detach and remove
        /// each one.
        /// </summary>
        private List<IConfigServerSubscription> _subscriptions = new List<IConfigServerSubscription>();

        protected ConfigurationSubscription()
        {
        }

        public event EventHandler<SubscriptionEventArgs> ConfigurationChanged;

        #region IConfigurationSubscription Members

        /// <summary>
        /// Calling Subscribe again first tears down the previous set, so repeated calls never leave
        /// two handlers on the same trigger.
        /// </summary>
        public void Subscribe()
        {
            IConfigServerSubscription subscription;
            Unsubscribe();
            foreach (var newSubscription in CreateSubscriptions())
            {
                // Each subscription is added to the list and given the handler before Start. A
                // trigger fired during or after Start therefore reaches the handler, and a
                // subscription whose Start throws is still tracked for Unsubscribe to remove.
                subscription = newSubscription;
                _subscriptions.Add(subscription);
                subscription.Triggered += SubscriptionTriggeredEvent;
                subscription.Start();
            }
        }

        /// <summary>
        /// Detaches the handler before removing each subscription from the manager, then empties
        /// the list. Calling it with nothing subscribed does nothing beyond fetching the manager.
        /// </summary>
        public void Unsubscribe()
        {
            IConfigSubscriptionsMgr mgr = ConfigSubscriptionsMgrFactory.GetInstance();
            foreach (IConfigServerSubscription subscription in _subscriptions)
            {
                subscription.Triggered -= SubscriptionTriggeredEvent;
                mgr.RemoveSubscription(subscription);
            }
            _subscriptions.Clear();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposal only unsubscribes, which stops further ConfigurationChanged events.
        /// </summary>
        public void Dispose()
        {
            Unsubscribe();
        }

        #endregion

        #endregion

        /// <summary>
        /// Runs when a server subscription fires, possibly with several modifications. Each
        /// accepted modification raises its own event.
        /// </summary>
        private void SubscriptionTriggeredEvent(IConfigServerSubscription subscription, bool bInitialData,
            IEnumerable<ISubscribeModification> modifications)
        {
            try
            {
                foreach (var modification in modifications)
                {
                    // With no listeners attached, Trigger is not called at all, so subclass filter
                    // code only runs when someone is listening.
                    if (ConfigurationChanged != null)
                    {
                        // For example, with three modifications of which Trigger accepts the first
                        // and third, listeners get two events, each carrying one modification.
                        if (Trigger(subscription, bInitialData, modification))
                            ConfigurationChanged(this, new SubscriptionEventArgs(modification));
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from Trigger, from a listener, or from enumerating modifications
                // ends the loop, so the remaining modifications are skipped. The exception is only
                // traced and not rethrown to the subscription that fired.
                Trace.TraceError(@"Exception while processing subscription: {0}", ex);
            }
        }
    }
}
