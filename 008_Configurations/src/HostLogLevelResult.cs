/*
 * Task result that maps each host item key to a set of log event levels, in a dictionary that
 * starts empty.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;

public sealed class HostLogLevelResult : DefaultDataCollectionTaskResult
{
    private readonly IDictionary<HostItemKey, HashSet<LogEventLevel>> _hostItemOperationsLogEventLevels; 

    public HostLogLevelResult(bool success) : base(success)
    {
        _hostItemOperationsLogEventLevels = new Dictionary<HostItemKey, HashSet<LogEventLevel>>();
    }

    /// <summary>
    /// Returns the stored dictionary itself, so entries callers add to it appear in this result.
    /// </summary>
    public IDictionary<HostItemKey, HashSet<LogEventLevel>> GetHostLogLevels()
    {
        return _hostItemOperationsLogEventLevels;
    }
}
