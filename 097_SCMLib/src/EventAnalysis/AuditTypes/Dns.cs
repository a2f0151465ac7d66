/*
 * Matches DNS audit events against a collection of detected DNS changes, so that each change can
 * record the event that caused it and events with no matching change are still reported. Analyze
 * returns a transformer whose constructor indexes the supplied changes by object path, and also by
 * node name and zone name. Each Write turns a parsed event into an ScEvent and attaches it as the
 * Payload of similar changes. Flush then pairs record creates with deletes into modifications,
 * adds suppress-status copies of changes, appends the unmatched events and flushes the output. The
 * change collection passed to Analyze is both read and edited in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using SCMLib.DataCollecting;
using SCMLib.DataCollecting.DNS_Api;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.Streams;
using SCMLib.Streams.Util;
using SCMLib.TaskInfo.Version3;
using SCMLib.WMIObjects;

namespace SCMLib.EventAnalysis.AuditTypes
{
    /// <summary>
    /// Entry point for DNS event analysis on one server; the two static flags are shared by every
    /// instance and are read when each transformer is built.
    /// </summary>
    public class Dns
    {
        private string _server;

        /// <summary>
        /// Both flags make the transformer constructor register change lists under node and zone
        /// keys; with both off, the create/delete pairing at flush finds nothing to merge.
        /// </summary>
        internal static bool mergeARecordsChanges = true;
        internal static bool mergeNSMXRecordsChanges = true;

        public Dns(string server)
        {
            _server = server;
        }

        /// <summary>
        /// The same changeList object is indexed now and later edited by the transformer: paired
        /// deletes are removed from it, and suppress-status copies and unmatched events are added
        /// to it during Flush.
        /// </summary>
        public IOutputConveyer<_ParsedEventBase> Analyze(IOutputConveyer<ExtChange> output, ICollection<ExtChange> changeList)
        {
            return new DnsTransformer(output, changeList, _server);
        }

        /// <summary>
        /// Sets the event as Payload on every related change that AreEventsSimilar accepts, not
        /// only the first one, and returns true if at least one change accepted it; an empty list
        /// returns false.
        /// </summary>
        private static bool FindAndMergeEvents(ScEvent ev, List<ExtChange> relatedChanges)
        {
            bool result = false;
            foreach (ExtChange relatedChange in relatedChanges)
            {
                ScEvent change = relatedChange.Change;
                if (!AreEventsSimilar(ev, change)) continue;

                // The Payload set here is what IsSameSubjectGroup later reads as an ScEvent to
                // compare subject correlation ids.
                relatedChange.Payload = ev;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The change type of the stored change picks the case. Modify accepts a Modify event
        /// (details merged) or a Create event (who data replaced). Create accepts only Create, and
        /// Delete accepts only Delete. Any other pair returns false. Besides deciding, this method
        /// edits the stored change's who data.
        /// </summary>
        private static bool AreEventsSimilar(ScEvent newEvent, ScEvent relatedChange)
        {
            bool result = false;
            ChangeType changeType = relatedChange.ChangeType;
            switch (changeType)
            {
                case ChangeType.Modify:
                    if (newEvent.ChangeType == ChangeType.Modify)
                    {
                        mergeCustomEventDetails(newEvent, relatedChange);
                        result = true;
                    }

                    if (newEvent.ChangeType == ChangeType.Create)
                    {
                        // The list is cleared again on each pass of the loop, so after it only the
                        // last who item of the event is left; an event with no who data leaves the
                        // list empty.
                        relatedChange.WhoData.Clear();
                        foreach (var whoIttem in newEvent.WhoData)
                        {
                            relatedChange.WhoData.Clear();
                            relatedChange.WhoData.Add(whoIttem);
                        }

                        result = true;
                    }

                    break;
                case ChangeType.Create:
                    if (newEvent.ChangeType == ChangeType.Create)
                    {
                        relatedChange.WhoData.Clear();
                        foreach (var whoIttem in newEvent.WhoData)
                        {
                            relatedChange.WhoData.Clear();
                            relatedChange.WhoData.Add(whoIttem);
                        }

                        result = true;
                    }

                    break;
                case ChangeType.Delete:
                    if (newEvent.ChangeType == ChangeType.Delete)
                    {
                        relatedChange.WhoData.Clear();
                        foreach (var whoIttem in newEvent.WhoData)
                        {
                            relatedChange.WhoData.Clear();
                            relatedChange.WhoData.Add(whoIttem);
                        }

                        result = true;
                    }

                    break;
            }


            return result;
        }

        /// <summary>
        /// Adds the event's who entries that the stored change lacks to the stored change, but only
        /// when its details pass the check below; the details themselves are never copied.
        /// </summary>
        private static void mergeCustomEventDetails(ScEvent newEvent, ScEvent relatedChange)
        {
            var originalEdtailsNames = new HashSet20<IScDetail>(new PropertiesNameComparer());
            foreach (IScDetail origNewDetails in newEvent.Details)
            {
                originalEdtailsNames.Put(origNewDetails);
            }

            // Only the first detail of the stored change is tested: if the event has a detail that
            // the name comparer counts as equal, the loop breaks and the merge goes on; if not,
            // the method returns. A stored change with no details skips the loop and always
            // merges.
            foreach (IScDetail origRelatedDetail in relatedChange.Details)
            {
                if (originalEdtailsNames.Contains(origRelatedDetail)) break;
                return;
            }

            foreach (SubjectData whoItem in newEvent.WhoData)
            {
                if(!relatedChange.WhoData.Contains(whoItem))
                    relatedChange.WhoData.Add(whoItem);
            }
        }


        /// <summary>
        /// Output stage fed with parsed events through Write; the indexes built in the constructor
        /// and in Write are only used for matching and pairing, and all of the results are applied
        /// in Flush.
        /// </summary>
        private sealed class DnsTransformer : IOutputConveyer<_ParsedEventBase>
        {
            private IOutputConveyer<ExtChange> _aggregationOutput;

            private ICollection<ExtChange> _changes;
            private string _server;
            /// <summary>
            /// Every change grouped by its object path, using the ByPathString comparer for keys;
            /// these lists are the ones matched by exact event path in Write.
            /// </summary>
            private Dictionary<string, List<ExtChange>> _eventsByPath = new Dictionary<string, List<ExtChange>>(new ByPathString());
            private Dictionary<string, List<ExtChange>> _zonesByPath = new Dictionary<string, List<ExtChange>>(new ByPathString());
            private Dictionary<string, List<ExtChange>> _serverRegisterDetails = new Dictionary<string, List<ExtChange>>(new ByPathString());
            private Dictionary<string, List<ExtChange>> _resourcesByPath = new Dictionary<string, List<ExtChange>>(new ByPathString());
            /// <summary>
            /// Keyed first by node name or zone name taken from the path, then by full object path;
            /// the inner values are the same list objects held in _eventsByPath, so changes added
            /// later also appear here.
            /// </summary>
            private Dictionary<string, Dictionary<string, List<ExtChange>>> _aMxRecords = new Dictionary<string, Dictionary<string, List<ExtChange>>>();
            /// <summary>
            /// Events that matched no change, or that are always reported, collected during Write
            /// and added to the change collection only at Flush.
            /// </summary>
            private List<ExtChange> _eventShouldBeReported = new List<ExtChange>();

            public DnsTransformer(IOutputConveyer<ExtChange> s, ICollection<ExtChange> changes, string server)
            {
                // prepare a list of all events
                // grouping op events

                foreach (ExtChange change in changes)
                {
                    List<ExtChange> eventsList = null;
                    if (!_eventsByPath.TryGetValue(change.Change.ObjectPath, out eventsList))
                    {
                        eventsList = new List<ExtChange>();
                        _eventsByPath[change.Change.ObjectPath] = eventsList;

                        // Runs only the first time a path is seen, so each path's list is
                        // registered in _aMxRecords once per key.
                        if (mergeARecordsChanges)
                        {
                            Match match = Regex.Match(change.Change.ObjectPath, "dnsnode: ([^\b]+?) , ");
                            if (match.Groups.Count > 1)
                            {
                                string key = match.Groups[1].Value;
                                Dictionary<string, List<ExtChange>> dictionary;
                                if (!_aMxRecords.TryGetValue(key, out dictionary))
                                {
                                    dictionary = new Dictionary<string, List<ExtChange>>();
                                    _aMxRecords[key] = dictionary;
                                }

                                // Dictionary.Add throws if this inner dictionary already holds the
                                // path, which can happen when the node pattern and the zone
                                // pattern yield the same key.
                                dictionary.Add(change.Change.ObjectPath, eventsList);
                            }
                        }

                        if (mergeNSMXRecordsChanges)
                        {
                            // The zone pattern needs a "dnsZone: X , dnsnode: Y , " sequence; X
                            // becomes the key, so every record under one zone shares one inner
                            // dictionary.
                            Match match = Regex.Match(change.Change.ObjectPath, "dnsZone: ([^\b]+?) , dnsnode: [^\b]+? , ");
                            if (match.Groups.Count > 1)
                            {
                                string key = match.Groups[1].Value;
                                Dictionary<string, List<ExtChange>> dictionary;
                                if (!_aMxRecords.TryGetValue(key, out dictionary))
                                {
                                    dictionary = new Dictionary<string, List<ExtChange>>();
                                    _aMxRecords[key] = dictionary;
                                }

                                dictionary.Add(change.Change.ObjectPath, eventsList);
                            }
                        }
                    }


                    eventsList.Add(change);
                    // Adds the change to the zone-level index as well, keyed by the part of the
                    // path before the zone marker.
                    SortByPath(change);
                }

                _aggregationOutput = s;
                _server = server;
                _changes = changes;
            }

            public void Flush()
            {
                // Everything is skipped, including flushing the downstream output, unless the
                // thread-local named slot "SetEventsDetails" holds a value equal to "true"; a
                // missing slot value counts as false.
                if (Thread.GetData(Thread.GetNamedDataSlot("SetEventsDetails"))?.Equals("true") ?? false)
                {
                    // Pairing must come first: it removes deleted changes and turns creates into
                    // modifies before suppress-status copies and unmatched events are added to the
                    // collection.
                    aggregateEventsWithVariableList();

                    MarkZoneAndServerEvents();

                    _eventShouldBeReported.ForEach(AddToChanges);

                    _aggregationOutput.Flush();
                }
            }

            /// <summary>
            /// Input that is not a ParsedEventBase, or that the DnsEvent validator rejects by id
            /// and source, is dropped without effect.
            /// </summary>
            public void Write(_ParsedEventBase _parsedEvent)
            {
                ParsedEventBase parsedEvent = _parsedEvent as ParsedEventBase;

                if (parsedEvent == null)
                    return;

                DnsEvent dnsEvent;
                if (DnsEvent.Validator.IsValidEvent(parsedEvent.EventId, parsedEvent.EventSource))
                {
                    dnsEvent = new DnsEvent(_server, parsedEvent);
                }
                else
                {
                    return;
                }

                // The server-registration index is built lazily on the first event with id 512; if
                // it finds nothing it stays empty, and the full change collection is scanned again
                // on every later 512 event.
                if (dnsEvent.EventId == 512 && _serverRegisterDetails.Count == 0)
                {
                    FindServerRegistrationChange(_changes);
                }

                var analyzedEvent = new AnalyzedDnsEvent(dnsEvent);
                ScEvent convertToChange = analyzedEvent.ConvertToChange();
                // For these ids the resource index is filled first, so the lookup further down can
                // find records whose path begins with the event's path.
                if (dnsEvent.EventId == 513 || dnsEvent.EventId == 518)
                {
                    DnsRecordsChangedHandler(_changes, convertToChange);
                }

                bool wasMerged = false;
                var relatedChanges = new List<ExtChange>();
                // Ids 561 to 563 never try path matching. An event whose exact path has changes is
                // matched there, and then the zone-level index is not consulted, even for ids 516
                // and 520.
                if (dnsEvent.EventId != 561 && dnsEvent.EventId != 562 && dnsEvent.EventId != 563
                    && _eventsByPath.TryGetValue(convertToChange.ObjectPath, out relatedChanges))
                {
                    wasMerged = FindAndMergeEvents(convertToChange, relatedChanges);
                }
                else if (dnsEvent.EventId == 516 || dnsEvent.EventId == 520)
                {
                    if (_zonesByPath.TryGetValue(convertToChange.ObjectPath, out relatedChanges))
                    {
                        wasMerged = FindAndMergeEvents(convertToChange, relatedChanges);
                    }
                }


                // This lookup and the resource lookup below replace wasMerged instead of combining
                // it, so for a 518 event only the resource result decides whether it is reported
                // as unmatched.
                if (dnsEvent.EventId == 512 && _serverRegisterDetails.TryGetValue(convertToChange.ObjectPath, out relatedChanges))
                {
                    wasMerged = FindAndMergeEvents(convertToChange, relatedChanges);
                }

                if (dnsEvent.EventId == 513 || dnsEvent.EventId == 518)
                {
                    if (_resourcesByPath.TryGetValue(convertToChange.ObjectPath, out relatedChanges))
                    {
                        wasMerged = FindAndMergeEvents(convertToChange, relatedChanges);
                    }
                }

                // Ids 518 and 573 are reported only when no change took them; ids 561 to 563 are
                // always reported. Both are typed as DNS resource audits.
                if (dnsEvent.EventId == 518 || dnsEvent.EventId == 573)
                {
                    if (!wasMerged)
                    {
                        convertToChange.ObjectType = dnsEvent.EventId == 573
                                                         ? ObjectClass.DnsZone
                                                         : ObjectClass.DnsNode;
                        _eventShouldBeReported.Add(new ExtChange() { Change = convertToChange, Audit = (AuditType)ReportFlags.DNSResource });
                    }
                }

                if (dnsEvent.EventId == 561 || dnsEvent.EventId == 562 || dnsEvent.EventId == 563)
                {
                    _eventShouldBeReported.Add(new ExtChange() { Change = convertToChange, Audit = (AuditType)ReportFlags.DNSResource });
                }
            }

            /// <summary>
            /// Collects changes whose object type, once the zone class text is removed, names the
            /// SOA or NS record type, keyed by a path made to match the path of a server
            /// registration event.
            /// </summary>
            private void FindServerRegistrationChange(ICollection<ExtChange> list)
            {
                foreach (ExtChange change in list)
                {
                    try
                    {
                        // A type text that is not a DnsType name is skipped, and any exception
                        // from one change is swallowed, so one bad change does not stop the scan.
                        var dnsType = change.Change.ObjectType.Replace(ObjectClass.DnsZone, string.Empty).Trim();
                        if (Enum.IsDefined(typeof(DnsType), dnsType))
                        {
                            var type = (DnsType)Enum.Parse(typeof(DnsType), dnsType);
                            if (type == DnsType.SOA || type == DnsType.NS)
                            {
                                string objPath = change.Change.ObjectPath;
                                // Removes every "dnsNode: ." segment and its trailing separator,
                                // then drops trailing backslashes; for example "A , dnsNode: .x1 ,
                                // B\" becomes "A , B".
                                objPath = Regex.Replace(objPath, @"dnsNode: \.[a-zA-z0-9_]+ , ", string.Empty);
                                objPath = objPath.TrimEnd('\\');
                                List<ExtChange> list2;
                                if (!_serverRegisterDetails.TryGetValue(objPath, out list2))
                                {
                                    list2 = new List<ExtChange>();
                                    _serverRegisterDetails[objPath] = list2;
                                }

                                list2.Add(change);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// Paths that do not contain the zone marker are left out of the zone index.
            /// </summary>
            private void SortByPath(ExtChange ch)
            {
                int num = ch.Change.ObjectPath.LastIndexOf(ObjectDetails.DnsZone);
                if (num != -1)
                {
                    // The key is the part of the path before the last zone marker, with trailing
                    // spaces cut off, so the records of one zone share a key.
                    string key = ch.Change.ObjectPath.Remove(num).TrimEnd(' ');
                    List<ExtChange> list;
                    if (!_zonesByPath.TryGetValue(key, out list))
                    {
                        list = new List<ExtChange>();
                        _zonesByPath[key] = list;
                    }

                    list.Add(ch);
                }
            }

            /// <summary>
            /// Indexes under the event's path each DNS-record change whose path begins with that
            /// path, ignoring case. The same change is added again each time another event with the
            /// same path arrives.
            /// </summary>
            private void DnsRecordsChangedHandler(ICollection<ExtChange> list, ScEvent ev)
            {
                foreach (ExtChange change in list)
                {
                    try
                    {
                        if (!Enum.IsDefined(typeof(DnsType), change.Change.ObjectType.Replace(ObjectClass.DnsZone, string.Empty).Trim()))
                            continue;
                        if (change.Change.ObjectPath.StartsWith(ev.ObjectPath, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!_resourcesByPath.TryGetValue(ev.ObjectPath, out var list2))
                            {
                                _resourcesByPath[ev.ObjectPath] = list2 = new List<ExtChange>();
                            }

                            list2.Add(change);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// Pairs created and deleted records that share a node or zone key into single
            /// modifications, in two passes: first for record lists that carry subject data, then
            /// for lists that carry none. Each paired delete is removed from the change collection.
            /// </summary>
            private void aggregateEventsWithVariableList()
            {
                int mergedWithWho = 0;
                int mergedWithoutWho = 0;

                foreach (var aMxRecord in _aMxRecords)
                {
                    try
                    {
                        // Each element is one path's change list, filtered to its creates or to
                        // its deletes. ToList here fixes the candidate lists, so the removals
                        // below do not change them during the loop.
                        var recordsWithWho = aMxRecord.Value.Values.Where(records => records.Any(ch => ch.Change.WhoData.Count() != 0));
                        var createdLists = recordsWithWho.Select(records => records.Where(ch => ch.Change.ChangeType == ChangeType.Create)).ToList();
                        var deletedLists = recordsWithWho.Select(records => records.Where(ch => ch.Change.ChangeType == ChangeType.Delete)).ToList();
                        // Removes the created event's path from the key's dictionary, so the
                        // second pass does not pair that record again.
                        Action<ScEvent> removeMerged = ev => aMxRecord.Value.Remove(ev.ObjectPath);

                        foreach (var created in createdLists)
                        {
                            if (created.Count() == 0)
                                continue;

                            // A created list pairs with the first remaining deleted list of equal
                            // length whose first items have the same who/when and subject
                            // correlation id; pairing it removes that deleted list, so it cannot
                            // be used twice.
                            var deleted = deletedLists.FirstOrDefault(candidate => IsSameSubjectGroup(created, candidate));
                            if (deleted != null)
                            {
                                mergedWithWho++;
                                MergeCreatedWithDeleted(created, deleted, removeMerged);
                                deletedLists.Remove(deleted);
                                foreach (ExtChange change in deleted)
                                {
                                    _changes.Remove(change);
                                    aMxRecord.Value.Remove(change.Change.ObjectPath);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceInfo(string.Format("Failed to merge DNS record changes for '{0}': {1}", aMxRecord.Key, ex));
                        // An exception ends the whole pass, not only this key, so later keys are
                        // not merged in this pass.
                        break;
                    }
                }

                foreach (var aMxRecord in _aMxRecords)
                {
                    try
                    {
                        var recordsWithoutWho = aMxRecord.Value.Values.Where(records => records.Any(ch => ch.Change.WhoData.Count() == 0));
                        var createdLists = recordsWithoutWho.Select(records => records.Where(ch => ch.Change.ChangeType == ChangeType.Create));
                        var deletedLists = recordsWithoutWho.Select(records => records.Where(ch => ch.Change.ChangeType == ChangeType.Delete)).ToList();

                        foreach (var created in createdLists)
                        {
                            if (created.Count() == 0)
                                continue;

                            // Without subject data, only the counts are compared: for example, two
                            // creates pair with the first deleted list that also holds two
                            // deletes.
                            var deleted = deletedLists.FirstOrDefault(candidate => created.Count() == candidate.Count());
                            if (deleted != null)
                            {
                                mergedWithoutWho++;
                                MergeCreatedWithDeleted(created, deleted, null);
                                deletedLists.Remove(deleted);
                                foreach (ExtChange change in deleted)
                                {
                                    _changes.Remove(change);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceInfo(string.Format("Failed to merge DNS record changes for '{0}': {1}", aMxRecord.Key, ex));
                        break;
                    }
                }

                // Traced only when at least one pair was merged; for example, three pairs with
                // subject data and one without give "3 with subject, 1 without subject".
                if (mergedWithWho > 0 || mergedWithoutWho > 0)
                {
                    Tracer.TraceInfo(string.Format("Merged DNS record changes: {0} with subject, {1} without subject", mergedWithWho, mergedWithoutWho));
                }
            }

            /// <summary>
            /// Compares only the first item of each group after checking that the counts match. The
            /// Payload cast assumes Write already attached an event; a null Payload throws here,
            /// and the caller's catch then ends its pass.
            /// </summary>
            private static bool IsSameSubjectGroup(IEnumerable<ExtChange> created, IEnumerable<ExtChange> deleted)
            {
                if (created.Count() != deleted.Count())
                    return false;

                ExtChange firstCreated = created.First();
                ExtChange firstDeleted = deleted.First();
                if (!WhoWhenComparer.SameWhoWhen(firstCreated.Change.WhoData, firstDeleted.Change.WhoData, false, true))
                    return false;

                ScEvent createdPayload = (ScEvent)firstCreated.Payload;
                ScEvent deletedPayload = (ScEvent)firstDeleted.Payload;
                return createdPayload.SubjectCorrelationId == deletedPayload.SubjectCorrelationId;
            }

            /// <summary>
            /// Works on the created events in place: items are paired by position, and pairing
            /// stops when the shorter group runs out, so extra creates stay unchanged.
            /// </summary>
            private void MergeCreatedWithDeleted(IEnumerable<ExtChange> created, IEnumerable<ExtChange> deleted, Action<ScEvent> onMerged)
            {
                IEnumerator<ExtChange> createdEnumerator = created.GetEnumerator();
                IEnumerator<ExtChange> deletedEnumerator = deleted.GetEnumerator();
                // Both MoveNext calls run each time; when created runs out first, deleted is not
                // advanced.
                while (createdEnumerator.MoveNext() && deletedEnumerator.MoveNext())
                {
                    ScEvent createdEvent = createdEnumerator.Current.Change;
                    ScEvent deletedEvent = deletedEnumerator.Current.Change;
                    var createdDetails = new HashSet20<IScDetail>(new PropertiesNameComparer());
                    foreach (IScDetail detail in createdEvent.Details)
                    {
                        createdDetails.Put(detail);
                    }

                    foreach (IScDetail detail in deletedEvent.Details)
                    {
                        if (createdDetails.Contains(detail))
                        {
                            PropertyChange newChange = createdDetails.Get(detail) as PropertyChange;
                            PropertyChange oldChange = detail as PropertyChange;
                            if (newChange != null && oldChange != null)
                            {
                                newChange.OldValue = oldChange.OldValue;
                            }

                            // When the old and new values turn out equal, the change detail is
                            // replaced by a plain name/value detail holding that value.
                            if (newChange != null && newChange.OldValue == newChange.NewValue)
                            {
                                createdEvent.Details.Remove(newChange);
                                createdEvent.Details.Add(new PropertyNameValue() { Name = ((PropertyNameChange)newChange).Name, Value = newChange.NewValue });
                            }
                        }
                        else
                        {
                            // Details that exist only on the deleted record are carried over as
                            // they are.
                            createdEvent.Details.Add(detail);
                        }
                    }

                    // Runs before the path is rewritten, so the removal uses the created event's
                    // own path and not the deleted one.
                    onMerged?.Invoke(createdEvent);
                    createdEvent.ChangeType = ChangeType.Modify;
                    createdEvent.ObjectPath = deletedEvent.ObjectPath;
                }
            }

            /// <summary>
            /// For each object path, the first change whose attached event has a suppress-status
            /// detail gets a copy made from a clone of the change. The copy carries only that
            /// detail and is added to the collection after the loop, because adding while iterating
            /// _changes would change the collection being enumerated.
            /// </summary>
            private void MarkZoneAndServerEvents()
            {
                Dictionary<string, ExtChange> resourceChanges = new Dictionary<string, ExtChange>();
                foreach (ExtChange change in _changes)
                {
                    // Later changes with a path already copied are skipped, so each path gets at
                    // most one copy.
                    if (resourceChanges.ContainsKey(change.Change.ObjectPath))
                        continue;

                    var sd = change.Payload as ScEvent;
                    if (sd != null)
                    {
                        // The detail is found by its name on the attached event, not on the change
                        // itself.
                        var fd = sd.Details.FirstOrDefault((detail) => (detail as PropertyNameChange).Name.Equals(ObjectDetails.SuppressStatus));
                        if (fd != null)
                        {
                            var nSd = new ExtChange()
                            {
                                Audit = change.Audit,
                                Change = ((ScEvent)change.Change.Clone())
                            };

                            nSd.Change.Details.Clear();
                            nSd.Change.Details.Add(fd);
                            resourceChanges.Add(change.Change.ObjectPath, nSd);
                        }
                    }
                }

                foreach (ExtChange change in resourceChanges.Values)
                {
                    this._changes.Add(change);
                }
            }

            /// <summary>
            /// Used for each event collected in _eventShouldBeReported, so unmatched events join
            /// the change collection before the output is flushed.
            /// </summary>
            private void AddToChanges(ExtChange event2)
            {
                this._changes.Add(event2);
            }
        }
    }
}
