/*
 * Links open, access and close events by handle. Each tracked open gets a close time, and each
 * access event borrows the user and domain of its open. openBuffer holds one StoredItem per open
 * handle, alongside the inherited Buffer of passing events. Linking depends on order: an access or
 * close is matched only if its open arrived first. A 4670 event removes earlier buffered WriteDac
 * or WriteOwner access events for its handle.
 */
using System;
using System.Collections.Generic;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.UFunctions;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis
{
    class W2k8OaFilter : OAFilter
    {
        protected override FilterWithHashedBuffer<FileEvent, FileEvent>.FilterCore CreateFilterCore()
        {
            return new FilterCore(bufSize);
        }

        private sealed class FilterCore : OAFilter.FilterCore
        {
            /// <summary>
            /// Keyed by handle through OaByHandleComparer and sized like the main buffer. It holds
            /// only successful 4656 events, since StoredItem rejects any other.
            /// </summary>
            protected internal HashedBuffer<FileEvent, StoredItem> openBuffer;

            public FilterCore(int bufSize)
                : base(bufSize)
            {
                openBuffer = new HashedBuffer<FileEvent, StoredItem>(bufSize, new OaByHandleComparer<FileEvent>());
            }

            public override void Put(FileEvent fileEvent)
            {
                if (fileEvent == null)
                    throw new ArgumentNullException("b");

                if (fileEvent.EventId == 4656)
                {
                    if (fileEvent.ETValue == EventType.Success)
                    {
                        // A repeated open on the same handle closes the earlier open at this
                        // event's time before replacing it, so each handle has one active entry.
                        if (openBuffer.Contains(fileEvent))
                        {
                            // Closed is set only while the open event is still held in Buffer.
                            if (Buffer.Contains(openBuffer.Get(fileEvent).OpenEvent))
                            {
                                openBuffer.Get(fileEvent).OpenEvent.Closed = fileEvent.Time;
                            }

                            openBuffer.Remove(fileEvent);
                        }

                        StoredItem newItem = new StoredItem(fileEvent);
                        openBuffer.Push(fileEvent, newItem);
                    }

                    // Failed opens are buffered but never tracked, so later events on that handle
                    // are not linked to them.
                    Buffer.Push(fileEvent, fileEvent);
                }
                else if (fileEvent.EventId == 4659)
                {
                    Buffer.Push(fileEvent, fileEvent);
                }
                else if (fileEvent.EventId == 4663)
                {
                    if (openBuffer.Contains(fileEvent))
                    {
                        StoredItem relatedItem = openBuffer.Get(fileEvent);
                        // Keeps only the latest access per mask. A second access with the same
                        // UsedMask overwrites the first in Masks, while the earlier event stays in
                        // Buffer.
                        relatedItem.Masks[(AccessMask) fileEvent.UsedMask] = fileEvent;

                        IOAEvent openEvent = relatedItem.OpenEvent;
                        fileEvent.User = openEvent.User;
                        fileEvent.Domain = openEvent.Domain;
                    }
                    Buffer.Push(fileEvent, fileEvent);
                }
                else if (fileEvent.EventId == 4658)
                {
                    if (openBuffer.Contains(fileEvent))
                    {
                        if (Buffer.Contains(openBuffer.Get(fileEvent).OpenEvent))
                        {
                            openBuffer.Get(fileEvent).OpenEvent.Closed = fileEvent.Time;
                        }

                        // Close events are never pushed to Buffer. They only close and drop the
                        // tracked open.
                        openBuffer.Remove(fileEvent);
                    }
                }
                else if (fileEvent.EventId == 4670)
                {
                    if (openBuffer.Contains(fileEvent))
                    {
                        StoredItem deletableItem = openBuffer.Get(fileEvent);

                        // Access events under WriteDac or WriteOwner for this handle leave both
                        // Buffer and Masks before the 4670 event itself is buffered.
                        foreach (AccessMask am in new[] {AccessMask.WriteDac, AccessMask.WriteOwner})
                        {
                            FileEvent pushEvent;
                            if (deletableItem.Masks.TryGetValue(am, out pushEvent))
                            {
                                if (Buffer.Contains(pushEvent))
                                {
                                    Buffer.Remove(pushEvent);
                                }
                                deletableItem.Masks.Remove(am);
                            }
                        }
                    }
                    Buffer.Push(fileEvent, fileEvent);
                }
                else
                {
                    Buffer.Push(fileEvent, fileEvent);
                }
            }
        }

        /// <summary>
        /// Stores last used mask for particular file and handle.
        /// </summary>
        private sealed class StoredItem
        {
            private readonly FileEvent openEvent;
            private readonly Dictionary<AccessMask, FileEvent> masks = new Dictionary<AccessMask, FileEvent>();

            public StoredItem(FileEvent openEvent)
            {
                // Only a successful 4656 event can start a StoredItem; anything else throws
                // ArgumentException.
                if (openEvent.EventId != 4656 || openEvent.ETValue != EventType.Success)
                    throw new ArgumentException();

                this.openEvent = openEvent;
            }

            public FileEvent OpenEvent
            {
                get { return openEvent; }
            }

            public IDictionary<AccessMask, FileEvent> Masks
            {
                get { return masks; }
            }
        }
    }
}
