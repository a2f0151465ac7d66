/*
 * Turns analyzed local user and group audit events into ScEvent lists. LUG rewrites the
 * member-history values in change details from SIDs to names, taking them from each change's
 * payload map when present and otherwise from a SidResolver. LugEventAggregator receives events
 * one at a time through Aggregate and merges related ones into groups held per object path, or per
 * target for moves. A group is converted and dropped once it is final, and Flush converts any
 * still-held groups that are ready. Each resulting group or lone event becomes one or more ScEvent
 * objects through the static Create helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.Streams.Util;
using SCMLib.WMIObjects;

namespace SCMLib.EventAnalysis.AuditTypes.LUG
{
    /// <summary>
    /// Holds the SID resolver and a mode flag given at construction, and performs the per-change
    /// SID rewriting plus output creation for this audit type.
    /// </summary>
    class LUG
    {
        private readonly bool m_advanced;

        private readonly SidResolver m_sidResolver;

        public LUG(SidResolver sidResolver, bool advanced)
        {
            m_sidResolver = sidResolver;
            m_advanced = advanced;
        }

        /// <summary>
        /// Two event ids kept as a static set; the property hands out this same HashSet instance,
        /// so every caller shares it.
        /// </summary>
        static readonly HashSet<int> m_EventBasedEventIds = new HashSet<int>(){4723, 4724};
        public static HashSet<int> EventBasedEventIds
        {
            get { return m_EventBasedEventIds; }
        }

        /// <summary>
        /// Builds the output from the preload collection and the time filter only; the input
        /// conveyer is not passed on here.
        /// </summary>
        public IOutputConveyer<_ParsedEventBase> Analyze(IOutputConveyer<ExtChange> input, EventTimeFilter filter,
                                                         ICollection<ExtChange> preload)
        {
            return new Outputs.EventfirstOutput(ref preload, filter);
        }

        /// <summary>
        /// Each change is rewritten in place through the single-change overload, so the details of
        /// the caller's objects are modified rather than copied.
        /// </summary>
        internal void ResolveMemberSids(IEnumerable<ExtChange> extChanges)
        {
            foreach (var extChange in extChanges)
            {
                ResolveMemberSids(extChange);
            }
        }

        void ResolveMemberSids(ExtChange extChange)
        {
            // A null Payload casts to a null dictionary, which ResolveSid treats as having no
            // lookup table and sends every SID to the resolver.
            var payLoad = (IDictionary<string, string>)extChange.Payload;
            foreach (var de in extChange.Change.Details)
            {
                var detail = de as PropertyChange;
                if (detail == null) continue;

                // Only member-history details have their old and new values replaced; every other
                // detail keeps its values.
                if (detail.Name == SCMTypes.CRAdMemberHistory)
                {
                    detail.NewValue = ResolveSid(payLoad, detail.NewValue);
                    detail.OldValue = ResolveSid(payLoad, detail.OldValue);
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty SID. A non-null name found in the payload under that
        /// SID is returned as is; otherwise the SidResolver is asked.
        /// </summary>
        private String ResolveSid(IDictionary<string, string> payLoad, String sid)
        {
            if (String.IsNullOrEmpty(sid))
            {
                return null;
            }

            var userAccount = payLoad == null;
            string memberSid = null;
            // The flag is true when the payload cannot supply a name: no payload, no entry for the
            // SID, or an entry whose value is null.
            var resolved = userAccount ||
                           !payLoad.TryGetValue(sid, out memberSid) ||
                           memberSid == null;
            if (resolved)
            {
                // A failure is traced only when the resolver also reports a LastError; either way,
                // whatever the resolver wrote to its out parameter is returned.
                if (!m_sidResolver.ResolveSid(sid, out memberSid) && m_sidResolver.LastError != null)
                {
                    Tracer.TraceFormatInfo("SidResolutionFailed", sid, m_sidResolver.LastError);
                }
            }
            return memberSid;
        }
    }

    /// <summary>
    /// Holds open event groups between calls: Aggregate is called per event and returns changes
    /// only when a group closes or the event stands alone, and Flush emits groups that are ready at
    /// the end.
    /// </summary>
    class LugEventAggregator
    {
        /// <summary>
        /// A chain of events that the previous event's AggregationCriteria accepted, in arrival
        /// order; it is never empty because the constructor adds the first event.
        /// </summary>
        private sealed class EventGroup
        {
            private readonly LinkedList<AnalyzedLugEvent> m_events;

            public EventGroup(AnalyzedLugEvent lugEvent)
            {
                m_events = new LinkedList<AnalyzedLugEvent>();
                GetEvents().AddLast(lugEvent);
            }

            public LinkedList<AnalyzedLugEvent> GetEvents()
            {
                return m_events;
            }

            public IEnumerable<IScDetail> GetDetails()
            {
                return AggregateDetails();
            }

            /// <summary>
            /// Who, path and type always come from the latest event in the chain.
            /// </summary>
            public SubjectData GetWhoData()
            {
                return GetEvents().Last.Value.WhoData; 
            }

            public String GetObjectPath()
            {
                return GetEvents().Last.Value.ObjectPath;
            }

            public String GetObjectType()
            {
                return GetEvents().Last.Value.ObjectTypeValue;
            }

            public ChangeType GetChangeType()
            {
                return ComputeChangeType();
            }

            /// <summary>
            /// A group is final when its last event has no criteria, or when it holds at least two
            /// events and the last one's criteria marks Ending. A single event whose criteria is
            /// Ending is therefore not yet final.
            /// </summary>
            public bool IsFinal()
            {
                return (GetEvents().Last.Value.AggregationCriteria != null && GetEvents().Count > 1 && GetEvents().Last.Value.AggregationCriteria.Ending) ||
                    GetEvents().Last.Value.AggregationCriteria == null; // don't aggregate
            }

            /// <summary>
            /// Looser than IsFinal: Ending counts even for a one-event group, and any group whose
            /// combined type is Moved can be flushed.
            /// </summary>
            public bool IsReadyToFlush()
            {
                return GetEvents().Last.Value.AggregationCriteria == null ||
                    GetEvents().Last.Value.AggregationCriteria.Ending ||
                    GetChangeType() == ChangeType.Moved; // don't aggregate
            }

            public bool TryAdd(AnalyzedLugEvent lugEvent)
            {
                if (Matches(lugEvent))
                {
                    GetEvents().AddLast(lugEvent);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Final groups accept nothing; otherwise the decision belongs to the last event's
            /// criteria, which IsFinal guarantees is non-null at this point.
            /// </summary>
            public bool Matches(AnalyzedLugEvent lugEvent)
            {
                if (IsFinal()) //if this is already final event
                    return false; //cannot match
                return GetEvents().Last.Value.AggregationCriteria.Match(lugEvent); 
            }

            /// <summary>
            /// Picks by priority rather than order: Created beats Modified, which beats Moved;
            /// Deleted is returned when none of these occur.
            /// </summary>
            private ChangeType ComputeChangeType()
            {
                var everyChangeType = GetEvents().Select(e => e.ChangeTypeValue);
                if (everyChangeType.Contains(ChangeType.Created))
                    return ChangeType.Created;
                if (everyChangeType.Contains(ChangeType.Modified))
                    return ChangeType.Modified;
                if (everyChangeType.Contains(ChangeType.Moved))
                    return ChangeType.Moved;
                return ChangeType.Deleted;
            }

            /// <summary>
            /// Merges details with the same property name into one, keeping the earliest OldValue
            /// and the latest NewValue. Example: A to B in the first event and B to C in the second
            /// give A to C. The later detail is cloned, so the original event objects stay
            /// unchanged.
            /// </summary>
            IEnumerable<IScDetail> AggregateDetails() //aggregates properties inside events
            {
                var result = new Dictionary<IScDetail, IScDetail>(new PropertiesNameComparer());
                foreach (var @event in GetEvents())
                {
                    foreach (var scDetail in @event.DetailsList)
                    {
                        if (result.ContainsKey(scDetail))
                        {
                            var clone = (PropertyChange)((PropertyChange)scDetail).Clone();
                            var previousDetail = result[scDetail] as PropertyChange;
                            if (previousDetail != null)
                                clone.OldValue = previousDetail.OldValue;
                            result.Remove(scDetail);
                            result.Add(clone, clone);
                        }
                        else
                            result.Add(scDetail, scDetail);
                    }
                }
                return result.Values;
            }

            String GetEventIdsString()
            {
                // Example: events with ids 4723 and 4724 give "4723___4724".
                return string.Join("___", GetEvents().Select(e => e.EventId.ToString()));
            }
        }

        /// <summary>
        /// Pending groups of non-move events, listed per object path and compared with
        /// ByPathString; the target map uses the default string comparer.
        /// </summary>
        private Dictionary<string, List<EventGroup>> m_groupsByPath = new Dictionary<string, List<EventGroup>>(new ByPathString());

        private Dictionary<string, List<EventGroup>> m_groupsByTarget = new Dictionary<string, List<EventGroup>>();

        public LugEventAggregator()
        { 

        }

        /// <summary>
        /// Returns the changes when the event closes a group or cannot be grouped, and null while
        /// it is held.
        /// </summary>
        public List<ScEvent> Aggregate(AnalyzedLugEvent lugEvent)
        {
            List<EventGroup> groups;
            // When the target is known, only the target list is searched; the path list is
            // consulted only if no target entry exists.
            if (m_groupsByTarget.TryGetValue(lugEvent.SomeEvent.Target, out groups) || m_groupsByPath.TryGetValue(lugEvent.ObjectPath, out groups))
            {
                foreach (var group in groups) 
                {
                    if (group.TryAdd(lugEvent))
                    {
                        List<ScEvent> result;
                        if (group.IsFinal()) //stop aggregating
                        {
                            // Removing from the list during the foreach is possible here only
                            // because the method returns at once, before the enumerator advances.
                            groups.Remove(group);
                            result = ToChanges(group);
                        }
                        else
                        {
                            result = null;
                        }
                        return result;
                    }
                }
            } 
            // No open group took the event: without criteria it is converted at once, otherwise it
            // starts a new group keyed by target for moves or by path for everything else.
            if (lugEvent.AggregationCriteria == null)//lone events
            {
                return ToChanges(lugEvent);
            }
            else if (lugEvent.ChangeTypeValue == ChangeType.Moved)
                AddByTarget(lugEvent);
            else
                AddByPath(lugEvent);
            return null;
        }

        /// <summary>
        /// Collects changes from every group that is ready across both maps. Groups are left in
        /// their lists; only Aggregate removes a group.
        /// </summary>
        public List<ScEvent> Flush()
        {
            List<ScEvent> changes = new List<ScEvent>();
            foreach (var groups in m_groupsByPath.Values)
            {
                var enumerator = groups.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var group = enumerator.Current;
                    if (group.IsReadyToFlush())
                        changes.AddRange(ToChanges(group));
                }
            }
            foreach (var groups in m_groupsByTarget.Values)
            {
                var enumerator = groups.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var group = enumerator.Current;
                    if (group.IsReadyToFlush())
                        changes.AddRange(ToChanges(group));
                }
            }
            return changes;
        }

        private void AddByPath(AnalyzedLugEvent lugEvent)
        {
            if (!m_groupsByPath.ContainsKey(lugEvent.ObjectPath))
                m_groupsByPath.Add(lugEvent.ObjectPath, new List<EventGroup>());
            m_groupsByPath[lugEvent.ObjectPath].Add(new EventGroup(lugEvent));
        }

        private void AddByTarget(AnalyzedLugEvent lugEvent)
        {
            if(!m_groupsByTarget.ContainsKey(lugEvent.SomeEvent.Target)) 
                m_groupsByTarget.Add(lugEvent.SomeEvent.Target, new List<EventGroup>());
            m_groupsByTarget[lugEvent.SomeEvent.Target].Add(new EventGroup(lugEvent));
        }

        /// <summary>
        /// The combined change type chooses the builder; a Created group goes to CreateAddChanges.
        /// </summary>
        private static List<ScEvent> ToChanges(EventGroup group)
        {
            if (group.GetChangeType() == ChangeType.Moved)
                return CreateMoveChanges(group.GetObjectType(), group.GetWhoData(), group.GetDetails());
            if (group.GetChangeType() == ChangeType.Created)
                return CreateAddChanges(group.GetObjectPath(), group.GetObjectType(), group.GetWhoData());
            return CreateChanges(group.GetObjectPath(), group.GetObjectType(), group.GetChangeType(), group.GetWhoData(), group.GetDetails());
        }

        /// <summary>
        /// Lone events have no Created branch, so a created single event goes through CreateChanges
        /// like modifications and deletions.
        /// </summary>
        private static List<ScEvent> ToChanges(AnalyzedLugEvent lugEvent)
        {
            if (lugEvent.ChangeTypeValue == ChangeType.Moved)
                return CreateMoveChanges(lugEvent.ObjectTypeValue, lugEvent.WhoData, lugEvent.DetailsList);
            return CreateChanges(lugEvent.ObjectPath, lugEvent.ObjectTypeValue, lugEvent.ChangeTypeValue, lugEvent.WhoData, lugEvent.DetailsList);
        }

        /// <summary>
        /// Produces one ScEvent per detail, each a clone of a shared base carrying exactly one
        /// detail; three details give three events. With no details the base event itself is
        /// returned alone.
        /// </summary>
        public static List<ScEvent> CreateChanges(String objectPath, String objectType, ChangeType changeType, SubjectData whodData, IEnumerable<IScDetail> Details)
        {
            var destination = new List<ScEvent>();
            
            var evt = new ScEvent {ObjectPath = objectPath, ObjectType = objectType, ChangeType = changeType};
            if (whodData != null)
                evt.WhoData.Add(whodData);
            if (Details.Any())
            {
                foreach (var scDetail in Details)
                {
                    ScEvent childEvent = (ScEvent)evt.Clone();
                    childEvent.Details.Add(scDetail);
                    destination.Add(childEvent);
                }                
            }
            else
            {
                destination.Add(evt);
            }

            return destination;
        }

        static List<ScEvent> CreateMoveChanges(String objectType, SubjectData whoData, IEnumerable<IScDetail> Details)
        {
            // Single requires exactly one member-history detail and throws when there are none or
            // several.
            var pc = (PropertyChange)Details.Single(detail => ((PropertyNameChange)(detail as PropertyChange)).Name == SCMTypes.CRAdMemberHistory);
            ScEvent evt = new ScEvent();
            evt.ChangeType = ChangeType.Moved;
            evt.ObjectType = objectType;
            // The path is assembled from the description constants, the object type and the
            // member-history old value, not from the event's own path.
            evt.ObjectPath = SCMTypes.DescriptionGroup + objectType + SCMTypes.DescriptionMovedFrom + pc.OldValue;
            evt.Details.Add((IScDetail)((PropertyNameChange)pc).Clone());
            evt.WhoData.Add((SubjectData)whoData.Clone());
            var destination = new List<ScEvent> {evt};
            return destination;
        }

        /// <summary>
        /// Returns an empty list whatever the arguments are, so a Created group yields no ScEvent.
        /// </summary>
        static List<ScEvent> CreateAddChanges(String objectPath, String objectType, SubjectData whoData)
        {
            var destination = new List<ScEvent>();
            return destination;
        }
    }
}
