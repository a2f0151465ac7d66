/*
 * Pulls audit events for one site from a SharePoint data service in batches and hands them to
 * derived classes for storage, while recording the latest processed event time in the shared
 * monitored configuration. StoreEvents drives the loop: GetEvents fetches a collection through the
 * derived GetEventsCore, and the two event kinds are each sorted by UTC time and merged so that
 * custom events at or before a change event's time are stored first. GetNextFilter then moves the
 * filter's start forward for the next fetch. The last-event time is written through
 * TrySetLastEventTime under a configuration lock, either as stored times advance (PerEvent) or
 * once per fetched batch (PerRequest). Derived classes supply fetching, storing, time extraction
 * and error handling, and may hook batch and collection start and finish.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Services.Interfaces;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using Utils = Ellavan.Spa.Common.Utils;

namespace Ellavan.Spa.Core.Audit
{
    public abstract class EventStorageManager<TEvent, TCustomSharePointEvent, TFilter>
        where TEvent : class
        where TCustomSharePointEvent : CustomSharePointEvent
        where TFilter : AuditEventFilter
    {
        /// <summary>
        /// Type names, resolved once per closed generic type and used only in log messages.
        /// </summary>
        private static readonly string TEventName = typeof (TEvent).Name;
        private static readonly string TCustomSharePointEventName = typeof (TCustomSharePointEvent).Name;

        /// <summary>
        /// PerEvent persists the last-event time while stored times advance, and again after each
        /// batch. PerRequest persists it only after each batch, from the collection's
        /// LastEventsInfo.
        /// </summary>
        protected enum UpdateEventTimeMode
        {
            PerEvent,
            PerRequest
        }

        private static readonly ILog m_Logger = LogManager.GetCurrentClassLogger();
        private readonly IManagedObjectConfiguration m_Configuration;
        private readonly IDataSetWriter<LogEventInfo> m_LogWriter;
        /// <summary>
        /// A factory of factories: StoreEvents creates one service factory per call, and GetEvents
        /// creates and disposes a service wrapper from it for each fetch.
        /// </summary>
        private readonly ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> m_ServiceProviderFactory;
        private readonly CancellationToken m_CancellationToken;

        private UpdateEventTimeMode mUpdateMode;

        protected EventStorageManager(IManagedObjectConfiguration configuration, IDataSetWriter<LogEventInfo> logWriter, ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> serviceProviderFactory, CancellationToken cancellationToken)
        {
            this.m_Configuration = configuration;
            m_LogWriter = logWriter;
            m_ServiceProviderFactory = serviceProviderFactory;
            m_CancellationToken = cancellationToken;
            UpdateMode = UpdateEventTimeMode.PerEvent;
        }

        protected UpdateEventTimeMode UpdateMode { get => this.mUpdateMode; set => this.mUpdateMode = value; }

        protected static DateTime GetDefaultEndRange()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Returns whether the site's configuration was changed; TrySetLastEventTime ORs that
        /// result into the caller's auditConfigHasBeenChanged flag.
        /// </summary>
        protected abstract bool UpdateLastEventTimeCore(SiteAuditItem site, DateTime time);

        protected abstract DateTime GetSynchronizedTime(TEvent source);

        protected abstract void StoreEventCore(SiteKey siteKey, TEvent source);

        protected virtual void StoreEventsBatchStarted()
        {
        }

        /// <summary>
        /// The base version stores nothing: it logs an error and writes a parse-error log event, so
        /// derived classes override it to keep custom events.
        /// </summary>
        protected virtual void StoreEventCore(SiteKey siteKey, TCustomSharePointEvent source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            m_Logger.ErrorFormat(CultureInfo.InvariantCulture, "Cannot write {0} to database. DatabaseTime: {1}, EventData: {2}", TEventName, source.DatabaseTime, source.EventData);
            LogUtils.LogEvent(m_LogWriter, EventsHelper.GetSharePointEventParseError(siteKey, source));
        }

        public abstract bool IsCollectEventEnabled();

        protected virtual void StoreEventsStarted(SiteKey siteKey, EventCollection<TEvent, TCustomSharePointEvent> collection)
        {
        }

        protected virtual void StoreEventsFinished(SiteKey siteKey, EventCollection<TEvent, TCustomSharePointEvent> collection)
        {
        }

        /// <summary>
        /// Changes the caller's filter in place, moving StartRange to the UTC time of the
        /// collection's last event. It returns false when there is no last-event info, which ends
        /// the fetch loop.
        /// </summary>
        protected virtual bool GetNextFilter(TFilter current, EventCollection<TEvent, TCustomSharePointEvent> collection)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (collection.LastEventsInfo != null)
            {
                ((AuditEventFilter)current).StartRange = collection.LastEventsInfo.Time.ToUniversalTime();
            }
            return (collection.LastEventsInfo != null);
        }

        protected virtual void StoreEventsBatchFinished()
        {
        }

        protected abstract EventCollection<TEvent, TCustomSharePointEvent> GetEventsCore(
            ISharePointDataService service, TFilter filter);

        /// <summary>
        /// Returns false when collection is disabled or when any fetch yields null, either after a
        /// handled service fault or because GetEventsCore returned null. The
        /// auditConfigHasBeenChanged flag is only ever set to true. Batch hooks are not called when
        /// collection is disabled, and a cancellation exception skips StoreEventsBatchFinished.
        /// </summary>
        public bool StoreEvents(TFilter filter, ref bool auditConfigHasBeenChanged)
        {
            if (!IsCollectEventEnabled())
            {
                return false;
            }

            var services = m_ServiceProviderFactory.Create();

            m_Logger.InfoFormat(CultureInfo.InvariantCulture,
                "Started {0} collecting for the Site (Id: '{1}') with range from: {2} to: {3}", TEventName, filter.SiteKey.Id, filter.StartRange, filter.EndRange);

            var hasMoreItems = false;
            StoreEventsBatchStarted();
            long changeCount = 0;
            long activityCount = 0;
            var first = true;
            do
            {
                m_CancellationToken.ThrowIfCancellationRequested();

                if (hasMoreItems)
                {
                    m_Logger.DebugFormat(CultureInfo.InvariantCulture,
                                         "Collecting additional events for {0}", TEventName);
                }
                EventCollection<TEvent, TCustomSharePointEvent> collection = GetEvents(
            services, filter);
                if (collection == null)
                {
                    m_Logger.WarnFormat(CultureInfo.InvariantCulture,
                                        "No {0} collected for the site with Id: '{1}' and range from: '{2}' to: '{3}'", TEventName, filter.SiteKey.Id, filter.StartRange, filter.EndRange);
                    first = false;
                    break;
                }
                m_CancellationToken.ThrowIfCancellationRequested();

                m_Logger.DebugFormat(CultureInfo.InvariantCulture,
                                     "Collected events: '{0}', collected {1}: '{2}'", TEventName, collection.Items.Count, collection.CustomItems.Count);

                StoreEventsStarted(filter.SiteKey, collection);
                changeCount += collection.Items.Count;
                activityCount += collection.CustomItems.Count;

                // Both sequences are ordered by UTC time, so the loop below can merge them in time
                // order.
                var items = collection.Items.OrderBy(GetSynchronizedTime);
                using (var activityItem = collection.CustomItems.OrderBy(GetSynchronizedTime).GetEnumerator())
                {
                    // Each enumerator is advanced once up front. The helpers expect Current to
                    // hold the next unprocessed item, and they leave it there when they stop at a
                    // later time.
                    bool activityEnd = !activityItem.MoveNext();

                    using (var itemsEnumerator = items.GetEnumerator())
                    {
                        bool itemsEnd = !itemsEnumerator.MoveNext();

                        while (!itemsEnd)
                        {
                            // Example: changes at 10:00 and 10:05, custom events at 09:59, 10:00
                            // and 10:03. First pass (bound 10:00) stores custom 09:59 and 10:00,
                            // then change 10:00, and stops at change 10:05. Second pass stores
                            // custom 10:03, then change 10:05.
                            var eventTime = GetSynchronizedTime(itemsEnumerator.Current);

                            StoreActivityEvents(activityItem, filter.SiteKey, eventTime, false, ref activityEnd, ref auditConfigHasBeenChanged);
                            StoreChangeEvents(itemsEnumerator, filter.SiteKey, eventTime, true, ref itemsEnd, ref auditConfigHasBeenChanged);
                        }
                    }

                    // Custom events later than the last change event are stored with no upper
                    // bound, and endEvents true lets their last time be persisted.
                    StoreActivityEvents(activityItem, filter.SiteKey, null, true, ref activityEnd, ref auditConfigHasBeenChanged);
                }

                StoreEventsFinished(filter.SiteKey, collection);
                // In both update modes the collection's last-event time is persisted after each
                // batch.
                var changeTime = collection.LastEventsInfo?.Time.ToUniversalTime();
                if (changeTime != null)
                {
                    TrySetLastEventTime(filter.SiteKey, changeTime.Value, ref auditConfigHasBeenChanged);
                }

                bool isChangeChanged = collection.Items.Count > 0 || collection.CustomItems.Count > 0;
                // A non-empty batch requests another fetch even when HasMoreItems is false, so the
                // loop normally ends on an empty batch or when GetNextFilter returns false.
                hasMoreItems = collection.HasMoreItems || isChangeChanged;
                if (hasMoreItems)
                {
                   hasMoreItems = GetNextFilter(filter, collection);
                }
            }
            while (hasMoreItems);

            m_Logger.InfoFormat(CultureInfo.InvariantCulture,
                                "Finished collecting for site: '{0}'. Collected {1}: '{2}', collected {3}: '{4}'",
                                filter.SiteKey.Id, TEventName, changeCount, TCustomSharePointEventName, activityCount); 
            StoreEventsBatchFinished();
            return first;
        }

        /// <summary>
        /// Converts DatabaseTime to UTC. For custom events the method-group conversions pick this
        /// overload, and for TEvent they pick the abstract one.
        /// </summary>
        protected static DateTime GetSynchronizedTime(CustomSharePointEvent source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            return source.DatabaseTime.ToUniversalTime();
        }

        protected IDataSetWriter<LogEventInfo> LogWriter => m_LogWriter;

        private void StoreActivityEvents(
   IEnumerator<TCustomSharePointEvent> activityItem, SiteKey siteKey,
   DateTime? eventTime, bool endEvents, ref bool activityEnd, ref bool auditConfigHasBeenChanged)
        {
            StoreEvents(activityItem, siteKey, eventTime, GetSynchronizedTime, StoreEventCore, endEvents, ref activityEnd, ref auditConfigHasBeenChanged);
        }

        private void StoreChangeEvents(
            IEnumerator<TEvent> items, SiteKey siteKey,
            DateTime eventTime, bool endEvents, ref bool itemsEnd, ref bool auditConfigHasBeenChanged)
        {
            StoreEvents(items, siteKey, eventTime, GetSynchronizedTime, StoreEventCore, endEvents, ref itemsEnd, ref auditConfigHasBeenChanged);
        }

        /// <summary>
        /// Stores items from Current onward until the enumerator ends or an item's time exceeds
        /// eventTime, where null means no bound. The item that exceeds stays in Current for the
        /// next call, and null items are skipped. currentTime holds the time of the group being
        /// stored, and previousTime holds a stored time not yet persisted.
        /// </summary>
        private void StoreEvents<T>(IEnumerator<T> itemsEnumerator, SiteKey siteKey,
            DateTime? eventTime, Func<T, DateTime> getDateTime, Action<SiteKey, T> storeEvent, bool endEvents, ref bool itemsEnd, ref bool auditConfigHasBeenChanged)
            where T : class
        {
            DateTime? currentTime = null;
            DateTime? previousTime = null;
            while (!itemsEnd)
            {
                if (itemsEnumerator.Current != null)
                {
                    var time = getDateTime(itemsEnumerator.Current);
                    if (eventTime.HasValue && time > eventTime.Value)
                    {
                        break;
                    }

                    storeEvent(siteKey, itemsEnumerator.Current);
                    previousTime = time;

                    // Example with no bound, endEvents true and times 1, 2, 2. Storing 1 sets
                    // currentTime. Storing the first 2 changes the time, so 2 is persisted and
                    // previousTime is cleared. The second 2 sets previousTime again and is
                    // persisted after the loop. On a change, the value persisted is the new item's
                    // time, not the previous group's.
                    if (currentTime.HasValue && currentTime.Value != time) // time has been changed
                    {
                        if (UpdateMode == UpdateEventTimeMode.PerEvent)
                        {
                            // When a bound exists, a time equal to it is persisted only in the
                            // endEvents pass for change events, so the custom-event pass records
                            // no such time before the change events at that time are stored.
                            if (!eventTime.HasValue || time < eventTime.Value || (endEvents && time == eventTime.Value))
                            {
                                TrySetLastEventTime(siteKey, time, ref auditConfigHasBeenChanged);
                                previousTime = null;
                            }
                        }
                        currentTime = time;
                        if (UpdateMode == UpdateEventTimeMode.PerEvent)
                        {
                            // In PerEvent mode cancellation is checked after each change of time,
                            // once that time has been persisted.
                            m_CancellationToken.ThrowIfCancellationRequested();
                        }
                    }
                    if (!currentTime.HasValue)
                    {
                        currentTime = time;
                    }
                }
                itemsEnd = !itemsEnumerator.MoveNext();
            }

            if (UpdateMode == UpdateEventTimeMode.PerEvent)
            {
                if (previousTime.HasValue)
                {
                    // After the loop, the last unpersisted time is written in an endEvents pass,
                    // or in a bounded pass when it differs from the bound. Example: bound 5,
                    // endEvents false, a single event at 5: nothing is persisted here, and the
                    // change-event pass records 5.
                    if (endEvents || (eventTime.HasValue && previousTime.Value != eventTime.Value))
                    {
                        TrySetLastEventTime(siteKey, previousTime.Value, ref auditConfigHasBeenChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Under the configuration lock, finds the site by web application Id and site Id in the
        /// monitored farm. If the farm, web application or site is missing, nothing is updated. The
        /// ref flag is ORed, so an earlier true is kept.
        /// </summary>
        private void TrySetLastEventTime(SiteKey key, DateTime time, ref bool auditConfigHasBeenChanged)
        {
            var currentAuditConfigHasBeenChanged = false;
            Utils.ExecuteWithLock(m_Configuration, () =>
            {
                var site = m_Configuration.AuditConfiguration.MonitoredConfiguration.Farm
                ?.WebApps.FirstOrDefault(x => x.Id == key.WebApplicationId)?.Sites
                .FirstOrDefault(x => x.Id == key.Id); 
                if (site == null) 
                {
                    return;
                }

                if (UpdateLastEventTimeCore(site, time))
                {
                    currentAuditConfigHasBeenChanged = true;
                }
            });


            auditConfigHasBeenChanged = (auditConfigHasBeenChanged || currentAuditConfigHasBeenChanged);
        }

        /// <summary>
        /// Opens a service wrapper for each fetch and disposes it once GetEventsCore returns. Only
        /// the four listed WCF fault types are caught; each is logged, passed to
        /// HandleGetSharePointEventsError and turned into a null result. Any other exception
        /// propagates out of StoreEvents.
        /// </summary>
        private EventCollection<TEvent, TCustomSharePointEvent> GetEvents(
            ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceFactory, TFilter filter)
        {
            EventCollection<TEvent, TCustomSharePointEvent> result = null;
            Exception exception = null;
            try
            {
                m_Logger.DebugFormat(CultureInfo.InvariantCulture, "Receiving {0} from '{1}' with starting date: {2:o} to: {3:o}",
                    TEventName, filter.SiteKey.Id, filter.StartRange, filter.EndRange);
                using (var service = serviceFactory.Create())
                {
                    result = GetEventsCore(service.Get(), filter);
                }
            }
            catch (System.ServiceModel.FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException> ex)
            {
                exception = ex;
            }
            catch (System.ServiceModel.FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.FarmNotFoundException> ex)
            {
                exception = ex;
            }
            catch (System.ServiceModel.FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.WebApplicationNotFoundException> ex)
            {
                exception = ex;
            }
            catch (System.ServiceModel.FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.SiteNotFoundException> ex)
            {
                exception = ex;
            }

            if (exception != null)
            {
                m_Logger.Error(string.Format(CultureInfo.InvariantCulture, "Failed getting {0} for site Id: '{1}'",
                    TEventName, filter.SiteKey.Id), exception);
                HandleGetSharePointEventsError(filter.SiteKey, exception);
            }

            return result;
        }

        protected IManagedObjectConfiguration GetConfiguration()
        {
            return m_Configuration;
        }

        public abstract HashSet<TFilter> GetFilters(
            ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceFactory);

        /// <summary>
        /// Receives only the four fault types caught in GetEvents; after it returns, StoreEvents
        /// stops fetching for this site and returns false.
        /// </summary>
        protected abstract void HandleGetSharePointEventsError(SiteKey siteKey, Exception ex);
    }
}
