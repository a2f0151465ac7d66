/*
 * Starts the sync process: it installs domain handlers, initializes tracing, checks the license,
 * routes verbose and health traces to loggers, then builds and starts a
 * StateInTimeSyncManagerRunner. A single cancellation token from AppCommon.WatchCancellation is
 * shared by the runner and by every database session handler the factory creates. Health-trace
 * events go to Write, which formats them with the resource string and appends them to the health
 * log when one is available.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Common.SitLib.Management;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Common.SitLib.Management.Utils;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.SitProcessing.Database;
using Ellavan.Vma.SitProcessing.Sessions;
using Ellavan.Vma.SitProcessing.Util;

internal static class Bootstrapper
{
    private static void Main(string[] args)
    {
        // Declared outside the try so the finally block can stop it.
        CancelChecker cancelChecker = null;
        try
        {
            // Registered first so unhandled exceptions on any thread during the rest of startup
            // reach the common handler.
            AppDomain.CurrentDomain.UnhandledException += AppCommon.CurrentDomainOnUnhandledException;
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Trace.TraceInformation("DomainUnloaded");

            var dataPathResolver = RegistryDataPathResolver.CreateInstance();

            InitializeLogging(string.Empty, dataPathResolver);

            // On a failed check the process waits 15 seconds and returns without starting the
            // runner.
            if (AppCommon.CheckLicense() == false)
            {
                Thread.Sleep(15000);
                return;
            }

            VerboseTracer.OnMessageLogged +=
                message => Ellavan.Common.Logger.Client.Logger.TraceVerbose(message);

            HealthLogTracer.OnTrace +=
                (category, source, errorCode, arguments) => Write(category, source, errorCode, arguments);

            // The same wrapper is captured by the session handler factory below, so database
            // sessions see the same cancellation as the runner.
            var tokenWrapper = new CancellationTokenWrapper(AppCommon.WatchCancellation(false, out cancelChecker));

            new StateInTimeSyncManagerRunner(
                configServer: ConfigServerFactory.GetInstance(),
                collectorGuid: CollectorConfigStorePaths.CollectorGuid,
                storageSnapshotHandler: new StorageSessionHandler(CollectorConfigStorePaths.GetCollectorSitPath(dataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm))),
                databaseSessionHandlerFactory: config => new DatabaseSessionHandler(config, tokenWrapper),
                cancellationToken: tokenWrapper.CancellationToken)
                .Start();
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format("Vma.Sit.Sync has open error {0}", ex));
            string.Format(ResourceStrings.GetDefaultString(), ex.Message);
            Thread.Sleep(15000);
        }
        finally
        {
            // Runs on success and failure alike; the null check covers failures raised before
            // WatchCancellation assigns the checker.
            cancelChecker?.Stop();
        }
    }

    private static void Write(string category, string source, HealthLogTracer.ErrorCode errorCode, string[] arguments)
    {
        // The arguments fill the placeholders of the APPLICATION_UNHANDLED_EXCEPTION resource
        // string.
        var message = string.Format(ResourceStrings.GetDefaultString(), arguments);
        Trace.TraceError(message);

        IHealthDataProvider healthLog = AppCommon.GetHealthDataProvider(false, false, source, null);
        // Without a health data provider, the message is only traced.
        if (healthLog == null)
        {
            return;
        }

        healthLog.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetsEvent(message));
    }

    public static void InitializeLogging(string agentGuid, IDataPathResolver ambPathResolver)
    {
        // For example, agentGuid "x" yields the suffix "{x}"; Main passes an empty string, so
        // appName is the bare assembly name.
        var dirProcsGuid = string.IsNullOrEmpty(agentGuid)
            ? string.Empty
            : "{" + agentGuid + "}";

        var appName = Assembly.GetExecutingAssembly().GetName().Name + dirProcsGuid;

        TraceHelper.InitTracing(ambPathResolver.ResolveDataPath(WellKnownDataPath.Logs + "\\" + ProductInfo.Get().ProductName), appName);
        Trace.TraceInformation("Start process with PID = " + Assembly.GetEntryAssembly().FullName);
        // Path logging is best effort; any exception while resolving these paths is swallowed, so
        // InitializeLogging still returns normally.
        try
        {
            Trace.TraceInformation("AMB base data path = '" + ambPathResolver.GetBaseDataPath() + "'");
            Trace.TraceInformation(WellKnownDataPath.Logs + " data path = '" + ambPathResolver.ResolveDataPath(WellKnownDataPath.Logs) + "'");
            Trace.TraceInformation(WellKnownDataPath.ShortTerm + " data path = '" + ambPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm) + "'");
        }
        catch { }
    }
}
