/*
 * Registry version of the W2k8OaFilter handle pairing. It overrides CreateFilterCore to return a
 * core whose Put treats id 4657 like 4663. Those events also take User and Domain from the open
 * event with the same handle and are pushed to Buffer.
 */
using System;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events.ObjectAccess.RegistryAccess;
using SCMLib.Streams.Util;
using SCMLib.Streams.Util.Filters;

namespace SCMLib.EventAnalysis.Events.ObjectAccess.Filters
{
    public class W2k8RegistryFilter : W2k8OaFilter<RegistryEvent>
    {
        public W2k8RegistryFilter(int bufSize) : base(bufSize)
        {
        }

        protected override FilterWithHashedBuffer<RegistryEvent, RegistryEvent>.FilterCore CreateFilterCore()
        {
            // Uses the bufSize field saved by the W2k8OaFilter constructor.
            return new RegistryFilterCore(bufSize);
        }
        private sealed class RegistryFilterCore : FilterCore
        {
            public RegistryFilterCore(int bufSize) : base(bufSize)
            {
            }

            /// <summary>
            /// Branches like the base Put, with 4657 added to the access branch; events with any
            /// other id are dropped.
            /// </summary>
            public override void Put(RegistryEvent ee)
            {
                if (ee.EventId == 4656)
                {
                    if (ee.EtValue == EventType.Success)
                        openBuffer.Push(ee, ee);
                    Buffer.Push(ee, ee);
                }
                else if ((ee.EventId == 4663) || (ee.EventId == 4657))
                {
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
                        if (Buffer.Contains(openBuffer.Get(ee)))
                        {
                            // Closed is set on the open event object itself, which Buffer also
                            // holds.
                            openBuffer.Get(ee).Closed = ee.Time;
                        }
                        openBuffer.Remove(ee);
                    }
                }
            }
        }
    }
}
