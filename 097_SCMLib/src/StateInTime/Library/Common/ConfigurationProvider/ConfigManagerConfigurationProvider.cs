/*
 * Adapts a ConfigurationManager to IConfigurationProvider. It builds archive settings and
 * per-object configuration snapshots on request, and it forwards the manager's change events as
 * one ConfigurationHasBeenChanged event. The constructor creates three settings providers, each
 * with an attribute name, a node parser and a default, and then subscribes to the manager's
 * events. GetConfiguration gets object guids from the manager, loads each object's actual task
 * info and maps its parts into configuration objects. Dispose disposes the providers and
 * unsubscribes; until then the manager's events hold delegates to this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using SCMLib.ConfigurationManagement;
using SCMLib.TaskInfo.Version3;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;
using Ellavan.WSA.Common;

namespace SCMLib.StateInTime.Library.Common.ConfigurationProvider
{
    /// <summary>
    /// Представляет провайдер конфигурации на основе менеджера конфигурации.
    /// </summary>
    public class ConfigManagerConfigurationProvider : IConfigurationProvider, IDisposable
    {
        /// <summary>
        /// Source of all data and change events. Dispose does not dispose it, because this class
        /// did not create it.
        /// </summary>
        private readonly ConfigurationManager m_configurationManager;
        /// <summary>
        /// Per-object settings sources for the three state-in-time sections, read by Get with the
        /// object's guid string. They are created in the constructor and disposed in Dispose.
        /// </summary>
        private readonly ManagedObjectCustomSettingsHandlerProvider<ILtsSessionSettings> m_ltsSessionSettingsProvider;
        private readonly ManagedObjectCustomSettingsHandlerProvider<IZeroSessionSettings> m_zeroSessionSettingsProvider;
        private readonly ManagedObjectCustomSettingsHandlerProvider<IDatabaseLimitsSettings> m_databaseLimitsSettingsProvider;

        /// <summary>
        /// Backing delegate for ConfigurationHasBeenChanged. The accessors change it only with
        /// compare-and-swap, and the raise path reads it once into a local.
        /// </summary>
        private EventHandler m_configurationHasBeenChanged;

        /// <summary>
        /// Создает экземпляр <see cref="ConfigManagerConfigurationProvider"/>.
        /// </summary>
        /// <param name="configurationManager">Менеджер конфигурации.</param>
        /// <exception cref="ArgumentNullException"><paramref name="configurationManager"/> равно <see langword="null"/>.</exception>
        public ConfigManagerConfigurationProvider(ConfigurationManager configurationManager)
        {
            // The null check runs before the provider factories, so a null manager fails here with
            // ArgumentNullException and not inside a factory.
            m_configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            m_ltsSessionSettingsProvider = CreateLtsSessionSettingsProvider(configurationManager);
            m_zeroSessionSettingsProvider = CreateZeroSessionSettingsProvider(configurationManager);
            m_databaseLimitsSettingsProvider = CreateDatabaseLimitsSettingsProvider(configurationManager);

            // From here on the manager holds delegates to this instance until Dispose detaches
            // them.
            AttachToConfigurationManager();
        }

        #region Реализация IConfigurationProvider

        /// <summary>
        /// Происходит когда конфигурация была изменена.
        /// </summary>
        public event EventHandler ConfigurationHasBeenChanged
        {
            // Lock-free add: read the current list, combine, and publish only if the field still
            // holds what was read; otherwise retry from the value that won. Example: two threads
            // both read null, and the first installs A. The second thread's swap fails and returns
            // A, so it retries and publishes A+B, and no subscriber is lost.
            add
            {
                var initialValue = m_configurationHasBeenChanged;
                EventHandler beforeValue;
                do
                {
                    beforeValue = initialValue;
                    EventHandler afterValue = (EventHandler)Delegate.Combine(beforeValue, value);
                    initialValue = System.Threading.Interlocked.CompareExchange(ref m_configurationHasBeenChanged, afterValue, beforeValue);
                } while (initialValue != beforeValue);
            }
            // Mirrors add with Delegate.Remove, which drops the last matching occurrence. Removing
            // a handler that is not subscribed publishes an unchanged list.
            remove
            {
                var initialValue = m_configurationHasBeenChanged;
                EventHandler beforeValue;
                do
                {
                    beforeValue = initialValue;
                    EventHandler afterValue = (EventHandler)Delegate.Remove(beforeValue, value);
                    initialValue = System.Threading.Interlocked.CompareExchange(ref m_configurationHasBeenChanged, afterValue, beforeValue);
                } while (initialValue != beforeValue);
            }
        }
        #endregion

        /// <summary>
        /// Получает настройки архива аудита.
        /// </summary>
        /// <returns>Настройки архива аудита.</returns>
        public IAuditArchiveSettings GetAuditArchiveSettings()
        {
            // Builds a new settings object on each call from the manager's LTS archive settings
            // and the global short-term directory.
            return GetAuditArchiveSettings(m_configurationManager.LtsArchiveSettings, Globals.ShortTermDir);
        }

        /// <summary>
        /// Получает перечисление объектов управления, представленных в виде обобщенного описания их конфигурации.
        /// </summary>
        /// <returns>Перечисление объектов управления, предоставленных в виде обобщенного описания их конфигурации.</returns>
        public IEnumerable<IContainerConfiguration> GetConfiguration()
        {
            // The query is deferred, so each enumeration asks the manager again and rebuilds every
            // configuration. Two enumerations can therefore see different results. Distinct keeps
            // one entry per duplicate guid.
            var configuration = m_configurationManager.GetGuidsMoWithAS()
                .Distinct()
                .Select(moGuid => GetMoConfiguration(new Guid(moGuid)))
                .Where(c => c != null);

            return configuration;
        }

        private IContainerConfiguration GetMoConfiguration(Guid moGuid)
        {
            // The guid is turned back into a string in the default hyphenated format for the
            // lookup. Objects with no actual configuration give null, and the Where above filters
            // them out.
            CTaskInfo taskInfo = m_configurationManager.GetActualConfiguration(moGuid.ToString());
            return taskInfo != null ? GetMoConfiguration(taskInfo) : null;
        }

        #region Реализация IDisposable
        /// <inheritdoc />
        public void Dispose()
        {
            // Providers are disposed first, then the event handlers are detached. The manager
            // itself is left alone.
            m_ltsSessionSettingsProvider.Dispose();
            m_zeroSessionSettingsProvider.Dispose();
            m_databaseLimitsSettingsProvider.Dispose();

            DetachFromConfigurationManager();
        }
        #endregion

        #region Вспомогательные методы построения объектов

        private IAuditArchiveSettings GetAuditArchiveSettings(LtsArchiveSettings settings, string shortTermArchivePath)
        {
            // Environment variables in both paths are expanded on every call; for example,
            // "%ProgramData%\Archive" becomes an absolute path. The database version comes from
            // the manager, not from the archive settings.
            return new AuditArchiveSettings
            {
                Path = Environment.ExpandEnvironmentVariables(settings.Path),
                Account = settings.Account,
                Password = settings.Password,
                UseCustomAccount = settings.UseCustomAccount,
                ShortTermArchivePath = Environment.ExpandEnvironmentVariables(shortTermArchivePath),
                RequiredDatabaseVersion = m_configurationManager.DatabaseVersion,
                RetentionPeriodForSessions = settings.RetentionPeriodForSessions,
                RetentionPeriodForAuditedData = settings.RetentionPeriodForAuditedData
            };
        }

        private IContainerConfiguration GetMoConfiguration(CTaskInfo taskInfo)
        {
            var moConfiguration = new ContainerConfiguration();

            // ManagedObjectGuid is a string, so a malformed value throws FormatException here and
            // stops the whole enumeration in GetConfiguration.
            moConfiguration.Id = new Guid(taskInfo.ManagedObjectGuid);
            moConfiguration.Reporting = GetReporrtingSettings(taskInfo.ReportingSettings);
            moConfiguration.StateInTime = GetStateInTimeSettings(taskInfo);
            moConfiguration.AuditSystem = GetAuditSystemCommonSettings(taskInfo);
            // ToArray makes the scopes a fixed array, so the snapshot does not keep a lazy query
            // over the task info's dictionary.
            moConfiguration.Scopes = GetScopePostProcessorSettings(taskInfo.EntryDisplayInfo, taskInfo.ManagedObjectGuid).ToArray();

            return moConfiguration;
        }

        private IAuditSystemCommonSettings GetAuditSystemCommonSettings(CTaskInfo taskInfo)
        {
            return new AuditSystemCommonSettings
            {
                Id = new Guid(Guid.NewGuid().ToString()),
                Enabled = taskInfo.CollectorEnabled,
                ContainerName = taskInfo.ManagedObjectUiName
            };
        }

        /// <summary>
        /// The enabled flag comes from the task info. The three sub-settings come from the
        /// providers, looked up by the object's guid string.
        /// </summary>
        private IStateInTimeSettings GetStateInTimeSettings(CTaskInfo taskInfo)
        {
            return new StateInTimeSettings
            {
                Enabled = taskInfo.SitSettings.Enabled,
                LtsSession = m_ltsSessionSettingsProvider.Get(taskInfo.ManagedObjectGuid),
                ZeroSession = m_zeroSessionSettingsProvider.Get(taskInfo.ManagedObjectGuid),
                DatabaseLimits = m_databaseLimitsSettingsProvider.Get(taskInfo.ManagedObjectGuid)
            };
        }

        private IReportingSettings GetReporrtingSettings(SCMLib.TaskInfo.Version3.ReportingSettings settings)
        {
            // The qualified name separates this configuration type from the task-info
            // ReportingSettings of the same name. All fields are copied one-to-one, including the
            // password.
            return new Configuration.ReportingSettings
            {
                Enabled = settings.Enabled,
                UserName = settings.UserName,
                Database = settings.Database,
                Password = settings.Password,
                SqlServerInstance = settings.SqlServerInstance,
                WindowsAuthentication = settings.WindowsAuthentication
            };
        }

        /// <summary>
        /// Only the dictionary values are used and the keys are ignored. This gives one scope per
        /// entry, in the dictionary's enumeration order.
        /// </summary>
        private IEnumerable<IScopeCommonSettings> GetScopePostProcessorSettings(Dictionary<BaseEntry, ItemDisplayInfo> entryDisplayInfo, string moGuid)
        {
            return entryDisplayInfo.Values
                .Select(GetScopePostProcessorSettings);
        }

        /// <summary>
        /// Keeps only the item's type and display name from the display info.
        /// </summary>
        private IScopeCommonSettings GetScopePostProcessorSettings(ItemDisplayInfo info)
        {
            return new ScopeCommonSettings
            {
                Type = info.Type,
                Name = info.DisplayName
            };
        }

        #endregion

        #region Подключение и отключение событий публикации изменений

        /// <summary>
        /// Ten subscriptions. The two parameterless events go to OnLtsArhiveChanged and the rest to
        /// OnConfigurationChanged. All of them end in the same public event, so subscribers cannot
        /// tell which one fired.
        /// </summary>
        private void AttachToConfigurationManager()
        {
            m_configurationManager.AuditSystemAdded += OnConfigurationChanged;
            m_configurationManager.AuditSystemEnabledChanged += OnConfigurationChanged;
            m_configurationManager.AgentStatusChanged += OnConfigurationChanged;
            m_configurationManager.AuditSystemRemoved += OnConfigurationChanged;
            m_configurationManager.LtsArhiveChanged += OnLtsArhiveChanged;
            m_configurationManager.MpChanged += OnConfigurationChanged;
            m_configurationManager.ReportingSettingsChanged += OnConfigurationChanged;
            m_configurationManager.CommonReportingSettingsChanged += OnLtsArhiveChanged;
            m_configurationManager.ScopeItemsChanged += OnConfigurationChanged;
            m_configurationManager.SitSettingsChanged += OnConfigurationChanged;
        }

        /// <summary>
        /// Must match AttachToConfigurationManager event for event and handler for handler. Any
        /// pair missing here leaves the manager holding a delegate to this instance.
        /// </summary>
        private void DetachFromConfigurationManager()
        {
            m_configurationManager.AuditSystemAdded -= OnConfigurationChanged;
            m_configurationManager.AuditSystemEnabledChanged -= OnConfigurationChanged;
            m_configurationManager.AgentStatusChanged -= OnConfigurationChanged;
            m_configurationManager.AuditSystemRemoved -= OnConfigurationChanged;
            m_configurationManager.LtsArhiveChanged -= OnLtsArhiveChanged;
            m_configurationManager.MpChanged -= OnConfigurationChanged;
            m_configurationManager.ReportingSettingsChanged -= OnConfigurationChanged;
            m_configurationManager.CommonReportingSettingsChanged -= OnLtsArhiveChanged;
            m_configurationManager.ScopeItemsChanged -= OnConfigurationChanged;
            m_configurationManager.SitSettingsChanged -= OnConfigurationChanged;
        }

        /// <summary>
        /// The guid is ignored, so subscribers learn only that something changed and must read the
        /// configuration again.
        /// </summary>
        private void OnConfigurationChanged(string guid)
        {
            RaiseConfigurationHasBeenChanged();
        }

        private void OnLtsArhiveChanged()
        {
            RaiseConfigurationHasBeenChanged();
        }

        private void RaiseConfigurationHasBeenChanged()
        {
            // Copying to a local first means a concurrent remove between the null check and the
            // call cannot leave a null delegate to invoke. Handlers run synchronously on the
            // thread that raised the manager's event, and an exception from one reaches that
            // thread and skips the handlers after it.
            var changed = m_configurationHasBeenChanged;
            if (changed == null)
                return;

            changed(this, EventArgs.Empty);
        }
        #endregion

        #region Вспомогательные методы

        private static ManagedObjectCustomSettingsHandlerProvider<ILtsSessionSettings> CreateLtsSessionSettingsProvider(ConfigurationManager configurationManager)
        {
            // The provider gets the attribute name to look for, the parser for that node, and the
            // default settings.
            var result = new ManagedObjectCustomSettingsHandlerProvider<ILtsSessionSettings>
                (
                    configurationManager,
                    ConfigurationConstants.LtsSessionSettingsAttribute,
                    GetLtsSessionSettingsFromAcNode,
                    DefaultValues.LtsSessionSettings
                );

            return result;
        }

        private static ManagedObjectCustomSettingsHandlerProvider<IZeroSessionSettings> CreateZeroSessionSettingsProvider(ConfigurationManager configurationManager)
        {
            var result = new ManagedObjectCustomSettingsHandlerProvider<IZeroSessionSettings>
                (
                    configurationManager,
                    ConfigurationConstants.ZeroSessionSettingsAttribute,
                    GetZeroSessionSettingsFromAcNode,
                    DefaultValues.ZeroSessionSettings
                );

            return result;
        }

        private static ManagedObjectCustomSettingsHandlerProvider<IDatabaseLimitsSettings> CreateDatabaseLimitsSettingsProvider(ConfigurationManager configurationManager)
        {
            var result = new ManagedObjectCustomSettingsHandlerProvider<IDatabaseLimitsSettings>
                (
                    configurationManager,
                    ConfigurationConstants.DatabaseLimitsSettingsAttribute,
                    GetDatabaseLimitsSettingsFromAcNode,
                    DefaultValues.DatabaseLimitsSettings
                );

            return result;
        }

        private static ILtsSessionSettings GetLtsSessionSettingsFromAcNode(IACNode node)
        {
            TimeSpan period;

            // The default period is converted to whole minutes and truncated by the int cast, so
            // 90.5 minutes becomes 90. A stored Int32 attribute is also read as minutes. The
            // period variable only holds the default.
            var settings = new LtsSessionSettings
            {
                CreationPeriod = TimeSpan.FromMinutes(GetSettingsValue(node, ConfigurationConstants.CreationPeriod, (int)(period = DefaultValues.LtsSessionSettings.CreationPeriod).TotalMinutes))
            };

            return settings;
        }

        private static IZeroSessionSettings GetZeroSessionSettingsFromAcNode(IACNode node)
        {
            TimeSpan period;

            // The three counts are plain ints, and the three durations are stored as whole
            // minutes. Example: a ServerLifetime default of 2 hours gives 120, which is used when
            // the attribute is absent or not Int32.
            var settings = new ZeroSessionSettings
            {
                UploadLimit = GetSettingsValue(node, ConfigurationConstants.UploadLimit, DefaultValues.ZeroSessionSettings.UploadLimit),
                UploadQuorum = GetSettingsValue(node, ConfigurationConstants.UploadQuorum, DefaultValues.ZeroSessionSettings.UploadQuorum),
                MaxDatabaseId = GetSettingsValue(node, ConfigurationConstants.MaxDatabaseId, DefaultValues.ZeroSessionSettings.MaxDatabaseId),
                ServerLifetime = TimeSpan.FromMinutes(GetSettingsValue(node, ConfigurationConstants.ServerLifetime, (int)(period = DefaultValues.ZeroSessionSettings.ServerLifetime).TotalMinutes)),
                UploadDurationQuorum = TimeSpan.FromMinutes(GetSettingsValue(node, ConfigurationConstants.UploadDurationQuorum, (int)(period = DefaultValues.ZeroSessionSettings.UploadDurationQuorum).TotalMinutes)),
                InitialUploadDurationQuorum = TimeSpan.FromMinutes(GetSettingsValue(node, ConfigurationConstants.InitialUploadDurationQuorum, (int)(period = DefaultValues.ZeroSessionSettings.InitialUploadDurationQuorum).TotalMinutes))
            };

            return settings;
        }

        private static IDatabaseLimitsSettings GetDatabaseLimitsSettingsFromAcNode(IACNode node)
        {
            // All seven values are raw ints. The values whose names end in Seconds stay as numbers
            // of seconds and are not converted to TimeSpan.
            var settings = new DatabaseLimitsSettings
            {
                CommandTimeoutSeconds = GetSettingsValue(node, ConfigurationConstants.CommandTimeoutSeconds, DefaultValues.DatabaseLimitsSettings.CommandTimeoutSeconds),
                ConfObjectsBulkCount = GetSettingsValue(node, ConfigurationConstants.ConfObjectsBulkCount, DefaultValues.DatabaseLimitsSettings.ConfObjectsBulkCount),
                ConfSecurityBulkCount = GetSettingsValue(node, ConfigurationConstants.ConfSecurityBulkCount, DefaultValues.DatabaseLimitsSettings.ConfSecurityBulkCount),
                ConfObjectsMaxBulkSize = GetSettingsValue(node, ConfigurationConstants.ConfObjectsMaxBulkSize, DefaultValues.DatabaseLimitsSettings.ConfObjectsMaxBulkSize),
                ConfSecurityAclBulkCount = GetSettingsValue(node, ConfigurationConstants.ConfSecurityAclBulkCount, DefaultValues.DatabaseLimitsSettings.ConfSecurityAclBulkCount),
                OptimizationPeriodSeconds = GetSettingsValue(node, ConfigurationConstants.OptimizationPeriodSeconds, DefaultValues.DatabaseLimitsSettings.OptimizationPeriodSeconds),
                ConfSecurityAclMaxBulkSize = GetSettingsValue(node, ConfigurationConstants.ConfSecurityAclMaxBulkSize, DefaultValues.DatabaseLimitsSettings.ConfSecurityAclMaxBulkSize)
            };

            return settings;
        }

        /// <summary>
        /// Falls back to the default when the attribute is missing, and also when it exists with a
        /// non-Int32 type. Example: a value of 30 stored as a string returns the default, not 30.
        /// The node must not be null, because CheckAttribute is called on it directly.
        /// </summary>
        private static int GetSettingsValue(IACNode node, string attributeName, int defaultValue)
        {
            var attribute = node.CheckAttribute(attributeName);
            if (attribute == null || attribute.ValueType != AttributeType.atInt32)
                return defaultValue;

            return attribute.GetInt32();
        }

        #endregion
    }
}
