/*
 * Gathers the configuration one audit task needs for a single managed object, reading it from the
 * config server returned by ConfigServerFactory, keyed by the managed-object GUID. Loading happens
 * in two phases: the constructor loads the SQL configuration, scope, UI omits, counters and data
 * classification settings, and ReadConfig must be called afterwards to load archive, meta store,
 * account, admin email, connection and summary notification settings. Most members pass values
 * through from these loaded objects, and the DML, event processor, event processing and trace
 * setters write into the shared SQL configuration object. Dispose releases the disposable objects
 * gathered by both phases.
 */
using System;
using System.Data;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.Common.Compression;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Helper.CS.Helpers;
using Ellavan.SQLA.Library.VegaConfiguration;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
    public class TaskInfo : IDisposable
    {
        private readonly SQLConfiguration m_SQLConfiguration;
        private ShortTermArchive m_shortTermArchive;
        private MetaStoreSettings m_metaStoreSettings;
        private AccountInfo m_accountInfo;
        private readonly ScopeProvider m_scopeProvider;
        private readonly OmitInfoList m_omitInfoList;
        private readonly CountersConfiguration m_countersConfig;
        private readonly DataClassificationConfig m_dataClassificationConfig;
        private readonly string m_managementObjectName;
        private readonly string m_managedObjectGuid;
        private readonly IConfigServer m_cs;
        private SummaryNotificationConfig m_summaryNotificationConfig;
        private MailAddressList m_lstAdminAddrs;
        private ConnectionConfiguration m_connectionConfiguration;


        public TaskInfo(String managedObjectGuid)
        {
            m_cs = ConfigServerFactory.GetInstance();
            // Besides the SQL configuration, this lookup fills the management object name through
            // its out parameter, and that is the only place the name is set.
            m_SQLConfiguration = SQLConfiguration.GetConfigByManagedObjectGuid(managedObjectGuid, out m_managementObjectName);
            m_managedObjectGuid = managedObjectGuid;
            // These loaders read m_cs and m_managedObjectGuid, so they must stay after the two
            // assignments above; moved earlier they would be handed null values.
            m_scopeProvider = LoadScopeConfiguration();
            m_omitInfoList = LoadOmitInfoListConfiguration();
            m_countersConfig = GetCountersConfiguration();
            m_dataClassificationConfig = GetDataClassificationConfig();
        }

        /// <summary>
        /// Second loading phase. Until it runs, the fields it sets are null: MaxBatchSize, the
        /// retry properties and HasRecipients would throw, and AccountInfo,
        /// ConnectionConfiguration, LstAdminAddrs and SummaryNotificationConfig would return null.
        /// </summary>
        public void ReadConfig()
        {
            m_shortTermArchive = ShortTermArchive.GetShortTermArchiveSettings();
            m_metaStoreSettings = MetaStoreSettings.GetMetaStoreSettings();
            m_accountInfo = AccountInfo.GetAccountInfoSettings(m_managedObjectGuid);
            m_lstAdminAddrs = LoadAdminAddressList();
            m_connectionConfiguration = LoadConnectionConfiguration();
            m_summaryNotificationConfig = LoadSummaryNotificationConfig();
        }

        private ScopeProvider LoadScopeConfiguration()
        {
            return ConfigurationHelper.LoadScopeConfiguration(m_cs, m_managedObjectGuid);
        }

        /// <summary>
        /// Load UIOmit configuratoin from Config Server
        /// </summary>
        private OmitInfoList LoadOmitInfoListConfiguration()
        {
            return ConfigurationHelper.LoadUIOmits(m_cs, m_managedObjectGuid);
        }

        /// <summary>
        /// Starts from the defaults of a new CountersConfiguration, and each setting is overwritten
        /// only when both the counters node and its attribute exist. The node is retrieved twice,
        /// once for each attribute, inside separate using blocks.
        /// </summary>
        private CountersConfiguration GetCountersConfiguration()
        {
            var countersConfig = new CountersConfiguration();

            using (var countersConfiguration = m_cs.RetrieveByPathIfExists(ConfigPath.SQLA_Counters))
            {
                IACNodeAttribute nodeAttr;
                // Short-circuit evaluation means CheckAttribute is only reached when the node is
                // not null, and the assignment inside the condition keeps the attribute for the
                // next line.
                if (countersConfiguration != null && (nodeAttr = countersConfiguration.CheckAttribute(ConfigPath.SQLA_Counters_CollectCounters)) != null)
                {
                    countersConfig.CollectCounters = nodeAttr.GetBool();
                }
            }
            using (var countersConfiguration = m_cs.RetrieveByPathIfExists(ConfigPath.SQLA_Counters))
            {
                if (countersConfiguration != null)
                {
                    IACNodeAttribute nodeAttr;
                    if ((nodeAttr = countersConfiguration.CheckAttribute(ConfigPath.SQLA_Counters_CollectInterval)) != null)
                    {
                        countersConfig.CollectInterval = nodeAttr.GetInt32();
                    }
                }
            }

            return countersConfig;
        }

        /// <summary>
        /// Returns one of three results: Disabled when the global data classification switch is off
        /// or missing, Default when it is on but this managed object has no data classification
        /// node, otherwise a configuration built from that node.
        /// </summary>
        private DataClassificationConfig GetDataClassificationConfig()
        {
            if (IsDataClassificationEnabled())
            {
                // The per-object path is SolutionsPath, then the GUID, then the section suffix;
                // the email, connection and summary notification loaders build their paths the
                // same way.
                using (var nodes = m_cs.RetrieveByPathIfExists(ConfigPath.SolutionsPath + m_managedObjectGuid + ConfigPath.SQLA_DataClassification))
                {
                    if (nodes != null)
                    {
                        // A deep clone is passed rather than the retrieved node, which the using
                        // block disposes as soon as this method returns.
                        return new DataClassificationConfig(nodes.CloneNode(true));
                    }
                    return DataClassificationConfig.Default;
                }
            }

            return DataClassificationConfig.Disabled;
        }

        /// <summary>
        /// A missing node or a missing Enabled attribute both count as disabled.
        /// </summary>
        private bool IsDataClassificationEnabled()
        {
            using (var dataClassification = m_cs.RetrieveByPathIfExists(ConfigPath.Services_DataClassification))
            {
                IACNodeAttribute dataClassificationEnabled;
                if (dataClassification != null && (dataClassificationEnabled = dataClassification.CheckAttribute(ConfigPath.Services_DataClassification_Enabled)) != null)
                {
                    return dataClassificationEnabled.GetBool();
                }
            }

            return false;
        }

        private MailAddressList LoadAdminAddressList()
        {
            // Unlike the connection loader, there is no existence check and no default here: the
            // result of RetrieveByPath is cloned directly.
            using (var managedObjectFolder = m_cs.RetrieveByPath(ConfigPath.SolutionsPath + m_managedObjectGuid + ConfigPath.SQLA_Notifications_EmailsPath))
            {
                return new MailAddressList(managedObjectFolder.CloneNode(true));
            }
        }

        private ConnectionConfiguration LoadConnectionConfiguration()
        {
            // When the connection node is absent, ConnectionConfiguration.Default is returned
            // instead of null.
            using (var managedObjectFolder = m_cs.RetrieveByPathIfExists(ConfigPath.SolutionsPath + m_managedObjectGuid + ConfigPath.SQLA_ConnectionPath))
            {
                if (managedObjectFolder != null)
                {
                    return new ConnectionConfiguration(managedObjectFolder.CloneNode(true));
                }
                return ConnectionConfiguration.Default;
            }
        }


        private SummaryNotificationConfig LoadSummaryNotificationConfig()
        {
            using (var managedObjectFolder = m_cs.RetrieveByPath(ConfigPath.SolutionsPath + m_managedObjectGuid + ConfigPath.SQLA_SummaryNotification))
            {
                return new SummaryNotificationConfig(managedObjectFolder.CloneNode(true));
            }
        }

        /// <summary>
        /// Reads and writes go straight to the shared SQL configuration, so a value set here is
        /// seen by every holder of that object.
        /// </summary>
        public DMLConfig DmlConfig
        {
            get { return m_SQLConfiguration.DMLConfig; }
            set { m_SQLConfiguration.DMLConfig = value; }
        }

        public SummaryNotificationConfig SummaryNotificationConfig
        {
            get { return m_summaryNotificationConfig; }
        }

        public MailAddressList LstAdminAddrs
        {
            get { return m_lstAdminAddrs; }
        }

        public bool HasRecipients
        {
            // True only if at least one address is enabled, so an empty list gives false; before
            // ReadConfig the list is null and Any throws.
            get { return m_lstAdminAddrs.Any(x => x.Enabled); }
        }


        public ConnectionConfiguration ConnectionConfiguration
        {
            get { return m_connectionConfiguration; }
        }

        public EventProcessorList EventProcessors
        {
            get
            {
                return m_SQLConfiguration.EventProcessors;
            }
            set
            {
                m_SQLConfiguration.EventProcessors = value;
            }
        }

        public EventProcessingConfig EventProcessingConfig
        {
            get
            {
                return m_SQLConfiguration.EventsProcessingConfig;
            }
            set
            {
                m_SQLConfiguration.EventsProcessingConfig = value;
            }
        }

        public EventsTraceSettings EventsTraceSettings
        {
            get
            {
                return m_SQLConfiguration.EventsTraceSettings;
            }
            set
            {
                m_SQLConfiguration.EventsTraceSettings = value;
            }
        }

        /// <summary>
        /// Computed on every call from the short-term archive settings loaded by ReadConfig.
        /// </summary>
        public String LocalSavePath
        {
            get
            {
                return ConfigurationHelper.GetLocalSavePath(m_shortTermArchive);
            }
        }

        /// <summary>
        /// Unlike LocalSavePath, the buffers and common paths also take the GUID, giving per-object
        /// locations.
        /// </summary>
        public String GetBuffersPath()
        {
            return ConfigurationHelper.GetBuffersPath(m_shortTermArchive, m_managedObjectGuid);
        }

        public String GetCommonPath()
        {
            return ConfigurationHelper.GetCommonPath(m_shortTermArchive, m_managedObjectGuid);
        }

        public String ManagmentObjectName
        {
            get { return m_managementObjectName; }
        }

        public String ManagedObjectGuid
        {
            get { return m_managedObjectGuid; }
        }


        /// <summary>
        /// Returns scope of task
        /// </summary>
        public IScopeProvider ScopeProvider
        {
            get { return m_scopeProvider; }
        }

        /// <summary>
        /// Returns list of UI omits
        /// </summary>
        public OmitInfoList UIOmit
        {
            get { return m_omitInfoList; }
        }

        public ReadsConfig ReadsConfig
        {
            get { return m_SQLConfiguration.ReadsConfig; }
        }

        public CountersConfiguration CountersConfiguration
        {
            get { return m_countersConfig; }
        }

        public DataClassificationConfig DataClassificationConfig
        {
            get { return m_dataClassificationConfig; }
        }

        /// <summary>
        /// The null-conditional calls skip objects that were never loaded, for example when
        /// ReadConfig was not called; the short-term archive and meta store settings are not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            m_SQLConfiguration?.Dispose();
            m_accountInfo?.Dispose();
            m_lstAdminAddrs?.Dispose();
            m_summaryNotificationConfig?.Dispose();
            m_scopeProvider?.Dispose();
            m_connectionConfiguration?.Dispose();
            m_dataClassificationConfig?.Dispose();
        }

        public Int32 MaxBatchSize
        {
            // The batch size is the meta store's ActivityRecordCount setting.
            get => m_metaStoreSettings.ActivityRecordCount;
        }

        /// <summary>
        /// The retry count, delay and multiplier come unchanged from the meta store settings; no
        /// delay is computed in this class.
        /// </summary>
        public Int32 AuditArchiveCopyRetryCount
        {
            get => m_metaStoreSettings.AuditArchiveCopyRetryCount;
        }

        public Int32 AuditArchiveCopyRetryDelayMilliseconds
        {
            get => m_metaStoreSettings.AuditArchiveCopyRetryDelayMilliseconds;
        }

        public Int32 AuditArchiveCopyRetryDelayMultiplier
        {
            get => m_metaStoreSettings.AuditArchiveCopyRetryDelayMultiplier;
        }

        public AccountInfo AccountInfo
        {
            get => m_accountInfo;
        }
    }
}
