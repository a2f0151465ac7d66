/*
 * Reconciles a recorded set of LUG changes with incoming event-first LUG events. Matching records
 * take the events' subjects, and events that match nothing become new records. Write validates
 * each event, records SID-to-name pairs from removals and feeds the event to a LugEventAggregator;
 * changes it returns, now or on Flush, go through ProcessTypeChanges. Records are grouped once in
 * the constructor, and the same collection is then mutated. Events the lower-bound filter rejects
 * still update subjects, but add records only through the insertion path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.Streams.Util;
using SCMLib.TaskInfo.Version3;
using SCMLib.WMIObjects;
using ParsedEventBase = SCMLib.EventAnalysis.Events.ParsedEventBase;

// ReSharper disable once CheckNamespace
namespace SCMLib.EventAnalysis.AuditTypes.LUG.Outputs
{
    internal class EventfirstOutput : IOutputConveyer<_ParsedEventBase>
    {
        private static readonly PropertiesFullComparer _propsFullComparer = new PropertiesFullComparer();
        private static readonly PropertiesNameComparer _propsNameComparer = new PropertiesNameComparer();
        private readonly LugEventAggregator _aggregator = new LugEventAggregator();
        /// <summary>
        /// Built once, so records appended to the collection later are never looked up here.
        /// </summary>
        private readonly Dictionary<ScEvent, List<ExtChange>> _good = new Dictionary<ScEvent, List<ExtChange>>(new ByPath());
        private readonly EventTimeFilter _lowerBoundFilter;
        /// <summary>
        /// A single dictionary serves as the Payload of every record, old and new, so names learned
        /// from later removals show through all of them.
        /// </summary>
        private Dictionary<string, string> _sidToNameMap = new Dictionary<string, string>();
        /// <summary>
        /// Reset for each processed change; true suppresses adding records for that change.
        /// </summary>
        private bool _isSidToObject;
        private ICollection<ExtChange> _ret;

        /// <summary>
        /// Only reads recordset. The reference kept in _ret means the caller's collection receives
        /// every later addition and removal.
        /// </summary>
        public EventfirstOutput(ref ICollection<ExtChange> recordset, EventTimeFilter lowerBoundFilter)
        {
            _lowerBoundFilter = lowerBoundFilter;

            _ret = recordset;
            foreach (var extChange in recordset)
            {
                extChange.Payload = _sidToNameMap;
                if (!_good.ContainsKey(extChange.Change))
                    _good[extChange.Change] = new List<ExtChange>();
                _good[extChange.Change].Add(extChange);
            }
        }

        public void Flush()
        {
            var flush = _aggregator.Flush();
            // Processes changes the aggregator still holds; unlike Write, this path does not catch
            // exceptions.
            ProcessTypeChanges(flush);
        }

        public void Write(_ParsedEventBase data)
        {
            try
            {
                var ev = data as ParsedEventBase;

                if (ev == null || !EventfirstLugEvent.Validator.IsValidEvent(ev.EventId, ev.EventSource))
                    return;

                var analyzedLugEvent = new AnalyzedLugEvent(new EventfirstLugEvent(ev));
                if (analyzedLugEvent.ChangeTypeValue == ChangeType.ChildRemoved)
                {
                    // A default pair means the removal carried no SID-to-name mapping.
                    if (!analyzedLugEvent.SidToName.Equals(new KeyValuePair<string, string>()))
                    {
                        _sidToNameMap[analyzedLugEvent.SidToName.Key] = analyzedLugEvent.SidToName.Value;
                    }
                }
                var scEvent = _aggregator.Aggregate(analyzedLugEvent);
                if (scEvent == null) return;
                ProcessTypeChanges(scEvent);
            }
            catch (Exception ex)
            {
                // Any failure, including a Single call below finding zero or several items, is
                // traced and the event dropped so later events are still processed.
                Tracer.TraceInfo(
                    $"Exception occured in EventFirstOutput: {data.EventId}, time:{data.Time}, detalils:{ex.ToString()}");
                return;
            }
        }

        private void ProcessTypeChanges(List<ScEvent> change)
        {
            foreach (var scEvent in change)
            {
                // Each change must carry exactly one subject; Single throws otherwise.
                var @event = scEvent.WhoData.Single();
                _isSidToObject = !_lowerBoundFilter.Filter(@event.When);
                var matched = false;

                // RowInserted changes skip record matching, so they can also fall through to the
                // unmatched case below.
                if (scEvent.ChangeType == ChangeType.RowInserted)
                {
                    SetFilterNameToEmpty(scEvent);
                }
                else if (_good.ContainsKey(scEvent))
                {
                    foreach (var extChange in _good[scEvent].Select(x => x.Change))
                    {
                        // A recorded change to one of the four required properties just takes the
                        // event's subject and does not count as a match.
                        if (scEvent.ChangeType == ChangeType.PropertyChanged &&
                            extChange.ChangeType == ChangeType.PropertyChanged &&
                            IsRequiredProperty(extChange))
                        {
                            ScEventEx.ReplaceWhoData(extChange, @event);
                            continue;
                        }
                        bool equals;
                        if (MatchType(scEvent, extChange, out equals))
                        {
                            // The snapshot is taken after MatchType, so it carries any type or
                            // value MatchType rewrote, plus the record's subjects from before they
                            // are replaced.
                            if (extChange.WhoData.Any() && !_isSidToObject)
                            {
                                _ret.Add(new ExtChange
                                {
                                    Change = (ScEvent)extChange.Clone(),
                                    Audit = (AuditType)ReportFlags.LUG,
                                    Payload = _sidToNameMap
                                });
                            }

                            if (equals)
                            {
                                ScEventEx.ReplaceWhoData(extChange, @event);
                            }
                            matched = true;
                        }
                    }
                }
                // An unmatched in-bound change with properties becomes a new record holding the
                // change itself, not a clone.
                if (!_isSidToObject && !matched && scEvent.Details.Any())
                {
                    _ret.Add(new ExtChange(){Change = scEvent, Audit = (AuditType)ReportFlags.LUG, Payload = _sidToNameMap});
                }
            }
        }


        /// <summary>
        /// Requires equal change types and, when the event has properties, exactly one property on
        /// each side. Full equality matches. An equal name matches for ChildRemoved. For
        /// ChildAdded, the record takes the event's non-null IP filter GUID value, and a Filter
        /// property turns the record into PropertyChanged with equals false, so its subjects are
        /// kept. Events without properties never match.
        /// </summary>
        private static bool MatchType(ScEvent efEvent, ScEvent exEvent, out bool equals)
        {
            equals = true;
            if (efEvent.ChangeType != exEvent.ChangeType)
                return false;

            if (efEvent.Details.Any())
            {
                var eventSecondProp = exEvent.Details.Single() as PropertyChange;
                var eventFirstProp = efEvent.Details.Single() as PropertyChange;

                if (_propsFullComparer.Equals(eventFirstProp, eventSecondProp))
                    return true;

                if (_propsNameComparer.Equals(eventFirstProp, eventSecondProp))
                {
                    if (efEvent.ChangeType == ChangeType.ChildRemoved)
                        return true;

                    if (efEvent.ChangeType == ChangeType.ChildAdded)
                    {
                        if (eventSecondProp.Name == WmiConstants.NSPropIPFilterGuid && eventFirstProp.NewValue != null)
                            eventSecondProp.NewValue = eventFirstProp.NewValue;

                        if (eventSecondProp.Name == "Filter")
                        {
                            exEvent.ChangeType = ChangeType.PropertyChanged;
                            equals = false;
                        }
                        return true;


                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Single requires exactly one detail; the result is true when it is a PropertyNameChange
        /// named by one of the four constants.
        /// </summary>
        private bool IsRequiredProperty(ScEvent ev)
        {
            string name = (ev.Details.Single() as PropertyNameChange)?.Name;
            if (name == WmiConstants.NSPolicies || 
                name == WmiConstants.NSPropIPsecFilters ||
                name == WmiConstants.NSFilterActionPath ||
                name == WmiConstants.NSPropIPsFilterOffers
            )
                return true;
            return false;
        }

        /// <summary>
        /// Finds groups holding a record whose path names the event's object type and its old or
        /// new display name. ChildAdded or ChildRemoved records without subjects in those groups
        /// are removed from the result, and one clone of the event is added if any were removed.
        /// Single throws unless exactly one display-name detail exists.
        /// </summary>
        private void SetFilterNameToEmpty(ScEvent e)
        {
            var propertyChanged = e.Details.Single(d => (d as PropertyChange)?.Name == WmiConstants.NSPropDisplayName) as PropertyChange;
            if (propertyChanged == null)
                return;

            var added = false;
            foreach (var value in from value in _good.Where(v =>
                    v.Value.Any(c => NSObjectTypeMatching(c.Change.ObjectPath, e.ObjectType, propertyChanged)))
                    .SelectMany(x => x.Value)
                let eventType = value.Change.ChangeType
                where eventType == ChangeType.ChildAdded || eventType == ChangeType.ChildRemoved
                where !value.Change.WhoData.Any()
                select value)
            {
                _ret.Remove(value);
                if (!added)
                {
                    _ret.Add(new ExtChange()
                    {
                        Change = (ScEvent)e.Clone(),
                        Audit = (AuditType)ReportFlags.LUG,
                        Payload = _sidToNameMap
                    });
                    added = true;
                }
            }

        }

        /// <summary>
        /// With type T and old value A, the path matches when it equals the prefix followed by T\A;
        /// the new value is tried the same way.
        /// </summary>
        internal static bool NSObjectTypeMatching(string path, string type, PropertyChange e)
        {
            return path == WmiConstants.NSObjectPathPrefix + type + @"\" + e.OldValue ||
                   path == WmiConstants.NSObjectPathPrefix + type + @"\" + e.NewValue;
        }
    }
    
    /// <summary>
    /// After ReplaceWhoData the change holds exactly one subject, a clone rather than the caller's
    /// instance.
    /// </summary>
    internal static class ScEventEx
    {
        public static void ReplaceWhoData(this ScEvent e, SubjectData data)
        {
            e.WhoData.Clear();
            e.WhoData.Add((SubjectData)data.Clone());
        }
    }
}
