/*
 * Buffers Modify events. When an incoming event matches one already buffered under the filter's
 * comparer, its details are folded into the buffered event instead of being stored as a second
 * entry.
 */
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FSCRLib.EventAnalysis.Filters
{
    class ModifyEventsFilter : FilterWithHashedBuffer<FsEvent>
    {
        protected override FilterWithHashedBuffer<FsEvent, FsEvent>.FilterCore CreateFilterCore()
        {
            return new ModifyFilterCore(BufferSize, Comparer);
        }

        #region inner classes
        sealed class ModifyFilterCore : FilterCore
        {
            /// <summary>
            /// Reused across Put calls, so it is cleared before each merge to keep earlier merges
            /// from leaking in.
            /// </summary>
            HashSet20<FsDetail> HashSet = new HashSet20<FsDetail> (new FscPropByNameComparer ());

            public ModifyFilterCore(int bufferSize, IEqualityComparer<FsEvent> cmp) : base (bufferSize, cmp) { }

            public override void Put(FsEvent item)
            {
                // Matching uses the comparer handed down from the outer filter's Comparer.
                if (Buffer.Contains (item))
                {
                    var evt = Buffer.Get (item);
                    HashSet.Clear ();
                    HashSet.Put (evt.Details);
                    // Buffered details go in first, then the incoming ones; entries that
                    // FscPropByNameComparer treats as equal collapse to one before evt.Details is
                    // rebuilt from the keys.
                    HashSet.Put (item.Details);
                    evt.Details.Clear();
                    foreach (var d in HashSet.Keys)
                        evt.Details.Add(d);
                }
                else
                    Buffer.Push (item, item);
            }
        }
        #endregion
    }
}
