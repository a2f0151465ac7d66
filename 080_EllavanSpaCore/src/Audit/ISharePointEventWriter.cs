/*
 * Pairs an event data set writer with the event cache manager for the same event types.
 */
using Ellavan.Spa.Common.Data;




namespace Ellavan.Spa.Core.Audit
{
    public interface ISharePointEventWriter<TEvent, TCustomEvent>
	{
		IDataSetWriter<TEvent> EventWriter { get; }

		IEventCacheManager<TEvent, TCustomEvent> Cache { get; }
	}
}
