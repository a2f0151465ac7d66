/*
 * Runs one round of default data collection. It first logs system info, then reads a copy of the
 * common configuration. It continues only when the provider is enabled, the license is neither
 * expired nor unavailable, and a farm id is configured. Control then flows from CollectData
 * through GenerateRepositoryReport: the report is built from SharePoint data, report files are
 * moved to the audit archive, and every log level is handed to the health provider. The health
 * provider's answer is returned as the reported levels. Snapshot files raised during the build are
 * queued through an event handler. Report failures are logged through error callbacks. Execute
 * turns OperationCanceledException into a cancelled result and logs and rethrows any other
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Membership;
using Ellavan.Spa.Core.Reports;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using CommonLogUtils = Ellavan.Spa.Common.Core.Logging.LogUtils;
using CoreLogUtils = Ellavan.Spa.Core.Logging.HostLogUtils;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;
using ServiceHelper = Ellavan.Spa.Core.Services.ServiceHelper;

namespace Ellavan.Spa.Services.SpaService
{
    internal class DefaultDataCollectionTask
    {
        #region Class Methods

        /// <summary>
        /// Only stores its arguments; no null checks are made, so a null dependency fails at first
        /// use.
        /// </summary>
        public DefaultDataCollectionTask(
            IManagedObjectConfiguration managedObjectConfiguration,
            IConsoleConfiguration consoleConfiguration,
            IEnumerable<IFileEventWriter> fileEventWriters,
            ChangeSummaryReportParameters defaultChangeSummaryParameters,
            IAuditArchiveManager auditArchiveManager,
            IHealthDataProvider healthDataProvider,
            HostItemKey configurationKey,
            HostConfigurationManager<HostItemKey, SpaServiceConfiguration> spaServiceConfigurationProvider,
            ILicenseManager licenseManager,
            ILockPolicy configurationAccessLocker,
            CancellationToken cancellationToken)
        {
            this.managedObjectConfiguration = managedObjectConfiguration;
            this.consoleConfiguration = consoleConfiguration;
            this.fileEventWriters = fileEventWriters;
            this.defaultChangeSummaryParameters = defaultChangeSummaryParameters;
            this.auditArchiveManager = auditArchiveManager;
            this.licenseManager = licenseManager;
            // The same health provider object also serves as the log event writer, so it must
            // implement IDataSetWriter<LogEventInfo>.
            this.logEventWriter = healthDataProvider;
            this.healthDataProvider = healthDataProvider;
            this.configurationKey = configurationKey;
            this.spaServiceConfigurationProvider = spaServiceConfigurationProvider;
            this.configurationAccessLocker = configurationAccessLocker;
            this.cancellationToken = cancellationToken;
        }

        #endregion Class Methods

        #region Fields

        private readonly IManagedObjectConfiguration managedObjectConfiguration;
        private readonly IConsoleConfiguration consoleConfiguration;
        private readonly IEnumerable<IFileEventWriter> fileEventWriters;
        private readonly ChangeSummaryReportParameters defaultChangeSummaryParameters;
        private readonly IAuditArchiveManager auditArchiveManager;
        private readonly ILicenseManager licenseManager;
        private readonly IDataSetWriter<LogEventInfo> logEventWriter;
        private readonly IHealthDataProvider healthDataProvider;
        private readonly HostItemKey configurationKey;
        private readonly HostConfigurationManager<HostItemKey, SpaServiceConfiguration> spaServiceConfigurationProvider;
        private readonly ILockPolicy configurationAccessLocker;
        private readonly CancellationToken cancellationToken;

        /// <summary>
        /// Holds every value of LogEventLevel; callers copy it before handing it out, so this
        /// shared static set is not passed on.
        /// </summary>
        private static readonly HashSet<LogEventLevel> allLogEventLevels = EnumExtensions.GetValues<LogEventLevel>().ToHashSet();

        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        #endregion Fields

        #region Methods

        public DefaultDataCollectionTaskResult Execute()
        {
            try
            {
                var reportedLogLevels = CollectData();
                // false marks the run as not cancelled.
                var result = new DefaultDataCollectionTaskResult(false);
                // Copies the collected levels into the result's own set.
                result.ReportedLogLevels.Assign(reportedLogLevels);
                return result;
            }
            catch (OperationCanceledException)
            {
                CommonLogUtils.LogOperationCanceled(Logger);
                return new DefaultDataCollectionTaskResult(isCanceled: true);
            }
            catch (Exception exc)
            {
                CoreLogUtils.LogUnexpectedError(logEventWriter, exc);
                throw;
            }
        }

        private HashSet<LogEventLevel> CollectData()
        {
            SystemInfoLogger.LogCommonInfo(ProductInfo.Get());

            // Stays null when the provider is disabled, the host is not configured, or the report
            // action fails; the return line then maps null to an empty set.
            var reportedLogLevels = (HashSet<LogEventLevel>)null;

            // The copy is built under the configuration lock, so the reads below see one
            // consistent snapshot without holding the lock.
            var commonConfiguration = managedObjectConfiguration.ExecuteWithLock(() => new CommonConfiguration(managedObjectConfiguration.CommonConfiguration));
            if (commonConfiguration.IsProviderEnabled)
            {
                // License validity is checked before the stored configuration, so an invalid
                // license skips the configuration lookup.
                if (IsConfigured())
                {
                    ActionHelper.ExecuteNoThrowAction(
                        () =>
                        {
                            reportedLogLevels = GenerateRepositoryReport(
                                commonConfiguration.CentralAdministrationUrl,
                                commonConfiguration.CollectGroupMemberships,
                                commonConfiguration.CollectSnapshot);
                        },
                        exc =>
                        {
                            // Failures are written both to the class logger and, as an unexpected
                            // error event, to the health provider's log.
                            ExceptionHelper.LogException(Logger, exc, "Exception during report generation");
                            CommonLogUtils.LogEvent(logEventWriter, EventsHelper.GetUnexpectedError(exc.Message));
                        },
                        ExceptionHelper.OperationCanceledExceptionType
                        );
                }
            }

            return reportedLogLevels ?? new HashSet<LogEventLevel>();
        }

        private bool IsConfigured()
        {
            return
                IsLicenseValid() &&
                IsConfiguredInternal();
        }

        private bool IsConfiguredInternal()
        {
            var spaServiceConfig = spaServiceConfigurationProvider.TryGetItemByKey(configurationKey);
            // A missing item and an all-empty farm id count the same: the host is not configured.
            var isConfigured = spaServiceConfig != null && spaServiceConfig.FarmId != Guid.Empty;
            if (!isConfigured)
            {
                Logger.Debug("Host Parameters are not correct");
            }
            return isConfigured;
        }

        private HashSet<LogEventLevel> GenerateRepositoryReport(
            string centralAdministrationUrl,
            bool collectGroupMemberships,
            bool collectSnapshot)
        {
            // Stays null if report building throws, and then the method returns an empty set
            // without moving files.
            var report = (CustomResourceWrapper<IReportData<string, long>>)null;

            ActionHelper.ExecuteNoThrowAction(
                () =>
                {
                    report = GenerateRepositoryReportInternal(centralAdministrationUrl, collectSnapshot);
                },
                exc =>
                {
                    ExceptionHelper.LogException(Logger, exc, "Unexpected exception during repository report generation");
                    CommonLogUtils.LogEvent(logEventWriter, EventsHelper.GetGenerateRepositoryReportUnexpectedError(exc.Message));
                },
                ExceptionHelper.OperationCanceledExceptionType);

            if (report == null)
            {
                return new HashSet<LogEventLevel>();
            }

            // The report stays open while files are moved and levels set, and is disposed only
            // after both steps.
            using (report)
            {
                MoveReportFiles(collectGroupMemberships);

                // Passes a fresh copy of all levels and wraps the provider's return value in a new
                // set.
                return new HashSet<LogEventLevel>(
                    healthDataProvider.SetReportedLogLevels(
                        new HashSet<LogEventLevel>(DefaultDataCollectionTask.allLogEventLevels)));
            }
        }

        /// <summary>
        /// Builds a membership provider factory that honours collectGroupMemberships, then passes
        /// it to the no-throw move together with the cancellation token.
        /// </summary>
        private void MoveReportFiles(bool collectGroupMemberships)
        {
            var membershipProviderFactory = AuditArchiveHelper.GetMembershipProviderFactory(
                GetSharePointService(),
                consoleConfiguration,
                managedObjectConfiguration,
                logEventWriter,
                collectGroupMemberships);

            AuditArchiveHelper.MoveNoThrowException(this.auditArchiveManager, membershipProviderFactory, logEventWriter, cancellationToken);
        }

        private CustomResourceWrapper<IReportData<string, long>> GenerateRepositoryReportInternal(
            string centralAdministrationUrl,
            bool collectSnapshot)
        {
            var result = (CustomResourceWrapper<IReportData<string, long>>)null;

            var reportBuilder = new RepositoryReportBuilder(
                consoleConfiguration,
                logEventWriter,
                cancellationToken,
                configurationAccessLocker,
                new LogEventFactory()
                );
            // Subscribed before BuildReport so snapshot files raised during the build are queued.
            reportBuilder.SnapshotChangesGenerated += ReportBuilderSnapshotChangesGenerated;

            // The data service wrapper is disposed once BuildReport returns; the report itself
            // goes back to the caller, which disposes it.
            using (var wrappedSharePointDataService = GetSharePointService().GetDataService())
            {
                result = reportBuilder.BuildReport(
                    wrappedSharePointDataService.Get(),
                    fileEventWriters,
                    centralAdministrationUrl,
                    defaultChangeSummaryParameters,
                    collectSnapshot);
            }

            return result;
        }

        private void ReportBuilderSnapshotChangesGenerated(
            object sender,
            FileEventArgs fileEventArgs)
        {
            // The file is queued where it is, not moved.
            this.auditArchiveManager.AddFileToQueue(fileEventArgs.FileName, move: false);
        }

        private ISharePointServiceProvider GetSharePointService()
        {
            // A new provider is looked up from the managed configuration on each call, here and in
            // MoveReportFiles.
            var result = ServiceHelper.GetSharePointServiceProvider(managedObjectConfiguration);
            return result;
        }

        private bool IsLicenseValid()
        {
            // Fetches the license twice, once for each flag.
            return !licenseManager.GetLicense().IsExpired && !licenseManager.GetLicense().IsUnavailable;
        }

        #endregion Methods
    }
}
