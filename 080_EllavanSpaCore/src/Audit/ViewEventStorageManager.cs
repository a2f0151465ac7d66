/*
 * Stores SharePoint view events per site and carries state between collection requests, so that
 * events sharing the boundary time of one request are accounted for in the next. GetFilters builds
 * request filters from a locked configuration snapshot. Each filter is then adjusted from a
 * per-site token collection that maps an event time to a count. As events arrive they are screened
 * by per-site caches, and view events are appended to the event writer. When a collection
 * finishes, the caches and tokens are reset so they hold only the events at the collection's last
 * event time, which the next filter adjustment reads. Every access to the shared event writer
 * cache is wrapped in Lock/Unlock inside try/finally, so an exception cannot leave the cache
 * locked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Services.Interfaces;
using DataSetWriter = Ellavan.Spa.Common.Data.IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo>;

namespace Ellavan.Spa.Core.Audit
{
    public sealed class ViewEventStorageManager : EventStorageManager<ViewEvent, CustomSharePointEvent, ViewEventFilter>
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        private readonly ISharePointEventWriter<ViewEvent, CustomSharePointEvent> eventWriter;
        private readonly IDateTimeProvider timeProvider;

        public ViewEventStorageManager(
            IManagedObjectConfiguration configuration,
            ISharePointEventWriter<ViewEvent, CustomSharePointEvent> eventWriter,
            DataSetWriter logWriter,
            ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> serviceProviderFactory,
            IDateTimeProvider timeProvider,
            CancellationToken cancellationToken
        ) : base(configuration, logWriter, serviceProviderFactory, cancellationToken)
        {
            this.eventWriter = eventWriter;
            this.timeProvider = timeProvider;
            // The per-request mode is fixed at construction and cannot be chosen by callers.
            UpdateMode = UpdateEventTimeMode.PerRequest;
        }

        protected override bool UpdateLastEventTimeCore(SiteAuditItem site, DateTime time)
        {
            // The site item records the time itself; its boolean result is passed back unchanged
            // to the base class.
            return site.UpdateLastViewEventTime(time);
        }

        public override bool IsCollectEventEnabled()
        {
            IManagedObjectConfiguration configuration = GetConfiguration();
            // The enabled flag is read under the configuration lock so it is not read while the
            // configuration is being changed.
            return configuration.ExecuteWithLock(() => configuration.CommonConfiguration.ViewConfiguration.Enabled);
        }

        protected override DateTime GetSynchronizedTime(ViewEvent source)
        {
            if (source == null) throw new ArgumentNullException("source");
            // Event times are compared in UTC throughout, so view events from different time zones
            // line up with the stored tokens.
            return source.Time.ToUniversalTime();
        }

        protected override EventCollection<ViewEvent, CustomSharePointEvent> GetEventsCore(ISharePointDataService service, ViewEventFilter filter)
        {
            if (service == null) throw new ArgumentNullException("service");
            return service.GetViewEvents(filter);
        }

        private void UpdateFilterSettings(ViewEventFilter filter)
        {
            // Token keys are UTC times mapped to the number of events already recorded at that
            // time for this site. Callers must hold the cache lock.
            IPersistentKeyedCollection<DateTime, uint> tokens = eventWriter.Cache.GetEventRangeTokens(filter.SiteKey);

            uint countForStartTime;
            DateTime startTime = filter.StartRange.ToUniversalTime();
            // For example, with start 10:00:05 UTC and token count 3, the start moves to 10:00:04,
            // and the exclusion holds only {10:00:05: 3}. A missing or zero count leaves the
            // filter untouched.
            if (tokens.TryGetValue(startTime, out countForStartTime) && countForStartTime > 0)
            {
                filter.StartRange = filter.StartRange.AddSeconds(-1);
                // Clearing first keeps exactly one exclusion entry, so a filter adjusted more than
                // once does not collect stale entries.
                filter.ViewEventExcludeFilter.ExcludeEvents.Clear();
                filter.ViewEventExcludeFilter.ExcludeEvents.Add(startTime, countForStartTime);
            }
        }

        public override HashSet<ViewEventFilter> GetFilters(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceFactory)
        {
            IManagedObjectConfiguration configuration = GetConfiguration();
            // Copies are taken inside the lock, so filter building below works on a stable
            // snapshot without holding the configuration lock.
            var inputData = configuration.ExecuteWithLock(() => new 
            {
                MonitoredConfiguration = (MonitoredConfiguration)configuration.AuditConfiguration.MonitoredConfiguration.Clone(),
                CommonConfiguration = new CommonConfiguration(configuration.CommonConfiguration),
                ExcludedLocations = new HashSet<string>(configuration.ExcludedViewItemLocations),
                ExcludedAccounts = new HashSet<string>(configuration.ExcludedAccounts),
                ExcludedUIOmits = new HashSet<OmitRule>(configuration.ExcludedUIOmits)
            }
            );

            // Each excluded account becomes an omit rule for all actions, tagged as coming from
            // configuration, and is then merged with the UI omit rules into one set.
            HashSet<OmitRule> rules = new HashSet<OmitRule>(inputData.ExcludedAccounts.Select(x => new OmitRule(OmitAction.All, x, "Configuration")));
            rules.UnionWith(inputData.ExcludedUIOmits);
      
            // The builder receives the current UTC time and the per-request event count from the
            // snapshot.
            AuditFiltersBuilder filtersBuilder = new AuditFiltersBuilder(timeProvider.UtcNow, inputData.CommonConfiguration.EventsPerRequestCount);
            var filters = filtersBuilder.GetAuditViewFilters(serviceFactory, inputData.MonitoredConfiguration.Farm, inputData.ExcludedLocations, rules);

            // One lock covers the adjustment of all filters, rather than locking once per filter.
            eventWriter.Cache.Lock();
            try
            {
                filters.ForEach(UpdateFilterSettings);
            }
            finally
            {
                eventWriter.Cache.Unlock();
            }

            return filters;
        }

        protected override bool GetNextFilter(ViewEventFilter current, EventCollection<ViewEvent, CustomSharePointEvent> collection)
        {
            bool ret = base.GetNextFilter(current, collection);
            // The filter is refreshed from the tokens only when the base class advances and the
            // collection reports no more items, so paging within one batch keeps its current
            // settings.
            if (ret && !collection.HasMoreItems)
            {
                eventWriter.Cache.Lock();
                try
                {
                    UpdateFilterSettings(current);
                }
                finally
                {
                    eventWriter.Cache.Unlock();
                }
            }
            return ret;
        }


        protected override void StoreEventCore(SiteKey siteKey, ViewEvent source)
        {
            // Only list items and documents are stored; any other item type is logged at debug
            // level and dropped.
            if (source.ItemType != AuditEventItemType.ListItem && source.ItemType != AuditEventItemType.Document)
            {
                Log.DebugFormat(CultureInfo.InvariantCulture, "View event {0} has unexpected item type, skipping it", source.ItemId);
                return;
            }

            // The per-site cache decides whether the event is kept; only accepted events reach the
            // writer.
            if (PreprocessEvent(siteKey, source))
                eventWriter.EventWriter.AppendRecord(source);
        }

        protected override void StoreEventCore(SiteKey siteKey, CustomSharePointEvent source)
        {
            // Custom events go through the not-parsed cache, then to the base class's storage
            // rather than the view event writer.
            if (PreprocessEvent(siteKey, source))
                base.StoreEventCore(siteKey, source);
        }

        protected override void StoreEventsStarted(SiteKey siteKey, EventCollection<ViewEvent, CustomSharePointEvent> collection)
        {
            IPersistentKeyedCollection<DateTime, uint> tokens;
            if (siteKey == null) throw new ArgumentNullException("siteKey");
            if (collection == null) throw new ArgumentNullException("collection");
            // A collection without last-event info leaves the tokens unchanged.
            if (collection.LastEventsInfo == null) return;

            eventWriter.Cache.Lock();
            try
            {
                tokens = eventWriter.Cache.GetEventRangeTokens(siteKey);
                // The token is saved only when UpdateEventRange reports a change, which avoids a
                // write when the same count is seen again.
                if (UpdateEventRange(tokens, collection.LastEventsInfo.Time, (uint)collection.LastEventsInfo.Count))
                {
                    tokens.Save();
                }
            }
            finally
            {
                eventWriter.Cache.Unlock();
            }
        }

        private static bool UpdateEventRange(IPersistentKeyedCollection<DateTime, uint> tokens, DateTime time, uint count)
        {
            if (tokens == null) throw new ArgumentNullException("tokens");
            uint oldCount = 0;
            if (tokens.TryGetValue(time, out oldCount))
            {
                // With {t: 2} stored and count 5, the entry is replaced and true is returned; with
                // count 2, nothing changes and false is returned. An absent time is added and also
                // returns true. Other entries are kept here and are cleared only when storing
                // finishes.
                bool tryToAdd = oldCount != count;
                if (tryToAdd)
                {
                    tokens.Remove(time);
                    tokens.Add(time, count);
                }
                return tryToAdd;
            }
            else
            {
                tokens.Add(time, count);
                return true;
            }
        }

        protected override void StoreEventsFinished(SiteKey siteKey, EventCollection<ViewEvent, CustomSharePointEvent> collection)
        {
            IEventCache<ViewEvent> cache;
            IEventCache<CustomSharePointEvent> customCache;
            if (siteKey == null) throw new ArgumentNullException("siteKey");
            if (collection == null) throw new ArgumentNullException("collection");
            if (collection.LastEventsInfo == null) return;

            eventWriter.Cache.Lock();
            try
            {
                cache = eventWriter.Cache.GetEventCache(siteKey);
                customCache = eventWriter.Cache.GetNotParsedEventCache(siteKey);

                // The not-parsed cache is trimmed and saved before the view cache; both run under
                // the same lock as the token reset.
                CleanLastItems(collection, customCache);
                customCache.Save();

                CleanLastItems(collection, cache);
                cache.Save();

                IPersistentKeyedCollection<DateTime, uint> tokens = eventWriter.Cache.GetEventRangeTokens(siteKey);
                // After a finished collection the tokens hold exactly one entry: the last event
                // time and its count, which UpdateFilterSettings reads for the next request.
                tokens.Clear();
                tokens.Add(collection.LastEventsInfo.Time, collection.LastEventsInfo.Count);
                tokens.Save();
            }
            finally
            {
                eventWriter.Cache.Unlock();
            }
        }

        private static void CleanLastItems(EventCollection<ViewEvent, CustomSharePointEvent> collection, IEventCache<CustomSharePointEvent> customCache)
        {
            if (collection.LastEventsInfo != null)
            {
                // Cached entries at any time other than the last event time are dropped. Then the
                // collection's custom items at that time are appended, so the cache holds only
                // boundary-second events.
                customCache.Remove(x => !TimeUtils.Equals(collection.LastEventsInfo.Time, GetSynchronizedTime(x)));
                collection.CustomItems.Where(x => TimeUtils.Equals(collection.LastEventsInfo.Time.ToUniversalTime(), GetSynchronizedTime(x)))
                    .ForEach(customCache.AppendRecord);
            }
        }

        private void CleanLastItems(EventCollection<ViewEvent, CustomSharePointEvent> collection, IEventCache<ViewEvent> cache)
        {
            if (collection.LastEventsInfo != null)
            {
                // Same trimming as for custom events: view events not at the last event time are
                // removed, and this collection's items at that time are added.
                cache.Remove(x => !TimeUtils.Equals(collection.LastEventsInfo.Time, GetSynchronizedTime(x)));
                collection.Items.Where(x => TimeUtils.Equals(collection.LastEventsInfo.Time, GetSynchronizedTime(x)))
                    .ForEach(cache.AppendRecord);
            }
        }

        private bool PreprocessEvent(SiteKey siteKey, ViewEvent evt)
        {
            eventWriter.Cache.Lock();
            try
            {
                // The cache's own check decides whether the event is processed further; the lock
                // is released even if that check throws.
                return eventWriter.Cache.GetEventCache(siteKey).PreprocessEvent(evt);
            }
            finally
            {
                eventWriter.Cache.Unlock();
            }
        }

        private bool PreprocessEvent(SiteKey siteKey, CustomSharePointEvent evt)
        {
            eventWriter.Cache.Lock();
            try
            {
                return eventWriter.Cache.GetNotParsedEventCache(siteKey).PreprocessEvent(evt);
            }
            finally
            {
                eventWriter.Cache.Unlock();
            }
        }

        protected override void HandleGetSharePointEventsError(SiteKey siteKey, Exception ex)
        {
            if (ex == null) throw new ArgumentNullException("ex");
            // The failure is recorded in the log writer as a view events error that carries the
            // site key and the exception message. It is not rethrown.
            LogUtils.LogEvent(LogWriter, EventsHelper.GetSharePointViewEventsError(siteKey, ex.Message));
        }
    }
}
