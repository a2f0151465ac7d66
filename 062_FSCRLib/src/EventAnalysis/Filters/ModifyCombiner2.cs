/*
 * Merges events that the base comparer judges equal into the first one buffered by combining their
 * who entries. Entries within one second of each other are kept once via WhoWhenComparer. The
 * first event of a group is pushed as both key and value; later matches rewrite that cached
 * event's WhoData and are not buffered themselves.
 */
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis.Filters
{
    /// <summary>
    /// Combines who data of all equal events
    /// in one event with collection of who data
    /// </summary>
    public class ModifyCombiner2 : FilterWithHashedBuffer<FsEvent>
    {
        protected override FilterCore CreateFilterCore()
        {
            return new FilterCoreCore(BufferSize, Comparer);
        }

        #region Nested type: FilterCoreCore

        private sealed class FilterCoreCore : FilterCore
        {
            private readonly HashSet20<WhoData> whoBuffer = new HashSet20<WhoData>(new WhoWhenComparer(10000000)); // One second difference at most

            public FilterCoreCore(int b, IEqualityComparer<FsEvent> e)
                : base(b, e)
            {
            }

            public override void Put(FsEvent e)
            {
                if (e == null)
                {
                    throw new System.ArgumentNullException("e");
                }

                if (Buffer.Contains(e))
                {
                    var cached = Buffer.Get(e);
                    // The shared set is cleared first so only the cached and incoming who entries
                    // take part. Cached entries go in before the new ones, and WhoData is rebuilt
                    // from the set's keys.
                    whoBuffer.Clear();
                    whoBuffer.Put(cached.WhoData);
                    whoBuffer.Put(e.WhoData);

                    cached.WhoData.Clear();

                    foreach (var d in whoBuffer.Keys)
                    {
                        cached.WhoData.Add(d);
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
