/*
 * Entry point of the online host process, which runs in one of three modes chosen from the command
 * line: a remote daily collection, a collector status calculation, or the long-running service
 * host. Main first strips the /Daemon switch to detect Teams mode, then sets the data path
 * resolver, log environment variables and TLS settings. A shutdown event handle passed through an
 * environment variable is duplicated into this process and ends the waits; without it the host
 * waits for a key press. The two collection modes serialize through a named mutex and report
 * progress to a collector status node.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Core;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Services;
using System.Configuration;
using Ellavan.O365.Spa.App.Configurations;
using System.Diagnostics;
using Common.Logging;
using System.Threading;
using System.Linq;
using System.Net;
using System.Globalization;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Properties;
using System.IO;
using Microsoft.Win32.SafeHandles;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.O365.Spa.Core.Teams;

sealed partial class Program
{
    static ILog s_log;

    static void Main(string[] args)
    {
        try
        {
            // Every /Daemon entry is removed; a change in length means at least one was present,
            // which turns on Teams mode.
            var filteredArgs = args.Where(arg => !"/Daemon".Equals(arg)).ToArray();
            bool isTeamsMode = args.Length != filteredArgs.Length;
            if (isTeamsMode)
            {
                TeamsHelper.SetForTeams();
            }
            args = filteredArgs;
            var startupArguments = StartupArguments.Parse(args);

            string targetName = startupArguments.GetTargetName();
            bool isCalculateStatusTask = startupArguments.GetIsCalculateStatusTask();
            // Runs before GetCurrentClassLogger below, so the resolver and environment variables
            // are in place before the first logger is created. Until then s_log is null and
            // HandleException writes to the console instead.
            InternalSetupLogConfiguration(targetName, isCalculateStatusTask, isTeamsMode);
            
            s_log = LogManager.GetCurrentClassLogger();
            // Also reads the configuration section through the Configuration property, which fills
            // _cfg; RunHost later passes that field directly.
            prepareEnvironment();

            WaitHandle abortEventHandle = GetAbortEventHandle();
            try
            {
                // If both task switches are given, the remote daily task wins; each task mode
                // returns without starting the host.
                if (startupArguments.GetIsRemoteDailyTask())
                {
                    RunRemoteDailyTask(targetName, startupArguments.GetIsForced(), abortEventHandle);
                    return;
                }
                if (startupArguments.GetIsCalculateStatusTask())
                {
                    RunCalculateStatusTask(targetName, abortEventHandle);
                    return;
                }
                // The lock policy stays alive for the whole host run, so it remains valid while
                // the configuration manager uses it inside RunHost.
                using (var mutexLockPolicy = new MutexLockPolicy(ServiceConfiguration.HostConfigMutexName))
                {
                    var hostConfigurationManager = CreateOnlineInstanceConfigurationManager(mutexLockPolicy);
                    RunHost(targetName, hostConfigurationManager, abortEventHandle, isTeamsMode);
                }
            }
            finally
            {
                // The handle is disposed in every mode, including after a failure.
                if (abortEventHandle != null)
                {
                    abortEventHandle.Dispose();
                }
            }
        }
        catch (Exception exception)
        {
            HandleException(exception);
        }
    }

	static HostConfigurationManager<HostItemKey, InstanceConfiguration> CreateOnlineInstanceConfigurationManager(ILockPolicy lockPolicy)
    {
        // The lock is held while the store is built and the file may be created, so callers
        // sharing the lock do not both create it.
        using (var autoLock = new AutoLock(lockPolicy))
        {
            string hostConfigPath = ProductConfigurationHelper.GetHostConfigurationFileName(ProductInfo.Get());
            var store =
                new ContextStorageDecorator<string, HostConfiguration<InstanceConfiguration>>(
                    new XmlFileContextStorage<HostConfiguration<InstanceConfiguration>>(),
                    hostConfigPath);

            var configurationManager = new HostConfigurationManager<HostItemKey, InstanceConfiguration>(lockPolicy,
                                                                                                  store);
            // Create runs only when the XML file is missing; an existing file is left as is.
            if (!File.Exists(hostConfigPath))
                configurationManager.Create();
            return configurationManager;
        }
    }

    static ICreationPolicy<IEventLogWriter> GetEventLogWriterFactory(TeamsEventLogProcessor processor, bool justCaptureMode)
    {
        var throttlePeriod = TimeSpan.FromMilliseconds(Configuration.ErrorsThrottling.EventProcessingThrottlingTimeout);
        s_log.Info($"Using throttle period {throttlePeriod} for event log writer");

        // In Teams mode events go through the processor; otherwise they are throttled and written
        // directly. Both branches get the same throttle period and the same numeric argument.
        return justCaptureMode
            ? (ICreationPolicy<IEventLogWriter>)new TeamsEventLogWriterFactory(processor, throttlePeriod, 2010L)
            : new ThrottlingEventLogWriterFactory(throttlePeriod, 2010L, ProductInfo.Get());
    }

    static ICreationPolicy<IEventLogWriter> GetSitEventLogWriterFactory(TeamsEventLogProcessor processor, bool justCaptureMode)
    {
        return justCaptureMode
            ? (ICreationPolicy<IEventLogWriter>)new TeamsSitEventLogWriterFactory(processor)
            : new EventLogWriterFactory(ProductInfo.Get());
    }

    static void HandleException(Exception exception)
    {
        if (s_log != null)
            s_log.Fatal("Unexpected error", exception);
        else
            Console.WriteLine("Unexpected error: " + exception.ToString());
    }

    static void RunHost(string targetName, IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager, WaitHandle abortEventHandle, bool isTeamsMode)
    {
        using (var cancellationSource = new Ellavan.Spa.Common.CancellationTokenSource())
        using (var processor = new TeamsEventLogProcessor(targetName, configurationManager, cancellationSource.Token))
        using (var serviceHost = new SpaServiceHost(targetName,
                                                    configurationManager,
                                                    GetEventLogWriterFactory(processor, isTeamsMode),
                                                    GetSitEventLogWriterFactory(processor, isTeamsMode),
                                                    _cfg,
                                                    cancellationSource.Token))
        {
            try
            {
                if (isTeamsMode)
                {
                    processor.Start();
                }
                serviceHost.Open();
                // Without a shutdown event, the host runs until a key is pressed in the console.
                if (abortEventHandle != null)
                    Wait(abortEventHandle);
                else
                    RunConsole();
                // The token is canceled before Close, so work watching it starts stopping while
                // Close waits up to the default stop timeout. A TimeoutException from Close is
                // printed, not rethrown. The using blocks then dispose the host, the processor and
                // the token source, in that order.
                cancellationSource.Cancel();
                serviceHost.Close(ServiceConfiguration.DefaultStopTimeout);
            }
            catch (TimeoutException exception)
            {
                Console.WriteLine(exception.Message);
            }
        }
    }

    static void RunRemoteDailyTask(string targetName, bool isForced, WaitHandle abortEventHandle)
    {
        s_log.Info("Starting remote daily collection");
        try
        {
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            using (var reporter = new CollectorStatusNodeWriter(configServer, targetName, CollectorNodes.SharePointOnlineCollectorNodeName))
            {
                // Running is reported before the lock wait, again once the lock is held, during
                // the wait and on every status change, which keeps the node's time fresh during a
                // long run.
                ReportInProgress(reporter);
                s_log.Info("Waiting for the collector lock");
                using (Mutex mutex = AcquireCollectorMutex(targetName, reporter, abortEventHandle))
                {
                    try
                    {
                        ReportInProgress(reporter);
                        TimeSpan timeout = CollectorStatusBuilder.DefaultTimeout;
                        var waiter = new CollectorStatusWaiter(configServer, ConfigSubscriptionsMgrFactory.GetInstance(), targetName, abortEventHandle);
                        waiter.SetTimeout(timeout);
                        waiter.SetCanceled(true);
                        waiter.AddStatusChanged((sender, e) => ReportInProgress(reporter));
                        // Passing isForced here is the only difference from
                        // RunCalculateStatusTask.
                        CollectorStatus status = waiter.GetStatus(isForced);
                        // The final status is written with true as the last argument, while
                        // ReportInProgress passes false.
                        reporter.UpdateStatus(status, true, true);
                        s_log.Info("Remote daily collection completed");
                    }
                    finally
                    {
                        // Released in finally so that a canceled or failed wait does not leave the
                        // collector mutex held by this thread.
                        mutex.ReleaseMutex();
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation, whether from the mutex wait or from the waiter, is logged as
            // information, not as a failure.
            s_log.Info("Remote daily collection canceled");
        }
        catch (Exception exception)
        {
            s_log.Fatal("Remote daily collection failed", exception);
        }
    }

    static void RunCalculateStatusTask(string targetName, WaitHandle abortEventHandle)
    {
        s_log.InfoFormat("Starting collector status calculation");
        try
        {
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            using (var reporter = new CollectorStatusNodeWriter(configServer, targetName, CollectorNodes.SharePointOnlineCollectorNodeName))
            {
                ReportInProgress(reporter);
                s_log.Info("Waiting for the collector lock");
                using (Mutex mutex = AcquireCollectorMutex(targetName, reporter, abortEventHandle))
                {
                    try
                    {
                        ReportInProgress(reporter);
                        TimeSpan timeout = CollectorStatusBuilder.DefaultTimeout;
                        var waiter = new CollectorStatusWaiter(configServer, ConfigSubscriptionsMgrFactory.GetInstance(), targetName, abortEventHandle);
                        waiter.SetTimeout(timeout);
                        waiter.SetCanceled(true);
                        waiter.AddStatusChanged((sender, e) => ReportInProgress(reporter));
                        // Same flow as RunRemoteDailyTask, but with no forced collection.
                        CollectorStatus status = waiter.GetStatus();
                        reporter.UpdateStatus(status, true, true);
                        s_log.Info("Collector status calculation completed");
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            s_log.InfoFormat("Collector status calculation canceled");
        }
        catch (Exception exception)
        {
            s_log.Fatal("Collector status calculation failed", exception);
        }
    }

    static void ReportInProgress(CollectorStatusNodeWriter reporter)
    {
        // A fresh Running state with the current UTC time; repeated calls act as a heartbeat for
        // the status node.
        var status = new CollectorStatus() { State = "Running", Time = DateTime.UtcNow };
        reporter.UpdateStatus(status, true, false);
    }

    static Mutex AcquireCollectorMutex(string targetName, CollectorStatusNodeWriter reporter, WaitHandle abortEventHandle)
    {
        // The mutex name is derived from targetName, so runs for the same target wait on each
        // other, while different targets proceed independently.
        using (var mutexWrapper = WrappersHelper.CreateResourceWrapper(new Mutex(false, CollectorNodes.FormatAuditSystemMessage(targetName)), true))
        {
            // The mutex is first in the array, so index 0 means it was acquired and index 1 means
            // the abort handle fired.
            WaitHandle[] handles = abortEventHandle == null
                ? new WaitHandle[] { mutexWrapper.Get() }
                : new WaitHandle[] { mutexWrapper.Get(), abortEventHandle };

            int signaledIndex;
            // Each timeout of CollectorStatusBuilder.DefaultTimeout refreshes the Running status
            // and waits again, with no overall limit.
            while ((signaledIndex = WaitHandle.WaitAny(handles, (int)CollectorStatusBuilder.DefaultTimeout.TotalMilliseconds)) == WaitHandle.WaitTimeout)
                ReportInProgress(reporter);

            if (signaledIndex == 1)
                throw new OperationCanceledException();

            // Detach hands the acquired mutex to the caller, which releases and disposes it. On
            // the cancellation path the wrapper disposes it instead.
            return mutexWrapper.Detach();
        }
    }

    static void InternalSetupLogConfiguration(string targetName, bool isCalculateStatusTask, bool isTeamsMode)
    {
        SetupDataPathResolver(isTeamsMode);
        SetLogEnvironmentVariables(targetName, isCalculateStatusTask, isTeamsMode);
        // Status calculation keeps only Fatal and Error messages.
        if (isCalculateStatusTask)
        {
            SetNLogLevels(new List<NLog.LogLevel>() { NLog.LogLevel.Fatal, NLog.LogLevel.Error });
        }
        PrintEnvironmentPaths();
    }

    public static void SetLogEnvironmentVariables(string targetName, bool isCalculateStatusTask, bool isTeamsMode)
    {
        // Backslashes become slashes and trailing slashes are dropped before Path.Combine appends
        // the folder; in Teams mode a second folder is appended.
        string dataPath = ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs).Replace('\\', '/').TrimEnd('/');
        if (isTeamsMode)
        {
            dataPath = Path.Combine(dataPath, TeamsDateProcesserDataPath, TeamsTemporaryHostFolderName);
        }
        else
        {
            dataPath = Path.Combine(dataPath, TeamsDateProcesserDataPath);
        }
        // Both values are set for this process only, before any logger is created in Main.
        Environment.SetEnvironmentVariable(SpaOnlineHostDataPathEnvironmentVariableName, dataPath, EnvironmentVariableTarget.Process);
        Environment.SetEnvironmentVariable(SpaOnlineHostConfigSectionEnvironmentVariableName, targetName, EnvironmentVariableTarget.Process);
    }

	static void SetNLogLevels(List<NLog.LogLevel> levelsToEnable)
	{
		// Each rule loses every level that is not in the list, so a rule enabled for Info through
		// Fatal keeps only Error and Fatal. No rule gains a level.
		foreach (var rule in NLog.LogManager.Configuration.LoggingRules)
			foreach (var level in rule.Levels.Except(levelsToEnable))
				rule.DisableLoggingForLevel(level);
	}

    private static void SetupDataPathResolver(bool isTeamsMode)
    {
        IDataPathResolver dataPathResolver;
        if (isTeamsMode)
            dataPathResolver = new TeamsDataPathResolver();
        else
            dataPathResolver = RegistryDataPathResolver.CreateInstance();
        // Must run before SetLogEnvironmentVariables and PrintEnvironmentPaths, which both read
        // ProductConfigurationHelper.DataPathResolver.
        ProductConfigurationHelper.DataPathResolver = dataPathResolver;
    }

    static void prepareEnvironment()
    {
        // Applies the TLS settings from the configuration section to ServicePointManager, for all
        // later connections in this process.
        OnlineCollectorConfigLoader.ApplyTlsSettings(Configuration.ServicePointProperties);
        s_log.Info($"Supported SSL/TLS protocols are set to {ServicePointManager.SecurityProtocol}");
    }

    private static void PrintEnvironmentPaths()
    {
        // Only writes trace output; a resolver failure is traced with a permissions hint, and
        // startup continues.
        try
        {
            string encryptionError = "Registry encryption key: " + ProductConfigurationHelper.DataPathResolver.GetBaseDataPath() + "\\";
            Trace.TraceInformation(encryptionError);

            string logsPath = WellKnownDataPath.Logs + "=" + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs) + "\\";
            Trace.TraceInformation(logsPath);

            string shortTermPath = WellKnownDataPath.ShortTerm + "=" + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm) + "\\";
            Trace.TraceInformation(shortTermPath);
        }
        catch (Exception ex)
        {
            Trace.TraceError(
                string.Format(
                    "{0}{1}Error while resolving paths from data path resolver: {2}",
                    "Check the Program Data folder security settings and allow users to create folders and files (recursively) in it",
                    Environment.NewLine,
                    ex.ToString()));
        }
    }

    /// <returns>The event handle. Can be null if information is not exist.</returns>
	static WaitHandle GetAbortEventHandle()
    {
        WaitHandle eventHandle = null;
        string handle = null;
        try
        {
            // The variable holds the handle value as decimal text, parsed with the invariant
            // culture. A missing variable gives null with a warning; any parse or duplication
            // failure is also logged and gives null.
            handle = Environment.GetEnvironmentVariable(AbortEventHandleName);
            if (handle == null)
            {
                s_log.Warn("Shutdown event not exists");
                eventHandle = null;
                return eventHandle;
            }
            
            // The inherited handle is owned by this SafeWaitHandle and closed when the using ends;
            // only the duplicate made in GetEventWaitHandle survives.
            using (var safeWaitHandle =
                new SafeWaitHandle(new IntPtr(Convert.ToInt64(handle, CultureInfo.InvariantCulture)), true))
                eventHandle = GetEventWaitHandle(safeWaitHandle);
        }
        catch (Exception exception)
        {
            s_log.Warn("Cannot get shutdown event" + (handle ?? "<missing>"), exception);
            eventHandle = null;
        }

        return eventHandle;
    }

    static EventWaitHandle GetEventWaitHandle(SafeWaitHandle safeWaitHandle)
    {
        // The AutoResetEvent only serves as a container: its handle is replaced by the duplicate,
        // and Detach keeps the wrapper from disposing it on success.
        using (var resourceWrapper = WrappersHelper.CreateResourceWrapper(new System.Threading.AutoResetEvent(false), true))
        {
            resourceWrapper.Get().SafeWaitHandle = Utils.DuplicateCurrentProcessHandle(safeWaitHandle);
            return resourceWrapper.Detach();
        }
    }

    static void Wait(WaitHandle handle)
    {
        try
        {
            // Blocks with no timeout until the shutdown event is signaled.
            handle.WaitOne();
            s_log.Info("Received shutdown command");
        }
        catch (Exception exception)
        {
            // NOTE: exception will be logged by <see cref="Main"/> method upper on stack
            s_log.Warn("AbortEvent thrown exception, shutdown is not handled", exception);
            // Rethrown so that Main logs it as fatal; this skips serviceHost.Close in RunHost,
            // though the using blocks still dispose the host.
            throw;
        }
    }

    static void RunConsole()
    {
        Console.WriteLine(Resources.PressAnyKeyMessage);
        Console.ReadKey();
    }

    static ConfigSectionHandler Configuration
    {
        get
        {
            // Read lazily on first access; if the section is absent, the field stays null and the
            // lookup repeats on every access.
            if (_cfg == null)
            {
                _cfg =
                    (ConfigSectionHandler)ConfigurationManager.GetSection("spaOnlineHostConfiguration");

            }
            return _cfg;
        }
    }
    static ConfigSectionHandler _cfg;
}
