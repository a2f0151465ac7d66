/*
 * Merges events equal under the base comparer into the first one buffered by appending every who
 * entry of each later match to its WhoData. The first event of a group is pushed as both key and
 * value, so later matches change that cached event and are not buffered themselves.
 */
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis.Filters
{
    /// <summary>
    /// Combines who data of all equal events
    /// in one event with collection of who data
    /// </summary>
    public class ModifyCombiner3 : FilterWithHashedBuffer<FsEvent>
    {
        protected override FilterCore CreateFilterCore()
        {
            return new FilterCoreCore(BufferSize, Comparer);
        }

        #region Nested type: FilterCoreCore

        private sealed class FilterCoreCore : FilterCore
        {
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

                    // Entries are appended without deduplication: two matching events that each
                    // name the same user leave that entry twice in the cached WhoData.
                    foreach (var wd in e.WhoData)
                    {
                        cached.WhoData.Add(wd);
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
