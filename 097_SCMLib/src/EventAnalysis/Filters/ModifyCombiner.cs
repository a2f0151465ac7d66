/*
 * Merges events that the supplied comparer treats as equal. The first such event is kept in a
 * hashed buffer, and each later match only adds its WhoData entries to it and is then dropped. The
 * factory builds a fresh core from the filter's buffer size and comparer, and the core does the
 * merging in Put.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;
using SCMLib.Streams.Util.Filters;
using SCMLib.EventAnalysis.Filters.Comparers;

namespace SCMLib.EventAnalysis.Filters
{
    /// <summary>
    /// Filter that combines modify events to avoid interfering changes
    /// </summary>
    public class ModifyCombiner : FilterWithHashedBuffer<ScEvent>
    {
        public ModifyCombiner(int bufferSize, IEqualityComparer<ScEvent> comparer)
            : base(bufferSize, comparer)
        {
        }

        private sealed class ModifyCombinerFilterCore : FilterCore
        {
            /// <summary>
            /// Scratch set reused on every merge. WhoWhenComparer decides which subject entries
            /// count as duplicates, so an entry repeated in both events ends up once in the merged
            /// list.
            /// </summary>
            private readonly HashSet<SubjectData> m_WhoDataComparer = new HashSet<SubjectData>(new WhoWhenComparer());

            public ModifyCombinerFilterCore(int bufferSize, IEqualityComparer<ScEvent> comparer)
                : base(bufferSize, comparer)
            {
            }
            public override void Put(ScEvent scEvent)
            {
                if (scEvent == null)
                    throw new ArgumentNullException("scEvent");
                if (Buffer.Contains(scEvent))
                {
                    ScEvent before = Buffer.Get(scEvent);
                    // Cleared first so entries from a previous merge do not carry into this one.
                    // The union is built before before.WhoData is cleared, so the set still holds
                    // the combined entries to copy back.
                    m_WhoDataComparer.Clear();
                    m_WhoDataComparer.UnionWith(before.WhoData);
                    m_WhoDataComparer.UnionWith(scEvent.WhoData);
                    before.WhoData.Clear();
                    foreach (SubjectData data in m_WhoDataComparer)
                        before.WhoData.Add(data);
                }
                else
                    Buffer.Push(scEvent, scEvent);
            }
        }

        /// <summary>
        /// Factory method to get FilterCore
        /// This method is overrided in the count of configurable filter's core
        /// </summary>
        /// <returns>FilterCore</returns>
        protected override FilterWithHashedBuffer<ScEvent, ScEvent>.FilterCore CreateFilterCore()
        {
            return new ModifyCombinerFilterCore(BufferSize, Comparer);
        }
    }
}
