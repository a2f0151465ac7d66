/*
 * Keeps a per-monitoring-plan CTaskInfo view of the audit configuration stored on a configuration
 * server, and raises events when that configuration changes. With subscriptions enabled, the
 * constructor loads every plan that has an enable-audit node and caches the common long-term
 * archive and reporting settings. It then starts server subscriptions whose callbacks patch the
 * cached objects in place and fire the matching events. Per-plan subscriptions are grouped in
 * _mpSubscriptions, which is both the plan registry and the lock that guards it. Without
 * subscriptions, every getter reads the server again. External components can attach node
 * handlers, which receive initial and changed node states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SCMLib.ConfServer;
using SCMLib.TaskInfo.Version3;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;
using System.Diagnostics;
using System.Linq;

namespace SCMLib.ConfigurationManagement
{
    /// <summary>
    /// Represent a component that manages configuration.
    /// </summary>
    public class ConfigurationManager : IDisposable
    {
        #pragma warning disable 612, 618
        /// <summary>
        /// The suppressed warnings are the obsolete-member ones, because this base path constant is
        /// marked obsolete. Every per-plan path in the class is built from this base, a backslash,
        /// the plan guid and a child node name, for example base\abc\ followed by the audit-plan
        /// node name.
        /// </summary>
        private static readonly string mp2016BaseNodePath = Ellavan.Common.AuditCore.ConfigurationServer.Constants
            .OldMonitoringPlansNodePath;

        #pragma warning restore

        /// <summary>
        /// Defines the Common Audited System Guid.
        /// </summary>
        public const string AuditedSystemGuid = "e11241d0-26cf-088a-89eb-26f92fee6a1d";

        /// <summary>
        /// The database version used if it is not available.
        /// </summary>
        public const int DefaultDatabaseVersion = -1;

        /// <summary>
        /// Used for every direct read. Subscriptions only deliver changes, so callbacks also use it
        /// to re-read related nodes, such as the scope items or the common reporting node.
        /// </summary>
        private readonly IConfigServer _configurationServer;
        /// <summary>
        /// Assigned only when subscriptions are enabled, so it stays null otherwise.
        /// AddExternalSettingsHandler checks for null before creating anything.
        /// </summary>
        private IConfigSubscriptionsMgr _subscriptionsMgr;

        /// <summary>
        /// Selects between two modes. When true, getters return values kept current by subscription
        /// callbacks. When false, each getter call reads the server again.
        /// </summary>
        private readonly bool _useConfSubscr;
        /// <summary>
        /// Global subscriptions are kept in fields so Dispose can remove them. Per-plan and
        /// external subscriptions are kept in dictionaries instead.
        /// </summary>
        private IConfigServerSubscription _configServerRestartedSubs;
        private IConfigServerSubscription _configServerRestartedSubs2;
        private IConfigServerSubscription _licenseStateSubscr;
        private IConfigServerSubscription _licenseStateLegacySubscr;
        private IConfigServerSubscription _ltsArchiveSubscr;
        private IConfigServerSubscription _ltsArchiveAccountSubscr;
        private IConfigServerSubscription _reportingSettingsSubscr;
        private IConfigServerSubscription _activityRecordCountSubscr;
        private IConfigServerSubscription _databaseVersionSubscr;

        /// <summary>
        /// Backing fields of the custom event accessors, null when no handler is attached, which is
        /// why every raise uses ?.Invoke. ConfigChanged is raised alongside most specific events as
        /// a catch-all notification.
        /// </summary>
        private ConfigChangedCommonEvent _configChanged;
        private ConfigChangedCommonEvent _licenseChanged;
        private ConfigChangedCommonEvent _ltsArhiveChanged;
        private ConfigChangedCommonEvent _commonReportingSettingsChanged;
        private ConfigChangedCommonEvent _metaInfoChanged;

        /// <summary>
        /// Per-plan events pass the guid of the plan whose cached CTaskInfo was changed, so a
        /// subscriber can fetch that object through GetActualConfiguration.
        /// </summary>
        private ConfigChangedEvent _auditedPlacesChanged;
        private ConfigChangedEvent _agentStatusChanged;
        private ConfigChangedEvent _scopeItemsChanged;
        private ConfigChangedEvent _sitSettingsChanged;
        private ConfigChangedEvent _reportingSettingsChanged;
        private ConfigChangedEvent _autoAuditChanged;
        private ConfigChangedEvent _auditSystemEnabledChanged;
        private ConfigChangedEvent _auditSystemRemoved;
        private ConfigChangedEvent _auditSystemAdded;
        private ConfigChangedEvent _configServerRestarted;
        private ConfigChangedEvent _emailsDataChanged;
        private ConfigChangedEvent _mpChanged;
        private ConfigChangedEvent _mpAccountInfoChanged;

        /// <summary>
        /// Paths of the global settings nodes. Subscription callbacks compare each modification's
        /// Path to these with exact, case-sensitive string equality, so any other path delivered to
        /// the same callback is ignored.
        /// </summary>
        private string commonReportingSettingsPath = Constants.CommonReportingSettingsNodePath;
        private string commonLtsSettingsPath = Constants.LtsCredentialsNodePath;
        private string ltsArchiveSettingsPath = Constants.LtsArchiveSettingsNodePath;
        private readonly string activitySettingsPath = Constants.ActivityRecordsNodePath;
        private readonly string databaseSettingsPath = Constants.DatabaseSettingsNodePath;

        /// <summary>
        /// A delegate to notify about any other global configuration was changed.
        /// </summary>
        public delegate void ConfigChangedCommonEvent();

        /// <summary>
        /// A delegate to notify about changes in data related to concrete audited places (MpGuid).
        /// </summary>
        /// <param name="mpGuid">Audited system ID (MpGuid).</param>
        public delegate void ConfigChangedEvent(string mpGuid);

        /// <summary>
        /// A delegate to pass the node to specific components. When the argument is null, the components shoud refresh its data from the database.
        /// </summary>
        /// <param name="node">The corresponding node or null.</param>
        public delegate void ExternalSettingHandler(IACNode node);

        /// <summary>
        /// Initializes a new instance of the configuration manager.
        /// </summary>
        public ConfigurationManager(bool isUseSubscriptions, Ellavan.AuditCore.IConfigServer configurationServer, Ellavan.AuditCore.IConfigSubscriptionsMgr configSubscriptionsManager)
        {
            // Both fields are set in either mode. Loading the plans and creating subscriptions
            // happen only when subscriptions are requested.
            _useConfSubscr = isUseSubscriptions;
            _configurationServer = configurationServer;

            if (isUseSubscriptions)
            {
                _subscriptionsMgr = configSubscriptionsManager;
                // A plan qualifies when it has a Collector child that itself has an enable-audit
                // child. Each plan is read with subscribe set to true, which registers the new
                // CTaskInfo in _mpSubscriptions, so the object survives although it is not kept
                // here. A read failure propagates out of the constructor as ApplicationException.
                foreach (string guid in GetGuidsFromConfSrv(Constants.NodeNameEnableAudit))
                {
                    CTaskInfo mpConfig = new CTaskInfo();

                    this.GetMpConfigFromConfSrv(mpConfig, guid, isUseSubscriptions, true);
                }

                // The common caches must exist before their subscriptions start. The LTS callback
                // assigns fields on _ltsArchiveSettingsCommon rather than replacing it, so the
                // callback needs a non-null object.
                this._ltsArchiveSettingsCommon = this.GetLtsArchiveSettings();
                this._commonReportingSettings = this.GetCommonReportingSettings();
                // Plans already present were subscribed in the loop above, so the base-node
                // watcher started here only has to pick up plans and nodes created later.
                this.SubsctibeConfigServerStart();
                this.SubscribeForLicense();
                this.SubscribeForLtsArchiveSettings();
                this.SubscribeForCommonReportingSettings();
                this.SubscribeForActivityRecord();
                this.SubscribeForDatabaseVersion();

            }
        }

        private static readonly string cfgMpBase = Constants.MetaInfoNodePath;

        /// <summary>
        /// The form with a trailing backslash is the path GetMetaInfoNode retrieves.
        /// </summary>
        private static readonly string cfgMpBase1 = cfgMpBase + @"\";

        /// <summary>
        /// Gets the configuration server.
        /// </summary>
        public IConfigServer ConfigurationServer
        {
            get { return _configurationServer; }
        }

        /// <summary>
        /// Open node by path and Collect CTaskInfo by NodeMP
        /// </summary>
        /// <param name="path">audited place id</param>
        /// <returns></returns>
        private CTaskInfo GetAudittedPlaceFromNodeMp(string path)
        {
            // Reads one plan without subscribing and without tracing, and passes the argument on
            // as the plan guid. Because nothing is registered, the result is a private snapshot
            // that no callback updates.
            CTaskInfo auditedPlace = new CTaskInfo();
 
            this.GetMpConfigFromConfSrv(auditedPlace, path, false, false);
            return auditedPlace;
        }

        /// <summary>
        /// Gets a node according to the specified absolute path.
        /// </summary>
        /// <param name="mpGuid">MP Guid.</param>
        /// <returns></returns>
        private IACNode GetMpNode(string mpGuid)
        {
            // A null or empty guid returns null without contacting the server.
            if (string.IsNullOrEmpty(mpGuid))
            {
                return null;
            }
            return ConfigurationServer.RetrieveByPath(mp2016BaseNodePath + @"\" + mpGuid);
        }

        /// <summary>
        /// Gets the audit plan node of the monitoring plan.
        /// </summary>
        /// <param name="mpGuid">MP Guid.</param>
        /// <returns></returns>
        private IACNode GetMpAuditPlanNode(string mpGuid)
        {
            if (string.IsNullOrEmpty(mpGuid))
            {
                return null;
            }
            // The path is relative to the base with no leading backslash: guid abc gives base\abc\
            // followed by the audit-plan node name.
            return ConfigurationServer.RetrieveByPath(mp2016BaseNodePath + @"\" + mpGuid + @"\" + Constants.NodeNameAuditPlan);
        }

        /// <summary>
        /// Gets the node that holds the meta information.
        /// </summary>
        /// <returns></returns>
        private IACNode GetMetaInfoNode()
        {
            return ConfigurationServer.RetrieveByPath(cfgMpBase1);
        }

        /// <summary>
        /// Reads the monitoring plan configuration into the task info and optionally subscribes for its changes.
        /// </summary>
        /// <param name="taskInfo">Task info to fill.</param>
        /// <param name="mpGuid">MP Guid.</param>
        /// <param name="subscribe">True to create subscriptions for the monitoring plan.</param>
        /// <param name="traceConfiguration">True to trace the read configuration.</param>
        private void GetMpConfigFromConfSrv(CTaskInfo taskInfo, string mpGuid, bool subscribe, bool traceConfiguration)
        {
            try
            {
                // The audit-plan node stays open until the end of the try block so it can also be
                // traced. The account-info node is scoped to the single helper call that needs it.
                IACNode auditPlanNode = GetMpAuditPlanNode(mpGuid);
                string accountInfoPath = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\AccountInfo";
                using (IACNode accountInfoNode = ConfigurationServer.RetrieveByPath(accountInfoPath))
                {
                    ConfigurationHelper.GetCollectorConfigurationFromNode(taskInfo, auditPlanNode, accountInfoNode);
                }

                // The managed-object settings come from the plan node itself. They overwrite the
                // names, emails, attachment flags and credentials on taskInfo that were not set
                // from the audit-plan data.
                ManagedObjectSettings settings = GetManagedObjectSettings(mpGuid);
                taskInfo.ManagedObjectUiName = settings.NameUi;
                taskInfo.ManagedObjectGuid = settings.NameGuid;
                // And-assignment: the collector stays enabled only when both the audit-plan data
                // and the managed object's EnableAudit say so. For example, true combined with
                // false gives false.
                taskInfo.CollectorEnabled &= settings.EnableAudit;
                // Clearing first makes a re-read, such as the one after an overflow, replace the
                // list instead of appending duplicate addresses.
                taskInfo.EmailAddresses.Clear();
                taskInfo.EmailAddresses.AddRange(settings.EmailAddressList);
                taskInfo.IsEmailAttachment = settings.IsEmailAttachment;
                taskInfo.CompressAttachment = settings.CompressAttachment;
                // The activity summary flag is derived rather than read: it is on with one or more
                // email addresses and off with none.
                taskInfo.EnableActivitySummary = taskInfo.EmailAddresses.Count > 0;
                taskInfo.UserAccount = settings.AccountInfo.UserName;
                taskInfo.UserPassword = settings.AccountInfo.Password;
                IACNode metaInfoNode = GetMetaInfoNode();
                ConfigurationHelper.GetMetainfoFromNode(taskInfo, metaInfoNode);
                // Each read fetches new LTS settings from the server instead of sharing
                // _ltsArchiveSettingsCommon, so each plan gets its own object. The LTS callback
                // later updates that object field by field.
                taskInfo.LtsArchiveSettings = GetLtsArchiveSettings();
                taskInfo.ReportingSettings = settings.ReportingSettings;
                // Merges freshly read common reporting settings into the plan's own object in
                // place, using the rules in SetCommonReportingSettings.
                SetCommonReportingSettings(taskInfo.ReportingSettings, GetCommonReportingSettings());

                // Only the constructor's initial load asks for the configuration to be traced.
                if (traceConfiguration)
                {
                    Trace.TraceInformation("Configuration of the audited system {0}:", taskInfo.ManagedObjectUiName);
                    Trace.TraceInformation("{0}", auditPlanNode.ToStringPresentation(true));
                }

                if (auditPlanNode != null)
                    auditPlanNode.Dispose();
            }
            catch (Exception ex)
            {
                // The original exception is only traced. Callers receive an ApplicationException
                // carrying a resource message, and the throw happens before any subscription for
                // this plan is created.
                Tracer.TraceFormatInfo("Failed to read the monitoring plan configuration: {0}", ex);
                throw new ApplicationException(SCMLib.Properties.Resources.ConfigServCollectorSettingsError);
            }

            // Subscriptions are created only after a successful read. The first call adds the key
            // built from taskInfo and mpGuid to _mpSubscriptions, and each later call appends to
            // that key's collection, so all eight subscriptions map back to this same CTaskInfo.
            if (subscribe)
            {
                SubscribeForIndividualStateAndMode(taskInfo, mpGuid);
                SubscribeForAuditFlags(taskInfo, mpGuid);
                SubscribeForAgentStatus(taskInfo, mpGuid);
                SubscribeForScopeItems(taskInfo, mpGuid);
                SubscribeForSitSettings(taskInfo, mpGuid);
                SubscribeForReportingSettings(taskInfo, mpGuid);
                SubscribeForServiceAccount(taskInfo, mpGuid);
                SubscribeForOmitsSettings(taskInfo, mpGuid);
            }
        }

        /// <summary>
        /// Reads the managed object settings of the monitoring plan.
        /// </summary>
        /// <param name="mpGuid">MP Guid.</param>
        /// <returns>The settings or null if the monitoring plan node does not exist.</returns>
        private ManagedObjectSettings GetManagedObjectSettings(string mpGuid)
        {
            // Returns null when the plan node is missing. The node is disposed after the helper
            // has copied its values into the settings object.
            ManagedObjectSettings settings = null;
            IACNode mpNode = GetMpNode(mpGuid);
            if (mpNode != null)
            {
                settings = new ManagedObjectSettings();
                ConfigurationHelper.GetManagedObjectSettings(settings, mpNode);
                mpNode.Dispose();
            }
            return settings;
        }

        /// <summary>
        /// Represent a collection of subscriptions that are related to each audited system.
        /// </summary>
        #region Collection of subscriptions that are related to each audited system
        private IDictionary<KeyValuePair<CTaskInfo, string>, Collection<IConfigServerSubscription>> _mpSubscriptions = new Dictionary<KeyValuePair<CTaskInfo, string>, Collection<IConfigServerSubscription>>();
        #endregion

        /// <summary>
        /// Holds one subscription per node path registered through AddExternalSettingsHandler. The
        /// handlers for each subscription are kept in _configServerSubscriptionHandlers, keyed by
        /// subscription Id.
        /// </summary>
        private IDictionary<string, IConfigServerSubscription> _externalSubscriptions = new Dictionary<string, IConfigServerSubscription>();

        /// <summary>
        /// Events that are invoked when different data related to locally audited systems (MP) are changed.
        /// </summary>
        #region Events
        /// <summary>
        /// Invoked when a configuration is changed.
        /// </summary>
        public event ConfigChangedCommonEvent ConfigChanged
        {
            // Each custom accessor combines handlers into the private backing field so the class
            // can raise the event through that field. Removing a handler that was never added
            // leaves the list unchanged, and removing the last one sets the field back to null.
            add { _configChanged = (ConfigChangedCommonEvent)Delegate.Combine(_configChanged, value); }
            remove { _configChanged = (ConfigChangedCommonEvent)Delegate.Remove(_configChanged, value); }
        }

        /// <summary>
        /// Invoked when a license is changed.
        /// </summary>
        public event ConfigChangedCommonEvent LicenseChanged
        {
            add { _licenseChanged = (ConfigChangedCommonEvent)Delegate.Combine(_licenseChanged, value); }
            remove { _licenseChanged = (ConfigChangedCommonEvent)Delegate.Remove(_licenseChanged, value); }
        }

        /// <summary>
        /// Invoked when Long-term archive settings are changed.
        /// </summary>
        public event ConfigChangedCommonEvent LtsArhiveChanged
        {
            add { _ltsArhiveChanged = (ConfigChangedCommonEvent)Delegate.Combine(_ltsArhiveChanged, value); }
            remove { _ltsArhiveChanged = (ConfigChangedCommonEvent)Delegate.Remove(_ltsArhiveChanged, value); }
        }

        /// <summary>
        /// Invoked when Common reporting settings are changed.
        /// </summary>
        public event ConfigChangedCommonEvent CommonReportingSettingsChanged
        {
            add { _commonReportingSettingsChanged = (ConfigChangedCommonEvent)Delegate.Combine(_commonReportingSettingsChanged, value); }
            remove { _commonReportingSettingsChanged = (ConfigChangedCommonEvent)Delegate.Remove(_commonReportingSettingsChanged, value); }
        }

        /// <summary>
        /// Invoked when the meta information (activity record count or database version) is changed.
        /// </summary>
        public event ConfigChangedCommonEvent MetaInfoChanged
        {
            add { _metaInfoChanged = (ConfigChangedCommonEvent)Delegate.Combine(_metaInfoChanged, value); }
            remove { _metaInfoChanged = (ConfigChangedCommonEvent)Delegate.Remove(_metaInfoChanged, value); }
        }

        /// <summary>
        /// Invoked when audited places are changed.
        /// </summary>
        public event ConfigChangedEvent AuditedPlacesChanged
        {
            add { _auditedPlacesChanged = (ConfigChangedEvent)Delegate.Combine(_auditedPlacesChanged, value); }
            remove { _auditedPlacesChanged = (ConfigChangedEvent)Delegate.Remove(_auditedPlacesChanged, value); }
        }

        /// <summary>
        /// Invoked when an agent status is changed.
        /// </summary>
        public event ConfigChangedEvent AgentStatusChanged
        {
            add { _agentStatusChanged = (ConfigChangedEvent)Delegate.Combine(_agentStatusChanged, value); }
            remove { _agentStatusChanged = (ConfigChangedEvent)Delegate.Remove(_agentStatusChanged, value); }
        }

        /// <summary>
        /// Invoked when scope items are changed.
        /// </summary>
        public event ConfigChangedEvent ScopeItemsChanged
        {
            add { _scopeItemsChanged = (ConfigChangedEvent)Delegate.Combine(_scopeItemsChanged, value); }
            remove { _scopeItemsChanged = (ConfigChangedEvent)Delegate.Remove(_scopeItemsChanged, value); }
        }

        /// <summary>
        /// Invoked when sit settings are changed.
        /// </summary>
        public event ConfigChangedEvent SitSettingsChanged
        {
            add { _sitSettingsChanged = (ConfigChangedEvent)Delegate.Combine(_sitSettingsChanged, value); }
            remove { _sitSettingsChanged = (ConfigChangedEvent)Delegate.Remove(_sitSettingsChanged, value); }
        }

        /// <summary>
        /// Invoked when reporting settings are changed.
        /// </summary>
        public event ConfigChangedEvent ReportingSettingsChanged
        {
            add { _reportingSettingsChanged = (ConfigChangedEvent)Delegate.Combine(_reportingSettingsChanged, value); }
            remove { _reportingSettingsChanged = (ConfigChangedEvent)Delegate.Remove(_reportingSettingsChanged, value); }
        }

        /// <summary>
        /// Invoked when auto-audit settings are changed.
        /// </summary>

        public event ConfigChangedEvent AutoAuditChanged
        {
            add { _autoAuditChanged = (ConfigChangedEvent)Delegate.Combine(_autoAuditChanged, value); }
            remove { _autoAuditChanged = (ConfigChangedEvent)Delegate.Remove(_autoAuditChanged, value); }
        }

        /// <summary>
        /// Raised by OnMpStateChanged when the enable-audit node's Enabled attribute differs from
        /// the cached CollectorEnabled value.
        /// </summary>
        public event ConfigChangedEvent AuditSystemEnabledChanged
        {
            add { _auditSystemEnabledChanged = (ConfigChangedEvent)Delegate.Combine(_auditSystemEnabledChanged, value); }
            remove { _auditSystemEnabledChanged = (ConfigChangedEvent)Delegate.Remove(_auditSystemEnabledChanged, value); }
        }

        /// <summary>
        /// Invoked when audit system is removed.
        /// </summary>
        public event ConfigChangedEvent AuditSystemRemoved
        {
            add { _auditSystemRemoved = (ConfigChangedEvent)Delegate.Combine(_auditSystemRemoved, value); }
            remove { _auditSystemRemoved = (ConfigChangedEvent)Delegate.Remove(_auditSystemRemoved, value); }
        }

        /// <summary>
        /// Invoked when an audit system is added.
        /// </summary>
        public event ConfigChangedEvent AuditSystemAdded
        {
            add { _auditSystemAdded = (ConfigChangedEvent)Delegate.Combine(_auditSystemAdded, value); }
            remove { _auditSystemAdded = (ConfigChangedEvent)Delegate.Remove(_auditSystemAdded, value); }
        }

        /// <summary>
        /// Invoked when the Configuration Server is restarted.
        /// </summary>
        public event ConfigChangedEvent ConfigServerRestarted
        {
            add { _configServerRestarted = (ConfigChangedEvent)Delegate.Combine(_configServerRestarted, value); }
            remove { _configServerRestarted = (ConfigChangedEvent)Delegate.Remove(_configServerRestarted, value); }
        }

        /// <summary>
        /// Invoked when email configuration is changed.
        /// </summary>
        public event ConfigChangedEvent EmailsDataChanged
        {
            add { _emailsDataChanged = (ConfigChangedEvent)Delegate.Combine(_emailsDataChanged, value); }
            remove { _emailsDataChanged = (ConfigChangedEvent)Delegate.Remove(_emailsDataChanged, value); }
        }

        /// <summary>
        /// Invoked when a Monitoring Plan is changed.
        /// </summary>
        public event ConfigChangedEvent MpChanged
        {
            add { _mpChanged = (ConfigChangedEvent)Delegate.Combine(_mpChanged, value); }
            remove { _mpChanged = (ConfigChangedEvent)Delegate.Remove(_mpChanged, value); }
        }

        /// <summary>
        /// Invoked when a Monitoring Plan account settings are changed.
        /// </summary>
        public event ConfigChangedEvent MpAccountInfoChanged
        {
            add { _mpAccountInfoChanged = (ConfigChangedEvent)Delegate.Combine(_mpAccountInfoChanged, value); }
            remove { _mpAccountInfoChanged = (ConfigChangedEvent)Delegate.Remove(_mpAccountInfoChanged, value); }
        }
        #endregion

        #region Common Settings

        private ReportingSettings _commonReportingSettings;

        /// <summary>
        /// Get the common reporting settings.
        /// </summary>
        public ReportingSettings ReportingSettingsCommon
        {
            get
            {
                // With subscriptions, this returns the cache that the common reporting callback
                // replaces. Otherwise each call reads the common node again and returns a new
                // object.
                if (_useConfSubscr) return _commonReportingSettings;

                return GetCommonReportingSettings();
            }
        }

        private void SubscribeForCommonReportingSettings()
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for common reporting settings.");

            var reportingSettingHandler = CreateCommonReportingSettingsHandler();
            // Watches the common reporting node for all change kinds and asks for the modified
            // data to be delivered, because the handler parses the settings straight from the
            // modification.
            _reportingSettingsSubscr = _subscriptionsMgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData, EnumNodeModifyContent.enmcAllChanges, commonReportingSettingsPath, 1, reportingSettingHandler);
            _reportingSettingsSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Reporting setting subscribtion id is {0}", _reportingSettingsSubscr.Id));
        }

        private SubscriptionCallback_t CreateCommonReportingSettingsHandler()
        {
            // Modifications on any path other than the common reporting node are ignored by the
            // exact path test below.
            SubscriptionCallback_t reportingSettingsHandler = delegate(IConfigServerSubscription subscription, bool isOverflow, IEnumerable<ISubscribeModification> modifications)
            {
                foreach (var modification in modifications)
                {
                    if (modification.Path.Equals(commonReportingSettingsPath))
                    {
                        var node = modification.ModifiedData;
                        var rs = ConfigurationHelper.GetCommonReportingSettingsFromNode(node);
                        // The cache is replaced with a new object, so references returned earlier
                        // by ReportingSettingsCommon keep their old values.
                        _commonReportingSettings = rs;
                        if (_mpSubscriptions.Count > 0)
                        {
                            foreach (var pair in _mpSubscriptions.Keys)
                            {
                                // Every tracked plan's reporting settings are merged with the new
                                // common values in place, and the plan objects are not replaced.
                                SetCommonReportingSettings(pair.Key.ReportingSettings, _commonReportingSettings);
                            }
                        }

                        _configChanged?.Invoke();
                        _commonReportingSettingsChanged?.Invoke();
                    }
                }
            };

            return reportingSettingsHandler;
        }

        private ReportingSettings GetCommonReportingSettings()
        {
            // Reads six attributes of the common node into a new object. The callback builds the
            // same kind of object through ConfigurationHelper instead.
            ReportingSettings reportingSettings = new ReportingSettings();
            using (var node = ConfigurationServer.RetrieveByPath(commonReportingSettingsPath))
            {
                reportingSettings.Enabled = node.GetAttributeBool(Constants.AttributeNameEnabled);
                reportingSettings.Password = node.GetAttributeString(Constants.AttributeNameReportingDatabasePassword);
                reportingSettings.SqlServerInstance = node.GetAttributeString(Constants.AttributeNameReportingDatabaseserver);
                reportingSettings.UserName = node.GetAttributeString(Constants.AttributeNameReportingDatabaseUser);
                reportingSettings.WindowsAuthentication = node.GetAttributeBool(Constants.AttributeNameReportingWindowsAuthentication);
                reportingSettings.Database = node.GetAttributeString(Constants.AttributeNameReportingDatabaseName);
            }

            return reportingSettings;
        }

        private void SetCommonReportingSettings(ReportingSettings audSysSettings, ReportingSettings commonSettings)
        {
            // Enabled becomes the logical AND of both objects, so a plan that is true with common
            // false gives false. The SQL instance always comes from the common settings. Password,
            // user name and Windows authentication are copied only when the plan's UseDefault is
            // false; otherwise the plan keeps its own values.
            audSysSettings.Enabled = audSysSettings.Enabled && commonSettings.Enabled;
            audSysSettings.SqlServerInstance = commonSettings.SqlServerInstance;
            if (!audSysSettings.UseDefault)
            {
                audSysSettings.Password = commonSettings.Password;
                audSysSettings.UserName = commonSettings.UserName;
                audSysSettings.WindowsAuthentication = commonSettings.WindowsAuthentication;
            }
        }
        #endregion

        #region Long-term archive settings

        private LtsArchiveSettings _ltsArchiveSettingsCommon;

        /// <summary>
        /// Gets the Long-term archive settings.
        /// </summary>
        public LtsArchiveSettings LtsArchiveSettings
        {
            get
            {
                // Without subscriptions, each call reads both LTS nodes again. With subscriptions,
                // it returns the shared cache that the callbacks update field by field.
                if (!_useConfSubscr) return GetLtsArchiveSettings();

                return _ltsArchiveSettingsCommon;
            }
        }

        private void SubscribeForLtsArchiveSettings()
        {
            Tracer.TraceFormatInfo("Creating subscription for LTS Archive path.");
            var ltsArchivePathHandler = CreateLtsArchiveSettingsHandler();
            // Each subscription gets its own handler instance from the same factory. The handler
            // tests both paths, so one factory serves both the credentials node and the archive
            // settings node.
            _ltsArchiveSubscr = _subscriptionsMgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData,
                EnumNodeModifyContent.enmcAllChanges, commonLtsSettingsPath, 1, ltsArchivePathHandler);
            _ltsArchiveSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("LTS Arhive subscribtion id is {0}", _ltsArchiveSubscr.Id));

            Tracer.TraceFormatInfo("Creating subscription for LTS Archive account settings.");
            var ltsArchiveAccHandler = CreateLtsArchiveSettingsHandler();
            _ltsArchiveAccountSubscr = _subscriptionsMgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData, EnumNodeModifyContent.enmcAllChanges, ltsArchiveSettingsPath, ltsArchiveAccHandler);
            _ltsArchiveAccountSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("LTS Arhive account subscription id is {0}", _ltsArchiveAccountSubscr.Id));
        }

        private SubscriptionCallback_t CreateLtsArchiveSettingsHandler()
        {
            SubscriptionCallback_t ltsArchiveSettingsHandler = delegate(IConfigServerSubscription subscription, bool isOverflow, IEnumerable<ISubscribeModification> modifications)
            {
                foreach (ISubscribeModification modification in modifications)
                {
                    // Credentials branch: writes the user name and password into the common cache
                    // and into each tracked plan's LTS settings, whatever UseCustomAccount is set
                    // to.
                    if (modification.Path.Equals(commonLtsSettingsPath))
                    {
                        string userName = modification.ModifiedData.GetAttributeString(Constants.AttributeNameLtsUserName);
                        string password = modification.ModifiedData.GetAttributeString(Constants.AttributeNameReportingDatabasePassword);

                        _ltsArchiveSettingsCommon.Account = userName;
                        _ltsArchiveSettingsCommon.Password = password;

                        foreach (KeyValuePair<CTaskInfo, string> auditedSystem in _mpSubscriptions.Keys)
                        {
                            auditedSystem.Key.LtsArchiveSettings.Account = userName;
                            auditedSystem.Key.LtsArchiveSettings.Password = password;
                        }

                        _configChanged?.Invoke();
                        _ltsArhiveChanged?.Invoke();
                    }

                    // Settings branch: copies the path, both retention periods and the
                    // custom-account flag in the same way. Account and password are left as they
                    // were.
                    if (modification.Path.Equals(ltsArchiveSettingsPath))
                    {
                        string path = modification.ModifiedData.GetAttributeString(Constants.AttributeNameLTSPath);
                        int retentionPeriodForAuditedData = modification.ModifiedData.GetAttributeInt32(Constants.AttributeNameRetentionPeriodForAuditData);
                        int retentionPeriodForSessions = modification.ModifiedData.GetAttributeInt32(Constants.AttributeNameRetentionPeriodForSessions);
                        bool useCustomAccount = modification.ModifiedData.GetAttributeBool(Constants.AttributeNameLtsUseCustomAccount);

                        _ltsArchiveSettingsCommon.Path = path;
                        _ltsArchiveSettingsCommon.RetentionPeriodForAuditedData = retentionPeriodForAuditedData;
                        _ltsArchiveSettingsCommon.RetentionPeriodForSessions = retentionPeriodForSessions;
                        _ltsArchiveSettingsCommon.UseCustomAccount = useCustomAccount;

                        foreach (KeyValuePair<CTaskInfo, string> auditedSystem in _mpSubscriptions.Keys)
                        {
                            auditedSystem.Key.LtsArchiveSettings.Path = path;
                            auditedSystem.Key.LtsArchiveSettings.RetentionPeriodForAuditedData = retentionPeriodForAuditedData;
                            auditedSystem.Key.LtsArchiveSettings.RetentionPeriodForSessions = retentionPeriodForSessions;
                            auditedSystem.Key.LtsArchiveSettings.UseCustomAccount = useCustomAccount;
                        }

                        _configChanged?.Invoke();
                        _ltsArhiveChanged?.Invoke();
                    }
                }
            };
            return ltsArchiveSettingsHandler;
        }

        private LtsArchiveSettings GetLtsArchiveSettings()
        {
            LtsArchiveSettings ltsArchiveSettings = new LtsArchiveSettings();
            using (var nodeCred = ConfigurationServer.RetrieveByPath(commonLtsSettingsPath))
            using (var nodePath = ConfigurationServer.RetrieveByPath(ltsArchiveSettingsPath))
            {

                // Path, retention periods and the custom-account flag come from the archive
                // settings node. Credentials come from the shared credentials node only when
                // UseCustomAccount is false; with a custom account, Account and Password keep
                // their default values.
                ltsArchiveSettings.Path = nodePath.GetAttributeString(Constants.AttributeNameLTSPath);
                ltsArchiveSettings.RetentionPeriodForAuditedData = nodePath.GetAttributeInt32(Constants.AttributeNameRetentionPeriodForAuditData);
                ltsArchiveSettings.RetentionPeriodForSessions = nodePath.GetAttributeInt32(Constants.AttributeNameRetentionPeriodForSessions);
                ltsArchiveSettings.UseCustomAccount = nodePath.GetAttributeBool(Constants.AttributeNameLtsUseCustomAccount);

                if (!ltsArchiveSettings.UseCustomAccount)
                {
                    ltsArchiveSettings.Account = nodeCred.GetAttributeString(Constants.AttributeNameLtsUserName);
                    ltsArchiveSettings.Password = nodeCred.GetAttributeString(Constants.AttributeNameReportingDatabasePassword);
                }
            }

            return ltsArchiveSettings;
        }
        #endregion

        #region Licenses

        private void SubscribeForLicense()
        {
            Tracer.TraceFormatInfo("Creating subscription for product states.");
            // The null-coalescing fallbacks make the subscription receive an empty string, not
            // null, if either constant is unset.
            string metaInfoPath = Constants.LicensesNodePath ?? String.Empty;
            string licStatePath = Constants.ProductLicenseState ?? String.Empty;
            // The handler ignores the content of the change. Any modification under either licence
            // path raises ConfigChanged and then LicenseChanged.
            SubscriptionCallback_t licenseChangedHandler = delegate(IConfigServerSubscription subscription, bool isOverflow, IEnumerable<ISubscribeModification> modifications)
                {
                    _configChanged?.Invoke();
                    _licenseChanged?.Invoke();
                };

            EnumSubscribeOptions options = EnumSubscribeOptions.ecsoSendModifiedData;
            EnumNodeModifyContent newAndModified = EnumNodeModifyContent.enmcAllChanges;
            // Both subscriptions share the one handler delegate, so a change on either path
            // produces the same pair of events.
            _licenseStateSubscr = _subscriptionsMgr.CreateSubscription(options, newAndModified, metaInfoPath, licenseChangedHandler);
            _licenseStateLegacySubscr = _subscriptionsMgr.CreateSubscription(options, newAndModified, licStatePath, licenseChangedHandler);
            _licenseStateSubscr.Start();
            _licenseStateLegacySubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Product license state subscribtion id is {0}", _licenseStateSubscr.Id));
        }
        #endregion

        #region Activity Record Count
        /// <summary>
        /// The default of 1000 stays in place until a callback delivers a value.
        /// ReadActivityRecordCount uses the same fallback.
        /// </summary>
        private int _activityRecordCount = 1000;

        public int ActivityRecordCount
        {
            get
            {
                if (!_useConfSubscr) return ReadActivityRecordCount();

                return _activityRecordCount;
            }
        }

        private void SubscribeForActivityRecord()
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for Activity Record Count.");

            SubscriptionCallback_t handler = delegate(IConfigServerSubscription subscription, bool isOverflow, IEnumerable<ISubscribeModification> modifications)
            {
                foreach (ISubscribeModification modification in modifications)
                {
                    if (modification.Path.Equals(activitySettingsPath))
                    {
                        var node = modification.ModifiedData;
                        // CheckAttribute returns null when the attribute is absent. In that case
                        // the modification leaves the cached count and the plans unchanged and
                        // raises nothing.
                        var val = node.CheckAttribute(Constants.AttributeNameActRecordCount);
                        if (val != null)
                        {
                            _activityRecordCount = val.GetInt32();
                            foreach (var pair in _mpSubscriptions.Keys)
                            {
                                // The new count is pushed into every tracked plan's CTaskInfo so
                                // the cached configurations agree with the global value.
                                pair.Key.ActivityRecordCount = _activityRecordCount;
                            }

                            _configChanged?.Invoke();
                            _metaInfoChanged?.Invoke();
                        }
                    }
                }
            };
            _activityRecordCountSubscr = _subscriptionsMgr.CreateSubscription(
                EnumSubscribeOptions.ecsoSendModifiedData,
                EnumNodeModifyContent.enmcAttributesModified,
                activitySettingsPath,
                1,
                handler);
            _activityRecordCountSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Activity Record count subscribtion id is {0}", _activityRecordCountSubscr.Id));
        }

        private int ReadActivityRecordCount()
        {
            // A missing node gives 1000 through the return below. A missing attribute gives 1000
            // through the fallback argument passed to GetAttributeInt32.
            using (IACNode node = ConfigurationServer.RetrieveByPathIfExists(activitySettingsPath))
            {
                if (node != null)
                    return node.GetAttributeInt32(Constants.AttributeNameActRecordCount, 1000);
            }

            return 1000;
        }
        #endregion

        #region Database version
        /// <summary>
        /// Starts at DefaultDatabaseVersion, which is -1, until the subscription reports a version.
        /// </summary>
        private int _databaseVersion = DefaultDatabaseVersion;

        public int DatabaseVersion
        {
            get
            {
                if (!_useConfSubscr) return ReadDatabaseVersion();

                return _databaseVersion;
            }
        }

        private void SubscribeForDatabaseVersion()
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for Database version.");

            SubscriptionCallback_t handler = delegate(IConfigServerSubscription subscription, bool isOverflow, IEnumerable<ISubscribeModification> modifications)
            {
                foreach (ISubscribeModification modification in modifications)
                {
                    if (modification.Path.Equals(databaseSettingsPath))
                    {
                        var node = modification.ModifiedData;
                        var val = node.CheckAttribute(Constants.AttributeNameProductVersion);
                        if (val != null)
                        {
                            // Unlike the activity count, the version is not copied into the plans,
                            // and only MetaInfoChanged is raised, not ConfigChanged.
                            this._databaseVersion = val.GetInt32();
                            _metaInfoChanged?.Invoke();
                        }
                    }
                }
            };
            _databaseVersionSubscr = _subscriptionsMgr.CreateSubscription(
                EnumSubscribeOptions.ecsoSendModifiedData,
                EnumNodeModifyContent.enmcAttributesModified,
                databaseSettingsPath,
                1,
                handler);
            _databaseVersionSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Database version subscribtion id is {0}", _databaseVersionSubscr.Id));
        }

        private int ReadDatabaseVersion()
        {
            // Falls back to DefaultDatabaseVersion, which is -1, both when the node is missing and
            // when the attribute is missing.
            using (IACNode node = ConfigurationServer.RetrieveByPathIfExists(databaseSettingsPath))
            {
                if (node != null)
                    return node.GetAttributeInt32(Constants.AttributeNameProductVersion, DefaultDatabaseVersion);
            }

            return DefaultDatabaseVersion;
        }
        #endregion

        #region Audited Places
        private void SubsctibeConfigServerStart()
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for Configuration Server start.");

            // Watches the whole monitoring-plan base node. Each modification is tested against all
            // five cases below in turn, not as alternatives, so one modification may match more
            // than one case.
            string baseNodePath = mp2016BaseNodePath;
            SubscriptionCallback_t configServerRestarted = delegate(IConfigServerSubscription newSubscription, bool isOverflow, IEnumerable<ISubscribeModification> modifications)
                {
                    foreach (ISubscribeModification modification in modifications)
                    {
                        // A newly created plan node is loaded and subscribed only if its
                        // audit-plan child can already be retrieved. A plan without it can still
                        // be picked up later by the enable-audit branch below.
                        if (modification.ModifyMask == EnumNodeModifyContent.enmcNodeCreated && modification.ModifiedData.GetNodeType().Equals(Constants.NodeTypeMp))
                        {
                            string nodePath = @"\" + baseNodePath + @"\" + modification.ModifiedData.Name + @"\" + Constants.NodeNameAuditPlan;
                            IACNode node = this.ConfigurationServer.RetrieveByPathIfExists(nodePath);
                            if (node != null)
                            {
                                CTaskInfo auditedPlace = new CTaskInfo();

                                // Passing subscribe as true registers the new CTaskInfo in
                                // _mpSubscriptions. Passing a null modification then makes the
                                // custom handlers read the current node states from the server.
                                this.GetMpConfigFromConfSrv(auditedPlace, modification.ModifiedData.Name, true, false);
                                this.NotifyCustomSettingsHandlers(auditedPlace, modification.ModifiedData.Name, null);

                                _configChanged?.Invoke();
                                _mpChanged?.Invoke(modification.ModifiedData.Name);
                                _auditSystemAdded?.Invoke(modification.ModifiedData.Name);
                            }

                            // DisposeNode takes the node by reference and is called whether or not
                            // the node was found.
                            ConfigurationHelper.DisposeNode(ref node);
                        }

                        if (modification.ModifyMask == EnumNodeModifyContent.enmcNodeCreated
                            && modification.ModifiedData.GetNodeType().Equals(Constants.NodeTypeEnableAudit)
                            && modification.Path.EndsWith(@"\" + Constants.NodeNameEnableAudit))
                        {
                            // The guid is taken from the modification path, because the modified
                            // node here is the enable-audit node, not the plan node.
                            string mpGuid = GetMpGuidFromPath(modification);
                            if (!string.IsNullOrEmpty(mpGuid))
                            {
                                IACNode enableAuditNode = this.ConfigurationServer.RetrieveByPathIfExists(modification.Path);
                                if (enableAuditNode != null)
                                {
                                    CTaskInfo auditedPlace = new CTaskInfo();
                                    this.GetMpConfigFromConfSrv(auditedPlace, mpGuid, true, false);
                                    this.NotifyCustomSettingsHandlers(auditedPlace, mpGuid, null);

                                    _configChanged?.Invoke();
                                    _mpChanged?.Invoke(mpGuid);
                                    _auditSystemAdded?.Invoke(mpGuid);
                                }

                                ConfigurationHelper.DisposeNode(ref enableAuditNode);
                            }
                        }

                        // Email and notification changes update only plans that are already
                        // tracked. An untracked guid gives a null task info, and the change is
                        // skipped without raising events.
                        if (modification.ModifiedData.Name.Equals(Constants.NodeNameEmailAddress))
                        {
                            string mpGuid = GetMpGuidFromPath(modification);
                            if (!string.IsNullOrEmpty(mpGuid))
                            {
                                CTaskInfo existingTaskInfo = GetExistingTaskInfo(mpGuid);
                                if (existingTaskInfo != null)
                                {
                                    IACNode emailNode = this.ConfigurationServer.RetrieveByPathIfExists(modification.Path);
                                    if (emailNode != null)
                                    {
                                        // The whole address list is replaced from the node re-read
                                        // by its path, not from the modification payload.
                                        existingTaskInfo.EmailAddresses.Clear();
                                        existingTaskInfo.EmailAddresses.AddRange(ConfigurationHelper.GetEmailAddressList(emailNode));

                                        _configChanged?.Invoke();
                                        _mpChanged?.Invoke(mpGuid);
                                        _emailsDataChanged?.Invoke(mpGuid);
                                    }

                                    ConfigurationHelper.DisposeNode(ref emailNode);
                                }
                            }
                        }

                        if (modification.ModifiedData.Name.Equals(Constants.NodeNameNotifications))
                        {
                            string mpGuid = GetMpGuidFromPath(modification);
                            if (!string.IsNullOrEmpty(mpGuid))
                            {
                                CTaskInfo existingTaskInfo = GetExistingTaskInfo(mpGuid);
                                if (existingTaskInfo != null)
                                {
                                    IACNode notificationsNode = this.ConfigurationServer.RetrieveByPathIfExists(modification.Path);
                                    if (notificationsNode != null)
                                    {
                                        // Both attachment flags fall back to false when the
                                        // attribute is missing from the notifications node.
                                        existingTaskInfo.IsEmailAttachment = notificationsNode.GetAttributeBool(Constants.AttributeNameIsEmailAttachment, false);
                                        existingTaskInfo.CompressAttachment = notificationsNode.GetAttributeBool(Constants.AttributeNameCompressAttachment, false);

                                        _configChanged?.Invoke();
                                        _mpChanged?.Invoke(mpGuid);
                                        _emailsDataChanged?.Invoke(mpGuid);
                                    }

                                    ConfigurationHelper.DisposeNode(ref notificationsNode);
                                }
                            }
                        }

                        // Attribute edits on a plan node matter here only for the display name.
                        // The cached UI name is replaced when the new name differs ignoring case,
                        // so a change from srv to SRV neither updates the name nor raises events.
                        if (modification.ModifyMask == EnumNodeModifyContent.enmcAttributesModified && modification.ModifiedData.GetNodeType().Equals(Constants.NodeTypeMp))
                        {
                            string nodePath = @"\" + baseNodePath + @"\" + modification.ModifiedData.Name + @"\" + Constants.NodeNameAuditPlan;
                            IACNode node = this.ConfigurationServer.RetrieveByPathIfExists(nodePath);
                            if (node != null)
                            {
                                CTaskInfo existingTaskInfo = GetExistingTaskInfo(modification.ModifiedData.Name);
                                if (existingTaskInfo != null)
                                {
                                    IACNodeAttribute nameAttribute = modification.ModifiedData.CheckAttribute(Constants.AttributeNameDisplayName);
                                    if (nameAttribute != null)
                                    {
                                        string uiName = nameAttribute.GetString();
                                        if (!string.Equals(existingTaskInfo.ManagedObjectUiName, uiName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            existingTaskInfo.ManagedObjectUiName = uiName;
                                            _configChanged?.Invoke();
                                            _mpChanged?.Invoke(modification.ModifiedData.Name);
                                        }
                                    }
                                }

                                ConfigurationHelper.DisposeNode(ref node);
                            }
                        }
                    }
                };

            // Kept in _configServerRestartedSubs so Dispose can remove this subscription together
            // with the other global ones.
            _configServerRestartedSubs = _subscriptionsMgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData, EnumNodeModifyContent.enmcAllChanges, baseNodePath, 3, configServerRestarted);
            _configServerRestartedSubs.Start();
            Tracer.TraceFormatInfo(string.Format("ConfigServerRestarted subscription id is {0}", _configServerRestartedSubs.Id));
        }

        /// <summary>
        /// Gets the monitoring plan Guid from the path of the modified node.
        /// </summary>
        /// <param name="modification"></param>
        /// <returns></returns>
        private static string GetMpGuidFromPath(ISubscribeModification modification)
        {
            // Returns an empty string when the path does not contain the base path, and callers
            // treat empty as no plan. Otherwise it takes the fourth backslash-separated segment:
            // for \P\Q\abc\Emails the parts are empty, P, Q, abc and Emails, so abc is returned.
            string mpGuid = string.Empty;
            string basePath = @"\" + mp2016BaseNodePath + @"\";
            if (modification.Path.IndexOf(basePath) != -1)
            {
                string[] parts = modification.Path.Split(new char[] { '\\' });
                if (!string.IsNullOrEmpty(parts[3]))
                    mpGuid = parts[3];
            }

            return mpGuid;
        }

        /// <summary>
        /// Create subscriptions on state and operational mode for each audited place.
        /// </summary>
        /// <param name="auditedPlace"></param>
        /// <param name="mpGuid"></param>
        private void SubscribeForIndividualStateAndMode(CTaskInfo auditedPlace, string mpGuid)
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for Operational Mode and Agent status for audited system " + auditedPlace.ManagedObjectGuid);

            // The audit-plan node holds the enable-audit node, so changes to the plan's state and
            // mode arrive at OnMpStateChanged through this subscription.
            string opModeNodePath = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\" + Constants.NodeNameAuditPlan;
            IConfigServerSubscription oprModeSubscr = _subscriptionsMgr.CreateSubscription(
                EnumSubscribeOptions.ecsoSendModifiedData,
                EnumNodeModifyContent.enmcAllChanges,
                opModeNodePath,
                OnMpStateChanged);
            // The plan is registered under the lock before Start is called, so a callback from
            // this subscription can look the plan up by subscription Id.
            lock (this._mpSubscriptions)
            {
                this.AddAuditedPlace(auditedPlace, mpGuid, oprModeSubscr);
            }

            oprModeSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Operation mode subscribtion id is {0}", oprModeSubscr.Id));
        }

        private void OnMpStateChanged(IConfigServerSubscription subscription, bool isOverflow, IEnumerable<ISubscribeModification> modifications)
        {
            // On overflow, the plan is reloaded as a whole instead of applying the listed
            // modifications one by one.
            if (isOverflow)
            {
                RefreshAfterOverflow(subscription, modifications);
                return;
            }

            lock (_mpSubscriptions)
            {
                // A callback for a subscription that is no longer registered finds no pair, so Key
                // is null, and the whole batch is ignored.
                KeyValuePair<CTaskInfo, string> mpPair = GetMpPairFromRegardingSubscriptionId(subscription);
                if (mpPair.Key == null)
                    return;

                foreach (ISubscribeModification modification in modifications)
                {
                    // Each attribute is compared with the cached value and applied and reported
                    // only when it differs. One modification can therefore raise both
                    // AutoAuditChanged and AuditSystemEnabledChanged.
                    if (modification.ModifyMask == EnumNodeModifyContent.enmcAttributesModified && modification.ModifiedData.GetName().Equals(Constants.NodeNameEnableAudit))
                    {
                        bool configureAuditOnServers = modification.ModifiedData.GetAttributeBool(Constants.AttributeNameConfigureAuditOnServers);
                        bool enabled = modification.ModifiedData.GetAttributeBool(Constants.AttributeNameEnabled);
                        if (mpPair.Key.ConfigureAuditOnServers != configureAuditOnServers)
                        {
                            mpPair.Key.ConfigureAuditOnServers = configureAuditOnServers;
                            _configChanged?.Invoke();
                            _autoAuditChanged?.Invoke(mpPair.Value);
                        }

                        if (mpPair.Key.CollectorEnabled != enabled)
                        {
                            mpPair.Key.CollectorEnabled = enabled;
                            _configChanged?.Invoke();
                            _auditSystemEnabledChanged?.Invoke(mpPair.Value);
                        }
                    }

                    // Deleting the enable-audit node retires the plan. All its subscriptions are
                    // removed from the manager, its key is dropped from _mpSubscriptions, and
                    // AuditSystemRemoved is raised with the guid captured before removal.
                    if (modification.ModifyMask == EnumNodeModifyContent.enmcNodeDeleted && modification.ModifiedData.GetName().Equals(Constants.NodeNameEnableAudit) && mpPair.Key != null)
                    {
                        foreach (IConfigServerSubscription configServerSubscription in _mpSubscriptions[mpPair])
                        {
                            RemoveSubscription(configServerSubscription);
                        }

                        string removedGuid = mpPair.Value;
                        if (mpPair.Key != null)
                            _mpSubscriptions.Remove(mpPair);

                        _configChanged?.Invoke();
                        _auditSystemRemoved?.Invoke(removedGuid);
                    }

                    // Every modification, the deletion included, is passed on to the custom
                    // handlers and its node data is then disposed, so handlers must not keep the
                    // node.
                    string mpGuid = GetMpGuidFromPath(modification);
                    NotifyCustomSettingsHandlers(mpPair.Key, mpGuid, modification);
                    modification.ModifiedData.Dispose();
                }
            }
        }

        /// <summary>
        /// Linear scan by guid that returns the task info of the first matching plan, or null when
        /// no tracked plan has that guid.
        /// </summary>
        private CTaskInfo GetExistingTaskInfo(string mpGuid)
        {
            foreach (KeyValuePair<CTaskInfo, string> pair in _mpSubscriptions.Keys)
            {
                if (pair.Value.Equals(mpGuid))
                    return pair.Key;
            }

            return null;
        }

        /// <summary>
        /// Maps a callback's subscription back to its plan by comparing Ids across every plan's
        /// collection. The default pair has a null Key, and every caller tests for that.
        /// </summary>
        private KeyValuePair<CTaskInfo, string> GetMpPairFromRegardingSubscriptionId(IConfigServerSubscription subscription)
        {
            foreach (KeyValuePair<CTaskInfo, string> pair in _mpSubscriptions.Keys)
            {
                foreach (IConfigServerSubscription configServerSubscription in _mpSubscriptions[pair])
                {
                    if (configServerSubscription.Id == subscription.Id)
                        return pair;
                }
            }

            return default(KeyValuePair<CTaskInfo, string>);
        }

        /// <summary>
        /// Only modifications whose node is named after the enable-audit node trigger a reload.
        /// Reading with subscribe set to false fills the existing CTaskInfo without creating
        /// duplicate subscriptions. If the plan is not found, the return ends the whole method, not
        /// just one iteration.
        /// </summary>
        private void RefreshAfterOverflow(IConfigServerSubscription subscription, IEnumerable<ISubscribeModification> modifications)
        {
            foreach (ISubscribeModification modification in modifications)
            {
                if (modification.ModifiedData.GetName().Equals(Constants.NodeNameEnableAudit))
                {
                    lock (_mpSubscriptions)
                    {
                        KeyValuePair<CTaskInfo, string> mpPair = GetMpPairFromRegardingSubscriptionId(subscription);
                        if (mpPair.Key == null)
                            return;

                        GetMpConfigFromConfSrv(mpPair.Key, mpPair.Value, false, false);
                        _configChanged?.Invoke();
                        _mpChanged?.Invoke(mpPair.Value);
                        // A reload after overflow is the only place ConfigServerRestarted is
                        // raised. It follows ConfigChanged and MpChanged, and the custom handlers
                        // are refreshed from the server afterwards.
                        _configServerRestarted?.Invoke(mpPair.Value);
                        NotifyCustomSettingsHandlers(mpPair.Key, mpPair.Value, null);
                    }
                }
            }
        }

        /// <summary>
        /// create subscriptions on audit flags
        /// </summary>
        /// <param name="auditedPlace"></param>
        /// <param name="mpGuid"></param>
        private void SubscribeForAuditFlags(CTaskInfo auditedPlace, string mpGuid)
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for audit flags for audited system " + auditedPlace.ManagedObjectGuid);

            string auditFlagsNodePath = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\" + Constants.NodeNameAuditFlags;
            SubscriptionCallback_t auditFlagsHandler = (subscription, isOverflow, modifications) =>
            {
                KeyValuePair<CTaskInfo, string> mpPair;
                lock (_mpSubscriptions)
                {
                    mpPair = GetMpPairFromRegardingSubscriptionId(subscription);
                    if (mpPair.Key == null)
                        return;

                    foreach (ISubscribeModification modification in modifications)
                    {
                        // Only the first modification of a batch is applied, because the loop
                        // breaks after one iteration.
                        ConfigurationHelper.SetAuditFlags(modification.ModifiedData, mpPair.Key);
                        break;
                    }
                }

                // Events are raised after the lock is released, using the pair that was looked up
                // inside it.
                _configChanged?.Invoke();
                _auditedPlacesChanged?.Invoke(mpPair.Value);
            };

            IConfigServerSubscription auditFlagsSubscr = _subscriptionsMgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData,
                EnumNodeModifyContent.enmcAllChanges, auditFlagsNodePath, 1, auditFlagsHandler);
            lock (this._mpSubscriptions)
            {
                this.AddAuditedPlace(auditedPlace, mpGuid, auditFlagsSubscr);
            }

            auditFlagsSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Audit flags subscribtion id is {0}", auditFlagsSubscr.Id));
        }

        /// <summary>
        /// create subscriptions on agent status
        /// </summary>
        /// <param name="auditedPlace"></param>
        /// <param name="mpGuid"></param>
        private void SubscribeForAgentStatus(CTaskInfo auditedPlace, string mpGuid)
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for agent status for audited system " + auditedPlace.ManagedObjectGuid);

            // The agent status node sits under the plan's audit archive node. Example: guid abc
            // gives \base\abc\ followed by the archive node name and the agent status node name.
            string agnrStatusNodePath = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\" + Constants.NodeNameAuditArchive + @"\" + Constants.NodeNameAgentStatus;
            SubscriptionCallback_t agentStatusHandler = (subscription, isOverflow, modifications) =>
            {
                KeyValuePair<CTaskInfo, string> mpPair;
                lock (_mpSubscriptions)
                {
                    mpPair = GetMpPairFromRegardingSubscriptionId(subscription);
                    if (mpPair.Key == null)
                        return;

                    foreach (ISubscribeModification modification in modifications)
                    {
                        // The agent status is taken from the Enabled attribute, again from the
                        // first modification only.
                        mpPair.Key.AgentEnabled = modification.ModifiedData.GetAttributeBool(Constants.AttributeNameEnabled);
                        break;
                    }
                }

                _configChanged?.Invoke();
                _agentStatusChanged?.Invoke(mpPair.Value);
            };

            IConfigServerSubscription agntStsSubscr = _subscriptionsMgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData,
                EnumNodeModifyContent.enmcAllChanges, agnrStatusNodePath, agentStatusHandler);
            lock (this._mpSubscriptions)
            {
                this.AddAuditedPlace(auditedPlace, mpGuid, agntStsSubscr);
            }

            agntStsSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Agent status subscribtion id is {0}", agntStsSubscr.Id));
        }

        /// <summary>
        /// create subscriptions on scope items of the monitoring plan
        /// </summary>
        /// <param name="auditedPlace"></param>
        /// <param name="mpGuid"></param>
        private void SubscribeForScopeItems(CTaskInfo auditedPlace, string mpGuid)
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for scope items for audited system " + auditedPlace.ManagedObjectGuid);

            string scopeItemNodePath1 = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\" + Constants.NodeNameScopeItems;
            IConfigServerSubscription scopeItemsSubscr = _subscriptionsMgr.CreateSubscription(
                EnumSubscribeOptions.ecsoSendModifiedData,
                EnumNodeModifyContent.enmcAllChanges,
                scopeItemNodePath1,
                OnScopeItemsChanged);

            lock (this._mpSubscriptions)
            {
                this.AddAuditedPlace(auditedPlace, mpGuid, scopeItemsSubscr);
            }

            scopeItemsSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Scope items subscription id is {0}", scopeItemsSubscr.Id));
        }

        /// <summary>
        /// Ignores the modification contents and re-reads the whole scope-items node together with
        /// the plan's account info. If the scope node no longer exists, nothing is updated and no
        /// event is raised.
        /// </summary>
        private void OnScopeItemsChanged(IConfigServerSubscription subscription, bool isOverflow, IEnumerable<ISubscribeModification> modifications)
        {
            IACNode scopeNode = null;
            lock (_mpSubscriptions)
            {
                KeyValuePair<CTaskInfo, string> mpPair = GetMpPairFromRegardingSubscriptionId(subscription);
                if (mpPair.Key == null)
                    return;

                string scopeNodePath = @"\" + mp2016BaseNodePath + @"\" + mpPair.Value + @"\" + Constants.NodeNameScopeItems;
                scopeNode = ConfigurationServer.RetrieveByPathIfExists(scopeNodePath);
                if (scopeNode != null)
                {
                    string accountInfoPath = @"\" + mp2016BaseNodePath + @"\" + mpPair.Value + @"\AccountInfo";
                    IACNode accountInfoNode = ConfigurationServer.RetrieveByPath(accountInfoPath);
                    ConfigurationHelper.GetScopeItemsFromNode(scopeNode, accountInfoNode, mpPair.Key);
                    // The account-info node is disposed right away. The scope node is disposed
                    // after the lock is released, which also covers the early return with a null
                    // node.
                    ConfigurationHelper.DisposeNode(ref accountInfoNode);

                    _configChanged?.Invoke();
                    _scopeItemsChanged?.Invoke(mpPair.Value);
                }
            }

            ConfigurationHelper.DisposeNode(ref scopeNode);
        }

        /// <summary>
        /// create subscriptions on sit settings
        /// </summary>
        /// <param name="auditedPlace"></param>
        /// <param name="mpGuid"></param>
        private void SubscribeForSitSettings(CTaskInfo auditedPlace, string mpGuid)
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for SIT settings for audited system " + auditedPlace.ManagedObjectGuid);

            string sitSettingsNodePath = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\" + Constants.NodeNameSessionInterceptor;
            IConfigServerSubscription sitSettingsSubscr = _subscriptionsMgr.CreateSubscription(
                EnumSubscribeOptions.ecsoSendModifiedData,
                EnumNodeModifyContent.enmcAllChanges,
                sitSettingsNodePath,
                1,
                OnSitSettingsChanged);

            lock (this._mpSubscriptions)
            {
                this.AddAuditedPlace(auditedPlace, mpGuid, sitSettingsSubscr);
            }

            sitSettingsSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Sit settings subscribtion id is {0}", sitSettingsSubscr.Id));
        }

        private void OnSitSettingsChanged(IConfigServerSubscription subscription, bool isOverflow, IEnumerable<ISubscribeModification> modifications)
        {
            KeyValuePair<CTaskInfo, string> mpPair;
            lock (_mpSubscriptions)
            {
                mpPair = GetMpPairFromRegardingSubscriptionId(subscription);
                if (mpPair.Key == null)
                    return;

                foreach (ISubscribeModification modification in modifications)
                {
                    // Every modification in the batch is applied in order to the same CTaskInfo.
                    ConfigurationHelper.GetSitSettingsFromNode(modification.ModifiedData, mpPair.Key);
                }
            }

            this._configChanged?.Invoke();
            this._sitSettingsChanged?.Invoke(mpPair.Value);
        }

        /// <summary>
        /// create subscriptions on reporting settings
        /// </summary>
        /// <param name="auditedPlace"></param>
        /// <param name="mpGuid"></param>
        private void SubscribeForReportingSettings(CTaskInfo auditedPlace, string mpGuid)
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for reporting settings for audited system " + mpGuid);
            string reportingSettingNodePath = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\" + Constants.NodeNameReporting;
            // This subscription is limited to attribute modifications, so creating or deleting the
            // reporting node does not reach this callback.
            IConfigServerSubscription repotSubscr = _subscriptionsMgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData, EnumNodeModifyContent.enmcAttributesModified, reportingSettingNodePath, 1, new SubscriptionCallback_t((subscription, isOverflow, modifications) =>
            {
                lock (this._mpSubscriptions)
                {
                    KeyValuePair<CTaskInfo, string> mpPair = GetMpPairFromRegardingSubscriptionId(subscription);
                    if (mpPair.Key == null)
                        return;

                    foreach (var modification in modifications)
                    {

                        // Only modifications of the reporting node type count. The plan's settings
                        // are replaced with a new object and then merged with common settings read
                        // from the server, not from the cache.
                        if (modification.ModifiedData.NodeType.Equals(Constants.NodeTypeReporting))
                        {
                            mpPair.Key.ReportingSettings = ConfigurationHelper.GetReportingSettingsFromNode(modification.ModifiedData);
                            using (var nodeRepCommon = ConfigurationServer.RetrieveByPath(commonReportingSettingsPath))
                            {
                                ReportingSettings commonSettings = ConfigurationHelper.GetCommonReportingSettingsFromNode(nodeRepCommon);
                                SetCommonReportingSettings(mpPair.Key.ReportingSettings, commonSettings);
                            }

                            this._configChanged?.Invoke();
                            this._reportingSettingsChanged?.Invoke(mpPair.Value);
                        }
                    }
                }
            }));

            lock (this._mpSubscriptions)
            {
                this.AddAuditedPlace(auditedPlace, mpGuid, repotSubscr);
            }

            repotSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Reporting settings subscribtion id is {0}", repotSubscr.Id));
        }

        /// <summary>
        /// create subscriptions on service account node
        /// </summary>
        /// <param name="auditedPlace"></param>
        /// <param name="mpGuid"></param>
        private void SubscribeForServiceAccount(CTaskInfo auditedPlace, string mpGuid)
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for service account settings for audited system " + mpGuid);

            string serviceAccSettingNodePath = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\AccountInfo";
            IConfigServerSubscription repotSubscr = _subscriptionsMgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData, EnumNodeModifyContent.enmcAttributesModified, serviceAccSettingNodePath, 1, new SubscriptionCallback_t((subscription, isOverflow, modifications) =>
            {
                lock (this._mpSubscriptions)
                {
                    KeyValuePair<CTaskInfo, string> mpPair = GetMpPairFromRegardingSubscriptionId(subscription);
                    if (mpPair.Key == null)
                        return;

                    foreach (var modification in modifications)
                    {

                        // Both the user name and the password attributes must be present in the
                        // modified account node; otherwise the modification is skipped and nothing
                        // is raised.
                        if (modification.ModifiedData.NodeType.Equals(Constants.NodeTypeServiceAccountConfiguration))
                        {
                            var userNameAttribute = modification.ModifiedData.CheckAttribute(Constants.AttributeNameReportingDatabaseUser);
                            var passwordAttribute = modification.ModifiedData.CheckAttribute(Constants.AttributeNameReportingDatabasePassword);

                            if (userNameAttribute != null && passwordAttribute != null)
                            {
                                mpPair.Key.UserAccount = userNameAttribute.GetString();
                                mpPair.Key.UserPassword = passwordAttribute.GetString();

                                // Scope items are parsed again against the modified account node,
                                // with the same helper and argument order used in
                                // OnScopeItemsChanged.
                                var nodePath = @"\" + mp2016BaseNodePath + @"\" + mpPair.Value + @"\" + Constants.NodeNameScopeItems;
                                var scopeNode = this.ConfigurationServer.RetrieveByPathIfExists(nodePath);
                                if (scopeNode != null)
                                {
                                    ConfigurationHelper.GetScopeItemsFromNode(scopeNode, modification.ModifiedData, mpPair.Key);
                                }

                                this._configChanged?.Invoke();
                                this._mpAccountInfoChanged?.Invoke(mpPair.Value);
                            }
                        }

                    }
                }
            }));

            lock (this._mpSubscriptions)
            {
                this.AddAuditedPlace(auditedPlace, mpGuid, repotSubscr);
            }

            repotSubscr.Start();

            Tracer.TraceFormatInfo(string.Format("Service Account Reporting settings subscribtion id is {0}", repotSubscr.Id));
        }

        /// <summary>
        /// create subscriptions on exclude records settings
        /// </summary>
        /// <param name="auditedPlace"></param>
        /// <param name="mpGuid"></param>
        private void SubscribeForOmitsSettings(CTaskInfo auditedPlace, string mpGuid)
        {
            Tracer.TraceFormatInfo("Creating configuration subscription for omits records settings for audited system " + mpGuid);

            string omitsSettingNodePath = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\" + Constants.NodeNameOmits;
            // This is the only subscription that adds the recursive add/remove option to the
            // send-modified-data option.
            IConfigServerSubscription omitsSubs = _subscriptionsMgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData | EnumSubscribeOptions.ecsoRecursiveAddRemove, EnumNodeModifyContent.enmcAllChanges, omitsSettingNodePath, new SubscriptionCallback_t((subscription, isOverflow, modifications) =>
            {
                lock (this._mpSubscriptions)
                {
                    KeyValuePair<CTaskInfo, string> mpPair = GetMpPairFromRegardingSubscriptionId(subscription);
                    if (mpPair.Key == null)
                        return;

                    CTaskInfo taskInfo = mpPair.Key;
                    // Each modification replaces the whole omit list with the list converted from
                    // its node, so the last modification in a batch wins, and a null node clears
                    // the list. No events are raised for omit changes.
                    foreach (var modification in modifications)
                    {
                        var node = modification.ModifiedData;
                        if (node != null)
                        {
                            var omitConfsv = CollectorConfigLoader.ReadType<OmitRecordConfiguration>(node);
                            taskInfo.OmitActivityRecords = ConfigurationHelper.ConvertOmits(omitConfsv);
                            Tracer.TraceFormatInfo(Tracer.Level.Level50, "the omits node is  " + node.Name +  "omit records are " + string.Join(", ", taskInfo.OmitActivityRecords));
                        }
                        else
                        {
                            taskInfo.OmitActivityRecords = new List<string>();
                            Tracer.TraceFormatInfo(Tracer.Level.Level50, "the node node is null OmitActivityRecords cleared");
                            
                        }
                    }
                }
            }));
            lock (this._mpSubscriptions)
            {
                this.AddAuditedPlace(auditedPlace, mpGuid, omitsSubs);
            }

            omitsSubs.Start();
            Tracer.TraceFormatInfo(string.Format("Service Account Reporting settings subscribtion id is {0}", omitsSubs.Id));
        }

        /// <summary>
        /// Dispose all subscriptions.
        /// </summary>
        public void Dispose()
        {
            // Per-plan subscriptions are removed first under their lock, then external ones under
            // theirs, then the global fields. Both dictionaries are cleared, so later callbacks
            // find no plan and return early.
            lock (_mpSubscriptions)
            {
                foreach (KeyValuePair<KeyValuePair<CTaskInfo, string>, Collection<IConfigServerSubscription>> pair in _mpSubscriptions)
                {
                    foreach (IConfigServerSubscription configServerSubscription in pair.Value)
                    {
                        if (configServerSubscription != null)
                            RemoveSubscription(configServerSubscription);
                    }
                }
                this._mpSubscriptions.Clear();
            }
            lock (_externalSubscriptions)
            {
                foreach (KeyValuePair<string, IConfigServerSubscription> pair in _externalSubscriptions)
                {
                    this.RemoveSubscription(pair.Value);
                }
                this._externalSubscriptions.Clear();
            }

            this.RemoveSubscription(_configServerRestartedSubs);
            this.RemoveSubscription(_licenseStateSubscr);
            this.RemoveSubscription(_licenseStateLegacySubscr);
            this.RemoveSubscription(_ltsArchiveSubscr);
            this.RemoveSubscription(_ltsArchiveAccountSubscr);
            this.RemoveSubscription(_configServerRestartedSubs2);
            this.RemoveSubscription(_reportingSettingsSubscr);
            this.RemoveSubscription(_activityRecordCountSubscr);
            this.RemoveSubscription(_databaseVersionSubscr);
        }

        /// <summary>
        /// Associating or changing the subscription taskinfo object on audited place.
        /// </summary>
        private void AddAuditedPlace(CTaskInfo taskInfo, string guid, IConfigServerSubscription subs)
        {
            // add or change a subscription to audited place collection.
            KeyValuePair<CTaskInfo, string> newAuditedPlace = new KeyValuePair<CTaskInfo, string>(taskInfo, guid);
            // The first subscription of a plan creates its collection. A later one is appended
            // only if no tracked plan already owns a subscription with the same Id, so registering
            // an existing subscription again does nothing.
            if (!this._mpSubscriptions.ContainsKey(newAuditedPlace))
            {
                this._mpSubscriptions.Add(newAuditedPlace, new Collection<IConfigServerSubscription>());
                this._mpSubscriptions[newAuditedPlace].Add(subs);
            }
            else
            {
                KeyValuePair<CTaskInfo, string> auditedPlace = GetMpPairFromRegardingSubscriptionId(subs);
                if (auditedPlace.Key == null)
                    this._mpSubscriptions[newAuditedPlace].Add(subs);
            }
        }

        private void RemoveSubscription(IConfigServerSubscription subscription)
        {
            // Null fields are skipped and manager exceptions are swallowed, so Dispose keeps
            // removing the remaining subscriptions.
            if (subscription == null)
                return;
            try
            {
                this._subscriptionsMgr.RemoveSubscription(subscription);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region External layer
        /// <summary>
        /// The handler collections also act as their own locks when handlers are added or removed.
        /// </summary>
        private ICollection<ICustomSettingHandler> _customSettingsHandler = new Collection<ICustomSettingHandler>();
        private ICollection<ICustomSettingHandler2> _customSettingsHandler2 = new Collection<ICustomSettingHandler2>();
        /// <summary>
        /// External handlers grouped by the Id of the subscription that serves them, with one list
        /// for each node path subscription.
        /// </summary>
        private IDictionary<Guid, ICollection<ExternalSettingHandler>> _configServerSubscriptionHandlers = new Dictionary<Guid, ICollection<ExternalSettingHandler>>();

        /// <summary>
        /// Gets an array of string that contains the list of monitoring plan (GUID).
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetGuidsMoWithAS()
        {
            ICollection<string> guids = new Collection<string>();

            // With subscriptions, the tracked plans are listed, and a plan retired by deleting its
            // enable-audit node no longer appears. Otherwise the server is scanned on each call.
            if (_useConfSubscr)
            {
                foreach (var pair in _mpSubscriptions.Keys)
                {
                    guids.Add(pair.Value);
                }
            }
            else
            {
                guids = GetGuidsFromConfSrv(Constants.NodeNameEnableAudit);
            }

            return guids;
        }

        /// <summary>
        /// Gets an array of string that contains the list of monitoring plan (GUID) from Configuration Server.
        /// </summary>
        /// <returns></returns>
        private ICollection<string> GetGuidsFromConfSrv(string childName)
        {
            ICollection<string> guids = new Collection<string>();
            IACNode node = ConfigurationServer.RetrieveByPath(mp2016BaseNodePath);
            if (node == null)
                return guids;
            // A child counts as a plan when it has a Collector child that in turn has a child
            // named childName. The dictionary key is returned as the guid.
            foreach (KeyValuePair<string, IACNode> pair in node.ChildrenDict)
            {
                IACNode collector = pair.Value.CheckChildByName(Constants.NodeNameCollector);
                if (collector != null && collector.CheckChildByName(childName) != null)
                {
                    guids.Add(pair.Key);
                }
            }

            return guids;
        }

        /// <summary>
        /// Gets the audited place by specific monitoring plan Guid.
        /// </summary>
        /// <param name="mpGuid"></param>
        /// <returns></returns>
        public CTaskInfo GetActualConfiguration(string mpGuid)
        {
            CTaskInfo result = null;

            // In subscription mode, the result is the live cached instance that callbacks keep
            // changing, not a copy. Otherwise a fresh snapshot is built, and each custom handler
            // whose node exists is applied to it.
            if (_useConfSubscr)
            {
                lock (_mpSubscriptions)
                {
                    foreach (KeyValuePair<CTaskInfo, string> auditedPlacePair in _mpSubscriptions.Keys)
                    {
                        if (auditedPlacePair.Value.Equals(mpGuid))
                        {
                            result = auditedPlacePair.Key;
                            break;
                        }
                    }
                }
            }
            else
            {
                result = GetAudittedPlaceFromNodeMp(mpGuid);

                lock (_customSettingsHandler)
                {
                    foreach (ICustomSettingHandler customHandler in _customSettingsHandler)
                    {
                        string path = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\" + Constants.NodeNameAuditPlan + @"\" + customHandler.Path;
                        IACNode node = ConfigurationServer.RetrieveByPathIfExists(path);
                        if (node != null)
                            customHandler.OnNodeChange(node, result);
                        if (node != null)
                            node.Dispose();
                    }
                }
            }

            // The short-term directory is written onto whichever object is returned, including the
            // shared cached instance.
            result.AuditArchivePath = Globals.ShortTermDir;

            return result;
        }

        /// <summary>
        /// Add a handler and initial notification.
        /// </summary>
        /// <param name="handler"></param>
        public void AddCustomSettingsHandler(ICustomSettingHandler handler)
        {
            if (handler == null)
                return;

            // Locks are taken in this order: the handler collection, then _mpSubscriptions. The
            // new handler gets an initial call for each tracked plan whose node exists; a missing
            // node gets no call rather than a null one.
            lock (_customSettingsHandler)
            {
                _customSettingsHandler.Add(handler);

                lock (_mpSubscriptions)
                {
                    foreach (KeyValuePair<CTaskInfo, string> pair in _mpSubscriptions.Keys)
                    {
                        string path = @"\" + mp2016BaseNodePath + @"\" + pair.Value + @"\" + Constants.NodeNameAuditPlan + @"\" + handler.Path;
                        IACNode node = this.ConfigurationServer.RetrieveByPathIfExists(path);
                        if (node != null)
                            handler.OnNodeChange(node, pair.Key);
                        if (node != null)
                            node.Dispose();
                    }                    
                }
            }
        }

        /// <summary>
        /// Add a handler and initial notification.
        /// </summary>
        /// <param name="handler"></param>
        public void AddCustomSettingsHandler2(ICustomSettingHandler2 handler)
        {
            if (handler == null)
                return;

            // Same flow as AddCustomSettingsHandler, except that version-two handlers receive the
            // plan guid instead of the CTaskInfo.
            lock (_customSettingsHandler2)
            {
                _customSettingsHandler2.Add(handler);

                lock (_mpSubscriptions)
                {
                    foreach (KeyValuePair<CTaskInfo, string> pair in _mpSubscriptions.Keys)
                    {
                        string path = @"\" + mp2016BaseNodePath + @"\" + pair.Value + @"\" + Constants.NodeNameAuditPlan + @"\" + handler.Path;
                        IACNode node = this.ConfigurationServer.RetrieveByPathIfExists(path);
                        if (node != null)
                            handler.OnNodeChange(node, pair.Value);
                        if (node != null)
                            node.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Remove a handler.
        /// </summary>
        /// <param name="handler"></param>
        public void RemoveCustomSettingsHandler2(ICustomSettingHandler2 handler)
        {
            // Removing a handler that was never added does nothing.
            if (_customSettingsHandler2.Contains(handler))
            {
                lock (_customSettingsHandler2)
                {
                    _customSettingsHandler2.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Notifies the custom settings handlers about a change of the monitoring plan settings.
        /// When no modification is passed, the handlers get the actual node state from the configuration server.
        /// </summary>
        /// <param name="taskInfo"></param>
        /// <param name="mpGuid"></param>
        /// <param name="modification"></param>
        private void NotifyCustomSettingsHandlers(CTaskInfo taskInfo, string mpGuid, ISubscribeModification modification)
        {
            // Each handler path is the plan's audit-plan path plus the handler's relative Path, so
            // example sub-path X for plan abc becomes \base\abc\ followed by the audit-plan node
            // name, a backslash and X.
            string auditPlanPath = @"\" + mp2016BaseNodePath + @"\" + mpGuid + @"\" + Constants.NodeNameAuditPlan;

            foreach (ICustomSettingHandler handler in _customSettingsHandler)
            {
                string handlerPath = auditPlanPath + @"\" + handler.Path;
                if (modification != null)
                {
                    try
                    {
                        // A deletion sends null when the deleted path appears within the handler's
                        // path. For example, deleting \B\g\AuditPlan reaches a handler at
                        // \B\g\AuditPlan\X. Other changes need an exact path match.
                        if (modification.ModifyMask == EnumNodeModifyContent.enmcNodeDeleted)
                        {
                            if (handlerPath.Contains(modification.Path))
                                handler.OnNodeChange(null, taskInfo);
                        }
                        else if (modification.Path.Equals(handlerPath))
                        {
                            handler.OnNodeChange(modification.ModifiedData, taskInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Handler exceptions are traced and swallowed so the remaining handlers
                        // still run.
                        Trace.TraceError(string.Format("An error occurred in the custom settings handler for '{0}': {1}", handler.Path, ex));
                    }

                    // continue skips the server read below, which serves only calls without a
                    // modification.
                    continue;
                }

                // Without a modification, every handler is called with the current node, or with
                // null when the node does not exist.
                using (IACNode node = ConfigurationServer.RetrieveByPathIfExists(handlerPath))
                {
                    try
                    {
                        handler.OnNodeChange(node, taskInfo);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(string.Format("An error occurred in the custom settings handler for '{0}': {1}", handler.Path, ex));
                    }
                }
            }

            foreach (ICustomSettingHandler2 handler in _customSettingsHandler2)
            {
                string handlerPath = auditPlanPath + @"\" + handler.Path;
                if (modification != null)
                {
                    try
                    {
                        // Version-two handlers follow the same deletion and exact-match rules but
                        // receive the guid, so a handler removed from the plan still learns which
                        // plan changed.
                        if (modification.ModifyMask == EnumNodeModifyContent.enmcNodeDeleted)
                        {
                            if (handlerPath.Contains(modification.Path))
                                handler.OnNodeChange(null, mpGuid);
                        }
                        else if (modification.Path.Equals(handlerPath))
                        {
                            handler.OnNodeChange(modification.ModifiedData, mpGuid);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(string.Format("An error occurred in the custom settings handler (v2) for '{0}': {1}", handler.Path, ex));
                    }

                    continue;
                }

                using (IACNode node = ConfigurationServer.RetrieveByPathIfExists(handlerPath))
                {
                    try
                    {
                        handler.OnNodeChange(node, mpGuid);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(string.Format("An error occurred in the custom settings handler (v2) for '{0}': {1}", handler.Path, ex));
                    }
                }
            }
        }

        /// <summary>
        /// Adds a subscription to track changes on other settings under monitoring plan node to automatically notify external component about the changes.
        /// </summary>
        /// <param name="nodePath">Sub-path (node path relative to audit plan node).</param>
        /// <param name="handler">Callback to call when the node is created, modified or deleted. It is called with the actual state of the node.</param>
        /// <param name="initialNotification">True to be notified with the initial node state (from the configuration server) immediately (default). False to get notified only about subsequent changes.</param>
        public bool AddExternalSettingsHandler(string nodePath, ExternalSettingHandler handler, bool initialNotification = true)
        {
            if (!string.IsNullOrEmpty(nodePath) && handler != null)
            {
                bool newSubscription = false;

                Tracer.TraceFormatInfo(string.Format("Adding external settings handler {0} for subpath '{1}'.", handler, nodePath));

                // Null here means the manager was built without subscriptions. In that case
                // nothing is registered and false is returned.
                if (_subscriptionsMgr == null)
                {
                    Tracer.TraceFormatInfo("Subscriptions can be added only after GetActualConfiguration() is called.");
                    return false;
                }

                lock (_externalSubscriptions)
                {
                    // All handlers of one nodePath share a single subscription. nodePath is passed
                    // unchanged both to the subscription and to the initial read.
                    _externalSubscriptions.TryGetValue(nodePath, out IConfigServerSubscription configServerSubscription);
                    if (!_externalSubscriptions.ContainsKey(nodePath))
                    {
                        Tracer.TraceFormatInfo("Creating new subscription for subpath '" + nodePath + "'.");
                        IConfigServerSubscription newConfigServerSubscription = _subscriptionsMgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData,
                            EnumNodeModifyContent.enmcAllChanges, nodePath,
                            delegate(IConfigServerSubscription subscription, bool isOverflow, IEnumerable<ISubscribeModification> modifications)
                            {
                                // The callback looks up its handlers by subscription Id at
                                // delivery time, so handlers added after creation are included and
                                // removed ones are skipped.
                                if (_configServerSubscriptionHandlers.TryGetValue(subscription.Id, out ICollection<ExternalSettingHandler> configurationSubscriptionHandler))
                                {
                                    foreach (ISubscribeModification modification in modifications)
                                    {
                                        IACNode modifiedNode = modification.ModifiedData;
                                        try
                                        {
                                            IACNode node = modifiedNode;

                                            // Callback is much more useful when deleted node results in call with null node.
                                            if (modification.ModifyMask == EnumNodeModifyContent.enmcNodeDeleted)
                                                node = null;

                                            foreach (ExternalSettingHandler callback in configurationSubscriptionHandler)
                                            {
                                                try
                                                {
                                                    callback(node);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Trace.TraceError(string.Format("An error occurred while updating node '{0}' in {1}: {2}", node != null ? node.Name : null, modifiedNode != null ? modifiedNode.Name : null, ex));
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            // Each modified node is disposed after all handlers
                                            // have run, whether or not they threw, so a handler
                                            // must not keep the node it was given.
                                            if (modifiedNode != null)
                                                modifiedNode.Dispose();
                                        }
                                    }
                                }
                            });

                        configServerSubscription = newConfigServerSubscription;
                        _externalSubscriptions.Add(nodePath, configServerSubscription);
                        Tracer.TraceFormatInfo(string.Format("Subscription ID: {0}.", configServerSubscription.Id));

                        newSubscription = true;
                    }

                    lock (_configServerSubscriptionHandlers)
                    {
                        // Adding a handler again first removes its earlier entry, so it is called
                        // only once per change.
                        if (_configServerSubscriptionHandlers.TryGetValue(configServerSubscription.Id, out ICollection<ExternalSettingHandler> callbacks))
                        {
                            if (callbacks.Remove(handler))
                                Tracer.TraceFormatInfo("Existing handler " + handler + " removed before re-adding.");
                        }
                        else
                        {
                            callbacks = new List<ExternalSettingHandler>();
                            _configServerSubscriptionHandlers.Add(configServerSubscription.Id, callbacks);
                        }
                        callbacks.Add(handler);

                        // The initial call happens while both locks are held, and it passes null
                        // when the node does not exist yet.
                        if (initialNotification)
                        {
                            using (IACNode initialNode = _configurationServer.RetrieveByPathIfExists(nodePath))
                                handler(initialNode);
                        }
                    }

                    // The subscription starts only after the handler is registered, so the first
                    // delivered change finds a handler list.
                    if (newSubscription)
                    {
                        configServerSubscription.Start();
                        Tracer.TraceFormatInfo("Subscription " + configServerSubscription.Id + " started.");
                    }
                }

                // Returns true both for a new registration and for a handler added again to an
                // existing path.
                return true;
            }

            // Returns false for a null or empty path or a null handler.
            return false;
        }

        /// <summary>
        /// Removes a subscription registered by AddSettingsChangedHandler.
        /// </summary>
        /// <param name="nodePath">Sub-path.</param>
        /// <param name="handler">Previously registered callback.</param>
        public void RemoveExternalSettingsHandler(string nodePath, ExternalSettingHandler handler)
        {
            if (!string.IsNullOrEmpty(nodePath) && handler != null)
            {
                Tracer.TraceFormatInfo(string.Format("Removing external settings handler {0} for subpath '{1}'.", handler, nodePath));

                lock (_externalSubscriptions)
                {
                    if (_externalSubscriptions.TryGetValue(nodePath, out IConfigServerSubscription sub))
                    {
                        lock (_configServerSubscriptionHandlers)
                        {
                            if (_configServerSubscriptionHandlers.TryGetValue(sub.Id, out ICollection<ExternalSettingHandler> subs))
                            {
                                if (subs.Remove(handler))
                                {
                                    Tracer.TraceFormatInfo(string.Format("External settings handler {0} for subpath '{1}' removed.", handler, nodePath));
                                    // When the last handler is removed, the path entry is dropped,
                                    // so the next AddExternalSettingsHandler for this path creates
                                    // a new subscription.
                                    if (subs.Count == 0)
                                    {
                                        this._externalSubscriptions.Remove(nodePath);
                                        Tracer.TraceFormatInfo(string.Format("Removing subscription ID {0} for subpath '{1}'.", sub.Id, nodePath));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
