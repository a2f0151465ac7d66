/*
 * Runs one collection task for a host service and reports the outcome as CollectResult flags.
 * Collect drives every step in order: it checks the license, removes items listed in a map file,
 * and runs a ProcessRunner for each scope in parallel. A scope that fails is rerun with each
 * fallback API directory in turn. It then sends a notification e-mail and flushes usage
 * statistics. Unless activity records are being collected, each run's result is appended to a task
 * result file under hostInfo.SavePath, which later feeds the e-mail and is deleted along with the
 * e-mail buffers and a retry-count file once notifying may stop. Health events record the start,
 * per-scope failures, notification problems and the final outcome.
 */
using System;
using System.Collections.Generic;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Api;
using Ellavan.Vma.Common.Configurations.Host;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.Host.Helpers;
using Ellavan.AuditCore;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.DataPathResolver;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.ChangeProcessing;
using Ellavan.Vma.Common.Email.Sender;
using Ellavan.Vma.Common.EmailNotifier;
using Ellavan.Vma.Common.UsageStatistics;
using CrvmUsageStatistics = Ellavan.Vma.Common.CrvmUsageStatistics;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Vma.Host.Properties;
using Constants = Ellavan.Vma.Common.Configurations.Host.Constants;

/// <summary>
/// Keeps its configuration only in readonly fields set by the constructor, so Collect can run
/// repeatedly; the state carried between runs lives in files under hostInfo.SavePath.
/// </summary>
internal sealed class DataCollector
{
    /// <summary>
    /// Compared with the ErrorCode of an Hrx caught while notifying; a match makes
    /// GetCommonNotificationResult return true as its second item.
    /// </summary>
    private const int EmptyForeignScopeErrorCode = -2147219963;

    /// <summary>
    /// Prefix of every worker instance name and a path segment for usage statistics; the
    /// constructor rejects null and empty values.
    /// </summary>
    private readonly string windowsService;

    private readonly HostInfo hostInfo;

    private readonly ILicenseManager licenseManager;

    private readonly IDataPathResolver dataPathResolver;

    private readonly CancellationToken cancellationToken;

    /// <summary>
    /// Ordered API entries: index 0 is tried first and each later entry is a fallback after a full
    /// error. The constructor demands at least one entry, which keeps apiInfos[0] valid in
    /// CollectScopes.
    /// </summary>
    private readonly IApiInfoCollection apiInfoCollection;

    private readonly IHealthDataProvider healthDataProvider;

    /// <summary>
    /// The only dependency the constructor does not null-check; every use goes through ?., so a
    /// null collector just skips per-scope flag reporting.
    /// </summary>
    private readonly IResultCollector resultCollector;

    /// <summary>
    /// Either this flag or isCollectActivityRecords enables scope collection, the start event and
    /// the final health event.
    /// </summary>
    private readonly bool isReceivingTaskLogEvents;

    /// <summary>
    /// Besides enabling collection, it adds CollectChangesFlag to first worker runs and stops the
    /// run's result from being appended to the task result file.
    /// </summary>
    private readonly bool isCollectActivityRecords;

    private readonly bool isEmailNotificationsEnabled;

    /// <summary>
    /// Gates the usage statistics flush at the end of Collect.
    /// </summary>
    private readonly bool isConfigurationMutable;

    public DataCollector(string aWindowsService,
                         HostInfo aHostInfo,
                         ILicenseManager aLicenseManager,
                         IDataPathResolver aDataPathResolver,
                         IApiInfoCollection aApiInfoCollection,
                         IHealthDataProvider aHealthDataProvider,
                         IResultCollector aResultCollector,
                         CancellationToken cancelToken,
                         bool isReceivingTaskLogEvents,
                         bool isCollectActivityRecords,
                         bool isEmailNotificationsEnabled,
                         bool isConfigurationMutable)
    {
        // An empty service name is rejected too, with the same ArgumentNullException as null.
        if (string.IsNullOrEmpty(aWindowsService))
            throw new ArgumentNullException(nameof(aWindowsService));

        if (aHostInfo == null)
            throw new ArgumentNullException(nameof(aHostInfo));

        if (aLicenseManager == null)
            throw new ArgumentNullException(nameof(aLicenseManager));

        if (aDataPathResolver == null)
            throw new ArgumentNullException(nameof(aDataPathResolver));

        if (aApiInfoCollection == null)
            throw new ArgumentNullException(nameof(aApiInfoCollection));

        // The message of this exception is the parameter name.
        if (aApiInfoCollection.Infos.Length == 0)
            throw new ArgumentException(nameof(aApiInfoCollection));

        if (aHealthDataProvider == null)
            throw new ArgumentNullException(nameof(aHealthDataProvider));

        windowsService = aWindowsService;
        hostInfo = aHostInfo;
        licenseManager = aLicenseManager;
        dataPathResolver = aDataPathResolver;
        apiInfoCollection = aApiInfoCollection;
        healthDataProvider = aHealthDataProvider;
        resultCollector = aResultCollector;
        this.isReceivingTaskLogEvents = isReceivingTaskLogEvents;
        this.isCollectActivityRecords = isCollectActivityRecords;
        this.isEmailNotificationsEnabled = isEmailNotificationsEnabled;
        this.isConfigurationMutable = isConfigurationMutable;
        cancellationToken = cancelToken;
    }

    /// <summary>
    /// Returns the flags gathered in activeScopesResult; generalScopesResult only feeds the
    /// committed line, the choice of e-mail and the final health event. An expired license returns
    /// LicenseExpired before any scope work, and that early return also skips the final health
    /// event.
    /// </summary>
    public CollectResult Collect(bool isDaemon)
    {
        // GetScopeKeys returns a lazy query, so each later enumeration of scopeKeys builds fresh
        // ScopeItem instances.
        IEnumerable<ScopeItem> scopeKeys = null;
        CollectResult activeScopesResult = CollectResult.Success;
        CollectResult generalScopesResult = CollectResult.Success;
        try
        {
            // The license e-mail goes out only when some recipient entry has a true Value.
            if (!AppCommon.CheckLicense())
            {
                if (hostInfo.NotificationConfiguration.EmailRecipients.Any(@collection => @collection.Value))
                {
                    SendLicenseEmail();
                }
                return CollectResult.LicenseExpired;
            }

            if (isDaemon)
            {
                if (isReceivingTaskLogEvents || isCollectActivityRecords)
                {
                    healthDataProvider.AppendRecord(EventsHelper.GetStartTaskEvent());
                }
            }

            // Runs before any worker starts, so folders, buffers and trace logs of items in the
            // map file are gone first.
            FlushActiveScopes();

            scopeKeys = GetScopeKeys();

            if (isReceivingTaskLogEvents || isCollectActivityRecords)
            {
                // Blocks until every scope has a final result or cancellation is requested.
                Dictionary<ScopeItem, CollectResult> scopesResults = CollectScopes(scopeKeys, isDaemon, isCollectActivityRecords);

                WriteFailedScopeCollections(scopesResults);

                // task complete result
                activeScopesResult = GetTaskCollectResult();

                // process collect results from all scopes and calculate general result
                generalScopesResult = CalculateGeneralTaskResult(scopesResults);

                // A cancellation after collection skips writing the result file. The
                // OperationCanceledException handler then adds Cancelled to the result.
                cancellationToken.ThrowIfCancellationRequested();

                // save collect result
                if (!isCollectActivityRecords)
                {
                    // Appends one line; GetActiveScopesResults ORs every line, so results
                    // accumulate across runs until DeleteTempItems removes the file.
                    CommitActiveScopesResults(activeScopesResult | generalScopesResult);
                }
            }
            if (isEmailNotificationsEnabled)
            {
                bool canContinue = false;

                // Lazy projection; it is enumerated again by the change provider and by
                // DeleteTempItems.
                IEnumerable<string> scopesFolders = scopeKeys.Select(@key => @key.GetFolderName());

                if (hostInfo.NotificationConfiguration.EmailRecipients.Any(@collection => @collection.Value))
                {
                    // A critical scope switches to the initial e-mail, which does not read
                    // collected changes.
                    bool hasCriticalScopes = generalScopesResult.HasFlag(CollectResult.Critical);

                    // Reads the accumulated task result file, so the e-mail covers every run since
                    // the file was last deleted, this one included unless isCollectActivityRecords
                    // skipped the append.
                    var result = GetCommonNotificationResult(GetActiveScopesResults(), scopesFolders, hasCriticalScopes);

                    // Item1 is LicenseExpired only for a Busy sender. Otherwise the temp items are
                    // kept whenever Item2 is true, which leads to the retry counting below.
                    canContinue = result.Item1 == CollectResult.LicenseExpired || !result.Item2;

                    activeScopesResult |= result.Item1;

                    if (!canContinue)
                    {
                        var retries = GetNotificationRetries();
                        // The counter lives in the file at GetProtocolVersionPath. Example: the
                        // file holds 1, retries becomes 2 and is written back; next time 2 becomes
                        // 3, the warning is logged and the temp items, counter file included, are
                        // deleted, so counting restarts at 0.
                        if (++retries >= 3) //common email notifier can make no more than 2 notifications
                        {
                            canContinue = true;
                            healthDataProvider.AppendRecord(
                                EventsHelper.GetCommonWarningWithoutTargetEvent(Resources2.GetResourceString07()));
                        }
                        else
                        {
                            SetNotificationRetries(retries);
                        }
                    }
                }
                else
                    canContinue = true;

                // DeleteTempItems also removes the task result and retry-count files, resetting
                // both for the next run.
                if (canContinue)
                {
                    // delete all "email_buffer" folders
                    DeleteTempItems(scopesFolders);
                }
            }

            // flush usage statistics
            if (isConfigurationMutable)
            {
                // The ShortTerm data path holds two collector configuration stores, and each scope
                // is flushed from both.
                string sharedDataPath =
                    dataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm);

                string ownConfigPath = CollectorConfigStorePaths.GetCollectorOwnPath(sharedDataPath);
                string sitRawConfigPath = CollectorConfigStorePaths.GetCollectorSitPath(sharedDataPath);

                // TryFlushStatistics assigns activeScopesResult instead of combining with it, so
                // after this loop the returned value comes from the last call; with no scopes it
                // stays unchanged.
                foreach (var scopeKey in scopeKeys)
                {
                    TryFlushStatistics(ownConfigPath, false, ref activeScopesResult, scopeKey);
                    TryFlushStatistics(sitRawConfigPath, true, ref activeScopesResult, scopeKey);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Flags gathered before the cancellation are kept.
            activeScopesResult |= CollectResult.Cancelled;

            Trace.TraceInformation(Resources.TaskCanceled);
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format(Resources.TaskFailedWithError, ex));

            // Assignment replaces any flags gathered so far, including a notification flag.
            activeScopesResult = CollectResult.ErrorsAndWarnings;

            var warning = string.Format(Resources2.GetResourceString10(), ex.Message);

            healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(warning));
        }

        // Runs after normal completion and after caught exceptions; both results are combined so
        // that a per-scope problem is reported even when activeScopesResult is clean.
        if (isDaemon)
        {
            if (isReceivingTaskLogEvents || isCollectActivityRecords)
            {
                HandleTaskResult(activeScopesResult | generalScopesResult);
            }
        }

        return activeScopesResult;
    }

    /// <summary>
    /// Starts every scope at once, because maxCollectingScopesCount is int.MaxValue, then polls
    /// once a second. A result carrying every Error bit is rerun with the next API directory until
    /// the list runs out; any other result, or the last attempt, is final. The loop ends when
    /// results has one entry per scope, and an empty scope list returns an empty dictionary without
    /// waiting.
    /// </summary>
    private Dictionary<ScopeItem, CollectResult> CollectScopes(IEnumerable<ScopeItem> aScopeKeys, bool aIsDaemon, bool isCollectActivityRecords)
    {
        Dictionary<ScopeItem, CollectResult> results = new Dictionary<ScopeItem, CollectResult>();
        // The queue enumerates aScopeKeys once; these instances become the dictionary keys, which
        // compare by reference because ScopeItem does not override Equals.
        Queue<ScopeItem> scopesToCollect = new Queue<ScopeItem>(aScopeKeys);
        Dictionary<ScopeItem, IAsyncResult> pendingHandles = new Dictionary<ScopeItem, IAsyncResult>();

        var apiInfos = apiInfoCollection.Infos.ToArray();
        Dictionary<ScopeItem, int> attempt = new Dictionary<ScopeItem, int>();

        int maxCollectingScopesCount = int.MaxValue;
        int pendingScopesCount = 0;

        Func<ScopeItem, string[], CollectResult> action = CollectScopeInstance;

        Trace.TraceInformation(string.Format(Resources.StartCollect, maxCollectingScopesCount, isCollectActivityRecords));

        // Count() re-enumerates the lazy scope query on each pass; only the number is used, so the
        // fresh instances do not matter here.
        while (results.Count < aScopeKeys.Count())
        {
            // Throwing here exits while invocations may still be running; they are neither awaited
            // nor ended.
            cancellationToken.ThrowIfCancellationRequested();

            // On the first pass this starts every queued scope; reruns never enqueue, so later
            // passes find maxAsync at 0.
            int maxAsync = Math.Min(maxCollectingScopesCount - pendingScopesCount, scopesToCollect.Count);
            for (int i = 0; i < maxAsync; i++)
            {
                var scopeKey = scopesToCollect.Dequeue();
                attempt.Add(scopeKey, 0);
                // The first attempt always uses apiInfos[0]; attempt[scopeKey] holds the index
                // currently in use.
                var directory = apiInfos[0].Directory;
                // Parameter order: instance name, API directory, daemon flag, activity flag; flags
                // that are off are passed as empty strings.
                pendingHandles.Add(scopeKey, action.BeginInvoke(scopeKey, new[]
                {
                    BuildInstanceName(scopeKey.GetFolderName()),
                    directory,
                    aIsDaemon ? Constants.RunAsDaemonFlag : string.Empty,
                    isCollectActivityRecords ? Constants.CollectChangesFlag : string.Empty
                }, null, null));

                ++pendingScopesCount;
            }

            // Fixed one-second poll; a finished run may wait up to this long before its result is
            // read.
            Thread.Sleep(TimeSpan.FromSeconds(1)); // waiting for completion of at least one asynchronous operation

            // ToArray snapshots the completed pairs so pendingHandles can change inside the loop.
            foreach (var pendingPair in pendingHandles.Where(@pair => @pair.Value.IsCompleted).ToArray())
            {
                if (!results.ContainsKey(pendingPair.Key))
                {
                    // EndInvoke returns the CollectResult of CollectScopeInstance, which turns its
                    // own exceptions into ErrorsAndWarnings.
                    var result = action.EndInvoke(pendingPair.Value);
                    // Only results that carry every bit of CollectResult.Error lead to a retry. A
                    // result with warnings alone, or with only part of Errors, is recorded as
                    // final straight away.
                    if ((result & CollectResult.Error) == CollectResult.Error)
                    {
                        // Trying to decrease API protocol version to execute collection
                        if (attempt[pendingPair.Key] + 1 < apiInfos.Length)
                        {
                            // Example with three entries: attempt 0 fails and apiInfos[1] runs; it
                            // fails and apiInfos[2] runs; when that fails, 2 + 1 < 3 is false and
                            // the result is final, so a scope runs at most apiInfos.Length times.
                            // This trace names the entry that failed, the next one names its
                            // replacement.
                            Trace.TraceWarning(string.Format(Resources.ProtocolVersionDecreaseTrace, pendingPair.Key.GetDisplayName(), apiInfos[attempt[pendingPair.Key]]));
                            // Pre-increment moves the index before the directory is read.
                            string directory = apiInfos[++attempt[pendingPair.Key]].Directory;
                            Trace.TraceInformation(string.Format(Resources.CollectionRestartedTrace, pendingPair.Key.GetDisplayName(), apiInfos[attempt[pendingPair.Key]]));
                            // Reruns pass only the instance name and directory, without the daemon
                            // or activity flags of the first run; replacing the handle keeps the
                            // scope pending.
                            pendingHandles[pendingPair.Key] = action.BeginInvoke(pendingPair.Key, new[]
                            {
                                BuildInstanceName(pendingPair.Key.GetFolderName()),
                                directory
                            },
                                null, null);
                        }
                        else
                        {
                            // Non-short-circuit | on two bools gives the same answer as ||.
                            if (isReceivingTaskLogEvents | isCollectActivityRecords)
                            {
                                resultCollector?.AddFlags(pendingPair.Key.GetId(), result);
                            }
                            // Recording the result, dropping the handle and lowering the pending
                            // count together make the scope final; WriteFailedScopeCollections
                            // later reports it.
                            results[pendingPair.Key] = result;
                            pendingHandles.Remove(pendingPair.Key);
                            --pendingScopesCount;
                        }
                    }
                    else
                    {
                        if (isReceivingTaskLogEvents | isCollectActivityRecords)
                        {
                            resultCollector?.AddFlags(pendingPair.Key.GetId(), result);
                        }
                        results[pendingPair.Key] = result;
                        pendingHandles.Remove(pendingPair.Key);
                        --pendingScopesCount;
                    }
                }
            }
        }

        Trace.TraceInformation(Resources.FinishCollect);

        return results;
    }

    /// <summary>
    /// Joins windowsService, Constants.InstanceNameSeparator and the scope folder name, which is
    /// the scope id; every attempt of a scope uses the same name.
    /// </summary>
    private string BuildInstanceName(string aScopeItemKey)
    {
        return windowsService + Constants.InstanceNameSeparator + aScopeItemKey;
    }

    /// <summary>
    /// Runs on the delegate's asynchronous invocation, so it catches every exception: a failure
    /// becomes an error trace, an error health record naming the scope, and ErrorsAndWarnings.
    /// </summary>
    private CollectResult CollectScopeInstance(ScopeItem aScopeKey, string[] aParams)
    {
        try
        {
            ProcessRunner worker = new ProcessRunner(aParams, cancellationToken);
            return worker.Run();
        }
        catch (Exception ex)
        {
            string traceWarning = string.Format(Resources.ScopeCollectCriticalError, aScopeKey.GetDisplayName(),
                ex);

            Trace.TraceError(traceWarning);

            string warning = string.Format(Resources2.GetResourceString09(),
                aScopeKey.GetDisplayName(), ex.Message);

            healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(warning));

            return CollectResult.ErrorsAndWarnings;
        }
    }

    /// <summary>
    /// Called only from the license check in Collect; ReactToSendResult logs the outcome and its
    /// continue value is ignored here.
    /// </summary>
    private void SendLicenseEmail()
    {
        var item = new LicenseEmailNotifier(hostInfo, licenseManager, CollectResult.LicenseExpired, cancellationToken);

        var sendResult = ((CommonEmailNotifier)item).Send();

        ReactToSendResult(sendResult);
    }

    /// <summary>
    /// Picks the summary e-mail, built from changes under hostInfo.SavePath for the given scope
    /// folders, or the initial e-mail when a scope is critical. Item1 is LicenseExpired for a Busy
    /// sender and Warning otherwise; Item2 is ReactToSendResult's answer or, after an exception,
    /// whether it was an Hrx with EmptyForeignScopeErrorCode.
    /// </summary>
    private (CollectResult, bool) GetCommonNotificationResult(CollectResult aActiveScopesCollectingWithErrors, IEnumerable<string> aScopesFolders,
        bool aHasCriticalScopes)
    {
        IAcNodeChangesProvider provider = null;
        try
        {
            if (!aHasCriticalScopes)
            {
                // The provider exists only on the summary path; on the critical path it stays
                // null, which the ?. on Dispose allows.
                provider = AcNodeChangesProviderFactory.GetEmailProvider(hostInfo.SavePath, aScopesFolders, cancellationToken);
            }

            SendEmailResult sendResult;

            if (!aHasCriticalScopes)
            {
                CommonEmailNotifier instance = new SummaryEmailNotifier(hostInfo, licenseManager,
                    provider.GetChanges(), aActiveScopesCollectingWithErrors, cancellationToken);
                sendResult = instance.Send();
            }
            else
            {
                CommonEmailNotifier instance = new InitialEmailNotifier(hostInfo, licenseManager,
                    aActiveScopesCollectingWithErrors, cancellationToken);
                sendResult = instance.Send();
            }

            bool canContinue = ReactToSendResult(sendResult);
            // Busy is tested after ReactToSendResult, which logs nothing for that status.
            if (sendResult.Status == SendStatus.Busy)
            {
                provider?.Dispose();
                return (CollectResult.LicenseExpired, false);
            }
            else
            {
                return (CollectResult.Warning, canContinue);
            }
        }
        catch (OperationCanceledException)
        {
            // A cancellation is rethrown so that Collect can add the Cancelled flag. Otherwise the
            // general handler below would turn it into a warning.
            throw;
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format(Resources.CommonNotificationCollectionFailed, ex));

            var warning = string.Format(Resources2.GetResourceString11(), ex.Message);

            healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(warning));

            // Any other exception type, or an Hrx with a different ErrorCode, gives false.
            return (CollectResult.Warning,
                ex is Hrx &&
                ((Hrx)ex).ErrorCode == EmptyForeignScopeErrorCode);
        }
    }

    /// <summary>
    /// Derives the task result from the health log summary, not from scope results. Example: Warn
    /// 2, Error 0 and no Fatal entry give Warning only; Error 1 would add ErrorsAndWarnings.
    /// </summary>
    private CollectResult GetTaskCollectResult()
    {
        CollectResult result = CollectResult.Success;

        var logEventsSummary = healthDataProvider.GetLogEventsSummary();

        // A level counts only when it is present with a positive total. Error and Fatal both
        // map to ErrorsAndWarnings.
        if (logEventsSummary.ContainsKey(LogEventLevel.Error))
        {
            if (logEventsSummary[LogEventLevel.Error] > 0)
            {
                result |= CollectResult.ErrorsAndWarnings;
            }
        }

        if (logEventsSummary.ContainsKey(LogEventLevel.Fatal) && logEventsSummary[LogEventLevel.Fatal] > 0)
        {
            result |= CollectResult.ErrorsAndWarnings;
        }

        if (logEventsSummary.ContainsKey(LogEventLevel.Warn) && logEventsSummary[LogEventLevel.Warn] > 0)
        {
            result |= CollectResult.Warning;
        }

        return result;
    }

    /// <summary>
    /// HasFlag is true only when every bit of the tested flag is set, so a scope result counts for
    /// a flag only if it holds all of that flag's bits. The three checks are independent and can
    /// all add bits.
    /// </summary>
    private CollectResult CalculateGeneralTaskResult(Dictionary<ScopeItem, CollectResult> aScopesResults)
    {
        var result = CollectResult.Success;

        if (aScopesResults.Values.Any(@value => @value.HasFlag(CollectResult.ErrorsAndWarnings)))
        {
            result |= CollectResult.ErrorsAndWarnings;
        }

        if (aScopesResults.Values.Any(@value => @value.HasFlag(CollectResult.Warning)))
        {
            result |= CollectResult.Warning;
        }

        if (aScopesResults.Values.Any(@value => @value.HasFlag(CollectResult.Critical)))
        {
            result |= CollectResult.Critical;
        }

        return result;
    }

    /// <summary>
    /// HasFlag(Error) is the same every-bit test that CollectScopes uses to retry, so only scopes
    /// that ended with a full error after all attempts get one error record each.
    /// </summary>
    private void WriteFailedScopeCollections(Dictionary<ScopeItem, CollectResult> aScopesResults)
    {
        var problemScopes = aScopesResults.Where(@result => @result.Value.HasFlag(CollectResult.Error));

        foreach (var scope in problemScopes)
        {
            healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(Resources2.GetResourceString01(),
                scope.Key.GetDisplayName()));
        }
    }

    /// <summary>
    /// Writes exactly one completion event; errors outrank warnings, which outrank success.
    /// </summary>
    private void HandleTaskResult(CollectResult aResult)
    {
        if (aResult.HasFlag(CollectResult.ErrorsAndWarnings))
        {
            healthDataProvider.AppendRecord(EventsHelper.GetTaskCompletedWithErrorsEvent());
        }
        else if (aResult.HasFlag(CollectResult.Warning))
        {
            healthDataProvider.AppendRecord(EventsHelper.GetTaskCompletedWithWarningsEvent());
        }
        else
        {
            healthDataProvider.AppendRecord(EventsHelper.GetTaskSuccessfullyCompletedEvent());
        }
    }

    /// <summary>
    /// Each pair's key becomes the id and its value the display name; the query is lazy, so every
    /// enumeration creates new ScopeItem objects.
    /// </summary>
    private IEnumerable<ScopeItem> GetScopeKeys()
    {
        return hostInfo.ScopeItemsNames.Select(@pair =>
        {
            var itemKey = @pair.Key;
            return new ScopeItem(@pair.Value, itemKey);
        });
    }

    /// <summary>
    /// Removes data for items listed in a map file in the parent directory of hostInfo.SavePath:
    /// for each item its data folder, its e-mail buffer and its .svclog trace log, then the map
    /// file. Any exception is traced at information level and swallowed; if it happens before the
    /// last step, the map file stays and the next run tries again.
    /// </summary>
    private void FlushActiveScopes()
    {
        try
        {
            var infoFileName = Path.GetDirectoryName(hostInfo.SavePath);

            var infoFilePath = Path.Combine(infoFileName, Constants.MapFile.FileName);
            // Checking without the lock handles the common case where no map file exists.
            if (!File.Exists(infoFilePath))
                return;

            const string mutexName = Constants.MapFile.MutexName;
            // A named mutex, so any process holding the same name is kept out while the file is
            // read and deleted.
            using (new AutoLock(new MutexLockPolicy(mutexName)))
            {
                // Checked again under the lock, because another holder may have processed and
                // deleted the file in between.
                if (!File.Exists(infoFilePath))
                    return;

                const string message = "Disable items from '" + Constants.MapFile.FileName + "'";
                Trace.TraceInformation(message);

                var provider = HostConfigurationHelper.CreateHostConfigurationManager(infoFileName);
                var collection = provider.GetItems();
                foreach (var configuration in collection)
                {
                    const string deletingFolder = "Deleting folder '";
                    var savePath = Path.Combine(infoFileName, configuration.FolderName);
                    if (Directory.Exists(savePath))
                    {
                        Trace.TraceInformation(deletingFolder + savePath + "' is started");
                        Directory.Delete(savePath, true);
                        Trace.TraceInformation(deletingFolder + "' is finished");
                    }

                    // Buffers here are resolved from the parent directory, while BufferFolderPath
                    // uses hostInfo.SavePath itself.
                    var emailBufferPath = EmailConfigurationHelper.GetEmailBufferPath(infoFileName, configuration.FolderName);
                    if (Directory.Exists(emailBufferPath))
                    {
                        Trace.TraceInformation(deletingFolder + emailBufferPath + "' is started");
                        Directory.Delete(emailBufferPath, true);
                        Trace.TraceInformation(deletingFolder + "' is finished");
                    }

                    var traceLogFileName = CmdLineParser.GetTraceLogName(configuration.FolderName, false);

                    // Built from the resolved logs data path for the product name, then a Logs
                    // subfolder, then the trace log name with .svclog appended.
                    var path = Path.Combine(
                        Path.Combine(dataPathResolver.ResolveDataPath(WellKnownDataPath.Logs + "\\" + ProductInfo.Get().ProductName), "Logs"),
                        traceLogFileName) + ".svclog";

                    if (File.Exists(path))
                    {
                        Trace.TraceInformation("Deleting file '" + path + "' is started");
                        File.Delete(path);
                        Trace.TraceInformation(deletingFolder + "' is finished");
                    }
                }
                // Deleted only after every item, so a failure partway leaves it for the next run.
                File.Delete(infoFilePath);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceInformation("Failed to disable items: " + ex.Message);
        }
    }

    /// <summary>
    /// Each delete stands alone: buffers go through DirectoryHelper.TryDeleteDirectory and each
    /// file has its own try, so one failure does not stop the rest. Removing the task result file
    /// empties the results that GetActiveScopesResults accumulates.
    /// </summary>
    private void DeleteTempItems(IEnumerable<string> aScopesFolders)
    {
        // delete email buffers
        foreach (var folder in aScopesFolders)
        {
            DirectoryHelper.TryDeleteDirectory(BufferFolderPath(folder));
        }

        var taskResultPath = GetTaskResultPath();
        try
        {
            if (File.Exists(taskResultPath))
            {
                File.Delete(taskResultPath);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("Failed to delete temp task result file: " + taskResultPath + ". Reason: " + ex.Message);
        }

        // The file at GetProtocolVersionPath holds the notification retry counter; removing it
        // makes GetNotificationRetries return 0.
        taskResultPath = GetProtocolVersionPath();
        try
        {
            if (File.Exists(taskResultPath))
            {
                File.Delete(taskResultPath);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("Failed to delete temp protocol version file: " + taskResultPath + ". Reason: " + ex.Message);
        }
    }

    private string GetTaskResultPath()
    {
        return Path.Combine(hostInfo.SavePath, Constants.TaskResultFile.FileName);
    }
    /// <summary>
    /// Appends rather than overwrites: each run adds one line holding the unsigned value of its
    /// flags. Write failures are only traced.
    /// </summary>
    private void CommitActiveScopesResults(CollectResult aActiveScopesResults)
    {
        var path = GetTaskResultPath();
        try
        {
            using (StreamWriter writer = File.AppendText(path))
            {
                writer.WriteLine(((uint)aActiveScopesResults).ToString());
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(string.Format("Failed to save collect result {0} to file: {1}. Reason: {2}", aActiveScopesResults, path, ex.Message));
        }
    }
    private CollectResult GetActiveScopesResults()
    {
        var collectResults = CollectResult.Success;

        var path = GetTaskResultPath();
        try
        {
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    var result = line.Trim();
                    if (!string.IsNullOrEmpty(result))
                    {
                        collectResults |= (CollectResult)int.Parse(result.Trim());
                    }
                }
            }

            Trace.TraceInformation("Active scopes collect result: " + collectResults.DetailedInfo() + " [" + (uint)collectResults + "]");
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("Failed to get collect results from file: " + path + ". Reason: " + ex.Message);
        }

        return collectResults;
    }

    private string GetProtocolVersionPath()
    {
        return Path.Combine(hostInfo.SavePath, Constants.ProtocolVersionFile.FileName);
    }
    /// <summary>
    /// File.CreateText replaces the file, so it always holds a single count.
    /// </summary>
    private void SetNotificationRetries(int aRetryCount)
    {
        var path = GetProtocolVersionPath();
        try
        {
            using (StreamWriter writer = File.CreateText(path))
            {
                writer.WriteLine(aRetryCount.ToString());
            }
        }
        catch (Exception exception)
        {
            Trace.TraceWarning("Failed to set email retry count to: " + aRetryCount + ". File: " + path + ", error: " + exception.Message);
            return;
        }
    }

    /// <summary>
    /// Returns the first line that parses; int.TryParse sets retryCount to 0 on failure, so a file
    /// without a numeric line yields 0, as do a missing or unreadable file.
    /// </summary>
    private int GetNotificationRetries()
    {
        var path = GetProtocolVersionPath();
        var retryCount = 0;
        try
        {
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    var count = line.Trim();
                    if (!string.IsNullOrEmpty(count) && int.TryParse(count, out retryCount))
                    {
                        break;
                    }
                }
            }

            Trace.TraceInformation("Email retries: " + retryCount);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("Failed to get email retry count from file: " + path + ". Reason: " + ex.Message);
        }

        return retryCount;
    }

    private string BufferFolderPath(string aScopeFolder)
    {
        return EmailConfigurationHelper.GetEmailBufferPath(hostInfo.SavePath, aScopeFolder);
    }

    /// <summary>
    /// Logs at most one warning, except for recipient errors, which log one per failing recipient.
    /// Returns false for Disabled, NotConfigured and recipient errors; Busy, Accepted, other errors
    /// and any unlisted status return true.
    /// </summary>
    private bool ReactToSendResult(SendEmailResult aSendResult)
    {
        var shouldContinue = true;
        string warning = null;
        switch (aSendResult.Status)
        {
            case SendStatus.Disabled:
            case SendStatus.NotConfigured:
                warning = Resources2.GetResourceString08();
                shouldContinue = false;
                break;

            case SendStatus.Busy: //handled elswhere
                break;

            case SendStatus.Accepted:
                warning = Resources2.GetResourceString03();
                break;

            case SendStatus.Error:
                if (aSendResult.RecepientsStatus.Any(@item => !string.IsNullOrEmpty(@item.Error)))
                {
                    foreach (var item in aSendResult.RecepientsStatus.Where(@item => !string.IsNullOrEmpty(@item.Error)))
                    {
                        warning = string.Format(Resources2.GetResourceString06(), item.Address, item.Error);
                        healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(warning));
                    }

                    // Cleared so the per-recipient records are not followed by a repeat of the
                    // last one.
                    shouldContinue = false;
                    warning = null;
                }
                else if (aSendResult.ErrorCode != 0)
                {
                    // Only the message text of an Hrx built from the error code is used.
                    var message = new Hrx(aSendResult.ErrorCode).Message;
                    warning = string.Format(Resources2.GetResourceString04(), message);
                }
                else
                {
                    warning = Resources2.GetResourceString05();
                }

                break;
        }

        if (warning != null)
        {
            healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(warning));
        }

        return shouldContinue;
    }

    /// <summary>
    /// The module path is aConfigurationPath, then windowsService, then the scope folder. Postponed
    /// records are deleted only after Send returns, so a failing send leaves them for a later run.
    /// Success assigns LicenseExpired and failure assigns ErrorsAndWarnings, replacing the earlier
    /// value.
    /// </summary>
    private void TryFlushStatistics(string aConfigurationPath, bool aIsSitConfigurations, ref CollectResult aCollectResult, ScopeItem aScopeItem)
    {
        try
        {
            var modulePath = Path.Combine(aConfigurationPath, Path.Combine(windowsService, aScopeItem.GetFolderName()));
            var pendingRecords =
                UsageStatisticsSender.GetPostponedRecords(
                    new CrvmUsageStatistics(this.windowsService, aScopeItem.GetId(), aIsSitConfigurations), (modulePath: modulePath, string.Empty), false);
            UsageStatisticsSender.Send(pendingRecords, null, null); //send with default credentials
            UsageStatisticsSender.DeletePostponedRecords((modulePath, string.Empty));
            aCollectResult = CollectResult.LicenseExpired;
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(string.Format(Resources.FailedToSendUsageStatistics, ex));
            aCollectResult = CollectResult.ErrorsAndWarnings;
        }
    }

    /// <summary>
    /// Pairs a display name with an id, and the folder name is the id. With no Equals override,
    /// dictionaries keyed by it compare instances by reference.
    /// </summary>
    private sealed class ScopeItem
    {
        private readonly string displayName;

        private readonly string id;

        public ScopeItem(string aDisplayName, string aId)
        {
            displayName = aDisplayName;
            id = aId;
        }

        public string GetFolderName()
        {
            return GetId();
        }

        public string GetDisplayName()
        {
            return displayName;
        }

        public string GetId()
        {
            return id;
        }
    }
}
