/*
 * Collects vSphere events for a snapshot into a compressed file next to the snapshot, with one
 * text line per event, resuming where earlier runs stopped. The public CollectEvents scans sibling
 * events files for the newest resume point, collects events through an event history collector,
 * sorts them and writes them into a single zip entry, then renames the temporary file so that its
 * name carries the elapsed seconds, the last event's ticks and the last event's key. Collection
 * reads the latest page first and then walks backward page by page until the previous last key is
 * met or the server runs out. Health warnings are added when events were lost, when no new events
 * exist, or when reading failed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

using VimApi;

using Ellavan.Vma.Common.Properties;
using Ellavan.Vma.Common.Logging;
using PrivaLio;
using Ellavan.Common.Compression;

namespace Ellavan.Vma.Common
{
    internal class VI3EventsCollector
    {
        /// <summary>
        /// Runs one collection pass for the snapshot file and leaves its result only as a renamed
        /// events file. On a cancellation or an error from the private CollectEvents, the temporary
        /// file is not renamed.
        /// </summary>
        public static void CollectEvents(
            string snapshotFilename,
            VimService vimService,
            ServiceContent serviceContent,
            VI3Snapshot snapshot,
            IHealthDataProvider healthDataProvider,
            bool isHistoricalSnapshot,
            string ip,
            SdkTypeFilter eventFilter,
            CancellationToken cancellationToken)
        {
            Trace.TraceInformation("CollectEvents to {0}", Path.GetDirectoryName(snapshotFilename));
            snapshot.activitiesRecorder.StartedEventCollecting();

            int? prevLastCollectedId;
            DateTime prevTime;
            // The resume point comes from the names of events files written by earlier passes. It
            // stays at null and DateTime.MinValue when no such file parses.
            FindPrevEventsData(snapshotFilename, out prevLastCollectedId, out prevTime);

            // A resumed pass starts at the previous last event time, and a first pass starts at
            // the snapshot's own start date.
            DateTime fromDate = prevTime != DateTime.MinValue ? prevTime : snapshot.FromDate();
            DateTime toDate = snapshot.ToDate();
            Trace.TraceInformation("FindeLastCollectedEvent: id={0} time={1} ticks={2} snapshot range=from {3} to {4}", prevLastCollectedId == null ? "(null)" : prevLastCollectedId.ToString(), prevTime, fromDate, fromDate.Ticks, toDate);

            string tempFilePath = snapshotFilename + "." + SnapshotHelper.GetEventsFileExt();
            // just in case even exists
            if (File.Exists(tempFilePath))
            {
                File.Delete(tempFilePath);
            }

            Trace.TraceInformation("Saving events to: {0}", tempFilePath);
            EventByKeyAndTimeComparer comparer = new EventByKeyAndTimeComparer();

            int? lastEventKey;
            Event firstCollectedEvent = null;
            int filteredEventsCount;
            Event lastCollectedEvent = null;

            // The archive holds a single entry, and the StreamWriter writes UTF-8 text lines into
            // it.
            using (var fileStream = new ZipArchiveStream(tempFilePath, CompressionMode.Create, leaveOpen: true))
            {
                // The entry name is the temporary file name with the temp mark removed and with
                // the trailing snapshot and events extensions cut off, so "name.<snapshot
                // ext>.<events ext>" gives "name".
                string entryName = Regex.Replace(Path.GetFileName(SnapshotHelper.RemoveTempMark(tempFilePath)), $".{SnapshotHelper.GetSnapshotFileExt()}.{SnapshotHelper.GetEventsFileExt()}$", String.Empty);
                fileStream.PutNextEntry(new ZipArchiveEntry(entryName, deleteNeedsConfirmation: false));
                using (var sw = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    List<Event> events = CollectEvents(
                        vimService, serviceContent, fromDate, toDate, prevLastCollectedId,
                        healthDataProvider, isHistoricalSnapshot, ip, eventFilter, cancellationToken,
                        out firstCollectedEvent, out lastCollectedEvent, out filteredEventsCount);

                    int collectedEventsCount;

                    if (events.Count > 0)
                    {
                        // Events are read newest page first and in backward order, so they are
                        // sorted with EventByKeyAndTimeComparer before writing.
                        SortEvents(events);

                        foreach (var e in events)
                        {
                            var s =VI3EventsCollector.GetEventDataString(e);
                            sw.WriteLine(s);
                        }
                    }

                    collectedEventsCount = events.Count;
                    // Processed events count both written and filtered-out events. Each event that
                    // was read falls into exactly one of the two counts.
                    int processedEventsCount = collectedEventsCount + filteredEventsCount;

                    Trace.TraceInformation("Processed events {0}, collected {1}", processedEventsCount, collectedEventsCount);
                    snapshot.activitiesRecorder.FinishedEventCollecting(processedEventsCount, collectedEventsCount);
                    if (firstCollectedEvent != null)
                    {
                        Trace.TraceInformation("First event: id={0}, createdTime={1}, ticks={2}", firstCollectedEvent.key, firstCollectedEvent.createdTime, firstCollectedEvent.createdTime.Ticks);

                        // The loss and no-new-events checks apply only when an earlier pass left a
                        // resume point.
                        if (prevTime != DateTime.MinValue)
                        {
                            // If the previous last event still exists on the server, the backward
                            // read meets it and its time equals prevTime. A first event that is
                            // newer means the events in between were no longer there.
                            if (IsOverwritedEvents(firstCollectedEvent, prevTime))
                            {
                                // 47. [VI3] VMA snapshot 'Historical Analysis' fails if vCenter Server 'Settings->Events->Maximum retention period (days)' is set to 182
                                // 2d. LW does not generate error in this case: last snapshot is 17 Jan; all old events were removed on 20 Jan; first new event was recorded on 20 Jan '17, 15:35:17 
                                string message = string.Format(Resources.OverwritesOccured, string.Format("{0} ({1}, {2})", prevTime, prevTime.Ticks, prevLastCollectedId == null ? "(null)" : prevLastCollectedId.ToString()), string.Format("{0} ({1}, {2})", firstCollectedEvent.createdTime, firstCollectedEvent.createdTime.Ticks, firstCollectedEvent.key));
                                Trace.TraceWarning(message);
                                healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningEvent(message, ip));
                            }
                            else if (firstCollectedEvent == lastCollectedEvent)
                            {
                                // If we had previous events and load one more
                                // The event we got as the first event can be the only event
                                // In this case the test for overwriting events shows that everything is fine (IsOverwritedEvents returns false).
                                // But in this situation we do not want to write 'All events were added to the snapshot' message
                                Trace.TraceInformation("No events");
                                string message = string.Format(Resources.NoEvents, prevTime);
                                Trace.TraceWarning(message);
                                healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningEvent(message, ip));
                            }
                        }
                    }
                    else
                    {
                        Trace.TraceInformation("No events");
                        // A first pass with no events gets no warning; only a resumed pass reports
                        // that nothing new arrived.
                        if (prevTime != DateTime.MinValue)
                        {
                            string message = string.Format(Resources.NoEvents, prevTime);
                            Trace.TraceWarning(message);
                            healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningEvent(message, ip));
                        }
                    }
                }
            }

            // When nothing was read, the previous resume point is written into the new file name
            // again, so the next pass resumes from the same place.
            DateTime lastEventDateTime = prevTime;
            lastEventKey = prevLastCollectedId;
            if (lastCollectedEvent != null)
            {
                Trace.TraceInformation("Last event: id={0}, createdTime={1}, ticks={2}", lastCollectedEvent.key, lastCollectedEvent.createdTime, lastCollectedEvent.createdTime.Ticks);
                lastEventKey = lastCollectedEvent.key;
                lastEventDateTime = lastCollectedEvent.createdTime;
            }

            long seconds = 0L;
            try
            {
                // Gives the seconds from the time parsed out of the snapshot file name until now.
                // Any parse or cast failure leaves 0.
                seconds = Convert.ToInt64((DateTime.UtcNow - (DateTime) SnapshotHelper.ParseFileName(snapshotFilename, false)).TotalSeconds);
            }
            catch {}
            Trace.TraceInformation("Calculated seconds amount: {0}", seconds);
            // Example: snapshot "S", 120 seconds, ticks T and key 42 give "S.120.T.42.<events
            // ext>". A null key gives "S.120.T..<events ext>", which FindPrevEventsData cannot
            // parse.
            var finishedEventsFilePath = string.Format("{0}.{1}.{2}.{3}.{4}", snapshotFilename, seconds, lastEventDateTime.Ticks, lastEventKey.HasValue ? lastEventKey.Value.ToString() : string.Empty, SnapshotHelper.GetEventsFileExt());

            Trace.TraceInformation("Renaming temp file {0} to {1}", tempFilePath, finishedEventsFilePath);
            // The final name is what FindPrevEventsData and GetDateTimeFromEvtFile parse later.
            File.Move(tempFilePath, finishedEventsFilePath);
        }

        /// <summary>
        /// Returns the supported events, keeps all events read (filtered ones too) in the first and
        /// last outputs, and counts the filtered ones. The server collector is destroyed on every
        /// exit path.
        /// </summary>
        private static List<Event> CollectEvents(VimService vimService, ServiceContent serviceContent,
            DateTime? fromDate, DateTime? toDate, int? prevLastCollectedEventId,
            IHealthDataProvider healthDataProvider, bool isHistoricalSnapshot, string ip, SdkTypeFilter typesFilter, CancellationToken cancellationToken,
            out Event firstCollectedEvent, out Event lastCollectedEvent, out int filteredEventsCount)
        {
            var result = new List<Event>();
            var eventsComparer = new EventByKeyAndTimeComparer();

            firstCollectedEvent = null;
            lastCollectedEvent = null;
            filteredEventsCount = 0;

            EventFilterSpec eventSpec = new EventFilterSpec();
            // FindPrevEventsData sets the id and the time together, so a resumed pass gets no
            // begin time. It instead reads backward until the previous last key is reached.
            if (fromDate.HasValue && !prevLastCollectedEventId.HasValue)
            {
                eventSpec.time = new EventFilterSpecByTime();
                eventSpec.time.beginTimeSpecified = true;
                eventSpec.time.beginTime = fromDate.Value;
            }
            if (toDate.HasValue)
            {
                eventSpec.time = eventSpec.time ?? new EventFilterSpecByTime();
                eventSpec.time.endTimeSpecified = true;
                eventSpec.time.endTime = toDate.Value;
            }

            int pageSize = 1000; // 2000 -> 1000 see discussion for case 343221
            // additionalStep switches to one-event pages after a failed read. isUp is true until
            // the latest page has been read, and after that reading continues backward.
            bool additionalStep = false;
            bool isUp = true;

            // The spec is kept so that the collector can be recreated with the same filter after a
            // read failure.
            ManagedObjectReference eventHistoryCollector = vimService.CreateCollectorForEvents(serviceContent.eventManager, eventSpec);
                // The types filter replaces response serializers on vimService itself. If that
                // fails, the failure is only logged and events are read unfiltered.
                if (typesFilter != null)
                {
                    try
                    {
                        SetCustomXmlSerializerWithTypesFilter(vimService, typesFilter.Types, typesFilter.IsAllowedTypes);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceInformation("Exception in setting SetCustomXmlSerializerWithTypesFilter filter: " + e.Message);
                    }
                }

            try
            {
                // read all events except duplicates till the date of the last collected event
                bool isLastEventOfLastCollected = false;
                while (!isLastEventOfLastCollected)
                {
                    try
                    {
                        pageSize = additionalStep ? 1 : 1000; // see discussion for case 343221
                        // The first read takes the latest page and flips isUp to false. Every read
                        // after it pages backward from the collector's current position.
                        Event[] readEvents = isUp ? ReadNextEvents(vimService, eventHistoryCollector, pageSize, ref isUp, serviceContent) : ReadPrevEvents(vimService, eventHistoryCollector, pageSize);

                        // An empty page means the server has nothing older, so collection ends
                        // even if the previous last key was never seen.
                        if (readEvents.Length == 0)
                        {
                            break;
                        }

                        cancellationToken.ThrowIfCancellationRequested();

                        foreach (Event e in readEvents)
                        {
                            // firstCollectedEvent ends as the event the comparer ranks lowest and
                            // lastCollectedEvent as the one it ranks highest. The "<= 0" test lets
                            // an equally ranked, later-read event take the last place.
                            if (firstCollectedEvent == null || eventsComparer.Compare(firstCollectedEvent, e) > 0)
                            {
                                firstCollectedEvent = e;
                            }

                            if (lastCollectedEvent == null || eventsComparer.Compare(lastCollectedEvent, e) <= 0)
                            {
                                lastCollectedEvent = e;
                            }

                            if (IsEventSupported(e))
                            {
                                result.Add(e);
                            }
                            else
                            {
                                ++filteredEventsCount;
                            }

                            // The check runs after the event is counted and stored. The event that
                            // meets the previous last key is therefore in the result and can be
                            // both first and last when nothing newer exists.
                            if (prevLastCollectedEventId.HasValue && VI3EventsCollector.PrevLastEventIsReached(prevLastCollectedEventId.Value, e.key))
                            {
                                isLastEventOfLastCollected = true;
                                break;
                            }
                        }
                    }
                    catch (InvalidOperationException e)
                    {
                        // A second failure, already in single-event mode, ends up here. The first
                        // failure recreated the collector.
                        if (additionalStep)
                        {
                            // 23. [VI3] VMA fails while generating historical snapshot due to exception in retrieving pre-loaded event (if vCenter has large number of events since the day we need historical snapshot for)
                            Trace.TraceWarning(string.Format("InvalidOperationException in GetLatestEvent: {0}. Creating another HistoryCollector to read messages from the beginning.", e));

                            if (isHistoricalSnapshot)
                            {
                                var infoAboutDep = "unknown";
                                // The time text is taken from an inner message such as
                                // "Deserialization timed out (x)". Otherwise the warning reports
                                // "unknown".
                                if (e.InnerException is InvalidOperationException)
                                {
                                    var innerMessage = e.InnerException.Message;
                                    var regex = new Regex("Deserialization timed out \\((?<time>[^)]+)\\)");
                                    var match = regex.Match(innerMessage);
                                    if (match.Success)
                                    {
                                        infoAboutDep = match.Groups["time"].Value;
                                    }
                                }
                                var warningMessage = string.Format(Resources.FailReadEvent, infoAboutDep);
                                healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningEvent(warningMessage, ip));
                            }

                            // If the failure happened on the latest-page read, reading moves to
                            // the backward direction after the collector is reset.
                            if (isUp)
                            {
                                isUp = false;
                                vimService.ResetCollector(eventHistoryCollector);
                            }
                        }
                        else
                        {
                            // On the first failure the collector is rebuilt from the same spec and
                            // page size drops to one event.
                            Trace.TraceWarning(string.Format("InvalidOperationException in ReadPrevEvents: {0}. Destroing the collector and creating a new one", e));
                            // 25. [VI3] VMA fails during historical snapshot Analysis if vCenter has large number of events since historical snapshot date (around 80k-100k)
                            vimService.DestroyCollector(eventHistoryCollector);
                            eventHistoryCollector = vimService.CreateCollectorForEvents(serviceContent.eventManager, eventSpec);
                            // A new collector that is past its first read is reset, so backward
                            // reads go on from the newest events.
                            if (!isUp)
                            {
                                vimService.ResetCollector(eventHistoryCollector);
                            }
                            additionalStep = true;
                        }
                        // After either branch the loop retries the read with the updated collector
                        // and flags.
                        continue;
                    }
                    catch (SoapException e)
                    {
                        Trace.TraceError(string.Format("Unexpected exception {0} when reading events from vSphere. {1}", e.GetType(), "Check version of VMA Collector or update VMA Collector please."));
                        // A SOAP fault is turned into ApiNotMatchingException, while cancellation
                        // and other errors are rethrown unchanged.
                        throw new ApiNotMatchingException("vSphere version is not compatible", e);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError(string.Format("Unexpected exception when reading events from vSphere: {0}", e));
                        throw;
                    }
                }
            }
            finally
            {
                // The collector in use at exit is destroyed, including one recreated inside the
                // loop.
                vimService.DestroyCollector(eventHistoryCollector);
            }

            return result;
        }

        /// <summary>
        /// Through reflection, replaces the response serializer of two cached SOAP serializer
        /// entries, "WebServiceVals" and "WebServiceValsSecond", with wrappers. Each wrapper passes
        /// the incoming XmlReader through XmlReaderFilteringResultElement before deserializing, and
        /// the change stays on this VimService instance after the call returns.
        /// </summary>
        private static void SetCustomXmlSerializerWithTypesFilter(VimService vSphere, string[] types, bool isAllowedTypes)
        {
            var soapProtocol = ReflectionHelper.GetNonPublicInstanceFieldValue(vSphere, "WebServiceVals", typeof(SoapHttpClientProtocol));
            var hashtable = (Hashtable)ReflectionHelper.GetNonPublicInstanceFieldValue(soapProtocol, "xmlSerializerTable", soapProtocol.GetType());
            var xmlSerializerManager = hashtable["WebServiceVals"];
            var serializer =
                (XmlSerializer)
                    ReflectionHelper.GetNonPublicInstanceFieldValue(xmlSerializerManager, "_serializerResponse",
                        xmlSerializerManager.GetType());

            // One delegate is shared by both wrappers, so both entries filter by the same types
            // and allow flag.
            Func<XmlReader, XmlReader> wrapReader = delegate(XmlReader xmlReader)
            {
                return new XmlReaderFilteringResultElement(xmlReader, types, isAllowedTypes);
            };


            var wrappingSerializer = new XmlSerializerWrappingReaderOnDeserialize(serializer, wrapReader);
            ReflectionHelper.SetNonPublicInstanceFieldValue(xmlSerializerManager, "_serializerResponse", wrappingSerializer, xmlSerializerManager.GetType());

            var xmlSerializerManagerSecond = hashtable["WebServiceValsSecond"];
            var serializerSecond =
                (XmlSerializer)
                    ReflectionHelper.GetNonPublicInstanceFieldValue(xmlSerializerManagerSecond, "_serializerResponse",
                        xmlSerializerManagerSecond.GetType());
            var wrappingSerializerSecond = new XmlSerializerWrappingReaderOnDeserialize(serializerSecond, wrapReader);
            ReflectionHelper.SetNonPublicInstanceFieldValue(xmlSerializerManagerSecond, "_serializerResponse", wrappingSerializerSecond, xmlSerializerManagerSecond.GetType());
        }

        /// <summary>
        /// Returns true once the key is at or below the previous last key, treating negative keys
        /// apart. Examples: previous 100 with current 101 gives false, 100 or 99 gives true, and -5
        /// gives false. Previous -3 with current -5 gives true.
        /// </summary>
        internal static bool PrevLastEventIsReached(int prevLastCollectedEventId, int curEventKey)
        {
            if (curEventKey > prevLastCollectedEventId)
            {
                return false;
            }
            if (curEventKey < 0)
            {
                return prevLastCollectedEventId < 0;
            }
            return true;
        }

        private static void SortEvents(List<Event> events)
        {
            events.Sort(new EventByKeyAndTimeComparer());
        }

        /// <summary>
        /// True when the event's creation ticks are strictly later than the given time. Equal ticks
        /// count as no loss.
        /// </summary>
        private static bool IsOverwritedEvents(Event event1, DateTime event2)
        {
            return (event1.createdTime.Ticks) > event2.Ticks;
        }

        private static string GetEventDataString(Event e)
        {
            StringBuilder sb = new StringBuilder();
            // The output line is "[TypeName;" followed by all public properties as name=value
            // pairs joined by ";". Nested objects are flattened with dotted names, such as
            // "vm.name=x".
            sb.Append($"[{e.GetType().Name};");
            sb.Append(GetObjectDataString(e, String.Empty));

            return sb.ToString();
        }

        /// <summary>
        /// Builds "name=value" pairs for every public property, joined by ";". Nested class values
        /// recurse with the dotted name as their prefix.
        /// </summary>
        private static string GetObjectDataString(object parent, string parentPropertyName)
        {
            StringBuilder sb = new StringBuilder();
            PropertyInfo[] props = parent.GetType().GetProperties();
            foreach (PropertyInfo prop in props)
            {
                var propertyName = prop.Name;
                if (!String.IsNullOrEmpty(parentPropertyName))
                    propertyName = parentPropertyName + "." + propertyName;

                object value = null;
                try
                {
                    // A getter that throws is logged, and the property is then written as "name="
                    // with no value.
                    value = parent.GetType().InvokeMember(prop.Name, BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, parent, null);
                }
                catch (Exception)
                {
                    Trace.TraceInformation(string.Format("Cannot get value of {0} props from {1} object", propertyName, parent.GetType().Name));
                }

                var value3 = String.Empty;
                // Null values, and values that are the object itself, are written as "name=" with
                // nothing after it. Skipping the self value prevents endless recursion on a
                // property that returns its owner.
                if (value != null && value != parent)
                {
                    if (value.GetType() == typeof(System.DateTime))
                    {
                        value3 = $"{propertyName}={SnapshotHelper.DateTimeToString((DateTime)value)}";
                    }
                    else if (value.GetType().IsClass && value.GetType() != typeof(string))
                    {
                        // Any class except string recurses. An array is a class too, so it is
                        // flattened through its own properties such as Length rather than through
                        // its items.
                        value3 = GetObjectDataString(value, propertyName);
                    }
                    else
                    {
                        // Value types and strings go through AD_Utils.EscapeString before they are
                        // written.
                        value3 = $"{propertyName}={AD_Utils.EscapeString(value.ToString())}";
                    }
                }
                else
                {
                    value3 = $"{propertyName}=";
                }

                // The separator goes only between pairs, so no line begins with ";" at this level.
                if (sb.Length != 0)
                {
                    sb.Append(";");
                }

                sb.Append(value3);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Decides by exact runtime type name, so derived event types do not match these cases and
        /// go to the default rule.
        /// </summary>
        private static bool IsEventSupported(Event e)
        {
            switch (e.GetType().Name)
            {
                case "VmInstanceUuidConflictEvent":
                    return true;

                case "VmMigratingEvent":
                    return false;

                case "EventEx":
                    // Extended events are kept only when their type id contains one of the two
                    // listed names. A null type id drops them.
                    EventEx eventEx = (EventEx)e;
                    if ((eventEx.eventTypeId != null && eventEx.eventTypeId.Contains("VimLicenseEvent")) || (eventEx.eventTypeId != null && eventEx.eventTypeId.Contains("UserUpgradeEvent")))
                        return true;
                    return false;

                case "FirewallConfigEvent":
                    return false;

                default:
                    // Any other event type is kept only when it has a user name and is not an
                    // AlarmEvent or an EventLogEvent.
                    if (String.IsNullOrEmpty(e.userName))
                        return false;
                    switch (e.GetType().Name)
                    {
                        case "AlarmEvent":
                        case "EventLogEvent":
                            return false;
                        default:
                            return true;
                    }
            }
        }

        /// <summary>
        /// Finds the resume point in the events file names of the snapshot's directory and keeps
        /// the id and the ticks of the file with the latest time.
        /// </summary>
        private static void FindPrevEventsData(string fileName, out int? lastCollectedEventId, out DateTime lastCollectedEventTime)
        {
            lastCollectedEventTime = DateTime.MinValue;
            lastCollectedEventId = null;
            // Only the top directory is searched, and every file with the events extension is a
            // candidate.
            var files = Directory.GetFiles(Directory.GetParent(fileName).FullName, $"*.{SnapshotHelper.GetEventsFileExt()}", SearchOption.TopDirectoryOnly);

            foreach (var fileName1 in files)
            {
                var fileName2 = fileName1.Replace($".{SnapshotHelper.GetEventsFileExt()}", string.Empty);
                int last = fileName2.LastIndexOf('.');

                if (last > fileName2.Length)
                    continue;
                if (last < 0)
                    continue;

                var filenameBeforeLastDot = fileName2.Substring(0, last);
                int pre = filenameBeforeLastDot.LastIndexOf('.');

                if (pre > filenameBeforeLastDot.Length)
                    continue;
                if (pre < 0)
                    continue;

                // For "S.120.T.42", after the extension is removed, the text after the last dot,
                // "42", is the id and the text after the dot before it, "T", gives the ticks in
                // UTC.
                var lastCollectedEventIdStr = fileName2.Substring(last + 1);
                var lastCollectedEventTicksStr = filenameBeforeLastDot.Substring(pre + 1);

                int lastCollectedEventIdTmp = 0;
                DateTime dtTime = DateTime.MinValue;
                try
                {
                    lastCollectedEventIdTmp = Convert.ToInt32(lastCollectedEventIdStr);
                    dtTime = new DateTime(Convert.ToInt64(lastCollectedEventTicksStr), DateTimeKind.Utc);
                    // A file wins only with a strictly later time, so among equal times the first
                    // one listed is kept.
                    if (lastCollectedEventTime < dtTime)
                    {
                        lastCollectedEventId = lastCollectedEventIdTmp;
                        lastCollectedEventTime = dtTime;
                    }
                }
                catch (Exception e)
                {
                    // A file whose id or ticks fail to parse, such as one with an empty id, is
                    // logged and skipped.
                    Trace.TraceWarning("Cannot parse values in {0} -- exception: {1}", fileName2, e);
                }
            }
        }

        /// <summary>
        /// Reads the last event time and the stored seconds back from an events file name. It
        /// returns DateTime.MinValue when the ticks are missing or zero, and the seconds stay at
        /// zero unless they parse.
        /// </summary>
        public static DateTime GetDateTimeFromEvtFile(string fileName, out TimeSpan timeAlreadySpentForCollectingEvents)
        {
            timeAlreadySpentForCollectingEvents = TimeSpan.Zero;

            var fileName2 = fileName.Replace($".{SnapshotHelper.GetEventsFileExt()}", string.Empty);
            int last = fileName2.LastIndexOf('.') + 1;

            // A name ending in a dot, that is one with an empty key, has no key part and yields
            // DateTime.MinValue.
            if (last >= fileName2.Length)
                return DateTime.MinValue;

            var filenameBeforeLastDot = fileName2.Substring(0, last - 1);
            int pre = filenameBeforeLastDot.LastIndexOf('.') + 1;
            if (pre >= filenameBeforeLastDot.Length)
                return DateTime.MinValue;

            long lastCollectedEventTicksAsLong;
            try
            {
                lastCollectedEventTicksAsLong = Convert.ToInt64(filenameBeforeLastDot.Substring(pre));
            }
            catch
            {
                lastCollectedEventTicksAsLong = 0;
            }
            // Unparsable ticks become 0 and are treated like missing ticks.
            if (lastCollectedEventTicksAsLong == 0)
                return DateTime.MinValue;

            DateTime lastCollectedEventTime = new DateTime(lastCollectedEventTicksAsLong, DateTimeKind.Utc);

            // For "S.120.T.42", this part is "S.120", and the text after its last dot, "120",
            // gives 120 seconds.
            var seconds = filenameBeforeLastDot.Substring(0, pre - 1);
            int dotIndex = seconds.LastIndexOf('.') + 1;
            if (dotIndex < seconds.Length)
            {
                try
                {
                    long secondsAsLong = Convert.ToInt64(seconds.Substring(dotIndex));
                    timeAlreadySpentForCollectingEvents = TimeSpan.FromSeconds(secondsAsLong);
                }
                catch
                {
                }
            }
            return lastCollectedEventTime;
        }

        /// <summary>
        /// Fetches the collector's "latestPage" property through the PropertyCollector after
        /// setting the page size, then resets the collector and marks the direction as backward.
        /// </summary>
        private static Event[] ReadNextEvents(VimService vimService,
            ManagedObjectReference oCollector,
            int pageSize,
            ref bool isUpDirection,
            ServiceContent serviceContent)
        {
            vimService.SetCollectorPageSize(oCollector, pageSize);
            var oPropertySpec = new PropertySpec[1];
            oPropertySpec[0] = new PropertySpec();
            oPropertySpec[0].all = false;
            // Only the latestPage property is requested, so the first property in the answer is
            // the newest page of events.
            oPropertySpec[0].pathSet = new [] { "latestPage" };
            oPropertySpec[0].allSpecified = true;
            oPropertySpec[0].type = oCollector.type; // "EventHistoryCollector"

            var oPropFilterSpec = new PropertyFilterSpec();
            oPropFilterSpec.propSet = oPropertySpec;
            oPropFilterSpec.objectSet = new ObjectSpec[1];
            oPropFilterSpec.objectSet[0] = new ObjectSpec();
            oPropFilterSpec.objectSet[0].obj = oCollector;
            oPropFilterSpec.objectSet[0].skip = false;

            ObjectContent[] oObjectContents = vimService.RetrieveProperties(serviceContent.propertyCollector, new[] { oPropFilterSpec });
            DynamicProperty[] oDynamicProperties = null;
            if (oObjectContents != null)
            {
                if (oObjectContents.Length != 0)
                {
                    oDynamicProperties = oObjectContents[0].propSet;
                }
            }
            Event[] nextEvents = new Event[] { };
            if (oDynamicProperties != null && oDynamicProperties.Length != 0)
            {
                // An answer without properties leaves the empty array, which makes the caller stop
                // reading.
                nextEvents = oDynamicProperties[0].val as Event[];
            }
            // The reset moves the collector's view to just before the latest page, so the
            // following ReadPreviousEvents calls go on with the events older than that page.
            vimService.ResetCollector(oCollector);
            // The ref flag lets the caller's next loop pass switch to ReadPrevEvents.
            isUpDirection = false;
            return nextEvents;
        }

        private static Event[] ReadPrevEvents(VimService vimService, ManagedObjectReference oCollector, int pageSize)
        {
            // The server returns a backward page; reversing it gives the events from oldest to
            // newest. Past the oldest event the answer holds no events, which reads as null.
            return (vimService.ReadPreviousEvents(oCollector, pageSize) ?? new Event[0]).Reverse().ToArray();
        }
    }
}
