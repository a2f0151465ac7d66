/*
 * Reads SharePoint site-collection audit entries and turns them into audit, security or view event
 * collections, and writes and deletes custom audit entries. Each public read opens the site
 * collection and an AuditLogHelper, builds an SPAuditQuery from the filter, and forces the entries
 * to load, retrying when the row limit is rejected. It then passes every entry through a
 * predicate, a factory and an omitter; entries whose factory call throws go to CustomItems instead
 * of Items. While building, it also records the latest event time and how many entries share it in
 * LastEventsInfo, and it copies the query's HasMoreItems flag onto the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Common.Logging;

using Microsoft.SharePoint;

using Ellavan.SharePoint.Audit.Omits;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
    internal class AuditLogManager : IAuditLogManager
    {
        /// <summary>
        /// Source of SPSite instances; each public method disposes the site it obtains before
        /// returning.
        /// </summary>
        private readonly SharePointObjectManager dataManager;

        private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared by GetAuditEvents and WriteAuditEvent; GetAuditEvents replaces its LogHelper on
        /// every call, so overlapping calls on one instance share that helper.
        /// </summary>
        private readonly AuditEventFactory auditEventFactory = new AuditEventFactory(System.Text.Encoding.UTF8);

        /// <summary>
        /// Builds the CustomItems fallback for entries whose typed factory threw.
        /// </summary>
        private readonly CustomSharePointEventFactory customEventFactory = new CustomSharePointEventFactory();

        public AuditLogManager(SharePointObjectManager manager)
        {
            this.dataManager = manager;
        }

        public AuditEventCollection GetAuditEvents(AuditEventFilter filter)
        {
            using (var site = this.dataManager.GetSiteCollection(filter.SiteKey, true))
            {
                using (var logHelper = new AuditLogHelper(new SiteWrapper(filter.SiteKey, site, false)))
                {
                    // The helper must be assigned before BuildAuditEvents runs, because it is
                    // disposed when this using block ends.
                    this.auditEventFactory.LogHelper = logHelper;
                    var query = GetEventQuery(site, filter);
                    // Only Custom entries are requested here; IsAuditEvent then keeps only those
                    // from this component's source name and the record events on documents.
                    query.AddEventRestriction(SPAuditEventType.Custom);

                    var entries = GetAuditEntries(site, query);
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Build audit events for site '{0}'", filter.SiteKey.Id);
                    var events = this.BuildAuditEvents(this.auditEventFactory, entries, logHelper, filter, false);
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Build audit events for site '{0}' completed", filter.SiteKey.Id);

                    // A null HasMoreItems counts as false.
                    events.HasMoreItems = query.HasMoreItems.HasValue && query.HasMoreItems.Value;
                    return events;
                }
            }
        }

        public SecurityEventCollection GetSecurityEvents(SecurityEventFilter filter)
        {
            using (var site = this.dataManager.GetSiteCollection(filter.SiteKey, true))
            {
                using (var logHelper = new AuditLogHelper(new SiteWrapper(filter.SiteKey, site, false)))
                {
                    var query = GetSecurityEventQuery(site, filter);

                    var entries = GetAuditEntries(site, query);
                    var factory = new SecurityEventFactory(logHelper);
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Build security events for site '{0}'", filter.SiteKey.Id);
                    var events = this.BuildSecurityEvents(factory, entries, filter, logHelper, false);
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Build security events for site '{0}' completed", filter.SiteKey.Id);
                    events.HasMoreItems = query.HasMoreItems.HasValue && query.HasMoreItems.Value;
                    return events;
                }
            }
        }

        public ViewEventCollection GetViewEvents(ViewEventFilter filter)
        {
            using (var site = this.dataManager.GetSiteCollection(filter.SiteKey, true))
            {
                using (var logHelper = new AuditLogHelper(new SiteWrapper(filter.SiteKey, site, false)))
                {
                    // Unresolved principals in view entries are logged only at trace level.
                    logHelper.PrincipalNotFoundLogLevel = LogLevel.Trace;
                    var query = GetViewEventQuery(site, filter);
                    var entries = GetAuditEntries(site, query);
                    var factory = new ViewEventFactory(logHelper);
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Build view events for site '{0}'", filter.SiteKey.Id);
                    // Passing true drops entries for which the view factory returns null, instead
                    // of handing null to the omitter.
                    var events = this.BuildViewEvents(factory, entries, filter, logHelper, true);
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Build view for site '{0}' completed", filter.SiteKey.Id);
                    events.HasMoreItems = query.HasMoreItems.HasValue && query.HasMoreItems.Value;
                    return events;
                }
            }
        }

        public void WriteAuditEvent(Event customEvent)
        {
            // The entry is serialized before the site is opened, so a serialization failure never
            // opens a site collection.
            var entryData = this.auditEventFactory.SerializeEvent(customEvent);
            using (var site = this.dataManager.GetSiteCollection(customEvent.SiteKey, true))
            {
                // This source name must match the one IsAuditEvent checks, or the written entries
                // will not be read back as audit events.
                site.Audit.WriteAuditEventUnlimitedData(SPAuditEventType.Custom, "Ellavan.SharePoint.Audit", entryData);
            }
        }

        public int DeleteEvents(SiteKey siteKey, DateTime endTime)
        {
            using (var site = this.dataManager.GetSiteCollection(siteKey, true))
            {
                using (var logHelper = new AuditLogHelper(new SiteWrapper(siteKey, site, false)))
                {
                    // Returns the count reported by the helper for entries older than endTime.
                    return logHelper.DeleteEvents(endTime);
                }
            }
        }

        /// <summary>
        /// Runs the query and forces the entries to load by enumerating them once, because
        /// GetEntries alone does not reveal whether the query is accepted. When the load fails with
        /// an ArgumentException whose message is "RowLimit", it raises the row limit by one and
        /// queries again. Any other exception type leaves the method.
        /// </summary>
        private static SPAuditEntryCollection GetAuditEntries(SPSite site, SPAuditQuery query)
        {
            SPAuditEntryCollection entries = null;
            var hasBeenInvalidated = false;
            do
            {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Get audit entry for site {0} with rowlimit {1}", site.ID, query.RowLimit);
                entries = site.Audit.GetEntries(query);
                try
                {
                    entries.Cast<SPAuditEntry>().Any();
                    // Reached only when enumeration did not throw, which ends the loop.
                    hasBeenInvalidated = true;
                }
                catch (ArgumentException ex)
                {
                    logger.Error("An exception occurred during getting SPAuditEntries.", ex);
                    if (ex.Message.Equals("RowLimit", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The change is made to the caller's query, so HasMoreItems is later read
                        // from the query that succeeded.
                        query.RowLimit++;
                    }
                }
            }
            while (!hasBeenInvalidated);

            logger.DebugFormat(CultureInfo.InvariantCulture, "Get audit events entries for site collection '{0}' was completed", site.ID);

            return entries;
        }

        private AuditEventCollection BuildAuditEvents(IContextCreationPolicy<EventData, SPAuditEntry> factory, SPAuditEntryCollection entries, AuditLogHelper logHelper, AuditEventFilter filter, bool skipNullEvents)
        {
            var result = new AuditEventCollection();

            var alternateIisUrls = logHelper.GetWebApplicationUrlsForAllZones();
            var webAppUrl = logHelper.GetWebApplicationUrl();
            // Combines the filter's excluded omits with the default and all-zone web application
            // URLs, which the omitter receives to match events against.
            var omitter = new AuditEventExcludeOmitter(filter.AuditEventExcludeFilter.ExcludedOmits, webAppUrl, alternateIisUrls, logger);

            this.BuildSharePointEvents(
                factory,
                entries,
                IsAuditEvent,
                result,
                omitter.IsOmitEvent,
                skipNullEvents);
            return result;
        }

        private SecurityEventCollection BuildSecurityEvents(IContextCreationPolicy<SecurityEvent, SPAuditEntry> factory, SPAuditEntryCollection entries, SecurityEventFilter filter, AuditLogHelper logHelper, bool skipNullEvents)
        {
            var result = new SecurityEventCollection();

            // One wrapper is reused for every entry; IsSharePointEventFilteredCore resets it
            // before each check.
            var filterWrapper = new SharePointEventFilter { Source = filter };
            var alternateIisUrls = logHelper.GetWebApplicationUrlsForAllZones();
            var webAppUrl = logHelper.GetWebApplicationUrl();
            var omitter = new SecurityEventExcludeOmitter(filter.AuditEventExcludeFilter.ExcludedOmits, webAppUrl, alternateIisUrls, logger);

            this.BuildSharePointEvents(
                factory,
                entries,
                i => !IsSharePointSecurityEventFiltered(i, filterWrapper, logHelper),
                result,
                omitter.IsOmitEvent,
                skipNullEvents);
            return result;
        }

        private ViewEventCollection BuildViewEvents(IContextCreationPolicy<ViewEvent, SPAuditEntry> factory, SPAuditEntryCollection entries, ViewEventFilter filter, AuditLogHelper logHelper, bool skipNullEvents)
        {
            var result = new ViewEventCollection();

            var filterWrapper = new SharePointEventFilter { Source = filter };
            var alternateIisUrls = logHelper.GetWebApplicationUrlsForAllZones();
            var webAppUrl = logHelper.GetWebApplicationUrl();
            var omitter = new ViewEventExcludeOmitter(filter.AuditEventExcludeFilter.ExcludedOmits, webAppUrl, alternateIisUrls, logger);

            this.BuildViewEventsCore(
                factory,
                entries,
                i => !IsViewEventFiltered(i, filterWrapper, filter.ViewEventExcludeFilter.ExcludeLocations, logHelper),
                omitter.IsOmitEvent,
                filter.ViewEventExcludeFilter.ExcludeEvents,
                result,
                skipNullEvents);
            return result;
        }

        /// <summary>
        /// LastEventsInfo is updated for every entry before the predicate runs, so filtered and
        /// omitted entries still count toward the latest time and its count.
        /// </summary>
        private void BuildSharePointEvents<TEvent>(IContextCreationPolicy<TEvent, SPAuditEntry> factory, SPAuditEntryCollection entries, Func<SPAuditEntry, bool> predicate, EventCollection<TEvent, CustomSharePointEvent> result, Func<TEvent, bool> isExcludeEventByOmit, bool skipNullEvents)
            where TEvent : class
        {
            foreach (SPAuditEntry entry in entries)
            {
                var eventTime = AuditLogHelper.GetEventTime(entry);
                UpdateLastEventInfo(result, eventTime);

                this.AddEventCore(factory, entry, predicate, result, isExcludeEventByOmit, skipNullEvents);
            }
        }

        /// <summary>
        /// Groups entries by event time so that a whole group can be skipped when excludeEvents
        /// lists that time with exactly the same number of entries. For example, excludeEvents
        /// {12:00Z: 3} skips a 12:00 group of 3 entries, while a group of 4 at that time is
        /// processed in full.
        /// </summary>
        private void BuildViewEventsCore(IContextCreationPolicy<ViewEvent, SPAuditEntry> factory, SPAuditEntryCollection entries, Func<SPAuditEntry, bool> predicate, Func<ViewEvent, bool> isExcludeEventByOmit, IDictionary<DateTime, uint> excludeEvents, EventCollection<ViewEvent, CustomSharePointEvent> result, bool skipNullEvents)
        {
            var groupedEntries = GroupByTime(entries);

            foreach (var entryGroup in groupedEntries)
            {
                var eventTime = entryGroup.Key;
                var entriesCount = entryGroup.Value.Count;
                UpdateLastEventInfo(result, eventTime, entriesCount);

                uint excludedEventCount;
                // Keys in excludeEvents are UTC, so the group time is converted before the lookup.
                if (excludeEvents.TryGetValue(eventTime.ToUniversalTime(), out excludedEventCount)
                    && excludedEventCount == entriesCount)
                {
                    logger.InfoFormat(
                        CultureInfo.InvariantCulture,
                        "Skip entries with time {0} and count {1}",
                        eventTime,
                        entriesCount);
                }
                else
                {
                    foreach (var entry in entryGroup.Value)
                    {
                        this.AddEventCore(factory, entry, predicate, result, isExcludeEventByOmit, skipNullEvents);
                    }
                }
            }
        }

        /// <summary>
        /// Whatever branch runs, the call leaves Time and Count equal to this group's time and
        /// size. The result therefore reflects the last group enumerated, and GroupByTime gives no
        /// time order for its groups.
        /// </summary>
        private static void UpdateLastEventInfo(EventCollection<ViewEvent, CustomSharePointEvent> result, DateTime eventTime, int eventsCount)
        {
            if (result.LastEventsInfo == null)
            {
                result.LastEventsInfo = new EventsInfo(eventTime);
            }

            if (result.LastEventsInfo.Time < eventTime)
            {
                result.LastEventsInfo.Time = eventTime;
                result.LastEventsInfo.Count = (uint)eventsCount;
            }

            if (result.LastEventsInfo.Time >= eventTime)
            {
                result.LastEventsInfo.Time = eventTime;
                result.LastEventsInfo.Count = (uint)eventsCount;
            }
        }

        /// <summary>
        /// Tracks the latest event time seen and how many entries have had it. For the times 10:00,
        /// 10:05 and 10:05, the second entry moves Time to 10:05 and resets Count to 0, then raises
        /// it to 1, and the third raises it to 2. Earlier times leave the record unchanged.
        /// </summary>
        private static void UpdateLastEventInfo<TEvent>(EventCollection<TEvent, CustomSharePointEvent> result, DateTime eventTime) where TEvent : class
        {
            if (result.LastEventsInfo == null)
            {
                result.LastEventsInfo = new EventsInfo(eventTime);
            }

            if (result.LastEventsInfo.Time < eventTime)
            {
                result.LastEventsInfo.Time = eventTime;
                result.LastEventsInfo.Count = 0;
            }

            // This check follows the reset above, so a newer time ends with a count of 1.
            if (result.LastEventsInfo.Time == eventTime)
            {
                ++result.LastEventsInfo.Count;
            }
        }

        private void AddEventCore<TEvent>(IContextCreationPolicy<TEvent, SPAuditEntry> factory, SPAuditEntry entry, Func<SPAuditEntry, bool> predicate, EventCollection<TEvent, CustomSharePointEvent> result, Func<TEvent, bool> isExcludeEventByOmit, bool skipNullEvents)
            where TEvent : class
        {
            if (predicate(entry))
            {
                // AddEvent returns false only when the factory or the omitter threw. Such entries
                // are kept as custom events rather than dropped.
                if (!AddEvent(factory, result.Items, entry, isExcludeEventByOmit, skipNullEvents))
                {
                    result.CustomItems.Add(this.customEventFactory.Create(entry));
                }
            }
            else
            {
                TraceSkipEntryItem<TEvent>(entry);
            }
        }

        private static void TraceSkipEntryItem<TEvent>(SPAuditEntry entry) where TEvent : class
        {
            // The check avoids building the entry text when tracing is off.
            if (logger.IsTraceEnabled)
            {
                logger.TraceFormat(
                    CultureInfo.InvariantCulture,
                    "Skip entry data for {0}. EntryData: {1}",
                    typeof(TEvent),
                    GetEntryLogData(entry));
            }
        }

        /// <summary>
        /// Groups keep entries in the order they were enumerated; two entries share a group only
        /// when GetEventTime returns equal DateTime values.
        /// </summary>
        private static IDictionary<DateTime, ICollection<SPAuditEntry>> GroupByTime(SPAuditEntryCollection entries)
        {
            var result = new Dictionary<DateTime, ICollection<SPAuditEntry>>();

            foreach (SPAuditEntry entry in entries)
            {
                var eventTime = AuditLogHelper.GetEventTime(entry);
                // The single-argument TryGetValue yields null for a missing key, which the next
                // check relies on.
                var entryGroup = result.TryGetValue(eventTime);
                if (entryGroup == null)
                {
                    entryGroup = new List<SPAuditEntry>();
                    result.Add(eventTime, entryGroup);
                }

                entryGroup.Add(entry);
            }

            return result;
        }

        private static string GetEntryLogData(SPAuditEntry entry)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "ItemId: {0}, ItemType: {1}, UserId: {2}, DocLocation: {3}, Site: {4}",
                entry.ItemId,
                entry.ItemType,
                entry.UserId,
                entry.DocLocation,
                entry.SiteId);
        }

        /// <summary>
        /// Accepts custom entries written under this component's source name, and record declare or
        /// undeclare entries, but only when the item is a document.
        /// </summary>
        private static bool IsAuditEvent(SPAuditEntry entry)
        {
            return (entry.Event == SPAuditEventType.Custom && entry.SourceName == "Ellavan.SharePoint.Audit")
                   || (IsNativeAuditEvent(entry) && entry.ItemType == SPAuditItemType.Document);
        }

        public static bool IsNativeAuditEvent(SPAuditEntry entry)
        {
            // The exact, case-sensitive event names are the only test; no event type is checked.
            return entry.EventName == "Item declared as a record"
                || entry.EventName == "Item undeclared as a record";
        }

        private static bool IsSharePointViewEventFiltered(SPAuditEntry entry, SharePointEventFilter filter, AuditLogHelper logHelper)
        {
            // The lambda ignores its argument and resolves the captured entry as a whole, whereas
            // the security variant resolves it by ItemId and DocLocation.
            Func<SPAuditEntry, EntryItem> getter = i => logHelper.GetEntry(entry);
            return IsSharePointEventFilteredCore(entry, filter, getter);
        }

        private static bool IsSharePointSecurityEventFiltered(SPAuditEntry entry, SharePointEventFilter filter, AuditLogHelper logHelper)
        {
            Func<SPAuditEntry, EntryItem> getter = i => logHelper.GetEntry(entry.ItemId, entry.DocLocation);
            return IsSharePointEventFilteredCore(entry, filter, getter);
        }

        /// <summary>
        /// Returns true when the entry should be dropped. When the filter lists no web, list or
        /// list-item keys, nothing is dropped and no item is looked up. Otherwise the resolved item
        /// visits the filter, and the entry is dropped when the filter's result, read and cleared
        /// by ResetResult, is false.
        /// </summary>
        private static bool IsSharePointEventFilteredCore(SPAuditEntry entry, SharePointEventFilter filter, Func<SPAuditEntry, EntryItem> getter)
        {
            bool hasItemsForSearch = ((filter.Source.WebSiteKeys.Count != 0) ||
                (filter.Source.ListKeys.Count != 0) ||
                (filter.Source.ListItemKeys.Count != 0));

            if (hasItemsForSearch)
            {
                var item = getter(entry);

                // Clears any result left from the previous entry, since the same filter object
                // serves every entry.
                filter.ResetResult();
                item.Accept(filter);
                return !filter.ResetResult();
            }

            return false;
        }

        private static bool IsViewEventFiltered(SPAuditEntry entry, SharePointEventFilter filter, HashSet<string> excludedLocations, AuditLogHelper logHelper)
        {
            // Wildcard location exclusion is checked first, and a match skips the more costly item
            // lookup.
            var isFiltered = excludedLocations.Any(i => UrlUtils.IsMatchWildcard(i, entry.DocLocation));
            if (!isFiltered)
            {
                isFiltered = IsSharePointViewEventFiltered(entry, filter, logHelper);
            }
            else if (logger.IsInfoEnabled)
            {
                logger.InfoFormat(
                    CultureInfo.InvariantCulture,
                    "Exclude view event by doc location. ItemId: {0}, DocLocation: {1}",
                    entry.ItemId, entry.DocLocation);
            }

            return isFiltered;
        }

        private static SPAuditQuery GetEventQuery(SPSite site, AuditEventFilter filter)
        {
            var query = new SPAuditQuery(site);
            // Both ends of the range are sent to SharePoint as UTC.
            query.SetRangeStart(filter.StartRange.ToUniversalTime());
            query.SetRangeEnd(filter.EndRange.ToUniversalTime());
            query.RowLimit = filter.RowLimit;
            return query;
        }

        private static SPAuditQuery GetSecurityEventQuery(SPSite site, SecurityEventFilter filter)
        {
            var query = GetEventQuery(site, filter);
            // Each requested type adds a restriction; with no types, only the date range and row
            // limit apply.
            foreach (var type in filter.EventTypes)
            {
                query.AddEventRestriction(SecurityEventTypeConverter.ConvertType(type));
            }

            return query;
        }
        private static SPAuditQuery GetViewEventQuery(SPSite site, ViewEventFilter filter)
        {
            var query = GetEventQuery(site, filter);
            // Entries in fully excluded groups are skipped after retrieval, so the row limit is
            // raised by their total. For example, a limit of 100 with excludes {t1: 3, t2: 2}
            // becomes 105.
            var excludedDocViewsCount = filter.ViewEventExcludeFilter.ExcludeEvents.Values.Sum();
            query.RowLimit += excludedDocViewsCount;
            query.AddEventRestriction(SPAuditEventType.View);
            return query;
        }

        /// <summary>
        /// Returns true when the entry was handled, whether it was added, skipped as null or
        /// omitted. Returns false only when an exception occurred, so that the caller can fall back
        /// to a custom event.
        /// </summary>
        private static bool AddEvent<T>(IContextCreationPolicy<T, SPAuditEntry> factory, ICollection<T> items, SPAuditEntry entry, 
            Func<T, bool> isExcludeEventByOmit, bool skipNullEvents)
            where T : class
        {
            try
            {
                T item = factory.Create(entry);

                if (item == null && skipNullEvents)
                {
                    TraceSkipEntryItem<T>(entry);
                }
                else
                {                   
                    // When skipNullEvents is false, a null item still reaches the omitter and,
                    // unless it is omitted, is added as null.
                    if (!isExcludeEventByOmit(item))
                    {
                        items.Add(item);
                    }                    
                }

                return true;
            }
            catch (ArgumentException ex)
            {
                // ArgumentException gets its own message to separate parse failures from other
                // exceptions; both lead to the custom-event fallback.
                logger.Error("An exception occurred during parsing AuditEntry.", ex);
            }
            catch (System.Exception ex)
            {
                logger.Error("An unexpected exception occurred during parsing AuditEntry.", ex);
            }

            return false;
        }
    }
}
