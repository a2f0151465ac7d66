/*
 * Collects SharePoint security events through the event storage base class and persists them.
 * Events are fetched per filter through GetSecurityEvents, their time is normalized to UTC for
 * synchronization, and the site's last security event time is updated per request. Filters are
 * built from a snapshot of the configuration copied under its lock. Each stored event passes
 * through the cache helper before it is written and is put back into the cache after.
 */
using System;
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Services.Interfaces;

// ReSharper disable once CheckNamespace
namespace Ellavan.Spa.Core.Audit
{
	public class SecurityStorageManager : EventStorageManager<SecurityEvent, CustomSharePointEvent, SecurityEventFilter>
	{
	    private readonly CacheManagerHelper _cacheHelper;

	    private readonly IDataSetWriter<SecurityEvent> _eventWriter;

	    public SecurityStorageManager(
				IManagedObjectConfiguration configuration,
				ICacheDataManager cache,
				IDataSetWriter<SecurityEvent> eventWriter,
				IDataSetWriter<LogEventInfo> logWriter,
				ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> serviceProviderFactory,
			    CancellationToken cancellationToken)
			: base(configuration, logWriter, serviceProviderFactory, cancellationToken)
	    {
	        // The cache helper shares the log writer with the base class.
	        _cacheHelper = new CacheManagerHelper(cache, logWriter);

			_eventWriter = eventWriter;

		    // Selects per-request updates of the last event time; UpdateLastEventTimeCore below
		    // supplies the site-level write.
		    UpdateMode = UpdateEventTimeMode.PerRequest;
	    }

	    protected override bool UpdateLastEventTimeCore(SiteAuditItem site, DateTime time)
	    {
	        return site.UpdateLastSecurityEventTime(time);
	    }

	    /// <summary>
	    /// Security collection always reports as enabled, regardless of configuration.
	    /// </summary>
	    public override bool IsCollectEventEnabled()
	    {
	        return true;
	    }

		protected override DateTime GetSynchronizedTime(SecurityEvent source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			// Events are compared on UTC time, so local timestamps are converted first.
			return source.Time.ToUniversalTime();
		}

		protected override EventCollection<SecurityEvent, CustomSharePointEvent> GetEventsCore(ISharePointDataService service, SecurityEventFilter filter)
		{
			if (service == null)
			{
				throw new ArgumentNullException("service");
			}

		    return service.GetSecurityEvents(filter);
		}

		/// <summary>
		/// The three configuration parts are copied inside ExecuteWithLock, so the filter builder
		/// works on a snapshot without holding the lock. Filters start from the current UTC time
		/// with the configured per-request event count.
		/// </summary>
		public override HashSet<SecurityEventFilter> GetFilters(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceFactory)
		{
			var source = GetConfiguration();
			var config = source.ExecuteWithLock(()=>
				new
				{
					MonitoredConfiguration = source.AuditConfiguration.MonitoredConfiguration.Clone(),
					CommonConfiguration = new CommonConfiguration(source.CommonConfiguration),
					ExcludedUIOmits = new HashSet<OmitRule>(source.ExcludedUIOmits)
				});

            var builder = new AuditFiltersBuilder(DateTime.UtcNow, config.CommonConfiguration.EventsPerRequestCount);

			return builder.GetSecurityFilters(config.MonitoredConfiguration.Farm, config.ExcludedUIOmits);
		}

		/// <summary>
		/// The event may be replaced by the cache helper's result before writing, and the written
		/// instance is then offered back to the cache.
		/// </summary>
		protected override void StoreEventCore(SiteKey siteKey, SecurityEvent source)
		{
            source = _cacheHelper.GetSecurityEvent(siteKey, source);

			_eventWriter.AppendRecord(source);

            _cacheHelper.TrySetSecurityEvent(siteKey, source);
		}

        /// <summary>
        /// Fetch failures are logged with the site key and message and are not rethrown here.
        /// </summary>
        protected override void HandleGetSharePointEventsError(SiteKey siteKey, Exception ex)
		{
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            LogUtils.LogEvent(LogWriter, EventsHelper.GetSharePointSecurityEventsError(siteKey, ex.Message));
		}
	}
}
