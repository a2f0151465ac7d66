/*
 * Merges events equal under the base comparer into the first one buffered. Each later event's
 * details are folded into its Details so that each property name, as judged by
 * FscPropByNameComparer, appears once. Incoming events are matched and stored with their who
 * entries as they arrive. The first event of a group is pushed as both key and value, and later
 * matches change that cached event.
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
    public class ModifyCombiner4 : FilterWithHashedBuffer<FsEvent>
    {
        protected override FilterCore CreateFilterCore()
        {
            return new FilterCoreCore(BufferSize, Comparer);
        }

        #region Nested type: FilterCoreCore

        private sealed class FilterCoreCore : FilterCore
        {
            private readonly HashSet20<FsDetail> propertyBufferByType = new HashSet20<FsDetail>(new FscPropByNameComparer());

            public FilterCoreCore(int b, IEqualityComparer<FsEvent> e) : base(b, e) { }

            public override void Put(FsEvent e)
            {
                if (e == null)
                {
                    throw new System.ArgumentNullException("e");
                }

                if (Buffer.Contains(e))
                {
                    var cached = Buffer.Get(e);
                    // The set is cleared before every merge. Cached details are put first, then
                    // incoming ones, and the cached list is rebuilt from the keys. For example,
                    // cached A and B plus incoming B and C leave three details, one each for A, B
                    // and C.
                    propertyBufferByType.Clear();
                    propertyBufferByType.Put(cached.Details);
                    propertyBufferByType.Put(e.Details);

                    cached.Details.Clear();

                    foreach (var x in propertyBufferByType.Keys)
                    {
                        cached.Details.Add(x);
                    }
                }
                else
                {
                    Buffer.Push(e, e);
                }
            }
        }

        #endregion
    }
}
