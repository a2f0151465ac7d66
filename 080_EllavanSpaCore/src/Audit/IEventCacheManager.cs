/*
 * Narrows the keyed event cache to site keys and adds per-site range tokens, keyed by date and
 * time, with unsigned integer values.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Audit
{
	public interface IEventCacheManager<TEvent, TCustomEvent> : IKeyedEventCacheManager<SiteKey, TEvent, TCustomEvent>
	{
		IPersistentKeyedCollection<System.DateTime, uint> GetEventRangeTokens(SiteKey site);
	}
}
