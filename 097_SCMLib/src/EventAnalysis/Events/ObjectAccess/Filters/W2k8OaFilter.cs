/*
 * Links object-access events through the handle they share. A successful event with id 4656 is
 * remembered in openBuffer, which matches entries with OaByHandleComparer. An event with id 4663
 * takes User and Domain from the remembered event. An event with id 4658 stamps its time on the
 * remembered event as Closed and then forgets it. Ids 4656 and 4663 go to the main Buffer; 4658
 * and all other ids are never pushed there.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;
using SCMLib.Streams;
using SCMLib.Streams.Util;
using SCMLib.Streams.Util.Filters;

namespace SCMLib.EventAnalysis.Events.ObjectAccess.Filters
{
    public class W2k8OaFilter<T> : FilterWithHashedBuffer<T>
        where T : IOaEvent
    {
        public W2k8OaFilter(int bufSize) : base(bufSize)
        {
            // Stored so derived filters such as W2k8RegistryFilter can build their own core with
            // the same size.
            this.bufSize = bufSize;
        }

        protected internal int bufSize;

        protected override FilterWithHashedBuffer<T, T>.FilterCore CreateFilterCore()
        {
            var result = new FilterCore(BufferSize);
            return result;
        }

        protected class FilterCore : FilterWithHashedBuffer<T, T>.FilterCore
        {

            public FilterCore(int bufSize) : base(bufSize, null)
            {
                openBuffer = new HashedBuffer<T, T>(bufSize,
                    new OaByHandleComparer<T>()
                    );
            }

            protected internal HashedBuffer<T, T> openBuffer;

            public override void Put(T ee)
            {
                if (ee.EventId == 4656)
                {
                    // Only successful opens are tracked. Events that follow a failed open
                    // therefore keep their own User and Domain.
                    if (ee.EtValue == EventType.Success) openBuffer.Push(ee, ee);
                    Buffer.Push(ee, ee);
                }
                else if (ee.EventId == 4663)
                {
                    // The event's own User and Domain are overwritten with those of the matching
                    // open event before it is buffered.
                    if (openBuffer.Contains(ee))
                    {
                        var baseEvent = (IOaEvent)openBuffer.Get(ee);
                        ee.User = baseEvent.User;
                        ee.Domain = baseEvent.Domain;
                    }
                    Buffer.Push(ee, ee);
                }
                else if (ee.EventId == 4658)
                {
                    if (openBuffer.Contains(ee))
                    {
                        // Closed is set only while the open event is still in Buffer. If Buffer no
                        // longer holds it, the entry is just dropped from openBuffer.
                        if (Buffer.Contains(openBuffer.Get(ee)))
                        {
                            T openEvent = openBuffer.Get(ee);
                            openEvent.Closed = ee.Time;
                        }
                        // Removing the entry means a later open that reuses the same handle value
                        // gets a fresh match.
                        openBuffer.Remove(ee);
                    }
                }
            }
        }
    }
}
