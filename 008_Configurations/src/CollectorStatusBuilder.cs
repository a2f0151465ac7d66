/*
 * Turns a host log-level report and an optional main task status into a CollectorStatus with one
 * overall state string and one item state per host. BuildCollectorStatus passes the reported
 * managed-object levels and the per-host levels from GetHostLogLevels to GetStatista for the
 * overall state, and to BuildItemStates for the items. Both rely on PotentialProblems, which flags
 * any level set that holds Error or Warning. If building throws, the exception is logged, the
 * state becomes the same decoded string GetStatista returns for problems, and no item states are
 * kept.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;

internal static class CollectorStatusBuilder
{
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);

    private static readonly ILog Log = LogManager.GetCurrentClassLogger();

    public static CollectorStatus BuildCollectorStatus(TaskStatus? serverStatus, HostLogLevelResult bootstrapper)
    {
        // A null report becomes OperationCanceledException rather than ArgumentNullException, and
        // it is thrown before the try block, so it reaches the caller instead of being logged.
        if (bootstrapper == null)
        {
            throw new OperationCanceledException();
        }

        var managedObjectItemStates = new CollectorStatus();
        try
        {
            managedObjectItemStates.State = GetStatista(serverStatus, bootstrapper.ReportedLogLevels, bootstrapper.GetHostLogLevels());
            managedObjectItemStates.ItemStates.AddRange(BuildItemStates(bootstrapper.ReportedLogLevels, bootstrapper.GetHostLogLevels()));
        }
        catch (Exception e)
        {
            Log.Error(ResourceStringDecoder.GetString(2078697358), e);

            managedObjectItemStates.State = ResourceStringDecoder.GetString(2078697463);
            // Clearing stops a partly filled item set from being reported together with the
            // fallback state.
            managedObjectItemStates.ItemStates.Clear();
        }
        return managedObjectItemStates;
    }

    private static string GetStatista(TaskStatus? mainTaskStatus, HashSet<LogEventLevel> managedObjectLogLevels, IDictionary<HostItemKey, HashSet<LogEventLevel>> instancesLogLevelDict)
    {
        // A cancelled main task wins over any log-level finding. A null status skips this check.
        if (mainTaskStatus.HasValue && mainTaskStatus == TaskStatus.Canceled)
        {
            return ResourceStringDecoder.GetString(2078698978);
        }

        // For example, managed levels {Information} and one host with {Warning} yield the problem
        // state.
        if (PotentialProblems(managedObjectLogLevels) || instancesLogLevelDict.Values.Any(PotentialProblems))
        {
            return ResourceStringDecoder.GetString(2078697463);
        }

        return ResourceStringDecoder.GetString(2078697450);
    }

    private static Dictionary<string, ItemState> BuildItemStates(HashSet<LogEventLevel> managedObjectLogLevels, IDictionary<HostItemKey, HashSet<LogEventLevel>> instancesLogLevelDict)
    {
        // Each host gets one entry keyed by its ItemId. Two keys with the same ItemId make
        // ToDictionary throw, and the caller's catch then handles it.
        return instancesLogLevelDict.ToDictionary(item => item.Key.ItemId, item => new ItemState
        {
            State = BuildState(managedObjectLogLevels, item.Value)
        });
    }

    private static string BuildState(HashSet<LogEventLevel> managedObjectLogLevels, HashSet<LogEventLevel> instanceLogLevels)
    {
        // A problem at managed-object level marks every item Error. For example, managed {Error}
        // with a host at {Information} still gives Error for that host.
        return PotentialProblems(managedObjectLogLevels) || PotentialProblems(instanceLogLevels) 
            ? ItemStatus.Error.ToString() 
            : ItemStatus.OK.ToString();
    }

    private static bool PotentialProblems(HashSet<LogEventLevel> logLevels)
    {
        // Only Error and Warning count as problems. An empty set, or one holding only other
        // levels, returns false.
        if (logLevels.Contains(LogEventLevel.Error))
        {
            return true;
        }

        return logLevels.Contains(LogEventLevel.Warning);
    }
}
