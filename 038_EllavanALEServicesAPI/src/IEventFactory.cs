/*
 * Builds an AccountEvent subtype T from one EventLogItem, using a computer provider and the
 * computer that holds the event.
 */
namespace Ellavan.ALE.Services.API
{
	using DomainModel.ActiveDirectory;
	using DomainModel.Examining.Events;
	using DomainModel.Network;

	public interface IEventFactory
	{
		#region Public Methods and Operators

		T CreateEvent<T>(
			IComputerProvider computerProvider, EventLogItem logItem, Computer eventHolder) where T : AccountEvent;

		#endregion
	}
}
