/*
 * Creates event log queries by asking the WMI manager for a Win32_NTLogEvent queryable on the
 * given computer with the given credentials. It then wraps that queryable, with the environment's
 * time zone and the requested log, in an EventLogQuery2.
 */
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.EventLog;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Wmi;

[QueryFactory(typeof(EventLogItem))]
internal sealed class EventLogProvider : IEventLogProvider
{
    private readonly IWmiManager _manager;
    private readonly IEnvironment _environment;

    public EventLogProvider(IWmiManager manager, IEnvironment environment)
    {
        this._manager = manager;
        this._environment = environment;
    }

    public IStringQuery<EventLogItem> Query(Computer computer, Credentials credentials, LogName parameter)
    {
        var queryable = this._manager.Query(computer, credentials, "SELECT * FROM", "Win32_NTLogEvent");
        return new EventLogQuery2(this._environment.TimeZone, parameter, queryable);
    }
}
