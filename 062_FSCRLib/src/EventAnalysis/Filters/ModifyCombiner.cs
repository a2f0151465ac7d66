/*
 * Merges events that the base filter's comparer judges equal into the first one buffered, folding
 * later events' details into its Details so each property name appears once. Before the lookup,
 * each incoming event's who entries are collapsed with a one-second WhoWhenComparer, and the event
 * is cloned only when that removes entries. The first event of a group is pushed as both key and
 * value. Later matches modify that cached instance and are not buffered themselves.
 */
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis.Filters
{
    /// <summary>
    /// Combines all properties with same 
    /// ObjectPath, Domain, Type, User and When
    /// in one event with collection of properties
    /// </summary>
    public class ModifyCombiner : FilterWithHashedBuffer<FsEvent>
    {
        protected override FilterCore CreateFilterCore()
        {
            return new FilterCoreCore(BufferSize, Comparer);
        }

        #region Nested type: FilterCoreCore

        private sealed class FilterCoreCore : FilterCore
        {
            /// <summary>
            /// Reused for every merge and cleared first, so it holds only the cached and incoming
            /// details of the current merge.
            /// </summary>
            private readonly HashSet20<FsDetail> propertyBufferByType = new HashSet20<FsDetail>(new FscPropByNameComparer());
            private readonly WhoWhenComparer whoComparer = new WhoWhenComparer(10000000); // One second difference at most
            public FilterCoreCore(int b, IEqualityComparer<FsEvent> e) : base(b, e) { }

            public override void Put(FsEvent e)
            {
                if (e == null)
                {
                    throw new System.ArgumentNullException("e");
                }

                // Collapsing happens before the buffer lookup, so the event that is stored or
                // matched already has its reduced who list.
                e = ConfigureWhom(e);

                if (Buffer.Contains(e))
                {
                    var cached = Buffer.Get(e);

                    // Cached details go in before the incoming ones, and the set keeps one detail
                    // per property name; cached.Details is then rebuilt from the set's keys.
                    propertyBufferByType.Clear();
                    propertyBufferByType.Put(cached.Details);
                    propertyBufferByType.Put(e.Details);

                    cached.Details.Clear();

                    foreach (var d in propertyBufferByType.Keys)
                    {
                        cached.Details.Add(d);
                    }
                }
                else
                {
                    Buffer.Push(e, e);
                }
            }

            private FsEvent ConfigureWhom(FsEvent evt)
            {
                FsEvent result;
                var whoBuffer = new HashSet20<WhoData>(whoComparer);
                whoBuffer.Put(evt.WhoData);
                // A smaller count means some entries matched each other within the tolerance. For
                // example, three who entries of which two match give a set of two, so a clone with
                // two entries is returned. Otherwise the original event is returned with its
                // WhoData unchanged.
                if (whoBuffer.Count != evt.WhoData.Count)
                {
                    result = (FsEvent)evt.Clone();
                    result.WhoData.Clear();
                    foreach (var key in whoBuffer.Keys)
                        result.WhoData.Add(key);
                }
                else
                {
                    result = evt;
                }
                return result;
            }
        }

        #endregion
    }
}
