/*
 * Runs one data-collection pass for the client host named by the first argument. It parses
 * switches and may send usage statistics. It then takes per-host named locks, starts tracing,
 * loads the host configuration and hands everything to DataCollector.Collect. Three static
 * ExclusiveAccess fields hold the SIT, short and summary locks, shared between Main and the lock
 * helpers. When a lock is already held, the process may block until it is free and then restart
 * tracing. Every exit passes through the finally block, which releases locks, stops cancellation
 * watching and reports the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Ellavan.AuditCore;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Api;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.Common.UsageStatistics;
using Ellavan.Vma.Host.Properties;
using SCMLib.StateInTime.Library.Common.Threading;
using Ellavan.Common.DataPathResolver;
using System.Threading;

internal static class CollectorProgram
{
    /// <summary>
    /// These three fields are created lazily by LockApplication or LockSummaryApplication and
    /// disposed by Main. They are set back to null after Dispose, so a later lock call builds a
    /// fresh instance.
    /// </summary>
    static ExclusiveAccess _lockerShort;
    static ExclusiveAccess _lockerSIT;
    static ExclusiveAccess _lockerSummary;

    static void Main(string[] args)
    {
        HostInfo hostInfo = null;
        CancelChecker cancelChecker = null;
        IHealthDataProvider healthDataProvider = null;
        IResultCollector resultCollector = null;
        StatusUpdater statusUpdater = null;
        // Starts as Error so any exit before Collect returns is reported as a failure.
        // Cancellation adds Cancelled to this value.
        CollectResult collectResult = CollectResult.Error;
        try
        {
            // Sends Windows Forms thread exceptions to OnThreadException instead of a dialog.
            // Together with the AppDomain handler, this means any unhandled exception is traced
            // and ends the process with exit code -1.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += CollectorProgram.OnThreadException;
            AppDomain.CurrentDomain.UnhandledException += CollectorProgram.CurrentDomain_UnhandledException;
            // This handler only writes a trace entry as the process exits.
            AppDomain.CurrentDomain.ProcessExit += ((EventHandler)delegate { Trace.TraceInformation(Resources.ExitKilled); });

            var hostParameters = new CommandLine(args);
            IDataPathResolver dataPathResolver;
            // The fourth-switch branch runs under a guard that exits the process if another
            // instance holds it. It validates input and, when usage statistics are enabled, sends
            // them. Failures while sending are traced and do not stop the run.
            if (hostParameters.HasFourthSwitch())
            {
                using (new SingleInstanceGuard(Resources.ApplicationGroupName))
                {
                    dataPathResolver = GetVmaListsDataPathResolver();
                    if (!hostParameters.IsValidInput())
                    {
                        hostParameters.LogMessage(false);
                        return;
                    }

                    try
                    {
                        var apiTempPath = CollectorConfigStorePaths.GetCollectorOwnPath(
                            dataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm));

                        using (var configurationManager = new Ellavan.Vma.Common.Configurations.ConfigurationManager(ConfigServerFactory.GetInstance(), apiTempPath))
                        {
                            if (configurationManager.IsUsageStatisticsEnabled())
                            {
                                UsageStatisticsSender.Send(new VmaListsUsageStatistics().CheckResourceFilesChange(apiTempPath), null, null);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError(String.Format(Resources.FailSendUsageStatisticsMessage, e));
                    }
                }

                // When args holds a single element, the run ends after this branch; with more
                // arguments it continues into data collection.
                if (args.Length == 1)
                {
                    return;
                }
            }
            var vmaClientHost = hostParameters.FirstArgumentOrEmpty();
            var isSIT = hostParameters.HasFirstSwitch();
            // Non-SIT runs pause first: 2 seconds with the sixth switch, 3 seconds otherwise.
            if (!isSIT)
            {
                if (hostParameters.HasSixthSwitch())
                {
                    System.Threading.Thread.Sleep(2000);
                }
                else
                {
                    System.Threading.Thread.Sleep(3000);
                }
            }
            var cancelToken = CancellationToken.None;
            // With no switches, needShort is true and needSummary false. With only the third
            // switch it is the reverse. With the sixth switch both are true. With only the fifth
            // switch both are false. A SIT run always sets both false.
            var needShort = !isSIT && (hostParameters.HasSixthSwitch() || (!hostParameters.HasThirdSwitch() && !hostParameters.HasFifthSwitch()));
            var needSummary = !isSIT && (hostParameters.HasSixthSwitch() || hostParameters.HasThirdSwitch());
            var SIT_AlreadyLocked = false;
            var short_AlreadyLocked = false;
            var summary_AlreadyLocked = false;

            // Lock probing, tracing setup and configuration loading all happen inside this block.
            // The ExclusiveAccess created here is disposed when the block ends, including on the
            // early returns, before collection starts.
            using (new ExclusiveAccess("Global\\VmaCollector.instance.singleton.lock", cancelToken, true))
            {
                // Each probe returns true when its lock could not be taken, so the *_AlreadyLocked
                // flags mean another holder exists. The short lock is probed only for non-SIT
                // runs, and the summary lock only for SIT or sixth-switch runs.
                SIT_AlreadyLocked = LockApplication(vmaClientHost, cancelToken, false, true);
                short_AlreadyLocked = !isSIT && LockApplication(vmaClientHost, cancelToken, false, false);
                summary_AlreadyLocked = isSIT || hostParameters.HasSixthSwitch() ? LockSummaryApplication(vmaClientHost, cancelToken, false) : false;

                // gotLock is set when the SIT lock is held elsewhere and the sixth switch is
                // absent; such a run logs and returns below. lockedString is the log-file suffix:
                // "SIT" in that case, "Short" when any other probe failed, and empty otherwise.
                var gotLock = SIT_AlreadyLocked && !hostParameters.HasSixthSwitch();
                var lockedSomeLock = !gotLock && (SIT_AlreadyLocked || short_AlreadyLocked || summary_AlreadyLocked);
                var lockedString = gotLock ? "SIT" : lockedSomeLock ? "Short" : string.Empty;

                // Invalid input still gets tracing, without the host in the log file name, so the
                // message can be logged before returning.
                if (!hostParameters.IsValidInput())
                {
                    CreateTracing(isSIT, lockedString, out dataPathResolver);
                    hostParameters.LogMessage(true);
                    return;
                }
                var currentActivityId = CreateTracing(isSIT, vmaClientHost, lockedString, out dataPathResolver);
                hostParameters.LogMessage(false);

                // From here the token comes from the cancellation watcher. The lock objects built
                // during the probes above were constructed with CancellationToken.None.
                cancelToken = AppCommon.WatchCancellation(true, out cancelChecker);
                Trace.TraceInformation(String.Format(Resources.CreateDataCollectingActivitiesFormat,
                    SIT_AlreadyLocked,
                    !isSIT ? String.Format(Resources.SummaryLockStatusFormat, short_AlreadyLocked) : string.Empty,
                    (isSIT || hostParameters.HasSixthSwitch()) ? String.Format(Resources.DiagramDataLockStatusFormat, summary_AlreadyLocked) : string.Empty));

                if (gotLock)
                {
                    Trace.TraceInformation((SIT_AlreadyLocked ? Resources.SITHaveStarted : Resources.SITHaveBeenLocked) + Resources.ExitGotSIT);
                    return;
                }

                // A provider exists before the host configuration is loaded, so the outer catch
                // can record a failure in LoadHostConfiguration. It is replaced once the managed
                // object name is known.
                healthDataProvider = AppCommon.GetHealthDataProvider(false, null, null);
                // Node precedence is SIT, then short, then summary, then statistics; for example,
                // a third-switch-only run uses SummariesStatusNodeName. This updater covers
                // configuration loading, so a failure there still gets a status written. The
                // branches below replace it.
                statusUpdater = new StatusUpdater(vmaClientHost, cancelToken, isSIT ? StatusUpdater.SITStatusNodeName : needShort ? StatusUpdater.DefaultStatusNodeName : needSummary ? StatusUpdater.SummariesStatusNodeName : StatusUpdater.StatisticStatusNodeName, null);

                //  загружаем конфигурацию host'а
                hostInfo = LoadHostConfiguration(vmaClientHost, dataPathResolver);
                healthDataProvider = AppCommon.GetHealthDataProvider(isSIT, hostInfo.ManagedObjectName, null);

                if (isSIT && !hostInfo.StateInTimeConfiguration.Enabled)
                {
                    Trace.TraceInformation(Resources.ExitSITDisabled);
                    return;
                }

                // For short runs with SIT enabled, the updater also receives the SIT and
                // SIT-upload node names. The result collector built below wraps this updater.
                if (needShort || isSIT)
                {
                    statusUpdater = new StatusUpdater(vmaClientHost, cancelToken, isSIT ? StatusUpdater.SITStatusNodeName : StatusUpdater.DefaultStatusNodeName, isSIT ? null : hostInfo.StateInTimeConfiguration.Enabled ? new[] { StatusUpdater.SITStatusNodeName, StatusUpdater.SITUploadStatusNodeName } : null);
                    // SIT runs start their updater later, after leaving the lock block.
                    if (!isSIT)
                    {
                        statusUpdater.StartAsync();
                    }

                    // A sixth-switch SIT run returns here when the previous status lists items,
                    // none of them both in scope and marked Error, and that status is under 24
                    // hours old or its time does not parse. The second switch overrides this.
                    // Example: a status written 10 hours ago with no in-scope Error ends the run
                    // with ExitPreviousIncomplete.
                    if (isSIT && hostParameters.HasSixthSwitch() &&
                        statusUpdater.InitialItemsStatus.Count() > 0 &&
                        !statusUpdater.InitialItemsStatus.Any(p => hostInfo.ScopeItemsNames.ContainsKey(p.Key) && p.Value == StatusUpdater.Error))
                    {
                        if (!DateTime.TryParse(statusUpdater.InitialStatusDateTime, out DateTime initialStatusDateTime) ||
                            DateTime.UtcNow - initialStatusDateTime < TimeSpan.FromHours(24))
                        {
                            if (!hostParameters.HasSecondSwitch())
                            {
                                Trace.TraceInformation(Resources.ExitPreviousIncomplete);
                                return;
                            }

                            Trace.TraceInformation(Resources.ExitStartMeAnywayKeyIsSet);
                        }
                    }

                    resultCollector = CreateResultCollector(statusUpdater, hostInfo.ScopeItemsNames.Keys);
                }
                else if (needSummary || hostParameters.HasFifthSwitch())
                {
                    statusUpdater = new StatusUpdater(vmaClientHost, cancelToken, needSummary ? StatusUpdater.SummariesStatusNodeName : StatusUpdater.StatisticStatusNodeName, null);
                }

                // Reaching here with SIT_AlreadyLocked implies the sixth switch, since gotLock
                // would have returned earlier. The process blocks until the SIT lock is free, then
                // starts tracing again with no file-name suffix and takes the new activity id.
                if (SIT_AlreadyLocked)
                {
                    Trace.TraceInformation(Resources.ExitGatheringAlreadyInProcess);
                    LockApplication(vmaClientHost, cancelToken, true, true);
                    currentActivityId = RunHost(isSIT, vmaClientHost, string.Empty, dataPathResolver, currentActivityId);
                    hostParameters.LogMessage(false);
                }

                // Without the sixth switch, the SIT lock taken by a successful probe is released
                // here instead of being held through collection.
                if (!hostParameters.HasSixthSwitch())
                {
                    _lockerSIT?.Dispose();
                    _lockerSIT = null;
                }

                // Same wait-then-retrace pattern for the short lock; short_AlreadyLocked can only
                // be true for non-SIT runs.
                if (short_AlreadyLocked)
                {
                    Trace.TraceInformation(Resources.ExitGatheringAlreadyRunning);
                    LockApplication(vmaClientHost, cancelToken, true, false);
                    currentActivityId = RunHost(isSIT, vmaClientHost, string.Empty, dataPathResolver, currentActivityId);
                    hostParameters.LogMessage(false);
                }

                // Sixth-switch runs drop the short lock before collecting. They keep the SIT lock
                // and any summary lock until the finally block.
                if (hostParameters.HasSixthSwitch())
                {
                    _lockerShort?.Dispose();
                    _lockerShort = null;
                }

                // Same wait-then-retrace pattern for the summary lock.
                if (summary_AlreadyLocked)
                {
                    Trace.TraceInformation(Resources.ExitGatheringAlreadyRunningSummary);
                    LockSummaryApplication(vmaClientHost, cancelToken, true);
                    currentActivityId = RunHost(isSIT, vmaClientHost, string.Empty, dataPathResolver, currentActivityId);
                    hostParameters.LogMessage(false);
                }
            }

            // A cancellation requested during the lock phase ends the run here, through the
            // OperationCanceledException handler.
            cancelToken.ThrowIfCancellationRequested();

            // SIT, summary and fifth-switch runs start their updater here, after leaving the lock
            // block.
            if (isSIT || needSummary || hostParameters.HasFifthSwitch())
            {
                statusUpdater.StartAsync();
            }

            // When a result collector exists, the finally block reports only through
            // resultCollector.Finish and not also through WriteStatus.
            if (resultCollector != null)
            {
                statusUpdater = null;
            }

            IApiInfoCollection requiredApi = ApiInfoFactory.CreateApiInfoCollection();
            var host = new DataCollector(vmaClientHost,
                                    hostInfo,
                                    FactoryLicenseManager(),
                                    dataPathResolver,
                                    requiredApi,
                                    healthDataProvider,
                                    resultCollector,
                                    cancelToken,
                                    needShort,
                                    isSIT,
                                    needSummary,
                                    hostParameters.HasFifthSwitch());

            // The sixth switch is passed to Collect, and its return value replaces the initial
            // Error result.
            collectResult = host.Collect(hostParameters.HasSixthSwitch());
        }
        catch (OperationCanceledException)
        {
            Trace.TraceError("Data collection has been cancelled.");
            collectResult |= CollectResult.Cancelled;
        }
        catch (Exception e)
        {
            // The full exception goes to the trace. The health record carries only the message and
            // is written only when a provider was created before the failure.
            Trace.TraceError(String.Format("Data collection failed: {0}", e));
            var errorDescription = String.Format(Resources2.GetResourceString10(), e.Message);
            if (healthDataProvider != null)
            {
                healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(errorDescription));
            }
        }
        finally
        {
            // Locks are released first, then cancellation watching stops, then the final result is
            // reported. Each step tolerates members left null by an early return.
            _lockerShort?.Dispose();
            _lockerSIT?.Dispose();
            _lockerSummary?.Dispose();
            cancelChecker?.Stop();
            if (resultCollector != null)
            {
                resultCollector.Finish(collectResult);
            }
            statusUpdater?.WriteStatus(collectResult);
        }
    }

    /// <summary>
    /// Probes or waits on the per-host SIT or short lock. The lock name is ApplicationGroupName
    /// plus the host, with ".NETFramework" replaced by ".SIT.NETFramework" or
    /// ".Short.NETFramework", so the two modes use different locks. With justLock it blocks in Lock
    /// and returns false; otherwise it returns true only when TryLock fails.
    /// </summary>
    private static bool LockApplication(string vmaClientHost, CancellationToken cancelToken,
        bool justLock, bool isSITMode)
    {
        var instanceMutextName = Resources.ApplicationGroupName + vmaClientHost;

        if (isSITMode)
        {
            if (_lockerSIT == null)
            {
                var singleInstance = new SingleInstance(instanceMutextName.Replace(".NETFramework", ".SIT.NETFramework"));
                _lockerSIT = new ExclusiveAccess(singleInstance, cancelToken);
            }

            if (justLock)
            {
                _lockerSIT.Lock();
                return false;
            }
            return !_lockerSIT.TryLock();
        }
        else
        {
            if (_lockerShort == null)
            {
                var singleInstance = new SingleInstance(instanceMutextName.Replace(".NETFramework", ".Short.NETFramework"));
                _lockerShort = new ExclusiveAccess(singleInstance, cancelToken);
            }

            if (justLock)
            {
                _lockerShort.Lock();
                return false;
            }
            return !_lockerShort.TryLock();
        }
    }

    /// <summary>
    /// Summary counterpart of LockApplication, named ApplicationGroupSummaryName plus the host with
    /// no replacement; its return values follow the same rule.
    /// </summary>
    private static bool LockSummaryApplication(string vmaClientHost, CancellationToken cancelToken, bool justLock)
    {
        var instanceMutextName = Resources.ApplicationGroupSummaryName + vmaClientHost;
        if (_lockerSummary == null)
        {
            var singleInstance = new SingleInstance(instanceMutextName);
            _lockerSummary = new ExclusiveAccess(singleInstance, cancelToken);
        }

        if (justLock)
        {
            _lockerSummary.Lock();
            return false;
        }
        return !_lockerSummary.TryLock();
    }

    /// <summary>
    /// Both handlers trace the exception and terminate the process with exit code -1.
    /// </summary>
    private static void OnThreadException(object sender, ThreadExceptionEventArgs t)
    {
        Trace.TraceError(String.Format(Resources.CriticalUnhandlexException, t.Exception));
        Environment.Exit(-1);
    }

    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Trace.TraceError(String.Format(Resources.CriticalUnhandlexException, e.ExceptionObject));
        Environment.Exit(-1);
    }

    /// <summary>
    /// Overload for runs without a host name, whose log file names then omit the host part.
    /// </summary>
    private static Guid CreateTracing(bool isSIT, string fileNameSuffix, out IDataPathResolver dataPathResolver)
    {
        return CreateTracing(isSIT, string.Empty, fileNameSuffix, out dataPathResolver);
    }

    /// <summary>
    /// Gets the registry-based resolver, starts tracing, then logs the resolved paths. It returns
    /// the activity id produced by TraceHelper.InitTracing.
    /// </summary>
    private static Guid CreateTracing(bool isSIT, string vmaClientHost, string fileNameSuffix,
        out IDataPathResolver dataPathResolver)
    {
        dataPathResolver = GetVmaListsDataPathResolver();
        var currentActivityId = RunHost(isSIT, vmaClientHost, fileNameSuffix, dataPathResolver, null);
        InitConfiguration(dataPathResolver);

        return currentActivityId;
    }

    /// <summary>
    /// Builds the trace file mask from the assembly name, an optional ".SIT", the host and the
    /// suffix. Example: assembly A, SIT run, host srv, suffix Short gives
    /// A.SIT-srv.{0:yyyyMMdd}.Short.log{1}; with no host and no suffix it gives
    /// A.SIT.{0:yyyyMMdd}.log{1}. Logs go under the Logs path joined with the product name.
    /// </summary>
    private static Guid RunHost(bool isSIT, string vmaClientHost, string fileNameSuffix, 
        IDataPathResolver lists_dataPathResolver, Guid? currentActivityId)
    {
        var suffix = string.IsNullOrEmpty(fileNameSuffix)
            ? string.Empty
            : "." + fileNameSuffix;
        var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
        var postfix = isSIT
            ? ".SIT"
            : string.Empty;
        var tracesFilePrefix = assemblyName + postfix;
        var completeTracesFileMask = string.IsNullOrEmpty(vmaClientHost)
            ? tracesFilePrefix + ".{0:yyyyMMdd}" + suffix + ".log{1}"
            : tracesFilePrefix + "-" + vmaClientHost + ".{0:yyyyMMdd}" + suffix + ".log{1}";
        return TraceHelper.InitTracing(lists_dataPathResolver.ResolveDataPath(WellKnownDataPath.Logs + "\\" + 
            ProductInfo.Get().ProductName), completeTracesFileMask);
    }

    /// <summary>
    /// Path logging only informs: any exception is traced and swallowed, so it cannot stop the run.
    /// </summary>
    private static void InitConfiguration(IDataPathResolver dataPathResolver)
    {
        try
        {
            Trace.TraceInformation(@"User Group: " + dataPathResolver.GetBaseDataPath() + ".");

            var traceInfo = WellKnownDataPath.Logs + ": " +
                dataPathResolver.ResolveDataPath(WellKnownDataPath.Logs) + ".";
            Trace.TraceInformation(traceInfo);

            var traceInfoTmp = WellKnownDataPath.ShortTerm + ": " +
                dataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm) + ".";
            Trace.TraceInformation(traceInfoTmp);
        }
        catch (Exception e)
        {
            Trace.TraceError(String.Format("{0}{1}{2}", "Failed to write data path information.", Environment.NewLine, e));
        }
    }

    /// <summary>
    /// The configuration manager is given the short-term data path and is disposed before the
    /// HostInfo is returned.
    /// </summary>
    private static HostInfo LoadHostConfiguration(string clientHostName, IDataPathResolver dataPathResolver)
    {
        HostInfo hostInfo;
        using (var configurationManager = new Ellavan.Vma.Common.Configurations.ConfigurationManager(
            ConfigServerFactory.GetInstance(),
            dataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm)))
        {
            hostInfo = configurationManager.GetConfiguration(clientHostName);
        }

        return hostInfo;
    }

    private static ILicenseManager FactoryLicenseManager()
    {
        return new LicenseManager(ConfigServerFactory.GetInstance());
    }

    private static IDataPathResolver GetVmaListsDataPathResolver()
    {
        return RegistryDataPathResolver.CreateInstance();
    }

    /// <summary>
    /// The result collector receives the updater and the in-scope item names; Main later calls
    /// Finish on it with the final result.
    /// </summary>
    private static IResultCollector CreateResultCollector(StatusUpdater statusUpdater, IEnumerable<string> scopeItemNames)
    {
        return new ResultCollector(statusUpdater, scopeItemNames);
    }
}
