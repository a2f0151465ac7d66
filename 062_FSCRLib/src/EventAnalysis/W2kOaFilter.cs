/*
 * Pairs 560 and 562 events by handle. Successful 560 events go into the inherited openBuffer as
 * well as Buffer. A later 562 for the same handle stamps the open event's Closed time and removes
 * it from openBuffer. Other ids, and 562 events with no tracked open, are neither buffered nor
 * linked.
 */
using System;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis
{
    class W2kOaFilter : OAFilter
    {
        protected override FilterWithHashedBuffer<FileEvent, FileEvent>.FilterCore CreateFilterCore()
        {
            return new FilterCore(bufSize);
        }

        private sealed class FilterCore : OAFilter.FilterCore
        {
            public FilterCore(int bufSize)
                : base(bufSize)
            {
            }

            public override void Put(FileEvent fileEvent)
            {
                if (fileEvent == null)
                    throw new ArgumentNullException("b");

                if (fileEvent.EventId == 560)
                {
                    if (fileEvent.ETValue == EventType.Success)
                    {
                        // Only successful opens are tracked, so a failed 560 is buffered but can
                        // never be closed by a 562.
                        openBuffer.Push(fileEvent, fileEvent);

                        // On 560 events the UsedMask is equal to RequestedMask
                        fileEvent.UsedMask = fileEvent.RequestedMask;
                    }
                    Buffer.Push(fileEvent, fileEvent);
                }
                else if (fileEvent.EventId == 562 && openBuffer.Contains(fileEvent))
                {
                    if (Buffer.Contains(openBuffer.Get(fileEvent)))
                    {
                        openBuffer.Get(fileEvent).Closed = fileEvent.Time;
                    }
                    openBuffer.Remove(fileEvent);
                }
            }
        }
    }
}
