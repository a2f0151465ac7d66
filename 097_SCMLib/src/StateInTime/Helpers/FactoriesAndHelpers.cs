/*
 * Static helpers for state-in-time (SiT) work against the reporting SQL database: listing,
 * importing, deleting and optimizing sessions, starting and ending bulk operations, and building
 * importers and providers. Each session operation runs inside the private
 * ExecuteActionWithTimeMeasure overload, which holds a sync handle keyed by the reporting server
 * and database, so these calls wait for one another and for other holders of that handle.
 * Importers are built on a bulk data manager whose connection string and impersonation come from
 * the same reporting settings. Providers chain a per-server converter, an ordering wrapper, a
 * compositor and an optional inspector. The remaining members are date, name, configuration and
 * timing utilities.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Ellavan.WSA.Common;
using SCMLib.ConfServer;
using SCMLib.Impersonation;
using SCMLib.Properties;
using SCMLib.ServerSessions;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;
using SCMLib.StateInTime.Library.Common.Threading;
using SCMLib.StateInTime.Library.Conveyor;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.SessionProvider;
using SCMLib.StateInTime.StateInTimeUpload;
using SCMLib.StaticReports;
using SCMLib.StaticReports.DataBase;
using SCMLib.StaticReports.DataBase.ConfRep.Converter;
using SCMLib.StaticReports.DataBase.ConfRep.Importer;
using SCMLib.StaticReports.DataBase.ConfRep.Inspector;
using SCMLib.StaticReports.DataBase.ConfRep.Provider;
using SCMLib.StaticReports.DataBase.SitImportOptions;
using DatabaseToolsFactory = SCMLib.StateInTime.StateInTimeUpload.DatabaseToolsFactory;

namespace SCMLib.StateInTime.Helpers
{
    public static class FactoriesAndHelpers
    {
        public static IEnumerable<DateTime> GetAvailableSessions(IBulkDataManager bulkDataManager, out DateTime zeroSessionDateTime, IContainerConfiguration configuration)
        {
            DateTime zsDt = default(DateTime);
            IList<DateTime> list = new List<DateTime>();
            // The lambda writes the captured locals. They are read only after the handle is
            // released, so the database queries run under the sync handle but the list is finished
            // outside it.
            ExecuteActionWithTimeMeasure(
                () =>
                {
                    zsDt = bulkDataManager.GetZeroSessionDateTime();
                    list = bulkDataManager.GetAvailableSessionCollection().Select(x => x.SessionDate).ToList();
                }, configuration);
            if (zsDt != default(DateTime)) //zero session dt is default value when no zero session in the database, so no need to show it
            {
                // The zero session is appended after the regular sessions, so when it exists it is
                // always the last item in the returned list.
                list.Add(zsDt);
            }

            zeroSessionDateTime = zsDt;
            return list;
        }

        public static void ImportSession(
            IConfRepObjectValueImporter importer,
            IConfRepObjectValueProvider provider,
            IContainerConfiguration configuration)
        {
            // The four importer calls must run in this order, all under the sync handle. None of
            // them is in a try/finally, so an exception from Import or Flush propagates without
            // EndImport being called.
            ExecuteActionWithTimeMeasure(
                () =>
                {
                    importer.InitializeImport();

                    importer.Import(provider.GetConfRepObjectValueCollection());

                    importer.Flush();
                    importer.EndImport();
                }, configuration);
        }

        public static void DeleteSession(IBulkDataManager bulkDataManager, DateTime sessionDateTime, IContainerConfiguration configuration)
        {
            ExecuteActionWithTimeMeasure(
                () =>
                {
                    // The matching ignores seconds and smaller units. For example, a request for
                    // 10:15:42 selects a stored 10:15:03 session. If several sessions share that
                    // minute, the first one returned is deleted. If none match, First throws
                    // InvalidOperationException before anything is deleted.
                    var sessionToDelete = bulkDataManager
                        .GetAvailableSessionCollection()
                        .First(x => CompareWithMinutePrecision(x.SessionDate, sessionDateTime));

                    bulkDataManager.DeleteSession(sessionToDelete);
                }, configuration);
        }

        public static void OptimizeDatabase(IBulkDataManager bulkDataManager, IContainerConfiguration configuration)
        {
            ExecuteActionWithTimeMeasure(() => bulkDataManager.OptimizeDatabase(), configuration);
        }

        public static void InitBulkOperation(IReportingSettings reportingSettings, ITraceLogger trace)
        {
            // The impersonation context stays open for the whole database call and is disposed
            // before its provider, in reverse order of the using statements. Under Windows
            // authentication this is what makes the connection run as the configured user.
            using (var impersonationContextProvider = GetImpersonationContextProvider(reportingSettings))
            using (var impersonationContext = impersonationContextProvider.GetImpersonationContext())
            {
                var dbOperator =
                    new DatabaseOperator(
                        SQLProvider.sProvider,
                        GetSqlBuilder(reportingSettings).ConnectionString,
                        trace);

                dbOperator.InitBulkOperation();
            }
        }

        /// <summary>
        /// Mirrors InitBulkOperation with the same connection and impersonation setup, and calls
        /// EndBulkOperation instead.
        /// </summary>
        public static void EndBulkOperation(IReportingSettings reportingSettings, ITraceLogger trace)
        {
            using (var impersonationContextProvider = GetImpersonationContextProvider(reportingSettings))
            using (var impersonationContext = impersonationContextProvider.GetImpersonationContext())
            {
                var dbOperator =
                    new DatabaseOperator(
                        SQLProvider.sProvider,
                        GetSqlBuilder(reportingSettings).ConnectionString,
                        trace);

                dbOperator.EndBulkOperation();
            }
        }

        /// <summary>
        /// Despite its name, this overload measures no time. It only serializes the action on the
        /// SiT sync handle for the configured server and database.
        /// </summary>
        private static void ExecuteActionWithTimeMeasure(Action action, IContainerConfiguration configuration)
        {
            using (var singleInstance = SitUploadHelper.CreateSitSyncHandle(
                configuration.Reporting.SqlServerInstance,
                configuration.Reporting.Database,
                new Guid("00000000-0000-0000-0000-000000000000")))
            {
                // The return value is not checked, so the action runs once this call returns. The
                // handle is disposed after the action, even if the action throws.
                singleInstance.TryMakeSingleInstance(TimeSpan.FromMilliseconds(-1)); //waiting until current SiT scheduled task completes
                action();
            }
        }

        public static IConfRepObjectValueImporter GetImporter(
            bool isZeroSession,
            DateTime sessionDateTime,
            IContainerConfiguration configuration,
            ITraceLogger trace,
            ICancellationToken cancellationToken,
            IBulkInitiator bulkInitiator)
        {
            // Passes false for throwIfDatabaseIdExceedMaxValue, so this bulk data manager gets -1
            // as its maximum database id.
            return new ConfRepObjectValueImporter(isZeroSession, sessionDateTime, GetBulkDataManager(configuration, trace, bulkInitiator, false), trace, cancellationToken);
        }

        public static IConfRepObjectValueImporter GetIncrementalUpdateImporter(
            DateTime updateDateTime,
            IDictionary<string, IEnumerable<string>> updatingItemToComputersMap,
            IContainerConfiguration configuration,
            ITraceLogger trace,
            ICancellationToken cancaCancellationToken,
            IBulkInitiator bulkInitiator,
            bool throwIfDatabaseIdExceedMaxValue)
        {
            // This is the only importer factory that forwards the caller's
            // throwIfDatabaseIdExceedMaxValue to the bulk data manager.
            return new ConfRepObjectValueIncrementalUpdateImporter(updateDateTime, updatingItemToComputersMap,
                GetBulkDataManager(
                    configuration, trace, bulkInitiator, throwIfDatabaseIdExceedMaxValue), trace, cancaCancellationToken);
        }

        public static IConfRepObjectValueImporter GetIncrementalReuploadImporter(
            int serversCountToSwitch,
            IContainerConfiguration configuration,
            IBulkInitiator bulkInitiator,
            ITraceLogger trace,
            ICancellationToken cancellationToken)
        {
            return new ConfRepObjectValueImporterIncrementalReuploader(serversCountToSwitch, GetBulkDataManager(configuration, trace, bulkInitiator, false), trace,
                cancellationToken);
        }

        public static IBulkDataManager GetBulkDataManager(
            IContainerConfiguration configuration,
            ITraceLogger trace,
            IBulkInitiator bulkInitiator,
            bool throwIfDatabaseIdExceedMaxValue)
        {
            var databaseLimitsSettings = configuration.StateInTime.DatabaseLimits;

            // Copies the five bulk count and size limits from the configuration into the object
            // assigned to BulkLimits below.
            var limits = new BulkImportLimits()
            {
                ConfObjectsBulkCount = databaseLimitsSettings.ConfObjectsBulkCount,
                ConfSecurityBulkCount = databaseLimitsSettings.ConfSecurityBulkCount,
                ConfObjectsMaxBulkSize = databaseLimitsSettings.ConfObjectsMaxBulkSize,
                ConfSecurityAclBulkCount = databaseLimitsSettings.ConfSecurityAclBulkCount,
                ConfSecurityAclMaxBulkSize = databaseLimitsSettings.ConfSecurityAclMaxBulkSize
            };

            // When the flag is false, -1 is passed instead of ZeroSession.MaxDatabaseId. For
            // example, the full-session and reupload importers always get -1.
            var maxDatabaseIdValue = throwIfDatabaseIdExceedMaxValue ? configuration.StateInTime.ZeroSession.MaxDatabaseId : -1;
            // CommandTimeoutSeconds is used twice: as the database operator's timeout and as
            // Settings.OperationTimeout.
            return GetBulkDataManager(databaseLimitsSettings.CommandTimeoutSeconds, limits, configuration.AuditSystem.ContainerName, configuration.Id, configuration.Reporting, bulkInitiator, trace,
                maxDatabaseIdValue);
        }

        private static IBulkDataManager GetBulkDataManager(
            int operationTimeout, BulkImportLimits limits, string containerName, Guid containerId, IReportingSettings repSettings, IBulkInitiator bulkInitiator, ITraceLogger trace, int maxDatabaseIdValue)
        {
            // The connection string is built once and given both to BulkDataManager2 and to the
            // database operator, so both connect to the same server and database.
            var connectionString = GetSqlBuilder(repSettings).ConnectionString;
            return new BulkDataManager2Wrapper(
                new BulkDataManager2(
                    connectionString,
                    containerName,
                    containerId,
                    DatabaseToolsFactory.Instance.CreateDatabaseOperator(connectionString, operationTimeout, trace),
                    GetImpersonationContextProvider(repSettings),
                    bulkInitiator,
                    trace,
                    new BulkDataManager2.Settings
                    {
                        OperationTimeout = operationTimeout,
                        DatabaseProductCode = CollectorConfigLoader.CollectorDatabaseProductCode,
                        MaxDatabaseIdValue = maxDatabaseIdValue
                    })
                {
                    // The limits are set on the inner BulkDataManager2 through the object
                    // initializer, before it is wrapped.
                    BulkLimits = limits
                });
        }

        private static SqlConnectionStringBuilder GetSqlBuilder(IReportingSettings settings)
        {
            var builder = new SqlConnectionStringBuilder();
            builder.DataSource = settings.SqlServerInstance;
            builder.InitialCatalog = settings.Database;
            builder.ApplicationName = TechnicalResources.SqlConnectionAppName;

            // Credentials are split between this method and GetImpersonationContextProvider. With
            // Windows authentication, UserName and Password stay out of the connection string and
            // are used for impersonation instead. With SQL authentication, they go into the
            // connection string and impersonation gets null credentials.
            if (settings.WindowsAuthentication)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.IntegratedSecurity = false;
                builder.UserID = settings.UserName;
                builder.Password = settings.Password;
            }

            return builder;
        }

        private static IImpersonationContextProvider GetImpersonationContextProvider(IReportingSettings settings)
        {
            // Credentials stay null for SQL authentication. Each caller still creates and uses the
            // provider either way.
            LogonCredentials credentials = null;
            if (settings.WindowsAuthentication)
            {
                credentials = new LogonCredentials(settings.UserName, settings.Password);
            }

            return new ImpersonationContextProvider(credentials);
        }

        public static IConfRepObjectValueProvider GetProvider(
            bool zeroSession, bool incrementalUpdate, DateTime sessionDateTime, Guid monitoringPlanId, IEnumerable<IServerSessionProvider> serverSessions,
            IConfRepObjectValueInspector inspector = null)
        {
            // Each server session gets its own provider with its own converter, wrapped in a fixed
            // item ordering. All of them are merged into one composite provider. The sequence is a
            // deferred LINQ query, so each enumeration of it creates new per-session providers.
            IConfRepObjectValueProvider provider = GetCompositeProvider(serverSessions
                .Select(serverSessionProvider =>
                    GetServerSessionProvider(
                        zeroSession,
                        incrementalUpdate,
                        sessionDateTime,
                        monitoringPlanId.ToString(),
                        serverSessionProvider))
                .Select(items => GetOrderedWrapper(items, new[] { "<item-type>" })));

            // The inspector wraps the composite provider, so it sees values from every server
            // session.
            if (inspector != null)
            {
                provider = new ConfRepObjectValueInspectorProvider(provider, inspector);
            }

            return provider;
        }

        private static IConfRepObjectValueProvider GetServerSessionProvider(
            bool zeroSession, bool incrementalUpdate, DateTime sessionDateTime, string monitoringPlanId, IServerSessionProvider provider)
        {
            return new ConfRepObjectValueProviderScObject(sessionDateTime, monitoringPlanId, provider, GetConverter(sessionDateTime, zeroSession, incrementalUpdate));
        }

        private static IScObjectToConfRepObjectValueConverter GetConverter(DateTime sessionDate, bool zeroSession, bool incrementalUpdate)
        {
            return new ScObjectToConfRepObjectValueConverter(sessionDate, zeroSession, incrementalUpdate, 0);
        }

        private static IConfRepObjectValueProvider GetOrderedWrapper(IConfRepObjectValueProvider provider, IEnumerable<string> itemOrder)
        {
            return new ConfRepObjectValueProviderOrderingWrapper(provider, itemOrder);
        }

        private static IConfRepObjectValueProvider GetFilterinWrapper(IConfRepObjectValueProvider provider, IEnumerable<string> itemTypes)
        {
            return new ConfRepObjectValueProviderFilterinWrapper(provider, itemTypes);
        }

        private static IConfRepObjectValueProvider GetCompositeProvider(IEnumerable<IConfRepObjectValueProvider> providers) => new ConfRepObjectValueProviderCompositor(providers);

        public static bool IsStateInTimeShouldBeProcessed(IContainerConfiguration configuration)
        {
            // All three switches must be on. Turning off any one of auditing, SiT or reporting
            // stops SiT processing for the container.
            return configuration.AuditSystem.Enabled && configuration.StateInTime.Enabled && configuration.Reporting.Enabled;
        }

        /// <summary>
        /// Compares with minute precision
        /// </summary>
        public static bool CompareWithMinutePrecision(this DateTime dt1, DateTime dt2)
        {
            // Truncates rather than rounds. 10:15:00 and 10:15:59 compare equal, but 10:15:59 and
            // 10:16:00 do not. DateTime equality compares ticks only, so Kind is ignored.
            return dt1.Date == dt2.Date && dt1.Hour == dt2.Hour && dt1.Minute == dt2.Minute;
        }

        public static DateTime DiscardSeconds(this DateTime dateTime)
        {
            // Only whole seconds are removed; fractions of a second stay. For example,
            // 10:15:42.500 becomes 10:15:00.500.
            return dateTime - TimeSpan.FromSeconds(dateTime.Second);
        }

        public static string FormatItemDatabaseDisplayName(this string itemName, string itemType)
        {
            // A null or empty type returns the name unchanged. Any type other than the three
            // listed below throws ArgumentException.
            if (string.IsNullOrEmpty(itemType)) return itemName;

            if (itemType == ConfRepTypes.AccessRights) return itemName + Resources.SCMDbItemAccessRights;
            if (itemType == ConfRepTypes.Server) return itemName + Resources.SCMDbItemSettings;
            if (itemType == ConfRepTypes.Share) return itemName + Resources.SCMDbItemShare;

            throw new ArgumentException("Unknown item type " + itemType, Resources.SiTStrings_Stack_Trash);
        }

        public static SCMLib.ServerSessions.StatusComponent[] SitStatusComponentsToReset => sitStatusComponentsToReset;

        public static IEnumerable<Guid> GetContainerIdsWhereSitHasBeenSwitchedOff(
            IEnumerable<IContainerConfiguration> previousConfiguration,
            IEnumerable<IContainerConfiguration> currentConfiguration)
        {
            // These checks run as soon as the method is called. The ToDictionary step that follows
            // also runs immediately, while the later Where and Select steps run only when the
            // result is enumerated.
            if (previousConfiguration == null)
            {
                throw new ArgumentNullException(nameof(previousConfiguration));
            }

            if (currentConfiguration == null)
            {
                throw new ArgumentNullException(nameof(currentConfiguration));
            }

            // Each previous configuration is paired with the current configuration that has the
            // same Id. ToDictionary throws if previousConfiguration holds duplicate keys.
            // Containers missing from the current set get a null value and are dropped. For
            // example, if container A had all three switches on before and has StateInTime off
            // now, A's Id is returned.
            return previousConfiguration
                .ToDictionary(
                    configuration => configuration,
                    configurationSource => currentConfiguration.FirstOrDefault(configurationDest => configurationDest.Id == configurationSource.Id))
                    .Where(pair => pair.Value != null)
                    .Where(pair => IsStateInTimeShouldBeProcessed(pair.Key) && !IsStateInTimeShouldBeProcessed(pair.Value))
                    .Select(pair => pair.Key.Id);
        }

        private static readonly StatusComponent[] sitStatusComponentsToReset;

        /// <summary>
        /// The result travels out through the closure. If the function throws, the elapsed time is
        /// still logged and the exception propagates, so the default value is never returned.
        /// </summary>
        public static T ExecuteFunctionWithTimeMeasure<T>(Func<T> function, string functionName, ITraceLogger trace)
        {
            T result = default(T);
            ExecuteActionWithTimeMeasure(functionName, () => result = function(), trace);

            return result;
        }

        /// <summary>
        /// This public overload is the one that times and logs. It takes no sync handle, unlike the
        /// private overload of the same name.
        /// </summary>
        public static void ExecuteActionWithTimeMeasure(string actionName, Action action, ITraceLogger trace)
        {
            var stopwatter = new Stopwatch();
            stopwatter.Start();
            // The finally block logs the duration on both success and failure, and does not
            // swallow the exception.
            try
            {
                action();
            }
            finally
            {
                stopwatter.Stop();
                trace.TraceVerbose(string.Format("{0} executed within {1} ms", actionName, stopwatter.ElapsedMilliseconds));
            }
        }
    }
}
