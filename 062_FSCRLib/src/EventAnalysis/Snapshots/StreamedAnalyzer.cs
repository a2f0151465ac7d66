/*
 * Merges two path-ordered input streams, analyzed audit events and per-object snapshot data, into
 * one stream of FsEvent. Each reader made by CreateInput opens its own pair of inputs and walks
 * them like a merge join. TryFeedBuffer compares the current heads by object path, consumes one of
 * them and stages the resulting events in a buffer that Read hands out one at a time. An event on
 * the same path as a snapshot can add its WhoData to that snapshot's change events, which are
 * emitted only when the change stream has moved past that path or ended. Both inputs must be
 * sorted consistently with FSObjectPathComparer for the pairing to line up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.EventAnalysis.Filters;
using FSCRLib.Streams.Util;

// ReSharper disable once CheckNamespace
namespace FSCRLib.EventAnalysis.Snapshots
{
    /// <summary>
    /// Staffing of multistream events with initial snapshot state.
    /// </summary>
    internal class StreamedAnalyzer : IInputProvider<FsEvent>
    {
        /// <summary>
        /// Factories for the two inputs; each CreateInput call opens a fresh input from both.
        /// </summary>
        private readonly IInputProvider<AnalyzedEvent> changeProvider;
        private readonly IInputProvider<SnapshotComparer.Data> snapshotProvider;
        private readonly bool pmoveSupported;

        public StreamedAnalyzer(IInputProvider<AnalyzedEvent> changeProvider,
                                IInputProvider<SnapshotComparer.Data> snapshotProvider,
                                bool moveSupported)
        {
            this.changeProvider = changeProvider;
            this.snapshotProvider = snapshotProvider;
            pmoveSupported = moveSupported;
        }
        /// <summary>
        /// Creates another input stream by open existing stream.
        /// </summary>
        /// <returns>Input stream.</returns>
        public IDisposableInputConveyer<FsEvent> CreateInput()
        {
            // Each call opens new inputs on both providers, so readers run independently; the
            // returned reader owns and disposes both inputs.
            return new OutputVersion(changeProvider.CreateInput(), snapshotProvider.CreateInput(), pmoveSupported);
        }
        /// <summary>
        /// Holds the merge state for one pass: the current head of each input and a buffer of
        /// staged events that Read drains before asking TryFeedBuffer for the next merge step.
        /// </summary>
        private sealed class OutputVersion: DisposableInputConveyer<FsEvent>
        {
            private readonly IDisposableInputConveyer<AnalyzedEvent> changeInput;
            private readonly IDisposableInputConveyer<SnapshotComparer.Data> snapshotInput;
            private readonly FSObjectPathComparer pathComparer = new FSObjectPathComparer();
            private readonly bool moveSupported;
            /// <summary>
            /// Events produced by the last merge step; bufferIteratorIndex is the next one Read
            /// returns and is reset to 0 on every refill.
            /// </summary>
            private readonly List<FsEvent> eventsBuffer = new List<FsEvent>();
            private int bufferIteratorIndex;
            /// <summary>
            /// Current unconsumed head of each input; null once that input has returned null, which
            /// the merge treats as end of stream.
            /// </summary>
            private AnalyzedEvent currentAnalyzedEvent;
            private SnapshotComparer.Data currentSnapshot;
            /// <summary>
            /// Defers priming both heads to the first refill, so constructing the reader consumes
            /// nothing from either input.
            /// </summary>
            private bool sisReadFirstTime = true;
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="changeInput">Input for events of modification.</param>
            /// <param name="snapshotInput">Input for snapshots.</param>
            public OutputVersion(IDisposableInputConveyer<AnalyzedEvent> changeInput,
                                 IDisposableInputConveyer<SnapshotComparer.Data> snapshotInput,
                                 bool moveSupported)
            {
                this.changeInput = changeInput;
                this.snapshotInput = snapshotInput;
                this.moveSupported = moveSupported;
            }

            /// <summary>
            /// Performs one merge step: consumes exactly one head, stages what it yields and
            /// returns false only when both inputs are exhausted. A step may stage nothing, for
            /// example a successful modify with no snapshot, which is why Read keeps calling it
            /// until items appear.
            /// </summary>
            private bool TryFeedBuffer()
            {
                // Safe to drop the previous step's events, since Read only refills after returning
                // all of them.
                eventsBuffer.Clear();
                bufferIteratorIndex = 0;
                if (sisReadFirstTime)
                {
                    currentAnalyzedEvent = changeInput.Read();
                    currentSnapshot = snapshotInput.Read();
                    sisReadFirstTime = false;
                }
                if (currentAnalyzedEvent == null && currentSnapshot == null)
                {
                    return false;
                }
                // Change stream ended: the remaining snapshots are flushed one per step, in input
                // order.
                if (currentAnalyzedEvent == null && currentSnapshot != null)
                {
                    eventsBuffer.AddRange(currentSnapshot.ObjectChanges);
                    // Next snapshot.
                    currentSnapshot = snapshotInput.Read();
                }
                else if (currentAnalyzedEvent != null && currentSnapshot == null)
                {
                    // No reference snapshot for this event, meaning it happened long ago or on another computer.
                    eventsBuffer.AddRange(ProcessAnalyzedChange(currentAnalyzedEvent, null));
                    // Next event.
                    currentAnalyzedEvent = changeInput.Read();
                }
                else if (currentAnalyzedEvent != null && currentSnapshot != null)
                {
                    // Sign follows pathComparer.Compare(event object name, snapshot path);
                    // negative means the event path sorts first.
                    var diff = CompareObjects(currentAnalyzedEvent, currentSnapshot.ObjectPath);

                    if (diff < 0)
                    {
                        // The object was changed but its snapshot has no information about it.
                        // No reference snapshot for this event, meaning it happened long ago or on another computer.
                        eventsBuffer.AddRange(ProcessAnalyzedChange(currentAnalyzedEvent, null));
                        // Next event.
                        currentAnalyzedEvent = changeInput.Read();
                    }
                    else if (diff > 0)
                    {
                        // The snapshot has information about an object that has not been changed for the state
                        eventsBuffer.AddRange(currentSnapshot.ObjectChanges);
                        // By now any equal-path events processed earlier have already written
                        // their WhoData into these changes.
                        currentSnapshot = snapshotInput.Read();
                    }
                    else if (diff == 0)
                    {
                        // Only the event advances, so further events on the same path pair with
                        // this same snapshot and can keep updating its changes before they are
                        // flushed in the diff > 0 branch or after the change stream ends.
                        eventsBuffer.AddRange(ProcessAnalyzedChange(currentAnalyzedEvent, currentSnapshot));
                        currentAnalyzedEvent = changeInput.Read();
                    }
                }                    
                // True even when nothing was staged, because at least one input still had data.
                return true;
            }

            /// <summary>
            /// Throws for a null event; the snapshot path is passed on as is.
            /// </summary>
            private int CompareObjects(AnalyzedEvent analyzedEvent, string objectPath)
            {
                if (analyzedEvent == null)
                {
                    throw new ArgumentNullException(nameof(analyzedEvent));
                }
                string objectName = analyzedEvent.ExtEvent.ObjectName;
                return pathComparer.Compare(objectName, objectPath);
            }

            /// <summary>
            /// Reads next analyzed event.
            /// </summary>
            /// <returns>Next analyzed event or null if input stream is finished.</returns>
            public override FsEvent Read()
            {
                int index;
                do
                {
                    // Staged events come first; an empty buffer triggers a refill and retry, so
                    // empty steps are skipped, and null is returned once both inputs end.
                    if (bufferIteratorIndex < eventsBuffer.Count)
                    {
                        return eventsBuffer[index = bufferIteratorIndex++];
                    }
                }
                while (TryFeedBuffer());
                return null;
            }
            protected override void Dispose(bool disposing)
            {
                // Disposes both inputs opened in CreateInput, since this reader owns them.
                if (disposing)
                {
                    // dispose managed resources                            
                    if (changeInput != null)
                    {
                        changeInput.Dispose();
                    }
                    if (snapshotInput != null)
                    {
                        snapshotInput.Dispose();
                    }                                           
                }
            }

            /// <summary>
            /// Scans every object and keeps the ObjectType of the last one not marked
            /// BaseDataFiltered; a null snapshot, or one whose objects are all null or filtered,
            /// gives false and a null type.
            /// </summary>
            private bool IsFileType(SnapshotComparer.Data fsSnapshot, out string type)
            {
                FSObject current = null;
                type = null;
                if (fsSnapshot != null)
                    foreach (FSObject fsObject in fsSnapshot.ObjectList)
                    {
                        current = fsObject;
                        if (current == null)
                        {
                            continue;
                        }
                        if ((current.FilteringMark & Filtering.BaseDataFiltered) == 0)
                        {
                            type = current.ObjectType;
                        }
                    }
                return type != null;
            }

            /// <summary>
            /// A null snapshot gives false and a time of 0; otherwise the object-list overload
            /// decides.
            /// </summary>
            private bool TryGetChangeTime(SnapshotComparer.Data snapshot, out long lchangeTime)
            {
                lchangeTime = 0;
                if (snapshot == null)
                {
                    return false;
                }
                return TryGetChangeTime(snapshot.ObjectList, out lchangeTime);
            }

            /// <summary>
            /// Uses the first object not marked BaseDataFiltered; its p:lastwritetime is parsed as
            /// hexadecimal, so "2A" gives 42, and callers treat the result as DateTime ticks. A
            /// malformed or missing value throws instead of returning false.
            /// </summary>
            private bool TryGetChangeTime(IEnumerable<FSObject> objects, out long lchangeTime)
            {
                FSObject current = null;
                lchangeTime = 0;
                foreach (FSObject fsObject in objects)
                {
                    current = fsObject;
                    if (current == null)
                    {
                        continue;
                    }
                    if ((current.FilteringMark & Filtering.BaseDataFiltered) == 0)
                    {
                        lchangeTime = Int64.Parse(current.GetPropValue("p:lastwritetime"), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Same hexadecimal parse, applied to the NewVal of the first detail named
            /// p:lastwritetime; false with 0 when no such detail exists.
            /// </summary>
            private static bool TryGetChangeTime(IEnumerable<FsDetail> details, out long lchangeTime)
            {
                FsDetail current = null;
                lchangeTime = 0;
                foreach (FsDetail detail in details)
                {
                    current = detail;
                    if (current.PropName == "p:lastwritetime")
                    {
                        lchangeTime = Int64.Parse(current.NewVal, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Processes single audit event and related snapshot data to get FSC data.
            /// </summary>
            /// <param name="change">Analyzed event to process.</param>
            /// <param name="snapshot">Snapshot data related to the event.</param>
            /// <returns>Processed event.</returns>
            private ICollection<FsEvent> ProcessAnalyzedChange(AnalyzedEvent change, SnapshotComparer.Data snapshot)
            {
                // Every branch adds at most one event; snapshot enrichment mutates
                // snapshot.ObjectChanges in place and adds nothing to this list.
                List<FsEvent> result = new List<FsEvent>();
                // Reads and events without a change type: a read becomes an access event, and a
                // successful one also goes through snapshot enrichment, so a successful event with
                // no change type only enriches.
                if (change.ChangeTypeValue == default(ChangeType) || change.ChangeTypeValue == ChangeType.Read)
                {
                    if (change.ChangeTypeValue == ChangeType.Read)
                    {
                        FsEvent read = change.ConvertToAccess(false);
                        string type;
                        if (IsFileType(snapshot, out type))
                        {
                            read.ObjectType = type;
                        }
                        result.Add(read);
                    }
                    // Read post-processing.
                    if (change.ExtEvent.ETValue == EventType.Success)
                    {
                        if (snapshot != null)
                        {
                            ProcessFsSnapshot(change, snapshot.ObjectChanges, snapshot.ObjectList);
                        }
                    }
                }
                else if (change.ExtEvent.ETValue == EventType.Failure)
                {
                    // Failed changes other than reads or untyped events become failed-change
                    // events and never touch the snapshot.
                    FsEvent failedChange = change.ConvertToFailedChange(false);
                    string type;
                    if (IsFileType(snapshot, out type))
                    {
                        failedChange.ObjectType = type;
                    }
                    result.Add(failedChange);                    
                }
                else if (change.ChangeTypeValue == ChangeType.Move)
                {
                    // Non-failed moves are emitted straight from the event, with the object type
                    // taken from the snapshot when it has an unfiltered object.
                    FsEvent move = change.ConvertToChange(false, false);
                    string type;
                    if (IsFileType(snapshot, out type))
                    {
                        move.ObjectType = type;
                    }
                    result.Add(move);
                }
                else
                    if (snapshot != null)
                    {
                        // Remaining changes produce nothing of their own; they only attach WhoData
                        // to matching snapshot changes, so without a snapshot they yield no
                        // output.
                        ProcessFsSnapshot(change, snapshot.ObjectChanges, snapshot.ObjectList);
                    }
                return result;
            }
            /// <summary>
            /// Processes FSC snapshot data (object changes and item details) to get FSC data.
            /// </summary>
            /// <param name="change">Analyzed event to process.</param>
            /// <param name="fsChanges">Snapshot object changes.</param>
            /// <param name="fsObjects">Snapshot item details.</param>
            private void ProcessFsSnapshot(AnalyzedEvent change, ICollection<FsEvent> fsChanges, ICollection<FSObject> fsObjects)
            {
                // Runs only for successful events and only over successful snapshot changes; an
                // exception on one change is traced and skipped, so the rest are still processed.
                if (change == null)
                {
                    throw new ArgumentNullException("change");
                }
                if (fsChanges == null)
                {
                    throw new ArgumentNullException("fsChanges");
                }
                if (change.ExtEvent.ETValue != EventType.Success)
                {
                    return;
                }
                foreach (FsEvent fsEvent in fsChanges)
                {
                    if (!fsEvent.IsSuccess)
                    {
                        continue;
                    }
                    try
                    {
                        ProcessSuccessfulChange(change, fsEvent, fsObjects);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo("Error processing FSC event {0}: {1}", fsEvent, ex);
                    }
                }
            }

            private void ProcessSuccessfulChange(AnalyzedEvent change, FsEvent fsEvent, ICollection<FSObject> fsObjects)
            {
                // Converted again for every snapshot change; how WhoData is applied depends on the
                // snapshot change type, and changes of other types are left as they are.
                FsEvent convertedChange = change.ConvertToChange(true, false);
                switch (fsEvent.ChangeType)
                {
                    case ChangeType.Modify:
                        {
                            // A modify snapshot change is annotated only by a modify event, and
                            // only when their details match in UpdateEventInfo.
                            if (convertedChange.ChangeType == ChangeType.Modify)
                            {
                                UpdateEventInfo(convertedChange, fsEvent);
                            }
                            break;
                        }
                    case ChangeType.Add:
                        {
                            // Usually UI events are not reliable (most of them appear as modifications), but here we need to filter out the Read as Modify case.
                            if (moveSupported && convertedChange.ChangeType == ChangeType.Modify)
                            {
                                // With move support, a modify event on an added object annotates
                                // it like a modify and skips the creation check below.
                                UpdateEventInfo(convertedChange, fsEvent);
                                break;
                            }
                            // Otherwise the event counts if it is itself an add or if the object's
                            // last write time falls in the same second as the event per
                            // ChangeTimeComparer.SameSecond.
                            if (convertedChange.ChangeType == ChangeType.Add || IsCreatedForEvent(fsObjects, convertedChange))
                            {
                                // Adds the event's who entries only when the add has none yet or
                                // is dated later than this event; existing entries are kept, not
                                // replaced.
                                if (fsEvent.WhoData.Count == 0 || fsEvent.When > convertedChange.When)
                                {
                                    foreach (var who in convertedChange.WhoData)
                                    {
                                        fsEvent.WhoData.Add(who);
                                    }
                                }
                            }
                            break;
                        }
                    case ChangeType.Remove:
                        // For removed files, snapshot shows only the last remove event, we need the first.
                        {
                            // Each call clears and refills the list, so it holds only the WhoData
                            // of the most recent event applied to this change.
                            var copy = fsEvent;
                            copy.WhoData.Clear();
                            foreach (var who in convertedChange.WhoData)
                            {
                                copy.WhoData.Add(who);
                            }
                        }
                        break;
                }
            }

            private static bool IsCreatedForEvent(ICollection<FsDetail> fsDetails, FsEvent fsEvent)
            {
                long changeTime;
                if (!TryGetChangeTime(fsDetails, out changeTime))
                {
                    return false;
                }
                // Same check as the object-list overload, but with the time taken from a detail's
                // new value.
                var chtime = new DateTime(changeTime, DateTimeKind.Utc);
                return ChangeTimeComparer.SameSecond(chtime, fsEvent.When);
            }

            private bool IsCreatedForEvent(ICollection<FSObject> fsList, FsEvent fsEvent)
            {
                long changeTime;
                if (!TryGetChangeTime(fsList, out changeTime))
                {
                    return false;
                }
                // The parsed value becomes UTC ticks; an out-of-range value throws
                // ArgumentOutOfRangeException, which ProcessFsSnapshot catches and traces.
                var chtime = new DateTime(changeTime, DateTimeKind.Utc);
                return ChangeTimeComparer.SameSecond(chtime, fsEvent.When);
            }

            private static void UpdateEventInfo(FsEvent convertedChange, FsEvent fsSnapshotEvent)
            {
                // Details are matched with FscPropByNameComparer: when the converted change has
                // details, WhoData is added only if the snapshot change's first detail is among
                // them; with no details it is added unconditionally.
                HashSet20<FsDetail> compareSet = new HashSet20<FsDetail>(new FscPropByNameComparer());
                if (convertedChange.Details.Count > 0)
                {
                    compareSet.Clear();
                    foreach (var detail in convertedChange.Details)
                    {
                        compareSet.Put(detail);
                    }
                    if (!compareSet.Contains(fsSnapshotEvent.Details[0]))
                    {
                        return;
                    }
                }

                foreach (var who in convertedChange.WhoData)
                {
                    fsSnapshotEvent.WhoData.Add(who);
                }
            }
        }
    }
}
