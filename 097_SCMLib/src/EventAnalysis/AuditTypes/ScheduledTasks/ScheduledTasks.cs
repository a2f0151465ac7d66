/*
 * Merges scheduled-task audit events into change records that were collected beforehand. Analyze
 * wraps the output and the collected changes in a TaskEventsConveyer. That conveyer keeps only
 * events that TaskEvent.Validator accepts, turns each one into an ScEvent, and finds every
 * collected change with the same path. It then merges the event's who-data into those changes in
 * place, following the change-type rules in MergeWhoWho. Results depend on arrival order:
 * operational events are stored so that later security events for the same task can prune subjects
 * with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.WMIObjects;
using SCMLib.DatabaseManagement;
using SCMLib.Streams.Util;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters.Comparers;

namespace SCMLib.EventAnalysis.AuditTypes.ScheduledTasks
{
    public class ScheduledTasks
    {
        Dictionary<String, List<ExtChange>> potentialEvents = new Dictionary<String, List<ExtChange>>((IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase);
        string systemUser = new System.Security.Principal.SecurityIdentifier(
            System.Security.Principal.WellKnownSidType.LocalSystemSid,
            null).Translate(typeof(System.Security.Principal.NTAccount)).Value;

        /// <summary>
        /// When true, who-data from the operational IDs 140 and 142 is kept apart and later removed
        /// from a task's subjects by the IDs 4700 to 4702.
        /// </summary>
        internal static bool excludeTaskOperationalEvents = true;
        /// <summary>
        /// When true, a subject already on the target under WhoWhenComparer.SameWho is not added
        /// again.
        /// </summary>
        private static bool doNotDuplicateSameUsers = true;

        public IOutputConveyer<_ParsedEventBase> Analyze(IOutputConveyer<ExtChange> output, ICollection<ExtChange> changeList)
        {
            return new TaskEventsConveyer(output, changeList);
        }

        /// <summary>
        /// The rules depend on the target's change type. A Create target takes subjects only from a
        /// Create source. A Modify target gains subjects from a Create source and has its list
        /// replaced by clones from a Modify source. A Delete target has its list replaced only by a
        /// Delete source. Any other pairing leaves the target unchanged.
        /// </summary>
        private static void MergeWhoWho(ScEvent source, ScEvent target)
        {
            switch (target.ChangeType)
            {
                case ChangeType.Create:
                    {
                        if (source.ChangeType == ChangeType.Create)
                            DelMergeAtMergeWhenTasks(source, target, true);
                        break;
                    }
                case ChangeType.Modify:
                    {
                        if (source.ChangeType == ChangeType.Create)
                            DelMergeAtMergeWhenTasks(source, target, false);
                        if (source.ChangeType == ChangeType.Modify)
                        {
                            target.WhoData.Clear();
                            foreach (var wd in source.WhoData)
                                target.WhoData.Add(wd.Clone() as SubjectData);
                        }
                        break;
                    }
                case ChangeType.Delete:
                    {
                        if (source.ChangeType == ChangeType.Delete)
                            target.WhoData.Clear();
                        else return;
                        foreach (var wd in source.WhoData)
                            target.WhoData.Add(wd.Clone() as SubjectData);
                        break;
                    }
            }
        }

        /// <summary>
        /// Merges subjects only if every detail of the target also appears among the source's
        /// details, matched with PropertiesNameComparer. The first detail that does not appear
        /// returns with no change. A source with no details skips this check entirely.
        /// </summary>
        private static void DelMergeAtMergeWhenTasks(ScEvent tasksScEvent, ScEvent mergeSchedEvent, bool prich)
        {
            if (tasksScEvent.Details.Count > 0)
            {
                var hs2 = new HashSet20<IScDetail>(new PropertiesNameComparer());
                hs2.Put(tasksScEvent.Details);
                foreach (var item in mergeSchedEvent.Details)
                {
                    if (!hs2.Contains(item))
                        return;
                }
            }
            foreach (var subjectData in tasksScEvent.WhoData)
            {
                SubjectData who = subjectData;
                if (doNotDuplicateSameUsers 
                    &&
                    mergeSchedEvent.WhoData.Any(existing => WhoWhenComparer.SameWho(existing, who))
                    )
                    continue;
                // Clones are added so that the target never shares SubjectData instances with the
                // source.
                mergeSchedEvent.WhoData.Add(who.Clone() as SubjectData);
            }
        }

        private sealed class TaskEventsConveyer : IOutputConveyer<_ParsedEventBase>
        {
            IOutputConveyer<ExtChange> _outputNewEvent;
            /// <summary>
            /// Groups the collected changes by their ScEvent under the ByPath comparer, so several
            /// changes on one task path all receive the merge.
            /// </summary>
            Dictionary<ScEvent, List<ExtChange>> potentialEvents = new Dictionary<ScEvent, List<ExtChange>>(new ByPath());
            /// <summary>
            /// Maps a merged change to the operational-event ScEvents seen for it so far, used
            /// later for pruning.
            /// </summary>
            Dictionary<ScEvent, List<ScEvent>> operationalEvents = new Dictionary<ScEvent, List<ScEvent>>(new ByPath());
            public TaskEventsConveyer(IOutputConveyer<ExtChange> output, ICollection<ExtChange> potentialChanges)
            {
                foreach (var item in potentialChanges)
                {
                    List<ExtChange> l = null;
                    if (!this.potentialEvents.TryGetValue(item.Change, out l))
                    {
                        l = new List<ExtChange>();
                        this.potentialEvents[item.Change] = l;
                    }
                    l.Add(item);
                }
                _outputNewEvent = output;
            }
            public void Flush()
            {
                _outputNewEvent.Flush();
            }

            public void Write(_ParsedEventBase parsedEvent)
            {
                // Anything that is not a ParsedEventBase, including null, is dropped without
                // effect.
                ParsedEventBase @event = parsedEvent as ParsedEventBase;
                if (@event == null)
                    return;

                TaskEvent task;
                if (TaskEvent.Validator.IsValidEvent(@event.EventId, @event.EventSource))
                    task = new TaskEvent(@event);
                else
                    return;

                var taskEventAnalyzed = new AnalyzedTaskEvent(task);
                var change = taskEventAnalyzed.ConvertToChange();

                var foundChanges = new List<ExtChange>();
                // On a miss, TryGetValue leaves the list null, so an empty list is assigned and
                // the loop does nothing.
                if (!this.potentialEvents.TryGetValue(change, out foundChanges))
                    foundChanges = new List<ExtChange>();
                foreach (var existingPossibleChanges in foundChanges)
                {
                    ScEvent mergedEvent = existingPossibleChanges.Change;
                    ScheduledTasks.MergeWhoWho(change, mergedEvent);
                    if (excludeTaskOperationalEvents)
                    {
                        if (taskEventAnalyzed.SomeEvent.EventId == 140 || taskEventAnalyzed.SomeEvent.EventId == 142)
                        {
                            List<ScEvent> scEvent;
                            if (!this.operationalEvents.TryGetValue(mergedEvent, out scEvent))
                            {
                                this.operationalEvents.Add(mergedEvent, new List<ScEvent> { change });
                            }
                            else
                            {
                                scEvent.Add(change);
                            }
                        }
                        else if (taskEventAnalyzed.SomeEvent.EventId == 4702
                            || taskEventAnalyzed.SomeEvent.EventId == 4701
                            || taskEventAnalyzed.SomeEvent.EventId == 4700
                            )
                        {
                            List<ScEvent> ls;
                            // Pruning runs only when the change has more than one subject. For
                            // example, if the change lists subjects A and B and a stored
                            // operational event lists A, the change is left with B only. If stored
                            // events match every subject, the list can end up empty.
                            if (
                                mergedEvent.WhoData.Count() > 1 &&
                                operationalEvents.TryGetValue(mergedEvent, out ls)
                                )
                            {
                                foreach (var item in ls)
                                {
                                    foreach (var who in mergedEvent.WhoData.Where(w => item.WhoData.Any(existing => WhoWhenComparer.SameWho(w, existing))).ToList())
                                        mergedEvent.WhoData.Remove(who);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
