/*
 * Entry point of a session generator. It reads the arguments, names tracing after the Guid target,
 * checks the license, waits ten seconds and then runs a state-in-time session manager for that
 * target. When a target is given, a status updater reports progress while the sessions run, and
 * afterwards it writes a Completed or Error status for each session. Any exception is traced,
 * appended as a health warning and written as an Error status if the updater exists. The
 * cancellation checker is stopped on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Common.Logger.Client;
using Ellavan.Common.SitLib.Management;
using Ellavan.Common.SitLib.Management.Database;
using Ellavan.Common.SitLib.Management.Utils;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.SitProcessing.Database;
using Ellavan.Vma.SitProcessing.Sessions;
using Ellavan.Vma.SitProcessing.Util;


internal static class Launcher
{
    private static void Main(string[] args)
    {
        string compName = null;
        CommandLine arguments = null;

        StatusUpdater statusUpdater = null;
        // Filled in through the out argument of WatchCancellation and stopped in the finally
        // block.
        CancelChecker checker = null;
        CancellationTokenWrapper ctWrapper = null;
        try
        {
            // Add handlers for unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException += AppCommon.CurrentDomainOnUnhandledException;
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

            var dataPathResolver = RegistryDataPathResolver.CreateInstance();
            arguments = new CommandLine(args);
            // Null unless the first argument is a Guid; it names the log file, the global mutex
            // and the status updater.
            compName = arguments.GetTargetId();

            InitializeTracing(compName, null, dataPathResolver);

            // Invalid arguments are logged as such before the early return.
            arguments.LogArguments(!arguments.HasValidTarget());
            if (!arguments.HasValidTarget())
            {
                return;
            }

            if (!AppCommon.CheckLicense())
            {
                return;
            }

            // CleanUpData without a Guid target passes validation but ends here, before any
            // cancellation watch or session work.
            if (arguments.HasNoSessionOption() && (compName == null))
            {
                const string Msg = "zero session generator started in update groupguid in config complete state so it stopped";
                Trace.TraceInformation(Msg);
                return;
            }

            // The out parameter fills checker, which the finally block stops.
            ctWrapper =
                new CancellationTokenWrapper(
                    AppCommon.WatchCancellation(!string.IsNullOrEmpty(compName), out checker));

            var configServer = ConfigServerFactory.GetInstance();

            var sitCollectorFilePathsStorage =
                new StorageSessionHandler(CollectorConfigStorePaths.GetCollectorSitPath(dataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm)));

            VerboseTracer.OnMessageLogged += Logger.TraceVerbose;

            // Health-log errors raised during processing become health records through
            // LogMessageWithErrorCode.
            HealthLogTracer.OnTrace += (name, origin, code, msgParam) => LogMessageWithErrorCode(name, origin, code, msgParam);

            TraceHelper.TraceDebug("Start Sit.ZeroSession");

            // 10 000 ms delay. When a wait handle exists, WaitOne can return early if the handle
            // is signalled; otherwise the thread sleeps the full time.
            int time = 10 * 1000;
            if (ctWrapper.WaitHandle != null)
            {
                ctWrapper.WaitHandle.WaitOne(time);
            }
            else
            {
                System.Threading.Thread.Sleep(time);
            }

            // State is always set, and ZeroStateInTime adds ZeroState, so both session kinds run.
            SessionType sessionType = SessionType.State;
            if (arguments.HasOptionFlag())
            {
                sessionType |= SessionType.ZeroState;
            }

            // The handler factory lambda captures the statusUpdater variable, not its current null
            // value, so handlers created after it is assigned below receive the updater. The name
            // lambda maps each set flag to a name: State|ZeroState for container Id X gives
            // "State_X" and "ZeroState_X", and Real adds "Global\X". No matching flag throws.
            var stateInTimeSessionManager = new StateInTimeSessionManager(
                configServer,
                CollectorConfigStorePaths.CollectorGuid,
                sitCollectorFilePathsStorage,
                container => new DatabaseSessionHandler(container, ctWrapper, statusUpdater),
                (container, sessionTypeEx) =>
                {
                    var list = new List<string>();
                    if ((sessionTypeEx & SessionType.Real) != 0)
                    {
                        list.Add(GetMutexName(container.Id.ToString()));
                    }

                    if ((sessionTypeEx & SessionType.State) != 0)
                    {
                        list.Add("State_" + container.Id.ToString());
                    }

                    if ((sessionTypeEx & SessionType.ZeroState) != 0)
                    {
                        list.Add("ZeroState_" + container.Id.ToString());
                    }

                    if (list.Count == 0)
                    {
                        throw new ArgumentException(string.Format("Invalid session type {0}", sessionTypeEx));
                    }

                    return list;
                },
                ctWrapper.CancellationToken);

            if (compName != null)
            {
                // The updater is constructed while the target's global mutex is held, and the
                // mutex is released when the using block ends.
                using (SitMutex.Lock(GetMutexName(compName), ctWrapper.CancellationToken))
                {
                    statusUpdater = new StatusUpdater(compName, ctWrapper.CancellationToken, StatusUpdater.SITUploadStatusNodeName, null);
                }
            }

            if (compName != null)
            {
                // statusUpdater was assigned in the block above, because the condition is the
                // same.
                statusUpdater.SetUpdateMode(UpdateStatusMode.AllBundles);

                statusUpdater.StartAsync();
                // The finally block stops the updater even when Start throws.
                try
                {
                    stateInTimeSessionManager.Start(sessionType, compName);
                }
                finally
                {
                    statusUpdater.Stop();
                }

                Dictionary<string, bool> sessionStatuses;
                // Status maps each target to a dictionary of session names, where true means that
                // session failed.
                if (stateInTimeSessionManager.Status.TryGetValue(compName, out sessionStatuses))
                {
                    if (sessionStatuses != null)
                    {
                        // For {A: false, B: true} this traces "A - Completed; B - Error; " and
                        // writes an overall Error.
                        Trace.TraceInformation("Session statuses: " + sessionStatuses.Aggregate(
                            string.Empty,
                            (current, pair) => current + pair.Key + " - " + (pair.Value ? StatusUpdater.Error : StatusUpdater.Completed) + "; "));

                        var status = sessionStatuses.Values.Any(failed => failed) ? StatusUpdater.Error : StatusUpdater.Completed;
                        statusUpdater.WriteStatus(
                            status,
                            sessionStatuses.ToDictionary(
                                pair => pair.Key,
                                pair => pair.Value ? StatusUpdater.Error : StatusUpdater.Completed));
                    }
                    else
                    {
                        Trace.TraceInformation("Session statuses are empty");
                        statusUpdater.ClearStatus();
                    }
                }
                else
                {
                    Trace.TraceInformation("Session statuses were not found");
                    statusUpdater.ClearStatus();
                }
            }
            else
            {
                // Without a target the manager runs with a null id and no status reporting.
                stateInTimeSessionManager.Start(sessionType, compName);
            }

            return;
        }
        catch (Exception ex)
        {
            Trace.TraceError($"Exception occurred: {ex}");
            var message = string.Format(ResourceStrings.GetMessageText(), ex.Message);

            AppCommon.GetHealthDataProvider(true, null)
                     ?.AppendRecord(EventsHelper.GetCommonWarningWithoutMo(message));

            // statusUpdater is still null if the failure happened before it was created, so only
            // the trace and health record remain.
            statusUpdater?.WriteStatus(StatusUpdater.Error);
        }
        finally
        {
            // checker is null if the failure happened before WatchCancellation ran.
            checker?.Stop();
        }
    }

    private static string GetMutexName(string compName)
    {
        // The "Global\" prefix puts the named mutex in the global kernel namespace, so it is
        // shared across Windows sessions.
        return @"Global\" + compName;
    }

    private static void LogMessageWithErrorCode(string compName, string sitName, HealthLogTracer.ErrorCode code, string[] msgParam)
    {
        // The message parameters fill the resource message template, and sitName selects the
        // health data provider.
        string message = string.Format(ResourceStrings.GetMessageText(), msgParam);

        IHealthDataProvider provider = AppCommon.GetHealthDataProvider(true, sitName);
        provider?.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(message));
    }

    /// <summary>
    /// The log file is named as the assembly name plus "_collectionId" when present, plus
    /// "_sitName" when it is non-empty. With collectionId G and no sitName, this gives
    /// "&lt;assembly&gt;_G".
    /// </summary>
    public static void InitializeTracing(string collectionId, string sitName, IDataPathResolver dataPathResolver)
    {
        var appName = Assembly.GetExecutingAssembly().GetName().Name;
        if (collectionId != null)
        {
            appName += $"_{collectionId}";
        }

        var logFilePrefix = string.IsNullOrEmpty(sitName) ? string.Empty : $"_{sitName}";

        var logFileName = appName + logFilePrefix;
        TraceHelper.InitTracing(dataPathResolver.ResolveDataPath(WellKnownDataPath.Logs + "\\" + ProductInfo.Get().ProductName), logFileName);

        Trace.TraceInformation("Started: " + Assembly.GetEntryAssembly().FullName);

        // Failures while resolving these paths for the diagnostic traces are ignored, so tracing
        // setup still completes.
        try
        {
            Trace.TraceInformation("Basedir -> " + dataPathResolver.GetBaseDataPath() + "\\");
            Trace.TraceInformation(WellKnownDataPath.Logs + " path: " + dataPathResolver.ResolveDataPath(WellKnownDataPath.Logs) + "\\");
            Trace.TraceInformation(WellKnownDataPath.ShortTerm + " path: " + dataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm) + "\\");
        }
        catch(Exception)
        {
        }
    }

    /// <summary>
    /// Writes a single trace line when the process exits.
    /// </summary>
    private static void OnProcessExit(object sender, EventArgs eventArgs)
    {
        Trace.TraceInformation("Sit.ZeroSession appdomain UnhandledException");
    }
}
