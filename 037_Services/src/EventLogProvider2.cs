/*
 * Builds event-log queries against a local or remote computer. Query passes loggingIsEnabled as
 * false to CreateQuery. CreateQuery logs the target's log name, opens an EventLogSession, and
 * hands it to a new EventLogItemQuery together with the file manager and the environment's time
 * zone. The session gets an explicit domain, user and password only when the credentials are not
 * the current user's; otherwise it connects with the caller's own identity.
 */
using System;
using System.Security;
using System.Diagnostics.Eventing.Reader;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.EventLog;
using Ellavan.ALE.Services.API.Queries;

[QueryFactory(typeof(EventLogItem))]
internal sealed class EventLogProvider2 : IEventLogProvider
{
	private readonly IEnvironment _environment;
	private readonly IFileManager _fileManager;

	public EventLogProvider2(IEnvironment environment, IFileManager fileManager)
	{
		_environment = environment;
		_fileManager = fileManager;
	}

	public IStringQuery<EventLogItem> Query(Computer computer, Credentials credentials, LogName logName)
	{
		return CreateQuery(computer, credentials, logName, false);
	}

	public IStringQuery<EventLogItem> CreateQuery(Computer computer, Credentials credentials, LogName logName, bool loggingIsEnabled)
	{
		var computerName = computer.GetLogName();

		Logger.Debug(StringDecoder.GetString(1751751323) + computerName + StringDecoder.GetString(1751749422));

		var eventLogSession = GetEventLogSession(computer, credentials);

		return new EventLogItemQuery(_fileManager, _environment.TimeZone, eventLogSession, logName, computerName, loggingIsEnabled);
	}

	private static EventLogSession GetEventLogSession(Computer computer, Credentials credentials)
	{
		EventLogSession access;
		if (!credentials.User.IsCurrent)
		{
			// The secure password is disposed when this block ends, after the session has been
			// built with it; the session itself is not disposed here and goes into the returned
			// query.
			using (var passwordStr = credentials.GetSecurePassword())
			{
				var eventLogSession = new EventLogSession(
						computer.HostName,
						credentials.User.DomainName, credentials.User.Name,
						passwordStr, SessionAuthentication.Default);
				access = eventLogSession;
			}
		}
		else
		{
			access = new EventLogSession(computer.HostName);
		}
		return access;
	}
}
