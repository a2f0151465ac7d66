/*
 * Collects audit events from SharePoint data services for the event storage base class and passes
 * each stored event to an event processor. Configuration is read under Utils.ExecuteWithLock, both
 * to decide whether collection is on and to build the audit filters. The base class calls the
 * overridden hooks to fetch events for a filter, read their database time, store them, record a
 * site's last event time and report fetch errors.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Services.Interfaces;
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Core.Audit
{
	public sealed class AuditStorageManager : EventStorageManager<EventData, CustomSharePointEvent, AuditEventFilter>
	{
		private static readonly global::Common.Logging.ILog _logger = global::Common.Logging.LogManager.GetCurrentClassLogger();

		private readonly IEventProcessor<Event> _eventProcessor;

		public AuditStorageManager(IManagedObjectConfiguration configuration, IEventProcessor<Event> eventProcessor, IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logWriter, ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> serviceProviderFactory, Ellavan.Spa.Common.CancellationToken cancellationToken) : base(configuration, logWriter, serviceProviderFactory, cancellationToken)
		{
			_eventProcessor = eventProcessor;
			// Selects the base class's PerRequest mode for updating the last event time.
			this.UpdateMode = Ellavan.Spa.Core.Audit.EventStorageManager<EventData, CustomSharePointEvent, AuditEventFilter>.UpdateEventTimeMode.PerRequest;
		}

		protected override bool UpdateLastEventTimeCore(SiteAuditItem site, DateTime time)
		{
			// The site item's own result is handed back to the base class unchanged.
			return site.UpdateLastAuditEventTime(time);
		}

		public override bool IsCollectEventEnabled()
		{
			IManagedObjectConfiguration configuration = GetConfiguration();
			// The flag is read while holding the configuration's lock.
			return Utils.ExecuteWithLock(configuration, () => configuration.CommonConfiguration.AuditContentEvents);
		}

		protected override DateTime GetSynchronizedTime(EventData source)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			// The database time, not the local clock, serves as the event's synchronized time.
			return source.DatabaseTime;
		}

		protected override EventCollection<EventData, CustomSharePointEvent> GetEventsCore(ISharePointDataService service, AuditEventFilter filter)
		{
			if (service == null)
				throw new ArgumentNullException("service");
			return service.GetAuditEvents(filter);
		}

		public override HashSet<AuditEventFilter> GetFilters(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceFactory)
		{
			IManagedObjectConfiguration configuration = GetConfiguration();
			// The three values are taken inside the lock through Clone, the CommonConfiguration
			// copy constructor and a new HashSet, and the filters below are built from them after
			// the lock is released.
			var @object = Utils.ExecuteWithLock(configuration, () => new
			{
				MonitoredConfiguration = configuration.AuditConfiguration.MonitoredConfiguration.Clone(),
				CommonConfiguration = new CommonConfiguration(configuration.CommonConfiguration),
				ExcludedUIOmits = new HashSet<OmitRule>(configuration.ExcludedUIOmits)
			});

			// The start time is now in UTC minus the configured delay; with a 5 minute delay at
			// 12:00 UTC the builder gets 11:55.
			var filtersBuilder = new AuditFiltersBuilder(DateTime.UtcNow - @object.CommonConfiguration.DelayTimePeriod,
														 @object.CommonConfiguration.EventsPerRequestCount);
			return filtersBuilder.GetAuditFilters(@object.MonitoredConfiguration.Farm,
												  @object.ExcludedUIOmits);
		}

		protected override void StoreEventCore(SiteKey siteKey, EventData source)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			// A receiver error is logged first, and the event still goes to the processor
			// afterwards.
			LogReceiverErrorOnce(source);
			_eventProcessor.ProcessEvent(source.Event);
		}

		protected override void HandleGetSharePointEventsError(SiteKey siteKey, Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");
			// Only the site key and exception message are logged; the exception is not rethrown
			// here.
			LogUtils.LogEvent(this.LogWriter, EventsHelper.GetSharePointContentEventsError(siteKey, ex.Message));
		}

		private void LogReceiverErrorOnce(EventData source)
		{
			// Null data, a null event and any event that is not a ReceiverErrorEvent are skipped;
			// a receiver error is logged each time one is stored.
			if (source == null || source.Event == null)
				return;
			if (source.Event is Ellavan.SharePoint.Audit.Services.Interfaces.ReceiverErrorEvent)
			{
				var errorMessage = ((Ellavan.SharePoint.Audit.Services.Interfaces.ReceiverErrorEvent)source.Event).Message;
				_logger.Info("Receiver error: " + errorMessage);
				LogUtils.LogEvent(this.LogWriter, EventsHelper.GetSharePointContentEventsReceiverError(errorMessage));
			}
		}
	}
} // namespace Ellavan.Spa.Core.Audit
