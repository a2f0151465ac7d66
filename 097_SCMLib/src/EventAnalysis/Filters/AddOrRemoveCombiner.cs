using System;
using System.Collections.Generic;
using System.Linq;
#if OFFLINE
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.Streams.Util.Filters;
#else // !OFFLINE
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.Streams.Util.Filters;
#endif //OFFLINE

namespace SCMLib.EventAnalysis.Filters
{
    /// <summary>
    /// Combines Add, Modify and Delete events into single event
    /// </summary>
    public partial class AddOrRemoveCombiner : FilterWithHashedBuffer<ScEvent>
    {
        public AddOrRemoveCombiner(int bufferSize, IEqualityComparer<ScEvent> comparer)
            : base(bufferSize, comparer)
        {
        }

        protected override FilterCore CreateFilterCore()
        {
            return new FilterCoreImpl(this.BufferSize, this.Comparer);
        }

        sealed partial class FilterCoreImpl : FilterCore
        {
            public FilterCoreImpl(int bufferSize, IEqualityComparer<ScEvent> comparer)
                : base(bufferSize, comparer)
            {
            }

            public override void Put(ScEvent t)
            {
                if (this.Buffer.Contains(t))
                {
                    var item = this.Buffer.Get(t);

                    // merge changed properties...
                    var existingDetails = new HashSet<IScDetail>(item.Details, new PropertiesNameComparer());
                    existingDetails.UnionWith(t.Details);
                    item.Details.Clear();
                    foreach (var property in existingDetails) item.Details.Add(property);

                    // if one of the events is recognized, and others aren't then replace unrecognized
                    HashSet<SubjectData> writers = new HashSet<SubjectData>(item.WhoData, new WhoWhenComparer());
                    foreach (var writer in t.WhoData)
                    {

                        // add new item
                        if (!CommonWho(writer) || writers.Count <= 0)
                        {
                            // clear container
                            if (CommonWho(item.WhoData))
                            {
                                item.WhoData.Clear();
                                writers.Clear();
                            }
                            if (!writers.Contains(writer))
                            {
                                item.WhoData.Add(writer);
                                writers.Add(writer);
                            }
                        };
                    }
                }
                else
                {
                    this.Buffer.Push(t, t);
                }
            }
                    private static bool CommonWho(IEnumerable<SubjectData> container)
        {
            // nothing is well known
            foreach (var who in container)
                if (!CommonWho(who)) return false;
            return true;
        }

        private static bool CommonWho(SubjectData obj)
        {
            return obj.WhoAccuracy == PropertyAccuracy.Exact;
        }
        }
    }
}
