/*
 * Buffers NetApp events so that handle duplication records can set the close time of their opens.
 * Events 560 and 563 go into the main buffer. Successful 560 opens also go into the open buffer,
 * with the used mask copied from the requested mask. A 562 that the open buffer reports as
 * contained stamps Closed on the matching open if it is still in the main buffer, then removes it
 * from the open buffer. Other ids are not buffered here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;

using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis
{
    class NetAppOaFilter : OAFilter
    {
        protected override FilterWithHashedBuffer<FileEvent, FileEvent>.FilterCore CreateFilterCore()
        {
            return new FilterCore(bufSize);
        }

        private sealed class FilterCore : OAFilter.FilterCore
        {
            public override void Put(FileEvent b)
            {
                if (b == null)
                    throw new ArgumentNullException( v.mv( 912372241));
                if (b.EventId == 560)
                {
                    // new behaviour: OPEN event always means SUCCESSFULLY OPENED
                    if (b.ETValue == DatabaseManagement.NG.EventType.Success)
                    {
                        openBuffer.Push(b, b);
                        b.UsedMask = b.RequestedMask;

                    }
                    Buffer.Push(b, b);
                } 
                else if (b.EventId == 563)
                    Buffer.Push(b, b);
                else if (b.EventId == 562 && openBuffer.Contains(b))
                {
                    if (Buffer.Contains(openBuffer.Get(b)))
                        openBuffer.Get(b).Closed = b.Time;
                    openBuffer.Remove(b);
                } 
            }
        }
    }
}
