/*
 * Declares a provider that takes a computer, its credentials and one of four log names, and
 * returns a string-capable query over EventLogItem records.
 */
using Ellavan.ALE.Services.API.Queries;

namespace Ellavan.ALE.Services.API.EventLog
{
	using DomainModel.Examining.Events;
	using DomainModel.Network;
	using DomainModel.Security;

	public interface IEventLogProvider
	{
		#region Public Methods and Operators

		IStringQuery<EventLogItem> Query(Computer computer, Credentials credentials, LogName logName);

		#endregion
	}

	public enum LogName
	{
		Application,

		Security,
			
		Setup,

		System
	}
}
