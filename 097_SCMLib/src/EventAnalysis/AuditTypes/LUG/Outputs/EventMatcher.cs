/*
 * Annotates a fixed set of recorded changes with subject data from incoming LUG events that are
 * not of the event-based kind. The constructor groups the records by their change under the ByPath
 * comparer. Write validates and converts each event, and ProcessTypeChanges pairs every converted
 * change with each record in the same group. MatchType then decides, from the two change types,
 * whether the record's subjects are replaced or, after MatchPropValues checks properties,
 * extended. Results are written into the recorded changes themselves; nothing is passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.Streams.Util;
using SCMLib.WMIObjects;
using ParsedEventBase = SCMLib.EventAnalysis.Events.ParsedEventBase;

// ReSharper disable once CheckNamespace
namespace SCMLib.EventAnalysis.AuditTypes.LUG.Outputs
{
    internal class EventMatcher : IOutputConveyer<_ParsedEventBase>
    {
        /// <summary>
        /// Several records may share a key, so each key holds a list of records in input order.
        /// </summary>
        private readonly Dictionary<ScEvent, List<ExtChange>> _good = new Dictionary<ScEvent, List<ExtChange>>(new ByPath());

        public EventMatcher(ICollection<ExtChange> recordSet)
        {
            foreach (var extChange in recordSet)
            {
                if (!_good.ContainsKey(extChange.Change))
                    _good[extChange.Change] = new List<ExtChange> { extChange };

                else _good[extChange.Change].Add(extChange);
            }
        }

        /// <summary>
        /// Nothing is buffered, so there is nothing to flush.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// Events the W2k8 validator rejects are skipped, as are ids in LUG.EventBasedEventIds,
        /// which EventbasedOutput accepts instead.
        /// </summary>
        public void Write(_ParsedEventBase data)
        {
            var ev = data as ParsedEventBase;

            if (ev == null || !W2k8LugEvent.Validator.IsValidEvent(ev.EventId, ev.EventSource) || LUG.EventBasedEventIds.Contains(ev.EventId))
                return;


            var change = new AnalyzedEvent(new W2k8LugEvent(ev)).ConvertToChange();
            ProcessTypeChanges(change);


        }


        private void ProcessTypeChanges(List<ScEvent> change)
        {
            foreach (var scEvent in change)
            {
                if (!_good.ContainsKey(scEvent)) continue;

                foreach (var extChange in _good[scEvent])
                {

                    MatchType(scEvent, extChange.Change);

                }

            }
        }

        /// <summary>
        /// Only three stored change types react. PropertyChanged accepts a PropertyChanged event
        /// through MatchPropValues. ChildAdded accepts a PropertyChanged event the same way, or a
        /// ChildAdded event by replacing its subjects with clones of the event's. ChildRemoved
        /// accepts only ChildRemoved, again by replacement. Every other pairing leaves the record
        /// untouched.
        /// </summary>
        private static void MatchType(ScEvent eventbased, ScEvent eventfirst)
        {
            switch (eventfirst.ChangeType)
            {
                case ChangeType.PropertyChanged:
                    if (eventbased.ChangeType == ChangeType.PropertyChanged)
                        MatchPropValues(eventbased, eventfirst);
                    break;

                case ChangeType.ChildAdded:
                    if (eventbased.ChangeType == ChangeType.PropertyChanged)
                        MatchPropValues(eventbased, eventfirst);
                    if (eventbased.ChangeType == ChangeType.ChildAdded)
                    {
                        eventfirst.WhoData.Clear();
                        foreach (var who in eventbased.WhoData)
                            eventfirst.WhoData.Add((SubjectData)who.Clone());
                    }
                    break;

                case ChangeType.ChildRemoved:

                    if (eventbased.ChangeType == ChangeType.ChildRemoved)
                    {
                        eventfirst.WhoData.Clear();
                        foreach (var who in eventbased.WhoData)
                            eventfirst.WhoData.Add((SubjectData)who.Clone());
                    }
                    break;

                default:
                    return;

            }
        }
        /// <summary>
        /// Appends clones of the event's subjects to the record's, leaving earlier subjects in
        /// place. It returns without change if any record property is missing from the event by
        /// name, or if a matched property named Filter differs in old or new value. When the event
        /// has no properties, a record carrying a Filter name value blocks the append.
        /// </summary>
        private static void MatchPropValues(ScEvent eventbased, ScEvent eventfirst)
        {
            if (eventbased.Details.Count > 0)
            {
                // ToDictionary throws if two event properties share a name under
                // PropertiesNameComparer.
                var dictionary = eventbased.Details.ToDictionary(x => x, x => x, new PropertiesNameComparer());

                foreach (var eventFirstDetail in eventfirst.Details)
                {

                    if (!dictionary.ContainsKey(eventFirstDetail)) return;

                    var eventFirstProp = dictionary[eventFirstDetail];

                    var efd = eventFirstDetail as PropertyChange;
                    var efdictp = eventFirstProp as PropertyChange;
                    if (efdictp?.Name == "Filter")
                    {
                        if (efd.NewValue != efdictp.NewValue || efd.OldValue != efdictp.OldValue)
                            return;
                    }
                }
            }
            else
            {
                foreach (var eventBId in eventfirst.Details)
                {
                    var eventIdPropertyNameValue = eventBId as PropertyNameValue;
                    if (eventIdPropertyNameValue?.Name == "Filter")
                        return;
                }
            }

            foreach (var subjectData in eventbased.WhoData)
            {
                eventfirst.WhoData.Add((SubjectData)subjectData.Clone());
            }

        }
    }
}
