/*
 * Builds remote event-log queries for one chosen log by pairing the computer manager's component
 * provider with the event-log criteria rewriter and a new query string builder.
 */
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.Services.API.EventLog;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.Remoting;

namespace Ellavan.ALE.Services.EventLog
{
    [QueryFactory(typeof (EventLogItem))]
    public class RemoteEventLogProvider
    {
        public IStringQuery<EventLogItem> Query(IComputerManager computerManager, LogName logName)
        {
            return new RemoteStringQuery< LogName,EventLogItem>(computerManager.ComponentProvider, EventLogItemQuery.RewriteCriteria, new QueryStringBuilder(), logName);

        }
    }
}
