/*
 * Checks the classification receiver for errors and writes them as health records, either to a
 * common provider or to per-item providers found through each error's URL. Each run reads the
 * current health log configuration and receiver from the host, and returns false if either is
 * missing. Retry mode first refreshes the receiver cache synchronously, repeating while the
 * receiver reports busy, and then processes every error. Debug mode skips the refresh and
 * processes only errors whose last successful consumption is older than the retention period. The
 * configuration is kept in a field so the helper methods, which all read it, see the values loaded
 * for the current run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Logging;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ndc;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.ContextFactory;

public sealed class DcReceiverHealthMonitor
{
    private static readonly ILog Log = LogManager.GetCurrentClassLogger();

    private readonly IHealthDataProvider _healthDataProvider;
    private readonly IContextFactory<IHealthDataProvider, HostItemKey> _healthDataProvidersFactory;
    private readonly DataClassificationHost _collectorIpTableLoader;
    /// <summary>
    /// Reloaded at the start of every run; the helper methods read it, so they may be called only
    /// after RefreshErrors has set it.
    /// </summary>
    private HealthLogConfiguration _healthLogConfiguration;

    public DcReceiverHealthMonitor(DataClassificationHost collectorIpTableLoader,
        IHealthDataProvider healthDataProvider,
        IContextFactory<IHealthDataProvider, HostItemKey> healthDataProvidersFactory)
    {
        _healthDataProvider = Throw.IfNullElseReturn(healthDataProvider, "healthDataProvider");
        _healthDataProvidersFactory = Throw.IfNullElseReturn(healthDataProvidersFactory,
            "healthDataProvidersFactory");
        _collectorIpTableLoader = Throw.IfNullElseReturn(collectorIpTableLoader, "collectorIpTableLoader");
    }

    public bool ProcessWithRetry()
    {
        return RefreshErrors(logErrors: true, logDebug: false);
    }

    public bool ProcessWithDebug()
    {
        return RefreshErrors(logErrors: false, logDebug: true);
    }

    private bool RefreshErrors(bool logErrors, bool logDebug)
    {
        Log.Info("RCC errors monitoring started.");

        // Either the host or its configuration may be null, which leaves this null and ends the
        // run with false.
        _healthLogConfiguration = _collectorIpTableLoader?.GetConfiguration()?.HealthLogConfiguration;

        var receiverAsyncHealth = GetReceiverHealthProvider();

        if (receiverAsyncHealth == null || _healthLogConfiguration == null)
            return false;

        var success = false;

        try
        {
            // When the refresh ends in a final failure, the method returns true at once, skipping
            // the error scan and the completion log.
            if (logErrors && !RetryIfBusy(receiverAsyncHealth))
                return true;

            // The result means at least one error was recorded, not that the refresh succeeded.
            success = RefreshErrors(receiverAsyncHealth, logDebug);
        }
        catch (Exception ex)
        {
            Log.Error(string.Format("Error while monitoring RCC errors: {0}", ex));
        }

        Log.Info("RCC errors monitoring completed.");

        return success;
    }

    private IDcReceiverHealthProvider<ErrorTarget> GetReceiverHealthProvider()
    {
        return _collectorIpTableLoader?.GetReceiver(null);
    }

    private bool RetryIfBusy(IDcReceiverHealthProvider<ErrorTarget> provider)
    {
        Log.Info("Retry if BUSY with RCC cache refreshing...");

        var busyCounter = 0;
        var busy = false;
        var finalFail = false;

        // Repeats while the receiver is busy and fewer than Count busy attempts have been made;
        // with Count 3, three busy replies stop the loop with busy still true, and at least one
        // attempt is always made.
        do
        {
            try
            {
                // A timeout is turned into an exception so that it reaches the general handler
                // below.
                if (!RefreshSyncWithTimeout(provider))
                    throw new TimeoutException();
            }
            catch (BusyException)
            {
                busy = true;
                busyCounter++;

                // The delay is fixed, not growing: DelaySeconds of 5 s with DelayMultiplier 2
                // waits 10000 ms before every retry.
                Thread.Sleep((int)_healthLogConfiguration.RetryConfiguration.DelaySeconds.TotalMilliseconds *
                             _healthLogConfiguration.RetryConfiguration.DelayMultiplier);
                // In a do-while, continue jumps to the loop condition, so the retry limit is still
                // checked.
                continue;
            }
            catch (Exception ex)
            {
                var innerEx = ex.InnerException;
                // A busy signal wrapped in another exception is treated the same as a direct
                // BusyException.
                if (innerEx is BusyException)
                {
                    busy = true;
                    busyCounter++;

                    Thread.Sleep((int)_healthLogConfiguration.RetryConfiguration.DelaySeconds.TotalMilliseconds *
                                 _healthLogConfiguration.RetryConfiguration.DelayMultiplier);
                    continue;
                }

                if (ex is TimeoutException)
                {
                    // Only a timeout is written as a health record, using a target with no URL so
                    // it goes to the common provider.
                    LogError(
                        new ErrorInfo<ErrorTarget>(new ErrorTarget(null), DateTime.MinValue, ex));
                }

                Log.Error(string.Format("Unexpected exception caused by array refreshing: {0}", ex));
                finalFail = true;
                break;
            }

            busy = false;
        } while (busy && _healthLogConfiguration.RetryConfiguration.Count > busyCounter);

        // Running out of retries is not a failure; the method still returns true and the errors
        // are read from the current cache.
        if (busy)
            Log.Warn("Retry limit exceeded. RCC continue processing with current RCC cache.");

        Log.Info("Retry if BUSY with RCC cache refreshing completed.");

        return !finalFail;
    }

    private bool RefreshSyncWithTimeout(IDcReceiverHealthProvider<ErrorTarget> provider)
    {
        var result = provider.BeginRefresh((_) => { Log.Info("Callback was invoked"); }, null);

        var wasSignaled = true;
        try
        {
            // Waits up to ReceiveErrorsTimeout; if the wait times out, the refresh is aborted but
            // EndRefresh is still called to complete the call.
            wasSignaled = result.AsyncWaitHandle.WaitOne(_healthLogConfiguration.ReceiveErrorsTimeout);

            if (!wasSignaled)
            {
                Log.Info("Synchronous call was timeout during receiving RCC errors.");
                provider.Abort(result);
            }

            provider.EndRefresh(result);
        }
        finally
        {
            // The wait handle is closed even when waiting or EndRefresh throws.
            result.AsyncWaitHandle.Close();
        }

        return wasSignaled;
    }

    private bool RefreshErrors(IDcReceiverHealthProvider<ErrorTarget> syncHealthProvider, bool logDebug)
    {
        var hasError = false;

        foreach (var error in syncHealthProvider.Errors)
        {
            // Skips errors still within retention; with a retention of 1 h, an error last consumed
            // 30 min ago is skipped.
            if (logDebug && error.LastSuccessfulConsumptionTime + _healthLogConfiguration.ErrorRetention >
                DateTime.UtcNow)
                continue;

            var url = error?.Target?.Url;

            // When no source provider is available, the error falls to the common record below. A
            // URL that maps to no keys is neither recorded nor counted.
            if (!string.IsNullOrEmpty(url) && _collectorIpTableLoader.GetSourceProvider() != null)
            {
                var keys = _collectorIpTableLoader.GetSourceProvider().Get(url)?.ToList();

                if (keys != null && CollectionGuard.IsNonEmpty(keys))
                {
                    LogErrorForHostItemKeys(error, keys);
                    hasError = true;
                }
            }
            else
            {
                LogError(error);
                hasError = true;
            }

            if (logDebug)
                Log.Debug(string.Format("Last RCC cache refreshing time: {0}",
                    error.LastSuccessfulConsumptionTime));
        }

        return hasError;
    }

    private void LogError(ErrorInfo<ErrorTarget> errorInfo)
    {
        Log.Error(errorInfo.LastError);

        // Writes to the monitor's own provider, not to a per-item one.
        _healthDataProvider.AppendRecord(
            EventsHelper.ReceiveSensitiveDataCommonError(errorInfo.LastError.Message));
    }

    private void LogErrorForHostItemKeys(ErrorInfo<ErrorTarget> errorInfo, IEnumerable<HostItemKey> keys)
    {
        foreach (var key in keys)
        {
            // Each key gets its own provider from the factory, created on first use, so one error
            // can produce several item records.
            var provider = _healthDataProvidersFactory.GetOrCreate(key);

            Log.Error("Health data provider wasn't created for item key " + key.ItemId +
                      " with url " + Environment.NewLine + errorInfo.LastError.Message);

            provider.AppendRecord(EventsHelper.ReceiveSensitiveDataItemError(key.ItemValue,
                errorInfo.LastError.Message));
        }
    }
}
